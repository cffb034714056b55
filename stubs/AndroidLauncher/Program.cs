// Plays Android's part (a stand-in for the Android host, beside stubs/Android): it starts the app of 004 as a phone
// does (the [Application] class, OnCreate, then the MainLauncher activity with a MAIN/LAUNCHER intent and its
// OnCreate, OnStart, OnResume), lays the window's page out at a phone's size in portrait and prints what is on
// screen. Commands come from standard input, one a line; the screen is printed after each. All MAUI work runs on
// the main looper, as on a phone.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace AndroidLauncher;

static class Program
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Fixed heights in dp; on a phone the status bar's height depends on the device and the action
    /// bar's on the theme.
    /// </summary>
    const double StatusBar = 24, ActionBar = 56;

    sealed record ItemTarget(Element List, int Index, object Item, Element View);

    /// <summary>An alert, action sheet or prompt the app has open (a dialog on the phone), with its buttons' answers.</summary>
    sealed record Dialog(string Title, string Message, (string Text, object Answer)[] Buttons, TaskCompletionSource<object> Result, Entry Input = null);

    sealed record DialogButton(Dialog Dialog, object Answer);

    static readonly List<Dialog> s_dialogs = new();

    static readonly ConditionalWeakTable<ItemsView, List<(DataTemplate Template, View View)>> s_itemViews = new();
    static readonly List<object> s_targets = new();
    static Android.OS.Handler s_main;
    static Android.App.Activity s_activity;
    static IMauiContext s_context;
    static double s_width, s_height;
    static string s_startDirectory;

    static void Main()
    {
        // A phone's processor (ARM64) has 128-bit vectors, so Vector<double> holds two values, as the label editor's
        // resize handles count on; and the Android layout of the app's handlers (AndroidLayout) must stay in the
        // methods it patches, which a tiered re-JIT would drop. The runtime takes both from the environment, at its start.
        if (Environment.GetEnvironmentVariable("DOTNET_MaxVectorTBitWidth") != "128" || Environment.GetEnvironmentVariable("DOTNET_TieredCompilation") != "0")
        {
            var commandLine = File.ReadAllText("/proc/self/cmdline").Split('\0', StringSplitOptions.RemoveEmptyEntries);
            var phone = new System.Diagnostics.ProcessStartInfo(Environment.ProcessPath!)
            {
                Environment = { ["DOTNET_MaxVectorTBitWidth"] = "128", ["DOTNET_TieredCompilation"] = "0" },
            };
            foreach (var argument in commandLine.Skip(1))
                phone.ArgumentList.Add(argument);
            using var process = System.Diagnostics.Process.Start(phone)!;
            process.WaitForExit();
            Environment.Exit(process.ExitCode);
        }
        AndroidLayout.Apply();
        s_startDirectory = Environment.CurrentDirectory;
        Environment.CurrentDirectory = "/"; // an Android app's process runs in the root folder; the commands' paths stay relative to where the launcher started
        // The Bluetooth LE printers that the README's setting BELNENOR_BLE_PRINTERS puts in range of the phone.
        BlePrinterStandIn.StandInBlePrinter.AddFromSettings();
        Android.OS.Looper.PrepareMainLooper();
        s_main = new Android.OS.Handler(Android.OS.Looper.MainLooper);
        SynchronizationContext.SetSynchronizationContext(new LooperContext(s_main));
        new Thread(ReadCommands) { Name = "stdin" }.Start();
        Android.OS.Looper.Loop();
    }

    static void ReadCommands()
    {
        var density = Android.StandIn.AndroidHost.ScreenDensity;
        s_width = Android.StandIn.AndroidHost.ScreenWidthPixels / density;
        s_height = Android.StandIn.AndroidHost.ScreenHeightPixels / density - StatusBar;
        if (!OnMain(Launch))
            Environment.Exit(1);
        Settle();
        OnMain(Show);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            Console.WriteLine($"> {line.Trim()}");
            if (words[0] == "quit")
                break;
            if (words[0] == "wait")
                Thread.Sleep(words.Length > 1 ? int.Parse(words[1]) : 1000);
            else if (words[0] != "show")
                OnMain(() => Command(words));
            Settle();
            if (s_activity.IsFinishing)
            {
                Console.WriteLine("(the activity finished)");
                OnMain(() => { Call("OnPause"); Call("OnStop"); Call("OnDestroy"); });
                Environment.Exit(0);
            }
            OnMain(Show);
        }
        OnMain(() => { Call("OnPause"); Call("OnStop"); });
        Environment.Exit(0);
    }

    /// <summary>Creates the app's Application and launcher activity as Android does from the manifest.</summary>
    static void Launch()
    {
        var types = Assembly.Load("BelneNor.Full").GetTypes();
        var appType = types.FirstOrDefault(t => t.IsDefined(typeof(Android.App.ApplicationAttribute)) && typeof(Android.App.Application).IsAssignableFrom(t))
            ?? throw new InvalidOperationException("BelneNor.Full has no [Application] class.");
        var activityType = types.FirstOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true)
            ?? throw new InvalidOperationException("BelneNor.Full has no [Activity(MainLauncher = true)] class.");
        var app = (Android.App.Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
        app.OnCreate();
        s_activity = (Android.App.Activity)Activator.CreateInstance(activityType);
        s_activity.Intent = new Android.Content.Intent(Android.Content.Intent.ActionMain).AddCategory(Android.Content.Intent.CategoryLauncher);
        // Only these three run; Android also calls OnPostCreate after OnStart and OnPostResume
        // after OnResume.
        Call("OnCreate", (Android.OS.Bundle)null);
        Call("OnStart");
        Call("OnResume");
        s_context = new MauiContext(IPlatformApplication.Current.Services);
        ShowDialogs();
    }

    /// <summary>Shows the window's alerts, action sheets and prompts as dialogs, as MAUI's Android build does.</summary>
    static void ShowDialogs()
    {
        var window = (Window)((MauiAppCompatActivity)s_activity).MauiWindow;
        var manager = typeof(Window).GetProperty("AlertManager", Members)!.GetValue(window);
        var subscriptionType = typeof(Page).Assembly.GetType("Microsoft.Maui.Controls.Platform.DelegateAlertSubscription")!;
        Func<Page, Microsoft.Maui.Controls.Internals.AlertArguments, Task<bool>> alert = async (_, a) => (bool)await Open(a.Title, a.Message,
            a.Cancel == null ? new[] { (a.Accept, (object)true) } : a.Accept == null ? new[] { (a.Cancel, (object)false) } : new[] { (a.Accept, (object)true), (a.Cancel, (object)false) });
        Func<Page, Microsoft.Maui.Controls.Internals.ActionSheetArguments, Task<string>> sheet = async (_, a) => (string)await Open(a.Title, null,
            new[] { a.Destruction }.Concat(a.Buttons).Append(a.Cancel).Where(b => b != null).Select(b => (b, (object)b)).ToArray());
        Func<Page, Microsoft.Maui.Controls.Internals.PromptArguments, Task<string>> prompt = async (_, a) => (string)await Open(a.Title, a.Message,
            new[] { (a.Accept, (object)true), (a.Cancel, (object)null) }, new Entry { Text = a.InitialValue, Placeholder = a.Placeholder });
        var constructor = subscriptionType.GetConstructors(Members)[0];
        var helper = manager.GetType().GetNestedType("AlertRequestHelper", Members)!;
        var fallback = System.Linq.Expressions.Expression.Lambda(constructor.GetParameters()[3].ParameterType, System.Linq.Expressions.Expression.New(helper)).Compile();
        var subscription = constructor.Invoke(new object[] { alert, sheet, prompt, fallback });
        var field = manager.GetType().GetField("_subscription", Members)!;
        field.SetValue(manager, subscription);
        // The window drops its dialogs when its page changes (the permissions page giving way to the app's pages) and
        // takes them up again once the new page has a handler; here the dialogs are taken up again after the change.
        window.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Window.Page))
                s_main.Post(() => field.SetValue(manager, subscription));
        };
    }

    static Task<object> Open(string title, string message, (string, object)[] buttons, Entry input = null)
    {
        var dialog = new Dialog(title, message, buttons, new TaskCompletionSource<object>(), input);
        s_dialogs.Add(dialog);
        return dialog.Result.Task;
    }

    static void Command(string[] words)
    {
        object Target() => int.TryParse(words.ElementAtOrDefault(1), out var n) && n >= 1 && n <= s_targets.Count ? s_targets[n - 1]
            : throw new ArgumentException($"no [{words.ElementAtOrDefault(1)}] on the screen");
        if (words[0] is "tap" or "type" or "pick" or "toggle" && Target() is VisualElement { IsEnabled: false })
            throw new InvalidOperationException("it is disabled");
        switch (words[0])
        {
            case "tap" when Target() is DialogButton button:
                s_dialogs.Remove(button.Dialog);
                button.Dialog.Result.SetResult(button.Dialog.Input != null && button.Answer is true ? button.Dialog.Input.Text ?? "" : button.Answer);
                break;
            case "back" when s_dialogs.Count > 0:
                var open = s_dialogs[^1];
                s_dialogs.Remove(open);
                open.Result.SetResult(open.Input != null ? null : open.Buttons.Length == 1 ? open.Buttons[0].Answer : open.Buttons.Select(b => b.Answer).FirstOrDefault(a => a is false or null));
                break;
            case "tap":
                Tap(Target());
                break;
            case "type" when Target() is InputView input:
                ((IView)input).IsFocused = true;
                // The whole text is set at once, so a text-changed handler runs once; typing on a
                // phone changes the text key by key.
                input.Text = words.ElementAtOrDefault(2) ?? "";
                if (input is Entry entry)
                    entry.SendCompleted();
                else if (input is Editor editor)
                    editor.SendCompleted();
                else if (input is SearchBar search)
                    ((ISearchBarController)search).OnSearchButtonPressed();
                ((IView)input).IsFocused = false;
                break;
            case "pick" when Target() is Picker picker:
                var choice = words.ElementAtOrDefault(2) ?? "";
                picker.SelectedIndex = int.TryParse(choice, out var index) ? index
                    : picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase)));
                break;
            case "toggle" when Target() is Switch or CheckBox:
                Tap(Target());
                break;
            case "back" when Chain().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented) is { } drawer:
                drawer.IsPresented = false; // an open drawer takes the back button first, as on Android
                break;
            case "back":
                s_activity.OnBackPressed();
                break;
            case "intent" when words.Length > 2 && words[1] is "view" or "send":
                Deliver(words[1], words[2]);
                break;
            case "drag" when Target() is View dragged && words.ElementAtOrDefault(2)?.Split(' ') is [var dx, var dy]:
                foreach (var pan in dragged.GestureRecognizers.OfType<PanGestureRecognizer>().Cast<IPanGestureController>().ToList())
                {
                    // Two pan updates, halfway and then the whole distance; a finger on a phone
                    // sends many moves.
                    pan.SendPanStarted(dragged, 1);
                    pan.SendPan(dragged, double.Parse(dx) / 2, double.Parse(dy) / 2, 1);
                    pan.SendPan(dragged, double.Parse(dx), double.Parse(dy), 1);
                    pan.SendPanCompleted(dragged, 1);
                }
                break;
            case "png" when words.Length > 2:
                Png((VisualElement)Target(), words[2]);
                break;
            default:
                throw new ArgumentException($"can't do \"{string.Join(' ', words)}\"; commands: tap N, type N text, pick N index-or-text, toggle N, drag N dx dy, back, intent view|send PATH [mime], wait [ms], show, png N path, quit");
        }
    }

    static void Tap(object target)
    {
        switch (target)
        {
            case Button or ImageButton:
                var button = (IButtonController)target;
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                break;
            case Switch toggle:
                toggle.IsToggled = !toggle.IsToggled;
                break;
            case CheckBox check:
                check.IsChecked = !check.IsChecked;
                break;
            case RadioButton radio:
                radio.IsChecked = true; // a finger checks it; its group unchecks the others
                break;
            case ToolbarItem item:
                ((IMenuItemController)item).Activate();
                break;
            case FlyoutPage flyout:
                flyout.IsPresented = true;
                break;
            case ItemTarget { List: ListView list } item:
                list.NotifyRowTapped(item.Index, (Cell)item.View);
                break;
            case ItemTarget item:
                if (item.List is SelectableItemsView { SelectionMode: SelectionMode.Multiple } multiple)
                {
                    if (!multiple.SelectedItems.Remove(item.Item))
                        multiple.SelectedItems.Add(item.Item);
                }
                else if (item.List is SelectableItemsView { SelectionMode: SelectionMode.Single } single)
                    single.SelectedItem = item.Item;
                Tap(item.View);
                break;
            case View view when !view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && view.Handler?.PlatformView is Android.Views.View:
                Touch(view);
                break;
            case View view:
                // Each tap recognizer fires on this one tap, even one that asks for more taps,
                // which a phone would need.
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", Members)!.Invoke(tap, new object[] { view, null });
                break;
        }
    }

    /// <summary>
    /// A finger down and up on the middle of a view drawn by the app's Android handlers: the touch goes to the first
    /// native view from there up that takes touches (a label editor's shape lets it through to its label), at the
    /// point where it lands in that view.
    /// </summary>
    static void Touch(View view)
    {
        var density = Android.StandIn.AndroidHost.ScreenDensity;
        double x = view.Width / 2, y = view.Height / 2;
        for (Element e = view; e is VisualElement visual; e = e.Parent)
        {
            // With offsets of zero, the raw position equals the point in this view, where on
            // Android it is the point on the screen.
            if (visual.Handler?.PlatformView is Android.Views.View native
                && native.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(Android.Views.MotionEventActions.Down, 0, 0, ((float)(x * density), (float)(y * density)))))
            {
                native.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(Android.Views.MotionEventActions.Up, 0, 0, ((float)(x * density), (float)(y * density))));
                return;
            }
            // The views' scale and rotation are left out of the point; Android maps a touch
            // through each view's full transform.
            x += visual.X + visual.TranslationX;
            y += visual.Y + visual.TranslationY;
        }
    }

    /// <summary>Hands the running (single-task) activity a file as another app would: pause, new intent, resume.</summary>
    static void Deliver(string action, string args)
    {
        var parts = args.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var path = Path.GetFullPath(parts[0], s_startDirectory);
        if (!File.Exists(path))
            throw new FileNotFoundException(path);
        var uri = Android.Net.Uri.Parse("content://launcher.files" + new Uri(path).AbsolutePath);
        var mime = parts.ElementAtOrDefault(1) ?? s_activity.ContentResolver.GetType(uri);
        var intent = action == "view"
            ? new Android.Content.Intent(Android.Content.Intent.ActionView).SetDataAndType(uri, mime)
            : new Android.Content.Intent(Android.Content.Intent.ActionSend).SetType(mime).PutExtra(Android.Content.Intent.ExtraStream, uri);
        Call("OnPause");
        Call("OnNewIntent", intent);
        Call("OnResume");
    }

    /// <summary>Writes what the view draws (an SKCanvasView, or the Android view of the app's own handler) to a PNG file.</summary>
    static void Png(VisualElement view, string path)
    {
        var density = Android.StandIn.AndroidHost.ScreenDensity;
        int width = (int)Math.Round(view.Width * density), height = (int)Math.Round(view.Height * density);
        if (width <= 0 || height <= 0)
            throw new InvalidOperationException("the view has no size");
        using var file = File.Create(Path.GetFullPath(path, s_startDirectory));
        if (view is SKCanvasView canvas)
        {
            var info = new SKImageInfo(width, height);
            using var surface = SKSurface.Create(info);
            typeof(SKCanvasView).GetMethod("OnPaintSurface", Members)!.Invoke(canvas, new object[] { new SKPaintSurfaceEventArgs(surface, info) });
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            data.SaveTo(file);
        }
        else if (view.Handler?.PlatformView is Android.Views.View)
        {
            // the native views of the view and of the views in it, each drawn where (and as scaled as) it is on screen
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888);
            using (var target = new Android.Graphics.Canvas(bitmap))
                foreach (var shown in Descendants(view).Where(v => v.IsVisible && v.Width > 0 && v.Height > 0 && v.Handler?.PlatformView is Android.Views.View))
                {
                    var native = (Android.Views.View)shown.Handler.PlatformView;
                    native.Layout(native.Left, native.Top, native.Left + (int)Math.Round(shown.Width * density), native.Top + (int)Math.Round(shown.Height * density));
                    native.Invalidate();
                    if (native.LastDrawing != null)
                        target.DrawBitmap(native.LastDrawing, null, Place(shown, view, density), null);
                }
            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, file);
        }
        else
            throw new InvalidOperationException("the view does not draw");
        Console.WriteLine($"wrote {path} ({width}x{height} px)");
    }

    static IEnumerable<VisualElement> Descendants(VisualElement view)
        => new[] { view }.Concat(((IVisualTreeElement)view).GetVisualChildren().OfType<VisualElement>().Where(c => c.IsVisible).SelectMany(Descendants));

    /// <summary>Where a view inside <paramref name="root"/> shows, in pixels: its frame through each view's translation and scale up to the root.</summary>
    static Android.Graphics.RectF Place(VisualElement view, VisualElement root, float density)
    {
        double x = 0, y = 0, width = view.Width, height = view.Height;
        for (var e = view; e != null && e != root; e = e.Parent as VisualElement)
        {
            double anchorX = e.AnchorX * e.Width, anchorY = e.AnchorY * e.Height;
            x = anchorX + (x - anchorX) * e.Scale + e.X + e.TranslationX;
            y = anchorY + (y - anchorY) * e.Scale + e.Y + e.TranslationY;
            width *= e.Scale;
            height *= e.Scale;
        }
        return new Android.Graphics.RectF((float)(x * density), (float)(y * density), (float)((x + width) * density), (float)((y + height) * density));
    }

    /// <summary>The pages from the window's top modal (or its page) down to the page on screen.</summary>
    static List<Page> Chain()
    {
        var window = (Window)((MauiAppCompatActivity)s_activity).MauiWindow;
        var chain = new List<Page>();
        for (var p = window?.Navigation.ModalStack.LastOrDefault() ?? window?.Page; p != null;
             p = p switch { FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail, NavigationPage n => n.CurrentPage, TabbedPage t => t.CurrentPage, Shell s => s.CurrentPage, _ => null })
            chain.Add(p);
        return chain;
    }

    static void Show()
    {
        var chain = Chain();
        s_targets.Clear();
        if (s_dialogs.Count > 0)
        {
            var dialog = s_dialogs[^1];
            var text = new StringBuilder($"--- dialog over {chain.LastOrDefault()?.GetType().FullName} \"{dialog.Title}\"\n");
            if (!string.IsNullOrEmpty(dialog.Message))
                text.AppendLine($"  \"{dialog.Message}\"");
            if (dialog.Input != null)
                text.AppendLine($"  [{Add(dialog.Input)}] Entry \"{dialog.Input.Text}\"" + (string.IsNullOrEmpty(dialog.Input.Placeholder) ? "" : $" placeholder \"{dialog.Input.Placeholder}\""));
            foreach (var (label, answer) in dialog.Buttons)
                text.AppendLine($"  [{Add(new DialogButton(dialog, answer))}] Button \"{label}\"");
            Console.Write(text);
            return;
        }
        if (chain.Count == 0)
        {
            Console.WriteLine("--- (no page)");
            return;
        }
        var page = chain[^1];
        var top = chain.OfType<NavigationPage>().Any() && NavigationPage.GetHasNavigationBar(page) ? ActionBar : 0;
        var pageSize = new Size(s_width, s_height - top);
        Attach(page);
        ((IView)page).Arrange(new Rect(new Point(0, top), pageSize));
        if (page is ICrossPlatformLayout layout)
        {
            layout.CrossPlatformMeasure(pageSize.Width, pageSize.Height);
            layout.CrossPlatformArrange(new Rect(Point.Zero, pageSize));
        }

        var screen = new StringBuilder();
        var popup = page is ContentPage { Content: CommunityToolkit.Maui.Views.Popup held } ? $" holding popup {held.GetType().FullName}" : "";
        screen.AppendLine($"--- {page.GetType().FullName} \"{page.Title}\"{popup} ({s_width:0}x{s_height:0} dp)");
        if (top > 0 && chain.OfType<FlyoutPage>().LastOrDefault() is { IsPresented: false } flyout && page.Navigation.NavigationStack.Count <= 1)
            screen.AppendLine($"  [{Add(flyout)}] toolbar menu");
        foreach (var item in top > 0 ? chain.SelectMany(p => p.ToolbarItems) : [])
            screen.AppendLine($"  [{Add(item)}] toolbar \"{item.Text}\"" + (item.IconImageSource != null ? " " + Source(item.IconImageSource) : ""));
        List(page, screen, 1, true, Point.Zero, pageSize);
        Console.Write(screen);
    }

    /// <summary>Lists the visible views under <paramref name="element"/> in tree order, numbering those that can be acted on.</summary>
    static void List(Element element, StringBuilder screen, int depth, bool clip, Point origin, Size page)
    {
        if (element is VisualElement visual)
        {
            if (!visual.IsVisible)
                return;
            if (element is View)
            {
                origin = new Point(origin.X + visual.X + visual.TranslationX, origin.Y + visual.Y + visual.TranslationY);
                if (clip && visual.Width >= 0 && (origin.X > page.Width || origin.Y > page.Height || origin.X + visual.Width < 0 || origin.Y + visual.Height < 0))
                    return;
            }
            if (Describe(visual) is { } line)
            {
                screen.Append(' ', 2 * depth).AppendLine(line);
                depth++;
            }
        }
        if (element is ItemsView or ListView)
        {
            foreach (var item in Items(element))
            {
                screen.Append(' ', 2 * depth).AppendLine($"[{Add(item)}] item {item.Index}" + (item.View is TextCell cell ? $" \"{cell.Text}\" \"{cell.Detail}\"" : ""));
                if (item.View is ViewCell { View: { } cellView })
                    List(cellView, screen, depth + 1, false, origin, page);
                else if (item.View is View view)
                    List(view, screen, depth + 1, false, origin, page);
            }
            return;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            List(child, screen, depth, clip && element is not ScrollView, origin, page);
    }

    static string Describe(VisualElement view)
    {
        string text = view switch
        {
            Label label => $"\"{(label.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : label.Text)}\"",
            Button button => $"\"{button.Text}\"" + (button.ImageSource != null ? " " + Source(button.ImageSource) : ""),
            InputView input => $"\"{input.Text}\"" + (string.IsNullOrEmpty(input.Placeholder) ? "" : $" placeholder \"{input.Placeholder}\""),
            Picker picker => $"\"{picker.Title}\": \"{(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}\" of "
                             + (picker.Items.Count <= 12 ? string.Join(" | ", picker.Items) : $"{picker.Items.Count} choices"),
            Switch toggle => toggle.IsToggled ? "on" : "off",
            CheckBox check => check.IsChecked ? "checked" : "unchecked",
            RadioButton radio => (radio.Content is View ? "" : $"\"{radio.Content}\" ") + (radio.IsChecked ? "checked" : "unchecked"),
            Image image => Source(image.Source),
            ImageButton imageButton => Source(imageButton.Source),
            ItemsView or ListView => $"{Items(view).Count} items",
            SKCanvasView => $"{view.Width:0}x{view.Height:0} (png)",
            _ when view.Handler?.PlatformView is Android.Views.View => $"drawn {view.Width:0}x{view.Height:0} (png)",
            _ => null,
        };
        var acts = view is Button or ImageButton or InputView or Picker or Switch or CheckBox or RadioButton or SKCanvasView || view.Handler?.PlatformView is Android.Views.View
                   || (view as View)?.GestureRecognizers.Any(g => g is TapGestureRecognizer or PanGestureRecognizer) == true;
        if (text == null && !acts)
            return null;
        return (acts ? $"[{Add(view)}] " : "") + view.GetType().Name + (text != null ? " " + text : "") + (view.IsEnabled ? "" : " (disabled)");
    }

    static string Source(ImageSource source) => source switch
    {
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        FontImageSource font => $"glyph {font.Glyph}",
        null => "(none)",
        _ => source.GetType().Name,
    };

    /// <summary>The items of a list as the phone shows them: each from its DataTemplate, bound to its item.</summary>
    static List<ItemTarget> Items(Element list)
    {
        var result = new List<ItemTarget>();
        if (list is ListView listView)
        {
            for (var i = 0; i < listView.TemplatedItems.Count; i++)
            {
                var cell = listView.TemplatedItems[i];
                result.Add(new ItemTarget(list, i, cell.BindingContext, cell));
                if (cell is ViewCell { View: { } view })
                    Place(view, listView.Width);
            }
            return result;
        }
        var itemsView = (ItemsView)list;
        IEnumerable source = itemsView.ItemsSource ?? Array.Empty<object>();
        if (itemsView is GroupableItemsView { IsGrouped: true })
            source = source.Cast<object>().SelectMany(g => (g as IEnumerable)?.Cast<object>() ?? new[] { g });
        var views = s_itemViews.GetOrCreateValue(itemsView);
        var index = 0;
        // Every item gets a view that is measured and bound at once; on a phone the list makes
        // views only for the rows on screen and reuses them.
        foreach (var item in source)
        {
            var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
            if (index == views.Count || views[index].Template != template)
            {
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                if (index < views.Count)
                    itemsView.RemoveLogicalChild(views[index].View);
                itemsView.AddLogicalChild(view);
                if (index == views.Count)
                    views.Add((template, view));
                else
                    views[index] = (template, view);
            }
            views[index].View.BindingContext = item;
            Place(views[index].View, itemsView.Width);
            result.Add(new ItemTarget(list, index, item, views[index].View));
            index++;
        }
        return result;
    }

    static void Place(View view, double width)
    {
        Attach(view);
        width = width > 0 ? width : s_width;
        var size = ((IView)view).Measure(width, double.PositiveInfinity);
        ((IView)view).Arrange(new Rect(0, 0, width, size.Height));
    }

    /// <summary>Gives each page and view a handler as it comes on screen: the app's own where it registered one, else a
    /// headless one (a page with a handler is platform-enabled, so its alerts show as on a phone).</summary>
    static void Attach(Element element)
    {
        if (element is VisualElement { Handler: null } view and (View or Page))
        {
            IViewHandler handler = null;
            try
            {
                var handlers = s_context.Services.GetRequiredService<IMauiHandlersFactory>();
                // A renderer (a native view) is made with the Android context, as MAUI's Android build makes it
                handler = handlers.GetHandlerType(view.GetType())?.GetConstructor(new[] { typeof(Android.Content.Context) }) is { } renderer
                    ? (IViewHandler)renderer.Invoke(new object[] { Android.App.Application.Context })
                    : handlers.GetHandler(view.GetType()) as IViewHandler;
            }
            catch (Exception)
            {
            }
            // MAUI's own handlers are swapped for headless ones, so those views have no native
            // view here, unlike on Android.
            if (handler == null || handler.GetType().Assembly.GetName().Name!.StartsWith("Microsoft.Maui"))
                handler = new HeadlessHandler();
            handler.SetMauiContext(s_context);
            view.Handler = handler;
        }
        if (element is not ItemsView and not ListView)
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
                Attach(child);
    }

    static int Add(object target)
    {
        s_targets.Add(target);
        return s_targets.Count;
    }

    /// <summary>Calls one of the activity's lifecycle methods, as Android does.</summary>
    static void Call(string name, params object[] args)
        => s_activity.GetType().GetMethod(name, Members, args.Select(a => a?.GetType() ?? typeof(Android.OS.Bundle)).ToArray())!.Invoke(s_activity, args);

    /// <summary>Runs the action on the main looper and waits for it; prints what it threw.</summary>
    static bool OnMain(Action action)
    {
        Exception error = null;
        using var done = new ManualResetEventSlim();
        s_main.Post(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The exception is printed and the commands go on; on a phone, one left uncaught
                // on the main thread ends the app.
                error = e is TargetInvocationException { InnerException: { } inner } ? inner : e;
            }
            done.Set();
        });
        done.Wait();
        if (error != null)
            Console.WriteLine($"error: {error.GetType().Name}: {error.Message}");
        return error == null;
    }

    /// <summary>Lets the work the command set off on the main looper run (awaits resumed there, posted callbacks).</summary>
    static void Settle()
    {
        for (var i = 0; i < 5; i++)
        {
            OnMain(() => { });
            Thread.Sleep(20);
        }
    }

    /// <summary>The main thread's synchronization context on Android: awaits resume on the main looper.</summary>
    sealed class LooperContext(Android.OS.Handler handler) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object state) => handler.Post(() => callback(state));

        public override SynchronizationContext CreateCopy() => this;
    }
}
