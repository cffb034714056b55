namespace PE.Printing
{
  /// <summary>
  /// Contains the labels that the user wants to print, if ranges are
  /// being printed, set the options for that as appropriate
  /// </summary>
  public enum LabelsToPrint
  {
    AllLabels = 0x00,
    SelectedLabels = 0x01,
    Ranges = 0x02
  }

  /// <summary>
  /// Contains the user selected sides of the label to print
  /// </summary>
  public enum SideToPrint
  {
    Side1 = 0x00,
    Side2 = 0x01,
    Both = 0x02
  }

  public enum CopiesToPrint
  {
    UdfLabelCopies = 0x00,
    UserLabelCopies = 0x01
  }

  public enum Side2PrintType
  {
    Standard = 0x00,
    Reverse = 0x01
  }
}
