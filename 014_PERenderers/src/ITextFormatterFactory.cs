namespace PE.Renderers;

/// <summary>
/// Factory for creating a new <see cref="TextFormatter"/> instance.
/// </summary>
public interface ITextFormatterFactory
{
    /// <summary>
    /// Returns a new formatter each time, so callers do not share layout state.
    /// </summary>
    TextFormatter Create();
}
