/*
 * Lists two ruler orientations; Horizontal is zero and therefore the default.
 */
namespace BelneNor.Controls
{
    public enum RulerOrientation
    {
        Horizontal, Vertical
    }
}
