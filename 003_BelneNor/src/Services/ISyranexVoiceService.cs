/*
 * Exposes a setup-mode flag, starts listening, and receives the editor page and printer status
 * view.
 */
using BelneNor.PartialViews;
using BelneNor.Pages;

namespace BelneNor.Services;

public interface ISyranexVoiceService
{
    bool IsInSetUpMode { get; }

    void StartListening();

    void LabelReady(EditorPage editorPage, PrinterStatusView printerStatusView);
}
