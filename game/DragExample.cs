/*
 * Turns drag gestures into turret aim. Vertical drags pitch launcher_head and horizontal drags
 * turn this whole object. The handler is attached in OnEnable and removed in OnDisable, so it gets
 * no events while disabled and is not added twice.
 */
using UnityEngine;

public class DragExample : MonoBehaviour
{
    public GameObject launcher_head;//枪口
    void OnEnable()
    {
        EasyGesture.onDrag += OnDrag;
    }
    void OnDisable()
    {
        EasyGesture.onDrag -= OnDrag;
    }
    void OnDrag(EasyGesture.Gesture type, float speed)
    {

        // The scaled speed is in degrees per second, so a speed of 3 becomes 30, or about half a
        // degree per frame at 60 fps.
        speed *= 10;
        switch (type)
        {
            case EasyGesture.Gesture.Drag_Down:
                launcher_head.transform.Rotate(Vector3.right * speed * Time.deltaTime);
                break;
            case EasyGesture.Gesture.Drag_Up:
				launcher_head.transform.Rotate(Vector3.left * speed * Time.deltaTime);
                break;
            //炮台左右旋转
            case EasyGesture.Gesture.Drag_Right:
               transform.Rotate(Vector3.up* speed * Time.deltaTime);                      
                break;
            case EasyGesture.Gesture.Drag_Left:                
                transform.Rotate(Vector3.down * speed * Time.deltaTime);
                break;
               
            default: break;
        }
    }
}
