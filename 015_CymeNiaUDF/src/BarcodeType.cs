namespace CymeNia.UDF
{
    /// <summary>
    /// None is 0, so a value that was never set stays distinguishable from any real symbology. MSI
    /// is 1, and the rest count up by position.
    /// </summary>
    public enum BarcodeType
    {
        /// <summary>
        /// A marker for uninitialized values in order to ensure deserialization correctness.
        /// </summary>
        None,
        MSI,
        ITF14,
        Ext2,
        Ext5,
        EAN8,
        EAN8Ext2,
        EAN8Ext5,
        EAN13,
        EAN13Ext2,
        EAN13Ext5,
        UPCA,
        UPCAExt2,
        UPCAExt5,
        UPCE,
        UPCEExt2,
        UPCEExt5,
        Interleaved2of5,
        Code128,
        Code128A,
        Code128B,
        Code128C,
        GS1128,
        Code39,
        Code39FullASCII,
        Code93,
        Code93FullASCII,
        Postnet,
        IntelligentMail,
        DataMatrix,
        PDF417,
        CodablockF,
        HIBC,
        QR,
        JAN13,
        GS1DataMatrix,
        MicroPDF417,
        /// <summary>
        /// Numbering restarts at 1000: UPCE1Ext2 and UPCE1Ext5 become 1001 and 1002, and Aztec and
        /// Codabar are fixed at 1003 and 1004.
        /// </summary>
        UPCE1 = 1000,
        UPCE1Ext2,
        UPCE1Ext5,
        Aztec = 1003,
        Codabar = 1004,
        /// <summary>
        /// A square two-dimensional code, like Data Matrix drawn with an X/Y ratio of 1.
        /// </summary>
        NorthStar = 1005,
        /// <summary>
        /// Symbologies the app's barcode pickers offer. The barcode library draws Code11, Dutch_post
        /// (KIX) and PharmaCode, and the Code 39 and Code 128 variants named here as the Code 39 and
        /// Code 128 they are named for; no encoder draws the others.
        /// </summary>
        Code11 = 1006,
        Code39ISBT,
        Code39NoAIDC,
        Code39NoIntChar,
        Cumtd128,
        Cumtd128A,
        Cumtd128B,
        Cumtd128C,
        Dutch_post,
        GS1Databar,
        Gs1DatabarExpanded,
        PharmaCode,
        TwoDimensionalMaxiCode,
        TwoDimensionalPdf417Composite,
        TwoDimensionalRssComposite
    }
}
