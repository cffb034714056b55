namespace SharedCommonUtilities;

/// <summary>
/// How far the screen's safe area lies inside its edges; a new one has no inset.
/// </summary>
public class SafeAreaInset
{
}
