namespace PE.Ble
{
    public enum Ownership : int
    {
        /// <summary>
        /// The numbering starts at 1, so a default of 0 is none of these values.
        /// </summary>
        DontKnow = 1,
        OwnedByMe = 2,
        OwnedBySomeoneElse = 3,
        /// <summary>
        /// The printer has no owner at all; a connect result of this engine does not report it.
        /// </summary>
        PrinterHasNoOwnership = 4,
    }
}
