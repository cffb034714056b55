/*
 * Content view that binds a label-error view model, then schedules a single re-measure a quarter
 * second after construction.
 */
using BelneNor.ViewModels;

namespace BelneNor.PartialViews
{
    public partial class MultiActionView : ContentView
    {
        public MultiActionView()
        {
            InitializeComponent();
        }
        public MultiActionView(LabelErrorHandlerViewModel viewModel) : this()
        {
            BindingContext = viewModel;
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                InvalidateMeasure();
                // Returning false stops the timer, so the measure is invalidated only once.
                return false;
            });
        }
    }
}
