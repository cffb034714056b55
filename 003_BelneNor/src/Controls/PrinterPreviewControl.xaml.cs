/*
 * Shows one printer as a MAUI grid card that is its own binding context. The constructor marks the
 * card as default when the printer's name matches the stored selected printer. It picks the card's
 * image by driver name and loads a saved friendly name only in the non-realistic mode. Taps and
 * the more-options button are passed to the owner as TappedEvent and MoreOptionsEvent.
 */
#nullable disable
using CommunityToolkit.Mvvm.Input;
using BelneNor.Converters;
using System;
using System.Linq;
using System.Windows.Input;
using PE.PrinterServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SimpleInjector;
using CommunityToolkit.Mvvm.ComponentModel;
using BelneNor.Data;

namespace BelneNor.Controls
{
    public partial class PrinterPreviewControl : Grid
    {
        public event EventHandler TappedEvent;
        private ICommand _tappedCommand;

        /// <summary>
        /// The command is created on first read and then reused, and running it raises TappedEvent
        /// with this control as the sender.
        /// </summary>
        public ICommand TappedCommand =>
            _tappedCommand ?? (_tappedCommand = new Command(() => TappedEvent?.Invoke(this, EventArgs.Empty)));

        private bool _isDefault = false;

        public string ImageSource { get; }

        public bool IsDefault
        {
            get => _isDefault;
            set
            {
                // Setting the same value again raises no PropertyChanged, so bindings refresh only
                // on a real change.
                if (_isDefault != value)
                {
                    _isDefault = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color TextColor
        {
            get
            {
                // The colour is read from the application resources on every access, so both
                // resource keys must be defined there.
                if (!Common.IsELMLite)
                {
                    return (Color)Application.Current.Resources["WhiteTextColor"];
                }
                else
                {
                    return (Color)Application.Current.Resources["ELMLiteBlackTextColor"];
                }
            }
        }


        public bool IsRealisticImage { get; }

        public bool IsPrinterNameHasRealisticImage
        {
            get
            {
                // In Lite mode the flag is inverted: a control built with isRealisticImage true
                // reports false here.
                if (!Common.IsELMLite)
                {
                    return IsRealisticImage;
                }
                else
                {
                    return !IsRealisticImage;
                }
            }
        }


        public bool IsPhotoImage => !IsRealisticImage;

        private string _buttonImage = "ic_more_vert_black_24dp.png";

        public string ButtonImage
        {
            get => _buttonImage;
            set
            {
                if (_buttonImage != value)
                {
                    _buttonImage = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Name => Printer.Name;

        public PrinterInformation Printer { get; private set; }

        public string UserFriendlyName { get; private set; }

        /// <summary>
        /// User friendly printer control
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="isRealisticImage">If true, display printer image. If false, display user friendly name for printer</param>
        public PrinterPreviewControl(PrinterInformation printer, bool isRealisticImage)
        {
            // A missing selected printer compares against null, so the card is not marked default.
            if (printer.Name.Equals(AppSettings.SelectedPrinterInformation?.Name))
            {
                IsDefault = true;
            }
            IsRealisticImage = isRealisticImage;

            // Matching needs an exact driver name, and with no match ImageSource stays null.
            var data = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.FirstOrDefault(pd => pd.PrinterData.DriverName.Equals(printer.DriverName, StringComparison.InvariantCulture));

            if (data != null)
            {
                ImageSource = IsRealisticImage ? data.ImageFile : data.IllustrationFile;
            }

            Printer = printer;

            // A realistic-image card gets no friendly name.
            UserFriendlyName = isRealisticImage ? null : AppSettings.GetPreviousFriendlyPrinterName(printer.InitialPrinterName);

            InitializeComponent();
            // This is set after InitializeComponent, so the XAML bindings resolve against this
            // control's own properties.
            BindingContext = this;
        }

        private void MoreOptions_OnClicked(object sender, EventArgs e)
        {
            MoreOptionsEvent?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler MoreOptionsEvent;
    }
}
