namespace CymeNia.Printing;

/// <summary>
/// Indicates the mode of drawing full color black text
/// </summary>
/// <remarks>
/// We need this for the fast path printing and XL-300T
/// </remarks>
[Serializable]
public enum FullColorBlackTextDwgMode
{
  /// <summary>
  /// NotSet means no black-text mode has been chosen.
  /// </summary>
  NotSet = 0,
  DrawOnlyBlack = 1,
  ExcludeOnlyBlack = 2
}
