namespace CymeNia.Printing
{
    /// <summary>
    /// What a print page holds, as the print processor reads DirectPageContent.PrintPageType: nothing, things
    /// to print, things to cut, or both. Print and cut pages sort after cut pages, so a page whose type is
    /// below Cut is closed once printed.
    /// </summary>
    public static class DirectPrintPageType
    {
        public const int None = 0;
        public const int Normal = 1;
        public const int Print = 2;
        public const int Cut = 3;
        public const int PrintAndCut = 4;
    }
}
