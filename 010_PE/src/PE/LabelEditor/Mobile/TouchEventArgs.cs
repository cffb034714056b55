/*
 * Event argument types for touch, pan and pinch gestures; touch and pan carry a touch number,
 * while pinch carries its scale, distance and gesture status instead.
 */
namespace PE.LabelEditor.Mobile;

public class TouchGestureArg: EventArgs {
    public float X { get; set; }
    public float Y { get; set; }
    public int TouchNumber{ get; set; }
    public bool IsLongPress { get; set; }
}

public class PanGestureArg : EventArgs {
    public float XDist { get; set; }
    public float YDist { get; set; }
    public int TouchNumber { get; set; }
}

public class PinchGestureArg : EventArgs {
    public float PinchDist { get; set; }
    public GestureStatus PinchStatus { get; set; }
    public float PinchScale { get; set; }
}
