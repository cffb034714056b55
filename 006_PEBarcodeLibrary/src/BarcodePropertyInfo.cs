namespace PE.BarcodeLibrary
{
    using System.Collections.Generic;
    /// <summary>
    /// This class contains information about a barcode property.  This is used when a property is hidden
    /// from a user based on certain conditions.  For example, the "Columns" property is hidden with a data
    /// matrix barcode that has a shape of square.  When a user switches to rectangular, it is shown, and
    /// can be set to a default value.
    /// </summary>
    public class BarcodePropertyInfo
    {
        /// <summary>
        /// Constructs a new instance of the BarcodePropertyInfo class.
        /// </summary>
        public BarcodePropertyInfo() : this(false, null)
        {
        }

        /// <summary>
        /// Constructs a new instance of the BarcodePropertyInfo class with the specified arguments.
        /// </summary>
        /// <param name="visible">A value indicating whether the property is initially visible</param>
        /// <param name="defaultValue">The default value that is used if the property is shown</param>
        public BarcodePropertyInfo(bool visible, object defaultValue) : this(visible, defaultValue, new object[0])
        {
        }

        /// <summary>
        /// Constructs a new instance of the BarcodePropertyInfo class with the specified arguments.
        /// </summary>
        /// <param name="visible">A value indicating whether the property is initially visible</param>
        /// <param name="defaultValue">The default value that is used if the property is shown</param>
        /// <param name="options">The list of possible values.  This is used if only certain properties are allowable.</param>
        public BarcodePropertyInfo(bool visible, object defaultValue, IList<object> options)
        {
            // Options is kept as the same reference that was passed in, so later changes to that
            // list also show up here.
            IsVisible = visible;
            DefaultValue = defaultValue;
            Options = options;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property is visible.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the default value that is used for a property if it becomes visible based on barcode
        /// properties.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the list of possible values.  This is used if only certain properties are allowable.
        /// </summary>
        public IList<object> Options { get; set; }
    }
}
