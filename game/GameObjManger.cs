using UnityEngine;

/// <summary>
/// Fills the statics in Awake, so other scripts may use them only after this Awake has run.
/// </summary>
public class GameObjManger : MonoBehaviour {
    public static GameObject ray;  //射线发射器
    public static GameObject yzm;   //验证码
    public static GameObject informationtext;  //显示文本
    public static GameObject ufo_Particle;  //破碎效果
    public static GameObject ufo_Bullent;   //子弹预制体
    public static GameObject camera;        //相机
    public static GameObject restsm;        //背景
    public static GameObject inforButton;    //Button
    void Awake()
    {
        inforButton = transform.FindChild("InforButton").gameObject;
        restsm = transform.FindChild("restsm").gameObject;
        ray = transform.FindChild("Ray").gameObject;  //找到射线
        yzm = transform.FindChild("yzm").gameObject;  //找到验证码
        // yzm starts hidden.
        yzm.gameObject.SetActive(false);
        informationtext = transform.FindChild("InformationText").gameObject;   //找到文本
        // Resources.Load returns null if there is no "explosion" or "bullent" asset under a
        // Resources folder.
        ufo_Particle = Resources.Load("explosion") as GameObject;              //加载破碎效果
        ufo_Bullent = Resources.Load("bullent") as GameObject;                  //加载子弹
        // Requires an active ZalraVikCamera with a child named camera.
        camera = GameObject.Find("ZalraVikCamera").transform.FindChild("camera").gameObject;   //找到相机

    }
}
