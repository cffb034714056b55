namespace PE.BarcodeLibrary.Droid.Encoders.Linear_With_Addon
{
    using PE.BarcodeLibrary.Encoders.Barcodemodel;
    using PE.BarcodeLibrary.Encoders.Linear;
    using CymeNia.UDF;

    /// <summary>
    /// Represents a barcode model containing all information about a linear with addon, EAN8, EAN13 and UPC barcode.
    /// </summary>
    public sealed class LinearWithAddonBarcodeModel : PE.BarcodeLibrary.Encoders.Barcodemodel.BarcodeModel
    {
        /// <summary>
        /// Gets the main model.
        /// </summary>
        public PE.BarcodeLibrary.Encoders.Linear.LinearBarcodeModel MainModel { get; private set; }

        /// <summary>
        /// Gets the addon model.
        /// </summary>
        public PE.BarcodeLibrary.Encoders.Linear.LinearBarcodeModel AddonModel { get; private set; }

        /// <summary>
        /// Get the check digit.
        /// </summary>
        public override string CheckDigit
        {
            // Add-ons carry no check digit, so the combined model reports the main symbol's.
            get { return this.MainModel.CheckDigit; }
        }

        internal LinearWithAddonBarcodeModel(BarcodeType barcodeType, LinearBarcodeModel mainModel, LinearBarcodeModel addonModel)
                : base(barcodeType, mainModel.HumanReadableText + addonModel.HumanReadableText)
        {
            this.MainModel = mainModel;
            this.AddonModel = addonModel;
        }
    }
}
