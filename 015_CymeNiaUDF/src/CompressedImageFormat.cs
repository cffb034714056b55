/*
 * Names the two compressed formats, PNG and JPEG, IBitmapImage.Save accepts.
 */
namespace CymeNia.UDF
{
    public enum CompressedImageFormat
    {
        Png,
        Jpeg
    } 
}
