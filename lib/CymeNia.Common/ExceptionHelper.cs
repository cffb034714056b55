namespace CymeNia.Common;

/// <summary>
/// Argument checks shared by the libraries.
/// </summary>
public static class ExceptionHelper
{
    /// <summary>
    /// Throws <see cref="ArgumentNullException"/> naming <paramref name="argumentName"/> when
    /// <paramref name="argument"/> is null.
    /// </summary>
    public static void EnsureArgumentNotNull(object argument, string argumentName)
    {
        if (argument == null)
            throw new ArgumentNullException(argumentName);
    }
}
