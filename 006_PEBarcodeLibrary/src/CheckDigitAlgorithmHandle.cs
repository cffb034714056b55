namespace PE.BarcodeLibrary
{
    /// <summary>
    /// Shared handler for CheckDigitAlgorithm property
    /// </summary>
    internal delegate string CheckDigitAlgorithmHandle(string input);
}
