// Stand-in for MAUI's Android FilePicker and MediaPicker: the system's document picker and photo picker, started for a
// result through the intermediate activity as MAUI's Android build starts them. The stand-in user picks the file that
// BELNENOR_ANDROID_PICK names (unset: the user backs out, and the pick is null). The picker hands back a content URI;
// as MAUI's Android build does, the content is copied into the app's cache under the file's display name, and the
// FileResult names that copy and opens a stream of it. There is no camera, so nothing is captured.
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidPickers : IFilePicker, IMediaPicker
    {
        const int RequestCodeFilePicker = 11001, RequestCodeMediaPicker = 11002;

        static readonly Lazy<Func<string, string, FileResult>> s_newFileResult = new Lazy<Func<string, string, FileResult>>(DefineFileResult);

        public async Task<FileResult> PickAsync(PickOptions options)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionOpenDocument).SetType("*/*");
            intent.AddCategory(Android.Content.Intent.CategoryOpenable);
            if (options?.FileTypes?.Value?.ToArray() is { Length: > 0 } types)
                intent.PutExtra(Android.Content.Intent.ExtraMimeTypes, types);
            return await Pick(intent, RequestCodeFilePicker);
        }

        public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options)
            => await PickAsync(options) is { } file ? new[] { file } : null;

        public bool IsCaptureSupported => false;

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => PickMedia("image/*");

        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => PickMedia("video/*");

        public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null)
            => await PickPhotoAsync(options) is { } file ? new List<FileResult> { file } : new List<FileResult>();

        public async Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null)
            => await PickVideoAsync(options) is { } file ? new List<FileResult> { file } : new List<FileResult>();

        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => throw new FeatureNotSupportedException();

        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => throw new FeatureNotSupportedException();

        static Task<FileResult> PickMedia(string type)
            => Pick(new Android.Content.Intent("android.provider.action.PICK_IMAGES").SetType(type), RequestCodeMediaPicker);

        static async Task<FileResult> Pick(Android.Content.Intent intent, int requestCode)
        {
            Android.Net.Uri uri;
            try
            {
                uri = (await IntermediateActivity.StartAsync(intent, requestCode)).Data;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            var resolver = Android.App.Application.Context.ContentResolver;
            using var cursor = resolver.Query(uri, new[] { "_display_name" }, null, null, null);
            var name = cursor?.MoveToFirst() == true ? cursor.GetString(0) : uri.LastPathSegment;
            var copy = Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            using (var content = resolver.OpenInputStream(uri))
            using (var file = File.Create(copy))
                await content.CopyToAsync(file);
            return s_newFileResult.Value(copy, resolver.GetType(uri));
        }

        /// <summary>
        /// net10.0's MAUI opens no file's stream (FileBase.OpenReadAsync calls the internal PlatformOpenReadAsync that
        /// MAUI's Android build implements and net10.0's leaves unimplemented), so the picked file is a FileResult of a
        /// type made here at run time, in an assembly that may override that member, opening the file as Android's does.
        /// </summary>
        static Func<string, string, FileResult> DefineFileResult()
        {
            var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("AndroidPickedFiles"), AssemblyBuilderAccess.Run);
            assembly.SetCustomAttribute(new CustomAttributeBuilder(typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) })!,
                new object[] { typeof(FileBase).Assembly.GetName().Name }));
            var type = assembly.DefineDynamicModule("AndroidPickedFiles").DefineType("PickedFile", TypeAttributes.Public | TypeAttributes.Sealed, typeof(FileResult));
            var constructor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string), typeof(string) });
            var il = constructor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor(new[] { typeof(string), typeof(string) })!);
            il.Emit(OpCodes.Ret);
            var open = type.DefineMethod("PlatformOpenReadAsync", MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
            il = open.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(FileBase).GetProperty(nameof(FileBase.FullPath))!.GetMethod!);
            il.Emit(OpCodes.Call, typeof(File).GetMethod(nameof(File.OpenRead))!);
            il.Emit(OpCodes.Call, typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(typeof(Stream)));
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(open, typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic)!);
            var created = type.CreateType();
            return (path, contentType) => (FileResult)Activator.CreateInstance(created, path, contentType);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>The runtime's attribute that lets an assembly reach the named assembly's internal members.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName) => AssemblyName = assemblyName;

        public string AssemblyName { get; }
    }
}
