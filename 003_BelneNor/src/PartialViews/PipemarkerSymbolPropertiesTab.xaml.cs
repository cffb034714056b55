/*
 * Shows the nine GHS symbol SVGs as tappable tiles and keeps their selection in sync with the view
 * model's Images list, capped at four. The constructor builds the tiles and marks those already
 * present in Images. A tap toggles one tile, re-encodes every selected SVG from embedded resources
 * and writes the whole list back. Changes to Images made elsewhere come back through the
 * PropertyChanged handler, which re-derives each tile's selected state, and Cleanup must be called
 * to detach that handler from the view model.
 */
using System.ComponentModel;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Pipemarkers.Common;

namespace BelneNor.PartialViews;

public partial class PipemarkerSymbolPropertiesTab : BaseContentView
{
    private readonly string[] _ghsFilenames;

    public UsPipemarkerViewModel PipemarkerViewModel { get; }

    public PipemarkerSymbolPropertiesTab(UsPipemarkerViewModel viewModel)
    {
        _ghsFilenames =
        [
            "GHSM01.svg",
            "GHSM02.svg",
            "GHSM03.svg",
            "GHSM04.svg",
            "GHSM05.svg",
            "GHSM06.svg",
            "GHSM07.svg",
            "GHSM08.svg",
            "GHSM09.svg"
        ];
        
        InitializeComponent();
        PipemarkerViewModel = viewModel;
        
        PipemarkerViewModel.PropertyChanged += PipemarkerViewModel_PropertyChanged;

        foreach (string filename in _ghsFilenames)
        {
            var pipemarkerSymbol = new PipemarkerSymbolSvgView
            {
                WidthRequest = HeightRequest = 100,
                SvgImagePath = $"{"SVG"}.{filename}",
                IsSelected = PipemarkerViewModel.Images
                    .Select(i => i.Split(';').First() == $"{Common.AssemblyName}.SVG.{filename}")
                    .Any(i => i),
                Margin = 3
            };
            pipemarkerSymbol.TappedEvent += OnPipemarkerSymbolTapped;
            ImageLayout.Children.Add(pipemarkerSymbol);
        }
        BindingContext = this;
    }

    public override void Cleanup()
    {
        PipemarkerViewModel.PropertyChanged -= PipemarkerViewModel_PropertyChanged;
        base.Cleanup();
    }
    protected override void OnParentSet()
    {
        base.OnParentSet();
        HeightRequest = 1500;
    }

    private void OnPipemarkerSymbolTapped(object sender, EventArgs e)
    {
        var senderSymbol = (PipemarkerSymbolSvgView)sender;
        
        var selectedSymbols = ImageLayout.Children
            .OfType<PipemarkerSymbolSvgView>()
            .Where(p => p.IsSelected)
            .ToList();
        //limit to 4 symbols
        if (senderSymbol.IsSelected)
        {
            senderSymbol.IsSelected = false;
            selectedSymbols.Remove(senderSymbol);
        }
        else
        {
            // Four tiles are already selected and this tile is not one of them, so the tap is
            // ignored and Images is left unchanged.
            if(selectedSymbols.Count == 4)
                return;
            senderSymbol.IsSelected = true;
            selectedSymbols.Add(senderSymbol);
        }
        
        List<string> images = new(selectedSymbols.Count);
        // Selected tiles keep their layout order, and a newly selected tile is appended after
        // them, so it ends up last in Images.
        foreach (var imagePath in selectedSymbols.Select(sym => $"{Common.AssemblyName}.{sym.SvgImagePath}"))
        {
            using Stream? stream = GetType().Assembly.GetManifestResourceStream(imagePath);
            images.Add(ImageStreamFormatHelper.ImageToEncodedPipemarkerString(stream, imagePath));
        }

        PipemarkerViewModel.Images = images;
    }
    private void PipemarkerViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PipemarkerViewModel.Images))
        { 
            // Keeps only the last three dot-separated parts of the name before ';', so
            // 'Asm.SVG.GHSM01.svg' becomes 'SVG.GHSM01.svg', which matches SvgImagePath; a null
            // Images list deselects every tile.
            var filenames= PipemarkerViewModel.Images?
                .Select(i => String.Join('.', i
                    .Split(';').First()
                    .Split('.', StringSplitOptions.RemoveEmptyEntries).TakeLast(3)))
                .ToList();
            foreach(var s in ImageLayout.Children.OfType<PipemarkerSymbolSvgView>())
            {
                s.IsSelected = filenames != null && filenames.Contains(s.SvgImagePath); 
            }
        }
    }
}
