/*
 * Offers five pipe diameters and reports the one tapped. The constructor picks each diameter's
 * entry from the given sizes, then binds the page to itself so the XAML reaches those sizes and
 * the tap command.
 */
using BelneNor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace BelneNor.Pages
{
    public partial class PipeDiameterSelectionPage
    {
        public event EventHandler<PipemarkerSize>? PipeSizeSelectedEvent;

        /// <summary>
        /// Built on first read and cached, so every binding shares one command.
        /// </summary>
        public ICommand PipeDiameterTapped => _PipeDiameterTapped ??= new Command<PipemarkerSize>(OnPipeDiameterTapped);
        private ICommand? _PipeDiameterTapped;

        public PipemarkerSize HalfInchPipeSize { get; }
        public PipemarkerSize OneInchPipeSize { get; }
        public PipemarkerSize TwoInchPipeSize { get; }
        public PipemarkerSize ThreeInchPipeSize { get; }
        public PipemarkerSize FourInchPipeSize { get; }

        public PipeDiameterSelectionPage(IEnumerable<PipemarkerSize>? supportedPipeSizes)
        {
            InitializeComponent();
            // With a null list all five sizes stay null.
            if (supportedPipeSizes != null)
            {
                // Matches by exact equality; with no match the size is null, with duplicates the
                // first wins.
                HalfInchPipeSize = supportedPipeSizes.FirstOrDefault(p => p.PipemarkerMaterialSize == 0.5)!;
                OneInchPipeSize = supportedPipeSizes.FirstOrDefault(p => p.PipemarkerMaterialSize == 1.0)!;
                TwoInchPipeSize = supportedPipeSizes.FirstOrDefault(p => p.PipemarkerMaterialSize == 2.0)!;
                ThreeInchPipeSize = supportedPipeSizes.FirstOrDefault(p => p.PipemarkerMaterialSize == 3.0)!;
                FourInchPipeSize = supportedPipeSizes.FirstOrDefault(p => p.PipemarkerMaterialSize == 4.0)!;
            }
            BindingContext = this;
        }

        /// <summary>
        /// Passes the tapped size to any subscribers.
        /// </summary>
        void OnPipeDiameterTapped(PipemarkerSize pipeSize) => PipeSizeSelectedEvent?.Invoke(this, pipeSize);
    }
}
