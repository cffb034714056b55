/*
 * Builds one category block of an app picker: a localized heading and one gallery tile per app,
 * ordered by localized name. Each tile gets UpdateListAndImages as its tap callback. That callback
 * toggles the app's type id in AppSettings.HomepageCustomGalleryItemNames and sets the tile's
 * selection mark to match. Initial marks are read from Common.GetSelectedAppPresets, not from the
 * settings list the callback writes. Cleanup passes down to every tile.
 */
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Models.AppDefaults;
using Microsoft.Maui.Controls.Shapes;

namespace BelneNor.Controls
{
    public sealed partial class PresetCategoryAndAppListItem : BaseContentView
    {
        private string _categoryName;

        public string CategoryName
        {
            get
            {
                return _categoryName;
            }
            set
            {
                _categoryName = value;
                OnPropertyChanged(nameof(CategoryName));
            }
        }

        public PresetCategoryAndAppListItem(AppCategory category)
        {
            InitializeComponent();

            // Makes the XAML bind to this instance, so the CategoryName setter's change
            // notification updates the heading.
            BindingContext = this;

            CategoryName = category.LocalizationKey.Localize();

            // Sorting uses the localized text, so tile order follows the current language rather
            // than the keys.
            foreach (var app in category.AppsData.OrderBy(a => a.LocalizationKey.Localize()))
            {
                AddLabelGalleryItem(app);
            }
        }

        /// <summary>
        /// Base cleanup runs first, then each LabelGalleryItem child is cleaned up. Children of
        /// other types are skipped by OfType.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            foreach (var g in LabelGallery.Children.OfType<LabelGalleryItem>())
            {
                g.Cleanup();
            }
        }

        private void AddLabelGalleryItem(AppData app)
        {
            // Phones get 96x72 images and other idioms 144x108, both 4:3. The tap callback is
            // passed to the tile at construction.
            var g = new LabelGalleryItem(UpdateListAndImages)
            {
                GalleryImageWidth = (DeviceInfo.Idiom == DeviceIdiom.Phone ? 96 : 144),
                GalleryImageHeight = (DeviceInfo.Idiom == DeviceIdiom.Phone ? 72 : 108),
                GalleryTextHeight = 45,
                GalleryImage = app.Image,
                GalleryText = app.LocalizationKey.Localize(),
                AutomationId = app.AutomationId,
                AppTypeId = app.AppTypeId,
                AddedSpacing = 8,
                SelectionImageIsVisible = Common.GetSelectedAppPresets().Any(a => a.AppTypeId == app.AppTypeId)  // Check which apps are already selected
            };

            LabelGallery.Children.Add(g);
        }

        private void UpdateListAndImages(LabelGalleryItem sender)
        {
            // Works on a copy, then assigns the whole list back. For example, with [A, B] stored,
            // tapping B stores [A] and hides its mark. Tapping C then stores [A, C] and shows it.
            var selected = AppSettings.HomepageCustomGalleryItemNames.ToList();

            if (selected.Contains(sender.AppTypeId))      // remove tapped app
            {
                selected.Remove(sender.AppTypeId);
                sender.SelectionImageIsVisible = false;
            }
            else                                          // add tapped app
            {
                selected.Add(sender.AppTypeId);
                sender.SelectionImageIsVisible = true;
            }

            // Assigning a new list object stores the toggled selection through the setter.
            AppSettings.HomepageCustomGalleryItemNames = selected;
        }
    }
}
