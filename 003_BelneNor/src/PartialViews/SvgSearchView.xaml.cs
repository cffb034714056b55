using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.PlatformDependencies;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Controls.Xaml;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using PE.LabelEditor.Mobile.Tools;
using CymeNia.Logging;
using System.Drawing;
using System.Reflection;
using System.Windows.Input;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SvgSearchView : TitledContentControl
{
    private readonly SemaphoreSlim _syncSemaphore = new (1);
    private CancellationTokenSource _cancellationTokenSource;
    private Task _workerTaskForAddingSvgControls;
    private readonly Action<string, Guid, IShape> _svgTappedDelegate;
    private bool _showColorGraphics;
    
    public SvgSearchView(SvgSearchViewModel svgSearchViewModel, Func<Task> navigateBackCommand, Action<string, Guid, IShape> svgTappedDelegate, bool showColorGraphics)
	{
        ViewModel = svgSearchViewModel;
        ViewModel.SearchCompleted += OnSearchCompleted;

        BackCommand = new AsyncCommand(navigateBackCommand, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping back from the svg search view."));
        _svgTappedDelegate = svgTappedDelegate;
        
        InitializeComponent();

        BindingContext = this;

        Microsoft.Maui.Controls.Application.Current.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

        _showColorGraphics = showColorGraphics;
    }

    public ICommand BackCommand { get; }

    public SvgSearchViewModel ViewModel { get; }

    public override void Cleanup()
    {
        ViewModel.SearchCompleted -= OnSearchCompleted;
        base.Cleanup();
    }

    public void SetFocusToSearch()
    {
        SearchEntry.Focus();
    }

    private async void OnSearchCompleted(object sender, EventArgs e)
    {
        // Waits at most 500 ms for the previous refresh to finish; if it is still busy, this
        // result set is dropped, and the grid keeps showing whatever the earlier run adds.
        if (!await _syncSemaphore.WaitAsync(500))
        {
            return;
        }

        try
        {
            // Stops the previous loop before the layout is cleared, so thumbnails from two
            // searches don't mix in the same grid.
            if (_cancellationTokenSource != null)
            {
                await _cancellationTokenSource.CancelAsync();
            }

            // Only a task in the Running state is awaited, so a worker sitting at an await on the
            // main thread is not waited for and may still add one more thumbnail.
            if (_workerTaskForAddingSvgControls?.Status == TaskStatus.Running)
            {
                await _workerTaskForAddingSvgControls;
            }
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            // The call starts the work right away; only the synchronous part before its first
            // await runs on the calling thread.
            _workerTaskForAddingSvgControls = AddSvgsToLayout(ViewModel.SvgResults, _cancellationTokenSource.Token);

            // Task.Run only wraps the task that already exists, and SafeFireAndForget logs its
            // exceptions, because this async void handler has no caller to report them to.
            Task.Run(() => _workerTaskForAddingSvgControls, _cancellationTokenSource.Token)
                .SafeFireAndForget(ex => ProxyLogger.Instance.Error(ex));
        }
        finally
        {
            _syncSemaphore.Release();
        }
    }

    private async Task AddSvgsToLayout(IEnumerable<string> svgs, CancellationToken cancellationToken)
    {
        // Duplicate names would give duplicate tiles with the same AutomationId.
        var uniqueSvgList = svgs.Distinct().ToList();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Child collections belong to the UI thread, so every layout change is marshalled
            // there.
            SvgWrapLayout.Children.Clear();
        });

        var assembly = GetType().GetTypeInfo().Assembly;

        // We need a temporary label entity to create the svgs
        var tempEntity = new SVGPolyPolyLineTool();

        var controlDotSize = 54.0.ScreenDotsToInches();

        var designSize = new RectangleF { Size = new SizeF { Height = (float)controlDotSize, Width = (float)controlDotSize }, Location = new PointF{X = 0, Y = 0} };

        // The token is checked once per item, so cancelling takes effect only between thumbnails.
        for (var i = 0; i < uniqueSvgList.Count; i++)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            var resourceId = $"{AppConstants.AssemblyName}.SVG.{uniqueSvgList[i]}";

            await using var stream = assembly.GetManifestResourceStream(resourceId);

            var shape = (ShapeBase)tempEntity.CreateSVGForControl(designSize, string.Empty, !_showColorGraphics, stream);

            shape.LabelEntity.Name = resourceId;

            shape.WidthRequest = 68;
            shape.HeightRequest = 68;

            // The shape ignores touch so that taps reach the ContentView, whose Content the tap
            // handler reads back.
            shape.InputTransparent = true;
            var touchTarget = new ContentView {
                WidthRequest = 70,
                HeightRequest = 70,
                Content = shape,
                AutomationId = uniqueSvgList[i]
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Copies the loop index, so each handler captures its own value rather than a shared
            // variable.
            var localClosureIndex = i;
            tapGestureRecognizer.Tapped += (s,_) =>
            {
                if (((ContentView)s)?.Content is not IShape svgShape) return;

                Common.GetInstance<IKeyboardService>().DismissKeyboard();

                // Guid.Empty is passed because a picked graphic has no existing label entity.
                _svgTappedDelegate?.Invoke(uniqueSvgList[localClosureIndex], Guid.Empty, svgShape);
            };
            ((View)touchTarget).GestureRecognizers.Add(tapGestureRecognizer);

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                SvgWrapLayout.Children.Add(touchTarget);
            });
        }
    }
}
