/*
 * Single-method contract for views that can be told to refresh.
 */
namespace BelneNor.PartialViews
{
    public interface IRefreshableView
    {
        void RefreshView();
    }
}
