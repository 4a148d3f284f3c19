/*
 * Handles the re-scan button: clicking it turns cloud recognition back on, hides the yzm panel,
 * shows the scan ray, clears the info text and hides every child of the AR object saved by
 * ZalraVikObjectMonoBehaviour.OnTargetFound.
 */
using UnityEngine;
using UnityEngine.UI;
using ZalraVik;

/// <summary>
/// 重新识别按钮
/// </summary>
public class CXSM : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		GetComponent<Button>().onClick.AddListener(delegate() {

			GameObject.Find("ZalraVikCamera").transform.GetComponent<ZalraVikEngineMonoBehaviour>().useCloudRecognition = true;
			GameObjManger.yzm.SetActive(false);GameObjManger.ray.SetActive(true);
			GameObjManger.inforButton.GetComponent<Text>().text=string.Empty;
			//隐藏该识别物体的子物体
			for (int i=0;i<GameData.ARGameObject.transform.childCount;i++) {
				// This reads GameData.ARGameObject, so it relies on a target having been found
				// earlier.
				GameData.ARGameObject.transform.GetChild(i).gameObject.SetActive(false);
			}

		});
	}
}
