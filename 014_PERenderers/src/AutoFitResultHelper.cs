/*
 * Tests AutoFitResult flag combinations. A flag counts as set only when all of its bits are
 * present in the result, and a font size change means either the reduced or the increased flag is
 * set.
 */
namespace PE.Renderers
{
    public static class AutoFitResultHelper
    {
        public static bool IsFontSizeChanged(AutoFitResult result)
        {
            if (IsFlagSet(result, AutoFitResult.FontSizeReduced))
                return true;
            else if (IsFlagSet(result, AutoFitResult.FontSizeIncreased))
                return true;
            else
                return false;
        }
        public static bool IsMinimumFontSizeReachedFlagSet(AutoFitResult result)
        {
            return IsFlagSet(result, AutoFitResult.MinimumFontSizeReached);
        }
        private static bool IsFlagSet(AutoFitResult instance, AutoFitResult flag)
        {
            return (instance & flag) == flag;
        }
    }
}
