//Resources/Enums/MoveObject.cs

namespace PE.LabelEditor.Mobile.Enums
{
    /// <summary>
    /// Direction in which to move an object.
    /// </summary>
    public enum MoveObject
    {
        Up,
        Down,
        Left,
        Right
    }
}
