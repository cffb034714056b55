//Resources/Enums/DisplayType.cs

namespace PE.LabelEditor.Mobile.Enums
{
    using System;

    /// <summary>
    /// Display modes: a single label view or a print preview.
    /// </summary>
    public enum DisplayType
    {
        Single,
        PrintPreview,
    }
}
