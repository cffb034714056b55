namespace CymeNia.Printing
{
    /// <summary>
    /// The paginator's names for the page types of <see cref="DirectPrintPageType"/>, plus the background page
    /// that the VGL generators send apart.
    /// </summary>
    public static class PrintPageType
    {
        public const int BlankPage = DirectPrintPageType.None;
        public const int AlphaPage = DirectPrintPageType.Print;
        public const int BlankWithCutPage = DirectPrintPageType.Cut;
        public const int AlphaCutPage = DirectPrintPageType.PrintAndCut;
        public const int BackgroundPrintPage = 5;
    }
}
