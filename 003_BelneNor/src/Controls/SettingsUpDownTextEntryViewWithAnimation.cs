/*
 * Adds a colour pulse to a settings up-down entry. The first label in the label layout is wrapped
 * in a rounded frame, the frame's lightness is animated down and back up, and the label is put
 * back once the animation finishes.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using BelneNor.Templates;
using System.Linq;

namespace BelneNor.Controls
{
    public class SettingsUpDownTextEntryViewWithAnimation : SettingsUpDownTextEntryView
    {
        public void PulseColor(Color color, uint lengthInMs)
        {
            var existingControlColor = ControlLabelLayout.BackgroundColor;
            // Without a label there is nothing to wrap, so no animation runs.
            var label = ControlLabelLayout.Children.OfType<Label>().FirstOrDefault();
            if (label == null)
            {
                return;
            }
            label.BackgroundColor = Colors.Transparent;
            label.VerticalOptions = LayoutOptions.Center;
            var frame = new Frame { Content = label, HeightRequest = ControlLabelLayout.Height - 10, BackgroundColor = existingControlColor, CornerRadius = 5, Padding = 0, Margin = 0 };
            ControlLabelLayout.Children.Remove(label);
            ControlLabelLayout.Children.Insert(0, frame);

            var animation = new Animation();
            // For the first quarter of the run, lightness falls from 1 (white) to 0.65, keeping
            // the given colour's hue, saturation and alpha; the remaining three quarters climb
            // back to 1.
            animation.Add(0, 0.25, new Animation((v) => frame.BackgroundColor = Color.FromHsla(color.GetHue(), color.GetSaturation(), v, color.Alpha), 1, 0.65));
            animation.Add(0.25, 1, new Animation((v) => frame.BackgroundColor = Color.FromHsla(color.GetHue(), color.GetSaturation(), v, color.Alpha), 0.65, 1));
            animation.Commit(this, "PulseColorAnimation", length: lengthInMs, finished: (v, b) =>
            {
                label.BackgroundColor = existingControlColor;
                label.VerticalOptions = LayoutOptions.End;
                ControlLabelLayout.Children.Remove(frame);
                ControlLabelLayout.Children.Insert(0, label);
            });

        }
    }
}
