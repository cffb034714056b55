using System.Reflection;
using System.Runtime.CompilerServices;
using BelneNor.Controls;
using CymeNia.Common;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using SimpleInjector;
using Xunit;

namespace BelneNor.Tests.Full;

[Collection("Android host")]
public class XamlViewsTests
{
    /// <summary>
    /// Every XAML view of the app (003, 004, the file browser, the label editor) loads as its InitializeComponent loads it at
    /// run time (MAUI's Runtime inflator in a Debug build), under App's resources on the phone: its preferences, and the
    /// permission service that PermissionsPage reads when its type is first used. The view's own constructor, with its app
    /// logic, does not run; FilePreviewControl's only gives the extension its binding reads an empty start.
    /// </summary>
    [Fact]
    public void EveryXamlView_LoadsUnderApp()
    {
        AppResourcesTests.LoadApp();
        AndroidEssentials.Install();
        DI.Init(new Container());
        DI.Container.Register<BelneNor.PlatformDependencies.IPermissionService, BelneNor.Droid.PlatformDependencies.PermissionService>();
        // A ContentPresenter outside a control template awaits (async void) a templated parent that never comes: not a
        // load failure, and the test does not wait for it.
        SynchronizationContext.SetSynchronizationContext(null);

        var assemblies = new[] { typeof(BelneNor.Full.App), typeof(FilePreviewControl), typeof(CloudFileProvider.UI.Mobile.Views.FileBrowser), typeof(PE.LabelEditor.Mobile.EditorControl) }
            .Select(t => t.Assembly).ToList();
        var failures = new List<string>();
        foreach (var view in assemblies.SelectMany(a => a.GetCustomAttributes<XamlResourceIdAttribute>()).Select(x => x.Type)
                     .Where(t => t != null && t != typeof(BelneNor.Full.App)))
        {
            try
            {
                if (view == typeof(FilePreviewControl))
                {
                    new FilePreviewControl();
                    continue;
                }
                var instance = RuntimeHelpers.GetUninitializedObject(view);
                var mauiBase = view.BaseType!;
                while (assemblies.Contains(mauiBase.Assembly))
                    mauiBase = mauiBase.BaseType!;
                mauiBase.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)!.Invoke(instance, null);
                view.GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes)!.Invoke(instance, null);
            }
            catch (Exception e)
            {
                failures.Add($"{view.Name}: {e.GetBaseException().Message}");
            }
        }
        Assert.True(failures.Count == 0, string.Join("\n", failures));
    }
}
