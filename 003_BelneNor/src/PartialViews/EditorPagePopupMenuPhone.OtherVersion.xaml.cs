/*
 * A Border whose child elements come from compiled XAML, built in its constructor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.PartialViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditorPagePopupMenuPhone : Border
    {
        public EditorPagePopupMenuPhone()
        {
            // Loads the paired XAML; without this call the Border stays empty.
            InitializeComponent();
            

        }
    }
}
