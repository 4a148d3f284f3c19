using UnityEngine;
using UnityEngine.UI;
using ZalraVik;


/// <summary>
/// 返回按钮
/// </summary>
public class BackButtonClick : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
		GetComponent<Button>().onClick.AddListener(delegate() {
			
			// Asks the native host to show window 111; other platforms only log.
			Test.ShowWndTest(111);
			
		});
	}
}
