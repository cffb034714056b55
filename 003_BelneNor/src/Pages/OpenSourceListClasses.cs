/*
 * Models a bindable list of open-source packages grouped by author, where each package's command
 * opens a URL passed as the command parameter; both types set themselves as their own binding
 * context.
 */
using AsyncAwaitBestPractices.MVVM;

namespace BelneNor.Pages;

public class OpenSourceAuthorList : BindableObject
{
    public string AuthorName { get; }
    public List<PackageInfo> PackageList { get; } = new List<PackageInfo>();

    public OpenSourceAuthorList(string authorName)
    {
        AuthorName = authorName;
        BindingContext = this;
    }
} 

public class PackageInfo : BindableObject
{
    public string Name { get; set; }
    public string Version { get; set; }
    public string Url { get; set; }

    /// <summary>
    /// A new command is created on every read of this property.
    /// </summary>
    public AsyncCommand<string> PackageTapped => new(OnPackageTapped);

    public PackageInfo(string name, string version, string url)
    {
        Name = name;
        Version = version;
        Url = url;
        BindingContext = this;
    }

    private Task OnPackageTapped(string url)
    {
        // A null or empty URL returns a completed task without launching anything.
        if(!string.IsNullOrEmpty(url))
        {
            return Launcher.OpenAsync(url);
        }
        else
        {
            return Task.CompletedTask;
        }
    }
}
