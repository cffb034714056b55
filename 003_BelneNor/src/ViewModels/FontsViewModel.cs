/*
 * Builds two bindable lists for font settings. One lists the installed fonts from the font
 * mapper's cache, with one item preselected. The other lists the mapper's current font
 * substitutions. The installed list is built in the constructor and rebuilt only when
 * UpdateInstalledFonts gets refresh true, while the substitution list is rebuilt on every read of
 * FontMappings. A selected installed item is resolved back to a cached font file, and
 * UpdateFontMappings writes a chosen replacement into the mapper.
 */
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using Microsoft.Maui.Devices;
using PE.Fonts;
using FontFile = PE.Fonts.FontFile;
using PE.UDF.Extension_Methods;
using CymeNia.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneNor.ViewModels
{
    public class FontsViewModel : ViewModel
    {
        /// <summary>
        /// On iOS, substitution entries whose title equals this name, ignoring case, are left out
        /// of FontMappings.
        /// </summary>
        private const string FontNameToHideInIOS = "Arial Unicode MS";
        private string _missingFontName;
        private ObservableCollectionEx<BaseSettingItemModel> _itemsSource;
        private ObservableCollectionEx<BaseSettingItemModel> _fontMappings;

        /// <summary>
        /// Shared point sizes for a size picker, ascending from 4 to 150 with widening gaps.
        /// </summary>
        private static readonly List<double> _fontSizeCollection = new()
        {
            4, 5, 6, 7, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 32, 36, 40, 48, 60, 72, 84, 96, 100, 110, 120, 130, 140, 150
        };
        public static List<double> FontSizePickerList
        {
            get { return _fontSizeCollection; }
        }

        public string SubstituteFontTitle => StringExtensions.Localize("SubstituteFontTitle");
        public string MissingFontTitle => StringExtensions.Localize("MissingFontTitle");

        public string MissingFontName
        {
            // Setting "X" and reading back gives "X " followed by the localized not-installed
            // text.
            get => $"{_missingFontName} {StringExtensions.Localize("NotInstalled")}";
            set => _missingFontName = value;
        }

        public string ChooseReplacementTitle => StringExtensions.Localize("ChooseReplacementTitle");
        public string SubstituteText => StringExtensions.Localize("SubstituteText");
        public string DefaultFontFamily { get; set; }

        public FontsViewModel(string defaultFontFamily = null)
        {
            DefaultFontFamily = defaultFontFamily;
            // Builds the installed list at once, so GetSelectedMappedFont has items to search.
            UpdateInstalledFonts(true);
        }

        public override ObservableCollectionEx<BaseSettingItemModel> ItemsSource => _itemsSource;
        public ObservableCollectionEx<BaseSettingItemModel> FontMappings => GetFontMappings();

        public FontFile GetSelectedMappedFont()
        {
            // Returns null when nothing is selected; a selected item with no matching cached file
            // falls back to the app's default font.
            if (_itemsSource.FirstOrDefault(t => t.IsSelected) is not FontListItem selected)
                return null;

            return GetCachedFontFile(selected) ?? AppSettings.DefaultFontSetting;
        }

        public FontFile GetCachedFontFile(FontListItem item)
        {
            // The first cached file whose full name equals the item title, or whose family equals
            // the item family, wins; both tests ignore case.
            return FontMapper.FontCache.FirstOrDefault(t =>
                String.Equals(t.FullFontName, item.Title, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(t.FontFamily, item.FontFamily, StringComparison.OrdinalIgnoreCase));
        }

        public void UpdateFontMappings(FontListItem cachedFont, FontListItem mappedFont)
        {
            var existingFont = GetCachedFontFile(cachedFont);
            // The map key is found by the same two tests; if either lookup finds nothing, the call
            // changes nothing.
            var mappedFont1 = FontMapper.FontMap.Keys.FirstOrDefault(t =>
                String.Equals(t.FullFontName, mappedFont.Title, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(t.FontFamily, mappedFont.FontFamily, StringComparison.OrdinalIgnoreCase));

            if (existingFont is null || mappedFont1 is null)
                return;
            
            // The mapped font's key is given the cached font chosen from the installed list.
            FontMapper.AddOrReplaceFontMapping(mappedFont1, existingFont, true);
        }

        public void UpdateInstalledFonts(bool refresh = false)
        {
            // Without refresh the existing list is kept and only the change notice is raised.
            if (refresh)
            {
                var fontCache = FontMapper.FontCache.OrderBy(n => n.FullFontName).ToList();
                IEnumerable<FontListItem> fonts = fontCache.Select(t => new FontListItem()
                        {
                            Index = fontCache.IndexOf(t),
                            FontAttributes = t.ToFontAttributes(),
                            FontFamily = t.FontFamily,
                            FontName = t.Path,
                            LeftImageSource = "ic_check_black_24dp.png",
                            Title = t.FontFamily
                        });
                // Keeps one item per family title, the one whose full name sorts first, so a
                // family with Regular and Bold styles appears once.
                fonts = fonts.GroupBy(g => g.Title).Select(s => s.FirstOrDefault());
                _itemsSource = new ObservableCollectionEx<BaseSettingItemModel>();
                _itemsSource.AddRange(fonts);
                
                BaseSettingItemModel selectedItem;
                if (DefaultFontFamily is null)
                {
                    // The list titles hold font family names on every platform, so the default is
                    // matched by family.
                    var titleToMatch = AppSettings.DefaultFontSetting.FontFamily;
                    
                    // If no title matches, nothing is selected and GetSelectedMappedFont returns
                    // null.
                    selectedItem = ItemsSource.FirstOrDefault(t => titleToMatch == t.Title);
                }
                else
                {
                    // An explicit default is compared with each item's FontFamily,
                    // case-sensitively.
                    selectedItem = ItemsSource.FirstOrDefault(t => DefaultFontFamily == ((FontListItem)t).FontFamily);
                }

                if (selectedItem != null)
                {
                    selectedItem.IsSelected = true;
                }
            }

            OnPropertyChanged("ItemsSource");
        }

        private ObservableCollectionEx<BaseSettingItemModel> GetFontMappings()
        {
            // Every read of FontMappings builds a new collection from the map's current state.
            UpdateFontMappings();
            return _fontMappings;
        }
        
        private void UpdateFontMappings()
        {
            var fontCache = FontMapper.FontMap.Keys.OrderBy(n => n.FullFontName).ToList();
            var fonts = fontCache.Select(t => new FontListItem()
            {
                Index = fontCache.IndexOf(t),
                Title = t.FullFontName,
                IsSelected = AppSettings.SavedFontName == t.FullFontName,
                FontAttributes = t.ToFontAttributes(),
                FontFamily = t.FontFamily,
                FontName = t.Path,
                SubstitutedFontName = FontMapper.FontMap[t].FullFontName
            });

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                fonts = fonts.Where(t => !t.Title.Equals(FontNameToHideInIOS, StringComparison.OrdinalIgnoreCase));
            }

            // Titles are full names, so this keeps the key order after the iOS filter.
            fonts = fonts?.OrderBy(arg => arg.Title);
            _fontMappings = new ObservableCollectionEx<BaseSettingItemModel>();
            _fontMappings.AddRange(fonts);
            
            OnPropertyChanged("FontMappings");
        }
    }
}
