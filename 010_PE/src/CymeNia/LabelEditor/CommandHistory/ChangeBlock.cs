/*
 * Scopes a group of editor changes: the constructor opens it with BeginChange and Dispose closes
 * it with EndChange, so it belongs in a using block.
 */
using System;
using PE.LabelEditor.Mobile;
using CymeNia.Common;

namespace CymeNia.LabelEditor.CommandHistory;

internal class ChangeBlock : IDisposable
{
    #region Constructor

    public ChangeBlock(EditorSurface editorSurface)
    {
        ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));

        EditorSurface = editorSurface;
        CurrentRegion = editorSurface.ActiveRegion;
        editorSurface.BeginChange(this);

        // Read after BeginChange, so it holds the surface's history item as it stands once the
        // block is open.
        HistoryItem = editorSurface.ChangeBlockHistoryItem;
    }

    #endregion

    #region Properties

    public EditorSurface EditorSurface { get; }

    public IHistoryItem HistoryItem { get; }

    /// <summary>
    /// The region the editor worked on when the block was opened.
    /// </summary>
    public CymeNia.UDF.Region CurrentRegion { get; }

    #endregion

    #region IDisposable Implementations

    public void Dispose()
    {
        EditorSurface.EndChange(this);
    }

    #endregion
}
