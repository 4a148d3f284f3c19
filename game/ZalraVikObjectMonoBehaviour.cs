/*
 * Handles recognition of a target. When a target is found it saves the id and the object in
 * GameData, stops cloud recognition and hides the ray.
 */
using UnityEngine;
using ZalraVik;
/// <summary>
/// 识别物体
/// </summary>
public class ZalraVikObjectMonoBehaviour : ZalraVikBaseObjectMonoBehaviour
{

    void OnTargetFound(string targetId)
    {
		GameData.targetId =targetId;
		GameObject.Find("ZalraVikCamera").transform.GetComponent<ZalraVikEngineMonoBehaviour>().useCloudRecognition = false;
		// The check is a substring search on the saved string, so an id contained inside a longer
		// saved id also matches. A match shows the content straight away, and anything else opens
		// the yzm panel.
		if (PlayerPrefs.GetString("TargetID").Contains(targetId)){
			for (int i=0;i<this.transform.childCount;i++){
				this.transform.GetChild(i).gameObject.SetActive(true);
			}
			Debug.Log ("相同");
		}
		else{
			GameObjManger.yzm.SetActive(true);
		} 
		//保存该物体
		GameData.ARGameObject = this.gameObject;
		GameObjManger.ray.SetActive (false);
	}

    void OnTargetTracked(string targetId)
    {


    }

    void OnTargetLost(string targetId)
    {

    }
}
