using UnityEngine;

/// <summary>
/// Reads the touch drag each frame and raises onDrag with its main direction and its speed in
/// pixels per second.
/// </summary>
public class EasyGesture : MonoBehaviour
{
    public enum Gesture
    {
        Drag_Up,
        Drag_Down,
        Drag_Left,
        Drag_Right
    }

    public delegate void DragHandler(Gesture type, float speed);

    public static event DragHandler onDrag;

    void Update()
    {
        if (onDrag == null || Input.touchCount == 0 || Input.GetTouch(0).phase != TouchPhase.Moved)
        {
            return;
        }
        Vector2 delta = Input.GetTouch(0).deltaPosition;
        Gesture type;
        if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
        {
            type = delta.x > 0 ? Gesture.Drag_Right : Gesture.Drag_Left;
        }
        else
        {
            type = delta.y > 0 ? Gesture.Drag_Up : Gesture.Drag_Down;
        }
        onDrag(type, delta.magnitude / Time.deltaTime);
    }
}
