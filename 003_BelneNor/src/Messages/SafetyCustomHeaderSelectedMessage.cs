namespace BelneNor.Messages
{
    /// <summary>
    /// Carries a custom header text and a flag telling whether it is new. Both are read-only and
    /// set once in the constructor.
    /// </summary>
    internal sealed class SafetyCustomHeaderSelectedMessage
    {
        public bool IsNew { get; }
        public string CustomHeaderText { get; }

        public SafetyCustomHeaderSelectedMessage(bool isNew, string customHeaderText)
        {
            IsNew = isNew;
            CustomHeaderText = customHeaderText;
        }
    }
}
