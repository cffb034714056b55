/*
 * Gives each caller its own SkiaTextFormatter, so layouts never share line state.
 */
using PE.Renderers;

namespace BelneNor.Tests.Renderers;

internal sealed class SkiaTextFormatterFactory : ITextFormatterFactory
{
    public TextFormatter Create() => new SkiaTextFormatter();
}
