//Resources/Constants.cs

namespace PE.LabelEditor.Mobile
{
    /// <summary>
    /// Shared editor constants, including undo capacity limits of 3 minimum and 10 maximum and two
    /// string keys.
    /// </summary>
    public static class Constants
    {
        public const double HandleRadius = 50;

        public const int MaxUndoCapacity = 10;
        public const int MinUndoCapacity = 3;

        public const string CombineFieldsTool = "CombineFields";

        public const string MultiLabel = "MultiLabel";
    }
}
