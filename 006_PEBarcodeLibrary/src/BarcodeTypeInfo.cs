using System.Collections.Generic;
using PE.BarcodeLibrary.BarcodeTypes;
using CymeNia.UDF;

namespace PE.BarcodeLibrary
{
    /// <summary>
    /// This class holds information about the dynamic properties of a particular barcode type.
    /// </summary>
    public class BarcodeTypeInfo
    {
        #region private members
        /// <summary>
        /// This maps each type to a shared info instance. The UPC/EAN, Code 128 and Data Matrix
        /// families share a single object per family, so changing one type's property info changes
        /// it for all of that family.
        /// </summary>
        static readonly IDictionary<BarcodeType, BarcodeTypeInfo> factories;
        #endregion

        #region constructor
        static BarcodeTypeInfo()
        {
            var upceanInfo = new UPCEANInfo();
            var code128Info = new Code128Info();
            var itf14Info = new ITF14Info();

            factories = new Dictionary<BarcodeType, BarcodeTypeInfo>
            {
                {BarcodeType.MSI, new MSIInfo()},
                {BarcodeType.ITF14, itf14Info},
                {BarcodeType.Ext2, upceanInfo},
                {BarcodeType.Ext5, upceanInfo},
                {BarcodeType.EAN8, upceanInfo},
                {BarcodeType.EAN8Ext2, upceanInfo},
                {BarcodeType.EAN8Ext5, upceanInfo},
                {BarcodeType.EAN13, upceanInfo},
                {BarcodeType.JAN13, upceanInfo},
                {BarcodeType.EAN13Ext2, upceanInfo},
                {BarcodeType.EAN13Ext5, upceanInfo},
                {BarcodeType.UPCA, upceanInfo},
                {BarcodeType.UPCAExt2, upceanInfo},
                {BarcodeType.UPCAExt5, upceanInfo},
                {BarcodeType.UPCE, upceanInfo},
                {BarcodeType.UPCEExt2, upceanInfo},
                {BarcodeType.UPCEExt5, upceanInfo},
                {BarcodeType.UPCE1, upceanInfo},
                {BarcodeType.UPCE1Ext2, upceanInfo},
                {BarcodeType.UPCE1Ext5, upceanInfo},
                {BarcodeType.Interleaved2of5, new Interleaved2of5Info()},
                {BarcodeType.Code128, code128Info},
                {BarcodeType.Code128A, code128Info},
                {BarcodeType.Code128B, code128Info},
                {BarcodeType.Code128C, code128Info},
                {BarcodeType.GS1128, new GS1128Info()},
                {BarcodeType.GS1Databar, new GS1DatabarInfo()},
                {BarcodeType.Gs1DatabarExpanded, new GS1DatabarInfo()},
                {BarcodeType.Code39, new Code39Info()},
                {BarcodeType.Code39FullASCII, new Code39FullASCIIInfo()},
                {BarcodeType.Code93, new Code93Info()},
                {BarcodeType.Code93FullASCII, new Code93FullASCIIInfo()},
                {BarcodeType.Codabar, new CodabarInfo()},
                {BarcodeType.Postnet, new PostnetInfo()},
                {BarcodeType.IntelligentMail, new IntelligentMailInfo()},
                {BarcodeType.DataMatrix, new DataMatrixInfo()},
                {BarcodeType.GS1DataMatrix, new DataMatrixInfo()},
                {BarcodeType.PDF417, new PDF417Info()},
                {BarcodeType.MicroPDF417, new MicroPDF417Info()},
                {BarcodeType.CodablockF, new CodablockFInfo()},
                {BarcodeType.HIBC, new HIBCInfo()},
                {BarcodeType.QR, new QRInfo()},
                {BarcodeType.Aztec, new AztecInfo()},
                {BarcodeType.Code11, new Code11Info()},
                {BarcodeType.PharmaCode, new PharmacodeInfo()},
                {BarcodeType.Dutch_post, new KixInfo()},
                // Named by the pickers alone: drawn as the Code 39 and Code 128 they are named for.
                {BarcodeType.Code39ISBT, new Code39Info()},
                {BarcodeType.Code39NoAIDC, new Code39Info()},
                {BarcodeType.Code39NoIntChar, new Code39Info()},
                {BarcodeType.Cumtd128, code128Info},
                {BarcodeType.Cumtd128A, code128Info},
                {BarcodeType.Cumtd128B, code128Info},
                {BarcodeType.Cumtd128C, code128Info}
            };
        }
         
        /// <summary>
        /// Retrieves the BarcodeTypeInfo object for a particular barcode type.
        /// </summary>
        /// <param name="barcodeType">The barcode type</param>
        public static BarcodeTypeInfo GetInfo(BarcodeType barcodeType)
        {
            // An unlisted type gets a new default instance on every call, with every property
            // hidden and no default value set.
            if (factories.ContainsKey(barcodeType))
                return factories[barcodeType];
            return new BarcodeTypeInfo();
        }

        protected BarcodeTypeInfo()
        {
            // Each property starts out hidden with a null default and an empty options list.
            // Subclasses are expected to set the properties they show.
            CheckDigitAlgorithmProperty = new BarcodePropertyInfo();
            ColumnsProperty = new BarcodePropertyInfo();
            DataMatrixErrorCorrectionProperty = new BarcodePropertyInfo();
            DataMatrixShapeProperty = new BarcodePropertyInfo(); 
            BearerBarsProperty = new BarcodePropertyInfo();
            DensityProperty = new BarcodePropertyInfo();
            GS1128TemplateProperty = new BarcodePropertyInfo();
            HeightProperty = new BarcodePropertyInfo();
            HRLocationProperty = new BarcodePropertyInfo();
            PDFSecurityProperty = new BarcodePropertyInfo();
            RatioProperty = new BarcodePropertyInfo();
            RowsProperty = new BarcodePropertyInfo();
            TruncatedProperty = new BarcodePropertyInfo();
            XYRatioProperty = new BarcodePropertyInfo();
        }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the CheckDigitAlgorithmProperty
        /// </summary>
        public BarcodePropertyInfo CheckDigitAlgorithmProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the ColumnsProperty
        /// </summary>
        public BarcodePropertyInfo ColumnsProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the DataMatrixErrorCorrectionProperty
        /// </summary>
        public BarcodePropertyInfo DataMatrixErrorCorrectionProperty { get; private set; }

        /// <summary>
        ///  Gets the barcodePropertyInfo object for the DensityProperty
        /// </summary>
        public BarcodePropertyInfo DensityProperty { get; private set; }

        /// <summary>
        ///  Gets the barcodePropertyInfo object for the GS1128TemplateProperty
        /// </summary>
        public BarcodePropertyInfo GS1128TemplateProperty { get; private set; }

        #endregion

        /// <summary>
        /// Gets the barcodePropertyInfo object for the HeightProperty
        /// </summary>
        public BarcodePropertyInfo HeightProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the HRLocationProperty
        /// </summary>
        public BarcodePropertyInfo HRLocationProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the PDFSecurityProperty
        /// </summary>
        public BarcodePropertyInfo PDFSecurityProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the RatioProperty
        /// </summary>
        public BarcodePropertyInfo RatioProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the RowsProperty
        /// </summary>
        public BarcodePropertyInfo RowsProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the TruncatedProperty
        /// </summary>
        public BarcodePropertyInfo TruncatedProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the XYRatioProperty
        /// </summary>
        public BarcodePropertyInfo XYRatioProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the DataMatrixShapeProperty
        /// </summary>
        public BarcodePropertyInfo DataMatrixShapeProperty { get; private set; }

        /// <summary>
        /// Gets the barcodePropertyInfo object for the BearerBarsProperty
        /// </summary>
        public BarcodePropertyInfo BearerBarsProperty { get; private set; }
    }
}
