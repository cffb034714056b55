/*
 * Lists the unique chemical categories from the pipemarker view model, and when the edit command
 * runs it passes the selected category to a delegate supplied by the caller. The constructor fills
 * DataList, preselects the category whose colors match the view model's current chemical, and
 * starts a background task that asks the printer for its loaded label part and ribbon color. If
 * that supply matches a listed category and a supported arrow tape size, the category gets the
 * supply details, moves to the top of the list, and preselection runs again. Changes to the list
 * view are dispatched to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using CymeNia.LabelPartsDB;

namespace BelneNor.PartialViews
{
    public partial class ArrowTapeSelectionView
    {
        #region Member Variables
        private readonly Action<ChemicalCategoriesInfoModelWithSupplyInfo> _chemicalCategorySelectedDelegate;
        private readonly UsPipemarkerViewModel _usPipemarkerViewModel;

		private ICommand _beginEditingCommand;
        #endregion


        #region Bindable Properties
        public ObservableCollection<ChemicalCategoriesInfoModelWithSupplyInfo> DataList { get; }

        public ICommand BeginEditingCommand => _beginEditingCommand ??= new Command(() => {
                // If nothing is selected, or the item is of another type, the `as` cast gives null
                // and the delegate receives null.
                _chemicalCategorySelectedDelegate(DataListView.SelectedItem as ChemicalCategoriesInfoModelWithSupplyInfo);
            });
        #endregion

        #region Constructors
        public ArrowTapeSelectionView(UsPipemarkerViewModel usPipemarkerViewModel, Action<ChemicalCategoriesInfoModelWithSupplyInfo> chemicalCategorySelectedDelegate)
		{
			InitializeComponent();

			_usPipemarkerViewModel = usPipemarkerViewModel;
			_chemicalCategorySelectedDelegate = chemicalCategorySelectedDelegate;

            // The list must be filled before PreSelectChemicalCategory runs, because that method
            // searches DataList.
            DataList = new ObservableCollection<ChemicalCategoriesInfoModelWithSupplyInfo>(_usPipemarkerViewModel.GetUniqueChemicalCategories().Select(c => new ChemicalCategoriesInfoModelWithSupplyInfo(c)));
			PreSelectChemicalCategory();
			// The constructor does not wait for this task, so the printer query finishes after the
			// view is shown. The method catches and logs its own exceptions.
			Task.Run(AddSupplyLoadedInPrinterListItem).SafeFireAndForget();
			// The view is its own binding context, so the XAML binds directly to DataList and
			// BeginEditingCommand.
			BindingContext = this;
        }
        #endregion

        #region Protected Methods
        protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Skips passes with no real size. For example, with width 400 and a button 100 wide, x
			// is 400 - 100 - 20 = 280.
			if (width > 0 && height > 0)
			{
				AbsoluteLayout.SetLayoutFlags(EditButton, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.None);
				AbsoluteLayout.SetLayoutBounds(EditButton, new Microsoft.Maui.Graphics.Rect(Width - EditButton.Width - 20, Height - EditButton.Height - 30, EditButton.Width, EditButton.Height));
			}
		}
        #endregion

        #region Private Methods
        private async Task AddSupplyLoadedInPrinterListItem()
		{
			try
			{
				var loadedSupplyTaskList = new List<Task>();
				var getCurrentSupplyTask = PrinterConnectionHelper.GetPartLoadedInPrinter(false, true);
				loadedSupplyTaskList.Add(getCurrentSupplyTask);
				var getCurrentRibbonTask = PrinterConnectionHelper.GetRibbonColorLoadedInPrinter(false, true);
				loadedSupplyTaskList.Add(getCurrentRibbonTask);

				// If either query faults, this await throws and the catch below logs the error.
				await Task.WhenAll(loadedSupplyTaskList);

				var labelPartInfo = getCurrentSupplyTask.Status == TaskStatus.RanToCompletion ? getCurrentSupplyTask.Result : null;
				var ribbonColor = getCurrentRibbonTask.Status == TaskStatus.RanToCompletion ? getCurrentRibbonTask.Result : null;

				List<ArrowTapeSize> arrowTapeList;
				if (labelPartInfo is null || !ribbonColor.HasValue) // If the printer doesn't have a supply loaded, or we fail to get the ribbon color, the list loads without the supply information added
					return;

				// Picks the related part whose YNumber equals the part's default YNumber.
				var loadedSupplyLabel = labelPartInfo.RelatedParts.FirstOrDefault(rp => rp.YNumber == labelPartInfo.DefaultYNumber);
				if (loadedSupplyLabel is null)
					return;

				// The label color is compared with the background and the ribbon color with the
				// foreground.
				var existingChemicalCategory = DataList.FirstOrDefault(c => c.BackgroundColor == ((AbstractColor)loadedSupplyLabel.Color).Color && c.ForegroundColor == ribbonColor.Value);

				if (existingChemicalCategory is null)
					return;

				arrowTapeList = _usPipemarkerViewModel.GetSupportedArrowTapeSizes(AppSettings.SelectedPrinterInformation).ToList();

				// If no supported tape size lists the part by name, the loop falls back to a
				// YNumber check and stops at the first size that is not a mismatch.
				if (!arrowTapeList.Any(p => p.RelatedParts.Any(rp => rp.PartName == loadedSupplyLabel.PartName)))
				{
					bool foundMatch = false;

					for (int i = 0; i < arrowTapeList.Count && !foundMatch; i++)
					{
						foundMatch = !Common.IsPartMismatchWithNewYNumber(arrowTapeList[i].DefaultYNumber, loadedSupplyLabel.YNumber);
					}

					if (!foundMatch)
						return;
				}

				existingChemicalCategory.SupplyName = loadedSupplyLabel.PartName;
				// Width is divided by 10000 before formatting, so 15000 becomes 1.5.
				existingChemicalCategory.SupplySize = (labelPartInfo.Width / 10000D).InchesToUnitOfMeasurementString();
				existingChemicalCategory.Classification = "PrinterSupply_UseInstalled".Localize();

				// DataList is bound to the list view, so it is changed on the main thread.
				// Removing the item and inserting it at index 0 moves it to the top.
				await MainThread.InvokeOnMainThreadAsync(() =>
				{
					DataList.Remove(existingChemicalCategory);

					DataList.Insert(0, existingChemicalCategory);

					DataListView.ScrollTo(0, position: ScrollToPosition.MakeVisible, animate: true);	// Scroll the view to the top
				});

				// This runs after the move, so a matching category is selected and scrolled into
				// view.
				PreSelectChemicalCategory();	// Select one of the options if it matches the default item we may have matched with loading the supplier system
			}
			catch (Exception ex)
			{
				CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to get loaded supply info.");
			}
		}

		/// <summary>
		/// Guards the search, which runs from both the constructor and the background task.
		/// </summary>
		private readonly object _syncRoot = new object();
		private void PreSelectChemicalCategory()
		{
			// Without a current chemical model there are no colors to match, so nothing is
			// selected.
			if (_usPipemarkerViewModel.ChemicalInfoModel is null)
				return;

			lock (_syncRoot)
			{
				var matchingModelFromList = DataList.FirstOrDefault(c => c.BackgroundColor == _usPipemarkerViewModel.ChemicalInfoModel.BackgroundColor && c.ForegroundColor == _usPipemarkerViewModel.ChemicalInfoModel.ForegroundColor);

				if (matchingModelFromList is not null)
				{
					DeviceHelper.RunOnMainThreadAsync(() =>
					{
						DataListView.SelectedItem = matchingModelFromList;
						DataListView.ScrollTo(matchingModelFromList);
					});
				}
			}
		}
        #endregion
    }
}
