/*
 * Loads the next scene in build order in the background, holding its activation. Each frame,
 * Update moves a counter one step toward the load progress and activates the scene when the
 * counter reaches 100.
 */
using UnityEngine;
using System.Collections;

public class Loading : MonoBehaviour {
    private AsyncOperation async;
    private uint _nowprocess;
	// Use this for initialization
	void Start () {
        _nowprocess = 0;
        StartCoroutine(loadScene());
	}
    IEnumerator loadScene()
    {
        async = Application.LoadLevelAsync(Application.loadedLevel + 1);
        async.allowSceneActivation = false;
        yield return async;
    }
    void Update()
    {
        if (async == null) { return; }
        Debug.Log(async.progress * 100);
        uint targetProgress;
        // With activation held, progress stops at 0.9, so 0.9 and above is treated as 100.
        if (async.progress < 0.9f)
        {
            targetProgress = (uint)(async.progress * 100);
        }
        else
        {
            targetProgress = 100; }
        if (_nowprocess<targetProgress)
        {
            // One step per frame means activation waits at least 100 frames.
            _nowprocess++;
        }
        if (_nowprocess==100)
        {
            async.allowSceneActivation = true;
        }
    }
}
