/*
 * Wraps a LabelPartInfo as one row of a selectable part list. Name, id, size and custom flag are
 * read straight from the wrapped part, and the size text is fetched once from the parts database
 * and cached. Family flags are worked out on each read from the LabelFamily list. The two setters
 * raise change notifications for the values that are derived from them, so bound views refresh.
 * Text styles are picked from application resources by device idiom.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Media;
using PE.Common.Framework;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneNor.Models
{
    public class PartListItemModel : ViewModel
    {
        private bool _isSelectedPart;
        /// <summary>
        /// Starts as an empty list, so the family flags read false instead of failing before
        /// families are assigned.
        /// </summary>
        private List<LabelFamilyInfo> _labelFamily = new List<LabelFamilyInfo>();
        private string _sizeString;

        private LabelPartInfo _labelPartInfo;

        public bool IsSelectedPart
        {
            get
            {
                return _isSelectedPart;
            }
            set
            {
                SetProperty(ref _isSelectedPart, value);
            }
        }

        /// <summary>
        /// This and the other pass-through properties dereference LabelPartInfo, so they need it to
        /// be set first.
        /// </summary>
        public string PartName => LabelPartInfo.Name;

        public string SizeString
        {
            get
            {
                // Looks the part up by PartName and keeps the result; if the lookup gives null,
                // the field stays null and the lookup runs again on the next read.
                if (_sizeString == null)
                    _sizeString = Common.GetPartsDb().GetLabelPartByName(PartName)?.ToPartDimensionsStringSupplyList();

                return _sizeString;
            }
        }
        public double WidthInInches => LabelPartInfo.LabelPagePrintableWidth;

        public double LengthInInches => LabelPartInfo.LabelPagePrintableLength;

        public List<LabelFamilyInfo> LabelFamily
        {
            get
            {
                return _labelFamily;
            }
            set
            {
                // The family flags are computed from this list, so each one is re-announced after
                // the list is replaced.
                SetProperty(ref _labelFamily, value);
                OnPropertyChanged(nameof(IsContinuous));
                OnPropertyChanged(nameof(IsRecent));
                OnPropertyChanged(nameof(IsLoaded));
                OnPropertyChanged(nameof(IsDieCut));
                OnPropertyChanged(nameof(IsTerminalBlock));
                OnPropertyChanged(nameof(IsSleeve));
                OnPropertyChanged(nameof(IsWrap));
            }
        }

        public bool IsContinuous => LabelFamily.Any(l => l.Id == LabelFamilyInfo.ContinuousPartFamilyId);

        /// <summary>
        /// Both IsRecent and IsLoaded compare against localized text, so their result depends on
        /// the current language.
        /// </summary>
        public bool IsRecent => LabelFamily.Any(family => family.Name == "PartFamily_Recent".Localize());

        public bool IsLoaded => LabelFamily.Any(family => family.Name == "Loaded".Localize());

        public bool IsDieCut => LabelFamily.Any(l => l.Id == LabelFamilyInfo.DieCutPartFamilyId);

        /// <summary>
        /// True for the terminal-block family and also for the continuous family id.
        /// </summary>
        public bool IsTerminalBlock => LabelFamily.Any(l => l.Id == LabelFamilyInfo.TerminalBlockPartFamilyId || l.Id == LabelFamilyInfo.ContinuousPartFamilyId);

        /// <summary>
        /// Matches the part name, ignoring case, against the app-default parts for the cable wrap
        /// sleeve app type, and queries them again on every read.
        /// </summary>
        public bool IsSleeve => AppDefaultsPartsFilter.GetAppDefaultsParts(Models.AppDefaults.AppType.CableWrapSleeve).Any(p => p.Name.Equals(LabelPartInfo.Name, StringComparison.OrdinalIgnoreCase));

        public bool IsWrap => this.LabelPartInfo.IsSelfLamWrapPart();

        public Guid Id => LabelPartInfo.Id;

        public bool IsCustom => LabelPartInfo.IsCustom;

        public LabelPartInfo LabelPartInfo
        {
            get => _labelPartInfo;
            // Only code in the same assembly can set this; assigning the current value returns
            // early with no notifications.
            internal set
            {
                if (_labelPartInfo == value)
                {
                    return;
                }

                _labelPartInfo = value;

                OnPropertyChanged(nameof(LabelPartInfo));
                OnPropertyChanged(nameof(IsCustom));
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(WidthInInches));
                OnPropertyChanged(nameof(LengthInInches));
                OnPropertyChanged(nameof(PartName));
            }
        }

        public Microsoft.Maui.Controls.Style PartNameStyle
        {
            get
            {
                // Phones get the phone style and every other idiom gets the tablet style, both
                // cast from the current application's resource dictionary.
                if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone)
                    return (Microsoft.Maui.Controls.Style)(Microsoft.Maui.Controls.Application.Current.Resources["BlackTextLabelFontSizeStyle"]);

                return (Microsoft.Maui.Controls.Style)(Microsoft.Maui.Controls.Application.Current.Resources["BlackTextLabelFontSizeStyleTablet"]);
            }
        }
        public Microsoft.Maui.Controls.Style PartSizeStyle
        {
            get
            {
                if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone)
                    return (Microsoft.Maui.Controls.Style)(Microsoft.Maui.Controls.Application.Current.Resources["BlackTextLabelFontSizeStyle"]);
                return (Microsoft.Maui.Controls.Style)(Microsoft.Maui.Controls.Application.Current.Resources["BlackTextLabelFontSizeStyleTablet"]);
            }
        }
    }
}
