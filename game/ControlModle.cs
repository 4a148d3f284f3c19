/*
 * Moves the character with one-finger drags and draws an IMGUI bar with photo, reset, walk and
 * jump buttons. The show flag hides the bar and the back object together. The photo button clears
 * the flag, saves a screenshot and restores it one second later by invoking SHOW.
 */
using UnityEngine;
using ZalraVik;
public class ControlModle : MonoBehaviour {
    public float speed;
    private bool walkRequested;
    public GameObject back;
    private  AnimatorStateInfo stateinfo;
    bool show=true;
	// Use this for initialization
	void Start () {
        // This is read once, so later IsName checks see only the state from the first frame.
        stateinfo = transform.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);//获取动画状态信息
	}
	
	// Update is called once per frame
	void Update () {
        //手指滑动屏幕，控制人物移动
	    if(Input.touchCount>0 && Input.GetTouch(0).phase==TouchPhase.Moved)
	    {
	        Vector2 touchDelta=Input.GetTouch(0).deltaPosition;
            speed=2f;
            // Moves opposite to the finger in local x and y. For example, a 10-pixel move at 60
            // frames per second gives 10 × 2 × 1/60, about 0.33 units.
            transform.Translate(-touchDelta.x * speed * Time.deltaTime, -touchDelta.y * speed * Time.deltaTime,0);
	    }
	    else
	    {
            speed=0;
	    }
        if(walkRequested==true)
        {
            if (!stateinfo.IsName("Base Layer.Walk"))
            {
                transform.GetComponent<Animator>().Play("Walk");
            }
            else { Debug.Log("PlayWalk"); }
            walkRequested = false;
        }
        // The back object follows show every frame.
        if(show==true)
        {
            back.SetActive(true);
        }else{
          back.SetActive(false);  
        }
	}

    void SHOW()
    {
        show = true;
    }

    void OnGUI()
    {
        if (show == true)
        {
            // Buttons are 50 by 50 pixels: photo at top centre, reset at top right, walk and jump
            // 120 pixels above the bottom corners.
            if (GUI.Button(new Rect(Screen.width / 2, 0, 50, 50), "拍照"))
            {
                show = false;
                string screenshotFilename = "ScreenShot" + System.DateTime.Now.ToString() + ".png";
                screenshotFilename = screenshotFilename.Replace(" ", string.Empty).Replace(":", string.Empty).Replace("/", string.Empty);
                // On a device Unity writes a bare file name under persistentDataPath.
                Application.CaptureScreenshot(screenshotFilename);
                // Brings back the bar and back object one second after the capture.
                this.Invoke("SHOW", 1f);
               
            }
            if (GUI.Button(new Rect(Screen.width - 60, 0, 50, 50), "重置"))
            {
                // Sets the character back to world position (0, 0, 5) with no rotation, playing
                // Idle.
                transform.position = new Vector3(0, 0, 5);
                transform.rotation = Quaternion.identity;
                speed = 0;
                transform.GetComponent<Animator>().Play("Idle");
            }
            if (GUI.Button(new Rect(60, Screen.height - 120, 50, 50), "走"))
            {
                speed = 2f;
                Debug.Log("zou"+transform.GetComponent<Animator>());
                // These branches only log; Walk plays either way.
                if (stateinfo.IsName("Base.Walk"))
                {
                    Debug.Log("walk_");
                }
                else
                {
                    Debug.Log("walk");
                }
                transform.GetComponent<Animator>().Play("Walk");
            }
            if (GUI.Button(new Rect(Screen.width - 60, Screen.height - 120, 50, 50), "跳"))
            {
                // Update overwrites speed every frame.
                speed = 0;
                transform.GetComponent<Animator>().Play("Jump");
            }
        }
    
    }
}
