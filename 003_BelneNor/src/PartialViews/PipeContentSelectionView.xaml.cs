/*
 * Lets the user pick a pipe content from a single alphabetically sorted group built from the view
 * model's chemical list. The view remembers the last picked item and passes it to the supplied
 * callback when the editing command runs. For custom content it pushes a separate page, then on
 * creation pops back, registers the new chemical with the view model, selects it and runs the same
 * command. Changes in the entry's search result count are relayed so the add-new label stays in
 * sync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace BelneNor.PartialViews
{
    public partial class PipeContentSelectionView : BaseContentView
    {
        #region Private Members
        private readonly UsPipemarkerViewModel _pipemarkerViewModel;
        private readonly Action<ChemicalCategoriesInfoModel> _pipeContentSelectedDelegate;
        private ChemicalCategoriesInfoModel _currentlySelectedChemical;
        private ICommand _beginEditingCommand;
        #endregion

        #region Public Properties
        /// <summary>
        /// Created once on first access; the callback receives the current selection, which is null
        /// if nothing has been picked yet.
        /// </summary>
        public ICommand BeginEditingCommand => _beginEditingCommand ??= new Command(() => 
        {
            _pipeContentSelectedDelegate.Invoke(_currentlySelectedChemical);
        });

        public List<PipeContentAutoCompleteEntry.ChemicalCategoriesInfoModelGroup> PipeContentDataList { get; private set; }

        /// <summary>
        /// Computed from the entry, so it only refreshes when OnSearchListPropertyChanged raises a
        /// change for it.
        /// </summary>
        public bool IsAddNewLabelVisible => EntryControl.NumberOfSearchResults is 0;

        public bool IsChemicalSelected
        {
            get
            {
                return (_currentlySelectedChemical != null);
            }
        }
        #endregion

        #region Constructors

        public PipeContentSelectionView(UsPipemarkerViewModel usPipemarkerViewModel, Action<ChemicalCategoriesInfoModel> pipeContentSelectedDelegate)
        {
            InitializeComponent();

            _pipemarkerViewModel = usPipemarkerViewModel;
            _pipeContentSelectedDelegate = pipeContentSelectedDelegate;

            // Exactly one group holding every chemical ordered by Content;
            // PreSelectChemicalCategory depends on this being index 0.
            PipeContentDataList = new List<PipeContentAutoCompleteEntry.ChemicalCategoriesInfoModelGroup> {
                            new PipeContentAutoCompleteEntry.ChemicalCategoriesInfoModelGroup("Pipemarker_All".Localize(), new List<ChemicalCategoriesInfoModel>(
                                _pipemarkerViewModel.ChemicalDataList.OrderBy(c => c.Content)))
                            };

            // The view is its own binding source, so its properties are what the XAML binds to.
            BindingContext = this;

            EntryControl.PropertyChanged += OnSearchListPropertyChanged;

            // Must follow the list construction above, since the preselection searches that list.
            PreSelectChemicalCategory();
        }
        #endregion

        public async Task OnCreateCustomContent()
        {
            // Whatever text the user has typed is handed on as the starting value for the custom
            // content.
            var pipemarkerCustomContentPage = new PipemarkerCustomContentPage(_pipemarkerViewModel.GetUniqueChemicalCategories(), EntryControl.EntryText);
            pipemarkerCustomContentPage.CustomChemicalCreatedEvent += OnCustomChemicalCreated;
            await Common.CustomNavigation.PushAsync(pipemarkerCustomContentPage);
        }

        #region Private Methods

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skips zero-size passes and pins the button 20 from the right and 30 from the bottom,
            // e.g. width 400 and button width 100 give X = 280.
            if (width > 0 && height > 0)
            {
                AbsoluteLayout.SetLayoutFlags(EditButton, AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutBounds(EditButton, new Rect(Width - EditButton.Width - 20 , Height - EditButton.Height - 30, EditButton.Width, EditButton.Height));
            }
        }

        private void OnPipeContentItemSelected(object sender, ChemicalCategoriesInfoModel e)
        {
            _currentlySelectedChemical = e;
            // The property is computed, so bindings must be told to re-read it.
            OnPropertyChanged(nameof(IsChemicalSelected));
        }

        private async void OnCustomChemicalCreated(object sender, ChemicalCategoriesInfoModel newCustomChemicalModel)
        {
            // Pops the page first, then adds, selects and runs the command, which ends by passing
            // the new chemical to the callback.
            await Common.CustomNavigation.PopAsync();
            _pipemarkerViewModel.AddCustomChemicalCategory(newCustomChemicalModel);
            OnPipeContentItemSelected(this, newCustomChemicalModel);
            BeginEditingCommand.Execute(null);
        }

        private void OnSearchListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PipeContentAutoCompleteEntry.NumberOfSearchResults))
            {
                OnPropertyChanged(nameof(IsAddNewLabelVisible));
            }
        }

        private void PreSelectChemicalCategory()
        {
            if (_pipemarkerViewModel.ChemicalInfoModel is null)
            {
                return;
            }

            // Matching uses the model's Equals, so it finds an item only if that equality treats
            // the two as the same.
            var matchingSelection = PipeContentDataList[0].FirstOrDefault(c => c.Equals(_pipemarkerViewModel.ChemicalInfoModel));
            if (matchingSelection is not null)
            {
                EntryControl.SelectPipeContent(matchingSelection);
            }
        }
        #endregion
    }
}
