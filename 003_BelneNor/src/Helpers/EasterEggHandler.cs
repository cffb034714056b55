using System.Drawing;
using Color = System.Drawing.Color;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.UDF;

namespace BelneNor.Helpers;

/// <summary>
/// This class will handle keypresses and determine if an easter egg should be activated.
/// </summary>
public class EasterEggHandler
{
    /// <summary>
    /// The most recent keypresses, kept up to the length of the easter egg sequence.
    /// </summary>
    private readonly List<MoveObject> _sequence;

    /// <summary>
    /// This is the sequence we are looking for to trigger a special easter egg!
    /// </summary>
    private readonly List<MoveObject> _easterEggSequence;

    public EasterEggHandler()
    {
        // Holds at most as many entries as the trigger sequence, so matching always compares
        // equal-length lists.
        _sequence = new();
        // Eight moves long; changing this list also changes how many recent presses are kept.
        _easterEggSequence = new() { MoveObject.Up, MoveObject.Up, MoveObject.Down, MoveObject.Down, MoveObject.Left, MoveObject.Right, MoveObject.Left, MoveObject.Right };
    }

    /// <summary>
    /// This method will register that a key has been pressed. If the key presses match the easter egg sequence, it will return true.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool RegisterKeyPress(MoveObject key)
    {
        _sequence.Add(key);

        // Since we're only being concerned with one easter egg sequence right now, we should only keep 8 entries at most.
        if (_sequence.Count > _easterEggSequence.Count)
        {
            // Drops the oldest press so the window slides, letting a match start at any point in a
            // longer run of presses.
            _sequence.RemoveAt(0);
        }

        // Keeps returning true only while the last eight presses match exactly; the next press
        // shifts the window and breaks the match.
        return _sequence.SequenceEqual(_easterEggSequence);
    }

    /// <summary>
    /// This is used to clear the sequence if another key is pressed that is not part of the easter egg sequence.
    /// </summary>
    public void UnRegisterKeyPress()
    {
        // After a clear, the whole sequence must be entered again from the start.
        _sequence.Clear();
    }

    /// <summary>
    /// Flash the selected shape(s) a few colors to show that the easter egg has been activated.
    /// </summary>
    /// <param name="editorSurfaceInstance"></param>
    public async void ShowEasterEgg(EditorSurface editorSurfaceInstance)
    {
        // With nothing selected there is no colour to save or restore, so no flashing happens.
        if (editorSurfaceInstance.CurrentSelectedLabel.SelectionGroup.Shapes.Count > 0)
        {
            // Get the original properties of the shape before we start changing them.
            ShapeContainerBase arbitrarySelectedShape = editorSurfaceInstance.CurrentSelectedLabel.SelectionGroup;
            EntityBase shapeEntity = editorSurfaceInstance.SelectionPropertiesInstance.GetSelectedEntities().FirstOrDefault();
            // Saved before the first change so the final step can put the shape back as it was.
            Color originalColor = shapeEntity.ForeColor;
            // Half a second split three ways gives about 167 ms per colour, so the four colours
            // take about 667 ms in all.
            TimeSpan interval = TimeSpan.FromMilliseconds(TimeSpan.FromSeconds(0.5).TotalMilliseconds / 3);

            // Start blinking the selected shape(s)!
            editorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.ForeColor = Color.Blue;
            // Each colour only shows once it is applied; setting the property alone changes
            // nothing on screen.
            editorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
            await Task.Delay(interval);

            editorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.ForeColor = Color.Green;
            editorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
            await Task.Delay(interval);

            editorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.ForeColor = Color.Yellow;
            editorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
            await Task.Delay(interval);

            editorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.ForeColor = Color.Red;
            editorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
            await Task.Delay(interval);

            // Restore the original color.
            editorSurfaceInstance.SelectionPropertiesInstance.LabelEntityProperties.ForeColor = originalColor;
            // Without this last apply the shape would stay red.
            editorSurfaceInstance.SelectionPropertiesInstance.ApplyChanges(false);
        }
    }
}
