/*
 * Holds the photo, move and back UI objects. ShowUI switches all three together. TakePhoto saves a
 * screenshot under the data folder, naming it from the current time.
 */
using UnityEngine;

public class ButtonManage : MonoBehaviour {
    public GameObject photo;
    public GameObject MoveUI;      //移动控件按钮
    public GameObject back;
	// Use this for initialization
	void Start () {
	
	}
    private void TakePhoto()
    {
        string screenshotFilename = "ScreenShot" + System.DateTime.Now.ToString() + ".png";//照片命名
        // Removes spaces, colons and slashes that the time text may contain, since they cannot
        // appear in a file name.
        screenshotFilename = screenshotFilename.Replace(" ", string.Empty).Replace(":", string.Empty).Replace("/", string.Empty);
        Application.CaptureScreenshot(Application.dataPath + "\\" + screenshotFilename);  //拍照功能
    }
    private void ShowUI(bool show)
    {
        photo.SetActive(show);  //设置拍照按钮显示
        MoveUI.SetActive(show);  //设置移动按钮
        back.SetActive(show);
    }
}
