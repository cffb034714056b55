/*
 * Supplies a data template that creates a FilePreviewControl per item, and two plain data holders:
 * one pairing a file path with a command, one carrying an ad's identity, targeting lists, image
 * and click URLs, and a tap command.
 */
using System.Collections.Generic;
using System.Windows.Input;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using Microsoft.Maui.Controls;

namespace BelneNor.Pages;

public partial class HomePage : BaseContentPage
{
    private static DataTemplate CreateFilePreviewTemplate()
    {
        // The factory lambda runs each time the template is inflated, so no control instance is
        // shared between items.
        return new DataTemplate(() => new FilePreviewControl());
    }
}

public class ThumbnailData
{
    public string FilePath { get; set; }
    public ICommand MoreOptionsCommand { get; set; }
}

public class CarouselContents
{
    public string AdId { get; set; }
    public string AdName { get; set; }
    public List<string> TargetPrinterModels { get; set; }
    public List<string> TargetApps { get; set; }
    public List<string> TargetParts { get; set; }
    public string ImageUrl { get; set; }
    public string OnClickUrl { get; set; }
    public Command TapCommand { get; set; }
}
