/*
 * Lists two feedback pages: technical support (0) and video tutorials (1).
 */
namespace BelneNor.Enumeration
{
    public enum FeedBackPageEnum
    {
        TechnicalSupport,
        VideoTutorials
    }
}
