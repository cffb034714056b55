/*
 * Code-behind for a partial view that loads its XAML, then picks the embedded SVG image for its
 * drawable control from the given printer's driver name.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

using BelneNor.Controls;
using BelneNor.Data;

namespace BelneNor.PartialViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonAEPPWifiSetupPageTwo_ConfigPrinterView : BaseSVGDrawableView
    {
        public NonAEPPWifiSetupPageTwo_ConfigPrinterView(ExpressLabelsPrinterData printerData)
        {
            InitializeComponent();

            switch (printerData.PrinterData.DriverName)
            {
                case "BMP61":
                    SVGDrawableControl.SVGDrawable = "SVG.UI.discovery_bmp61_radio.svg";
                    break;
                case "BMP51(53)":
                    SVGDrawableControl.SVGDrawable = "SVG.UI.discovery_bmp51_radio.svg";
                    break;
                default:
                    // Any other driver name, null included, makes construction fail, so callers
                    // may pass only these two printers.
                    throw new NotImplementedException();
            }
        }
    }
}
