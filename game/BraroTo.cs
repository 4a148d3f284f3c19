using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using ZalraVik;
using System;
using UnityEngine.UI;

public class BraroTo : MonoBehaviour 
{
    public GameObject ObjRole;
    public GameObject ray;
	private WWW bundle;
	private string modeID="0";

	public GameObject modeleui;
	public Text proText;

	// Use this for initialization
	void Start () 
	{
		// An empty or missing host parameter falls back to scan mode "0".
		string para = Test.GetParameter ("unityPlay");
		if (para == null||para==string.Empty) {
			StartSelectMode("0");
		}
		else{
			StartSelectMode(para);
		}
	}

	/// <summary>
	/// "0" means camera scan mode; any other value is treated as a model bundle address to load.
	/// </summary>
	public void  StartSelectMode(object param)
	{
		modeID=param.ToString();	
		modeleui.SetActive(false);
		ray.SetActive(true);
		GameObjManger.restsm.SetActive(true);
		if (modeID!="0") {
			ray.SetActive(false);
			GameObjManger.restsm.gameObject.SetActive(false);
			Debug.Log("Load:"+modeID);
			// StartCoroutine runs up to the first yield at once, so bundle is assigned, or modeID is
			// back to "0" for an address that is not absolute, before Update reads it.
			StartCoroutine(LoadGameObject(modeID));
		}
	}

	void Awake()
	{
	
	}

	// Update is called once per frame
	void Update () 
	{
		if (modeID!="0") 
		{
			if (!bundle.isDone) 
			{
				proText.gameObject.SetActive(true);
				Debug.Log((int)(bundle.progress*100)+"%");
				// The int cast truncates, so progress 0.456 shows as 45%.
				proText.text="正在加载"+(int)(bundle.progress*100)+"%";
			}
			else
			{
				modeleui.SetActive(true);
				proText.text=string.Empty;
				proText.gameObject.SetActive(false);

			}
		}


    }

    IEnumerator LoadGameObject(string path)
    {

        // A path that is not an absolute address, or an answer that is no asset bundle, fails the load.
        Uri uri;
        if (Uri.TryCreate(path, UriKind.Absolute, out uri))
        {
            bundle = new WWW(uri.AbsoluteUri);
            yield return bundle;
        }
        if (bundle == null || bundle.assetBundle == null)
        {
            modeID = "0";
            modeleui.SetActive(false);
            proText.gameObject.SetActive(true);
            proText.text = "加载失败";
            yield break;
        }
        Instantiate(bundle.assetBundle.mainAsset);
        // Unload(false) frees the bundle but keeps the instantiated model.
        bundle.assetBundle.Unload(false);
    }
    

    private void DestroyModel(bool rayShow)
    {
        GameObject.Find("Canvas").transform.FindChild("Ray").gameObject.SetActive(rayShow);
        if (this.transform.childCount != 0)
        {
            for (int i = 0; i < this.transform.childCount; i++)
            {
                // Destroy is deferred to the end of the frame, so childCount stays stable during
                // the loop.
                Destroy(this.transform.GetChild(i).gameObject);
            }
        }
    }
}
