using UnityEngine;

/// <summary>
/// Each Unity message redeclared here must call base, or the VideoPlayer logic for that message
/// stops running.
/// </summary>
public class VideoPlayerMonoBehaviour : VideoPlayer
{
    // Use this for initialization
    void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();
    }

    void OnDestroy()
    {
        base.OnDestroy();
    }

    void OnApplicationPause(bool paused)
    {
        base.OnApplicationPause(paused);
    }

    void OnApplicationQuit()
    {
        base.OnApplicationQuit();
    }
}
