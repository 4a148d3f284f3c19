/*
 * Chooses a platform-specific BaseVideoPlayer subclass for the running Unity platform and wraps
 * the given VideoPlayer in it.
 */
using UnityEngine;

/*
 * 视频播放工厂类
 * 负责财决策生成哪个平台子类
 * */
public class VideoPlayerFactory
{
    public static BaseVideoPlayer create(VideoPlayer player) {
        BaseVideoPlayer videoPlayer = null;
        // Editor and built player are checked separately for each desktop OS but map to the same
        // subclass, so the editor plays video as the build does.
        if (Application.platform == RuntimePlatform.WindowsEditor ) //win系统
        {
            videoPlayer = new VideoPlayerForWindows(player);
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer) //win系统
        {
            videoPlayer = new VideoPlayerForWindows(player);
        }
        else if (Application.platform == RuntimePlatform.OSXEditor) //mac系统
        {
            videoPlayer = new VideoPlayerForMAC(player);
        }
        else if (Application.platform == RuntimePlatform.OSXPlayer) {//mac系统
            videoPlayer = new VideoPlayerForMAC(player);
        }
        else if (Application.platform == RuntimePlatform.Android)//android系统
        {
            
            videoPlayer = new VideoPlayerForAndroid(player);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)//苹果系统
        {
            videoPlayer = new VideoPlayerForiOS(player);
        }

        // Stays null on any platform not listed, such as Linux or WebGL, so callers must check
        // before use.
        return videoPlayer;
    }
}
