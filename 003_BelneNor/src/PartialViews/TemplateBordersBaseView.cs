/*
 * Abstract base for views that list frame borders for an editor surface. Subclasses fill the list
 * in LoadBordersList and report a back action or a chosen border through the protected raise
 * methods.
 */
using Microsoft.Maui.Controls.Xaml;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;

namespace BelneNor.PartialViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract class TemplateBordersBaseView : ContentView
    {
        public abstract void LoadBordersList(EditorSurface editorSurface);
        public event EventHandler BackCommandSelectedEvent;
        public event EventHandler<FrameTypes?> BorderSelectedEvent;

        protected virtual void OnBackCommandSelectedEvent()
        {
            BackCommandSelectedEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// The frame is nullable, so subscribers may receive null as the selection.
        /// </summary>
        protected virtual void OnBorderSelectedEvent(FrameTypes? frame)
        {
            BorderSelectedEvent?.Invoke(this, frame);
        }
    }
}
