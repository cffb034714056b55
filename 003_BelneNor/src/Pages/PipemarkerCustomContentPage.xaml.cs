/*
 * Lets the user enter custom text and pick one colour from a row of swatches, one per supplied
 * chemical category. On save, it writes the text into the chosen category model, flags it custom
 * and raises CustomChemicalCreatedEvent with it. Selection lives only in each swatch's DrawBadge
 * flag, and swatch positions match category positions. The save toolbar button appears only while
 * the entry holds non-blank text.
 */
using BelneNor.Controls;
using BelneNor.Models;
using PE.LabelEditor.Mobile.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PipemarkerCustomContentPage
    {
        /// <summary>
        /// Same order as _colorSwatches, so an index in one list picks the matching item in the
        /// other.
        /// </summary>
        readonly IList<BelneNor.Models.ChemicalCategoriesInfoModel> _customChemicalModelCategories;

        readonly IList<BelneNor.Controls.MulticolorRectangleControl> _colorSwatches;

        ICommand? _saveCommand;
        /// <summary>
        /// Created on first access and reused, so the toolbar item always gets the same command.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ??= new Command(OnSave);

        public string CustomContentText { get; set; }

        public event EventHandler<BelneNor.Models.ChemicalCategoriesInfoModel>? CustomChemicalCreatedEvent;

        public PipemarkerCustomContentPage(IEnumerable<BelneNor.Models.ChemicalCategoriesInfoModel> customChemicalModelCategories, string? contents)
        {
            InitializeComponent();

            CustomContentText = contents ?? string.Empty;

            // Enumerates the input once into an indexable list that stays fixed, keeping the index
            // match with the swatches.
            _customChemicalModelCategories = customChemicalModelCategories.ToList();
            _colorSwatches = new List<BelneNor.Controls.MulticolorRectangleControl>(_customChemicalModelCategories.Count);

            PopulateColorSwatches(_customChemicalModelCategories);

            BindingContext = this;
        }

        void PopulateColorSwatches(IEnumerable<BelneNor.Models.ChemicalCategoriesInfoModel> customChemicalModelCategories)
        {
            var checkDark = ImageSource.FromFile("baseline_check_circle_black_18.png");
            var checkWhite = ImageSource.FromFile("baseline_check_circle_white_18.png");

            foreach (var chemicalModel in customChemicalModelCategories)
            {
                var swatch = new BelneNor.Controls.MulticolorRectangleControl()
                {
                    BorderThickness = 2,
                    BorderColor = (Color)Application.Current.Resources["LinesDividersColor"],
                    Margin = new Thickness(4),
                    TopColor = chemicalModel.BackgroundColor.ToMauiColor(),
                    BottomColor = chemicalModel.BackgroundColor.ToMauiColor(),

                    Badge = (chemicalModel.BackgroundColor.R + chemicalModel.BackgroundColor.G + chemicalModel.BackgroundColor.B) / 3d > 128d ? checkDark : checkWhite,

                    WidthRequest = 63,
                    HeightRequest = 56,
                };
                swatch.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // Each lambda captures its own loop model, so a tap passes that swatch's
                        // category.
                        OnSwatchTapped(chemicalModel);
                    })
                });
                _colorSwatches.Add(swatch);
                ColorSwatchLayout.Children.Add(swatch);
            }
            // Special Drawing for one with a badge...
            _colorSwatches.First().DrawBadge = true;
        }

        void OnSwatchTapped(BelneNor.Models.ChemicalCategoriesInfoModel selectedChemicalModel)
        {
            // Clear Badges...
            foreach (var swatch in _colorSwatches)
            {
                // Clearing every badge first keeps exactly one swatch selected.
                swatch.DrawBadge = false;
            }

            // Finds the swatch by the category's position, which relies on both lists sharing
            // order.
            var index = _customChemicalModelCategories.IndexOf(selectedChemicalModel);
            _colorSwatches[index].DrawBadge = true;
        }

        void OnSave()
        {
            if (string.IsNullOrWhiteSpace(CustomContentText))
                return;

            // Maps the single badged swatch back to its category through its list index.
            var swatch = _colorSwatches.First(s => s.DrawBadge);
            var index = _colorSwatches.IndexOf(swatch);

            var tempModel = _customChemicalModelCategories[index];
            tempModel.Content = CustomContentText;
            tempModel.IsCustom = true;

            CustomChemicalCreatedEvent?.Invoke(this, tempModel);
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Removing the toolbar item hides save while the text is blank, matching the check in
            // OnSave.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ToolbarItems.Clear();
                return;
            }

            // Adds the save button only if none exists, so repeated typing doesn't add duplicates.
            if (!ToolbarItems.Any())
            {
                ToolbarItems.Add(new ToolbarItem()
                {
                    IconImageSource = ImageSource.FromFile("baseline_save_white_24.png"),
                    Command = SaveCommand,
                    Order = ToolbarItemOrder.Primary,
                    StyleId = "PipeContentSelectionPageCustomContent"
                });
            }
        }
    }
}
