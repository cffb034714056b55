
namespace PE.BarcodeLibrary.Encoders.Barcodemodel
{
    using PE.BarcodeLibrary.BarcodeTypes;
    using CymeNia.UDF;

    /// <summary>
    /// An abstract barcode model containing properties of which all barcode types use.
    /// </summary>
    public class BarcodeModel
    {
        public BarcodeType BarcodeType { get; set; }
        public string HumanReadableText { get; set; }
        public string HumanReadableTextWithCheckDigit { get; set; }
        public virtual string CheckDigit { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="barcodeType">Barcode encoding type</param>
        /// <param name="humanReadableText">Text representation of the encoded barcode</param>
        protected internal BarcodeModel(BarcodeType barcodeType, string humanReadableText)
        {
            this.BarcodeType = barcodeType;
            // Escape sequences are removed from the stored text. HumanReadableTextWithCheckDigit
            // and CheckDigit are not set here, so they stay null until assigned.
            this.HumanReadableText = BarcodeUtil.RemoveEscapeSequences(humanReadableText);
        }

        /// <summary>
        /// Gets the value of the checkdigit as a string
        /// </summary>
        /// <returns>String checkdigit</returns>
        public string GetCheckDigit()
        {
            return CheckDigit;
        }

        /// <summary>
        /// Sets the checkdigigt of the barcode model to <param name="checkDigit"/>
        /// </summary>
        /// <param name="checkDigit">The check digit to be set</param>
        public void SetCheckDigit(string checkDigit)
        {
            CheckDigit = checkDigit;
        }
        /// <summary>
        /// 获取条码类型
        /// </summary>
        /// <returns>条码类型</returns>
        public BarcodeType GetBarcodeType()
        {
            return BarcodeType;
        }

        /// <summary>
        /// Gets the text representation of the barcode.
        /// </summary>
        /// <returns>human readable text</returns>
        public string GetHumanReadableText()
        {
            return HumanReadableText;
        }
    }
}
