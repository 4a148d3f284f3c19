/*
 * Engine component that quits the app when Escape is pressed, which is also what the Android back
 * key sends, and logs the start, progress and end of asset downloads.
 */
using UnityEngine;
using ZalraVik;

/// <summary>
/// 引擎监听
/// </summary>
public class ZalraVikEngineMonoBehaviour : ZalraVikEngine
{
    void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
    private void DownLoadAssetsStart()
    {
        Debug.Log("start");
    }

    private void DownLoadAssetsProgress(float progress)
    {
        Debug.Log(progress);
    }

    private void DownLoadAssetsComplete()
    {
        Debug.Log("complete");
    }


}
