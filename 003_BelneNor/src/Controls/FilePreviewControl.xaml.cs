/*
 * A list cell that shows a file's name, extension and thumbnail, and forwards its options button
 * to the bound item's command. When the binding context is a ThumbnailData, the name and extension
 * come straight from its FilePath. On appearing, LoadFile starts without being awaited: it checks
 * the file exists, then gives the preview image a stream factory. That factory reads the file's
 * design thumbnail and header data, returning the thumbnail or a packaged placeholder. Every
 * failure inside it is logged and leaves the image without a stream.
 */
using BelneNor.Pages;
using CymeNia.Logging;
using IFileService = CloudFileProvider.ServiceProxy.IFileService;
using Common = BelneNor.Common;
using AsyncAwaitBestPractices;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using CymeNia.UDF;
using System;
using System.Threading.Tasks;
using System.IO;

namespace BelneNor.Controls;

public partial class FilePreviewControl : ViewCell
{
    /// <summary>
    /// Backing field for Name, which is set from the path on binding and again when the thumbnail
    /// loads.
    /// </summary>
    private string _name;
    
    public string FileExtension
    {
        get => _fileExtension;
        private set
        {
            _fileExtension = value;
            OnPropertyChanged();
        }
    }
    
    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            OnPropertyChanged();
        }
    }
    
    private string _fileExtension = string.Empty;

    public FilePreviewControl()
    {
        InitializeComponent();
    }
    
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        if (BindingContext is ThumbnailData thumbnailData)
        {
            // Path.GetExtension keeps the dot, so "plans/rose.udf" gives ".udf", and a path
            // without an extension gives an empty string.
            FileExtension = Path.GetExtension(thumbnailData.FilePath);
            Name = Path.GetFileName(thumbnailData.FilePath);
        }
    }
    
    private async Task LoadFile(string filePath)
    {
        try
        {
            var fileService = Common.GetInstance<ILocalFileService>();
            // A missing file stops here with a warning, so PreviewImage.Source is left as it was.
            var exists = await fileService.FileExists(new PathRequest { Path = filePath });
            if (!exists)
            {
                ProxyLogger.Instance.Warn(GetType(), "Failed to find file for thumbnail: " + filePath + ".");
                return;
            }
            
            // The image source only holds this factory, so the file is opened and parsed when the
            // image asks for its stream.
            PreviewImage.Source = ImageSource.FromStream(async (cancellationToken) =>
            {
                try
                {
                    MemoryStream returnStream = null;
                    var fileStream = await fileService.OpenFile(new PathRequest { Path = filePath });

                    // The file stream is disposed at the end of this block, on every return path
                    // inside it.
                    await using (fileStream)
                    {
                        if (fileStream is null)
                        {
                            return null;
                        }

                        var converter = new UdfSerializer();
                        // Rewinds to the start before the thumbnail is read from the stream.
                        fileStream.Seek(0, SeekOrigin.Begin);
                        var design = converter.GetDesignThumbnail(fileStream);

                        var headerInfo = converter.GetHeaderData(fileStream);
                        // Returning null for missing or empty header data leaves the image with no
                        // stream.
                        if (headerInfo == null || headerInfo.Count <= 0)
                        {
                            return null;
                        }

                        Name = Path.GetFileName(filePath);

                        // Path.GetFileName returns an empty string when the path ends in a
                        // separator, for example "designs/", and then the header's "Name" entry is
                        // used instead.
                        if (string.IsNullOrWhiteSpace(Name) && headerInfo.ContainsKey("Name"))
                        {
                            headerInfo.TryGetValue("Name", out var udfName);
                            Name = Path.GetFileName(udfName);
                        }

                        if (design.ThumbnailView == null || design.ThumbnailView.Length == 0)
                        {
                            // A design with an empty thumbnail still gets the packaged placeholder
                            // image, not a blank.
                            return await FileSystem.OpenAppPackageFileAsync("thumb_placeholder.png");
                        }

                        returnStream = design.ThumbnailView;
                        returnStream.Seek(0, SeekOrigin.Begin);
                        return returnStream;
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error loading thumbnail file.");
                    return null;
                }
            });
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error loading thumbnail file.");
        }
    }
    
    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        if (BindingContext is ThumbnailData thumbnailData)
        {
            // The load is not awaited, and any exception that escapes it goes to the handler
            // below, which logs it.
            LoadFile(thumbnailData.FilePath)
            .SafeFireAndForget(onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error loading file for thumbnail.");
            }, continueOnCapturedContext: false);
        }
    }

    private void MoreOptions_OnClicked(object sender, EventArgs e)
    {
        // The command runs only when it is set and CanExecute(null) allows it, and it is executed
        // with a null parameter.
        if (BindingContext is ThumbnailData thumbnailData &&
            thumbnailData.MoreOptionsCommand != null && 
            thumbnailData.MoreOptionsCommand.CanExecute(null))
        {
            thumbnailData.MoreOptionsCommand.Execute(null);
        }
    }
}
