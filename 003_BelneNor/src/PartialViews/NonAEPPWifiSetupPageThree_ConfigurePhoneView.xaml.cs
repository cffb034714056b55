/*
 * Code-behind for a partial view whose constructor only loads its compiled XAML; unlike the
 * page-two view, it takes no printer data and sets no drawable in code.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.ViewModels;
using AsyncAwaitBestPractices.MVVM;

namespace BelneNor.PartialViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonAEPPWifiSetupPageThree_ConfigurePhoneView : BaseSVGDrawableView
    {
        public NonAEPPWifiSetupPageThree_ConfigurePhoneView()
        {
            InitializeComponent();
        }
    }
}
