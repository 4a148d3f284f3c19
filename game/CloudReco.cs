/*
 * Turns camera frames into cloud image recognition requests, sending at most one at a time. On a
 * match it downloads the matched target's key file and the asset bundle for this platform. update
 * counts calls while no request is in flight and, once past the threshold, hands the frame to
 * cloudRequest. That call prepares the image and posts it. A successful reply goes to
 * downLoadResult when the target's .db file is missing, which then chains into
 * downLoadUnityPackage; otherwise downLoadUnityPackage runs directly. The shared state field gates
 * update: it holds STATE_PROCESS while any step is pending, and each path ends by setting NULL,
 * FAILD or SCUESS, which lets counting resume.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using LitJson;
using Ripple.Operation;
using System.Security.Cryptography;

public class CloudReco
{

    /// <summary>
    /// Only STATE_PROCESS stops update from counting, so after SCUESS or FAILD a new request is
    /// started once the threshold is passed again.
    /// </summary>
    public enum CLOUD_STATE
    {
        STATE_NULL,
        STATE_PROCESS,
        STATE_SCUESS,
        STATE_FAILD
    }
    
    public ZalraVikEngine engine;
    /// <summary>
    /// count must exceed this value, so with 10 the eleventh update call outside STATE_PROCESS
    /// fires a request.
    /// </summary>
    private int MAX_LOCAL_NUM = 10;  

    public int count = 0;
    /// <summary>
    /// Written from request completion callbacks as well as from update and cloudRequest; update
    /// only reads it to decide whether to count.
    /// </summary>
    public CLOUD_STATE state = CLOUD_STATE.STATE_NULL;

    public CloudReco(ZalraVikEngine engine)
    {
        this.engine = engine;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void update(Texture2D cameraColorCloud)
    {
        // Starting from count 0, calls one to ten only increment; call eleven makes count 11,
        // which is greater than 10, so state becomes PROCESS, count resets and the frame is sent.
        if (state != CLOUD_STATE.STATE_PROCESS)
        {
            count ++;
            if (count > MAX_LOCAL_NUM)
            {
                // State is set before cloudRequest runs, so every early return inside cloudRequest
                // must set it back, or update would never count again.
                state = CLOUD_STATE.STATE_PROCESS;
                count = 0;
                cloudRequest(cameraColorCloud);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]  
    public void cloudRequest(Texture2D cameraColorCloud) {
        // Guards run in this order: texture, pixel data, network and token, feature count,
        // recognition URL. The first one that fails logs and resets state to STATE_NULL.
        if(cameraColorCloud == null)
        {
            LogUtil.Log("cameraColorCloud = null", null);
            state = CLOUD_STATE.STATE_NULL;
            return;
        }

        byte[] imgData = getData(cameraColorCloud);
        if (imgData == null)
        {
            LogUtil.Log("imgData = null", null);
            state = CLOUD_STATE.STATE_NULL;
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable || string.IsNullOrEmpty(OauthResult.getToken()))
        {
            LogUtil.Log("Application.internetReachability == NetworkReachability.NotReachable) || string.IsNullOrEmpty(OauthResult.getToken()", null);
            state = CLOUD_STATE.STATE_NULL;
            return;
        }

        // The feature count is queried from the plugin after getData has made its plugin call for
        // this frame.
        if (!getFeatures())
        {
            //特征点个数过少,
            LogUtil.Log("Features number less", null);
            state = CLOUD_STATE.STATE_NULL;
            return;
        }

        string recoUrl = OauthResult.getRecognizeUrl();
        if (string.IsNullOrEmpty(recoUrl))
        {
            LogUtil.Log("string.IsNullOrEmpty(recoUrl)", null);
            state = CLOUD_STATE.STATE_NULL;
            return;
        }
        // The form carries the shared public fields plus the image as file data named image.jpg
        // and the token, posted with a 60-second timeout.
        Hashtable hashtable = Oauth.getPublicTable();
        hashtable.Add("image", new Request.Data(imgData, "image.jpg", "image/jpg"));
        hashtable.Add("token", OauthResult.getToken());
        Request request = new Request(recoUrl, hashtable, true, "POST");
        request.Timeout = new TimeSpan(0, 0, 60);

        // Runs when the queued request completes; a transport error ends the cycle as STATE_FAILD.
        request.OnComplete.Add(entry => {
            Request requestEntry = entry as Request;
            if (requestEntry.error != null)
            {
                LogUtil.Log("cloudReco: " + requestEntry.error, null);
                state = CLOUD_STATE.STATE_FAILD;
                return;
            }
            // The response body is read from the file the request wrote to disk. An empty body
            // counts as a failure.
            string data = System.IO.File.ReadAllText(requestEntry.responseFile);

            if (!"".Equals(data) && data != null)
            {
                JSONNode cloud = JSON.Parse(data);
                string retCode = cloud["retCode"].ToString();
                // Any retCode other than the string "0" is treated as a failed match.
                if (!"0".Equals(retCode))
                {
                    //匹配失败
                    LogUtil.Log("cloud failed: " + cloud["comment"].ToString(), null);
                    state = CLOUD_STATE.STATE_FAILD;
                }
                else
                {
                    //匹配成功
                    string targetID = cloud["instances"].AsArray[0]["material"]["target_id"].ToString();
                    string path = Path.Combine(ZalraVikFileUtil.getCloudResourcePath(), "ZalraVikCloud");
                    // Whether the key file already exists decides if the key is fetched first;
                    // state stays PROCESS while either chained download runs.
                    if (!System.IO.File.Exists(Path.Combine(path, targetID + ".db")))
                    {
                        // do download key
                        downLoadResult(cloud);
                    }
                    else
                    {
                        downLoadUnityPackage(cloud);
                    }
                    LogUtil.Log("cloud success", null);
                }
                // The raw response body is logged for both match outcomes.
                LogUtil.Log("cloudReco: " + data, null);
            }
            else
            {
                state = CLOUD_STATE.STATE_FAILD;
            }
        });
        // The request is queued rather than sent inline, so cloudRequest returns with state still
        // STATE_PROCESS.
        Single<Ripple.Operation.Queue>.instance().Add(request, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private byte[] getData(Texture2D cameraColorCloud)
    {
        Color32[] color = null;

        byte[] pixels = null;
        int result = -1;
        // len starts as the shorter side of the texture; for 640x480 the plugin receives 480.
        int len = 0;

        //开始获取下采样图像
        if (cameraColorCloud.width > cameraColorCloud.height)
            len = cameraColorCloud.height;
        else
            len = cameraColorCloud.width;

        if((Application.platform == RuntimePlatform.IPhonePlayer))
        {
            pixels =new byte[cameraColorCloud.width * cameraColorCloud.height * 4];
            // On iOS the plugin fills a byte buffer sized width*height*4 and writes the number of
            // encoded bytes back into len through the out parameter.
            result = ZalraVikPlugin.zalravikUpdateSmallFrame32_iOS(len, pixels, out len);
        }
        else
        {
            color = new Color32[cameraColorCloud.width * cameraColorCloud.height];
            result = ZalraVikPlugin.zalravikUpdateSmallFrame32(len, color);
        }
        
        // A nonzero plugin result means no usable frame, and the null return makes cloudRequest
        // reset state.
        if (result != 0)
        {
            color = null;
            return null;
        }
        
        byte[] imgData = null;
        if ((Application.platform == RuntimePlatform.IPhonePlayer))
        {
            imgData = new byte[len];
            // Only the first len bytes written by the plugin are copied out as the image payload.
            for (int index = 0; index < len; ++index)
                imgData[index] = pixels[index];  
        }
        else
        {
            // The plugin's pixels overwrite the caller's texture. Apply(false) uploads them
            // without rebuilding mipmaps, and the output of MirPic is then encoded as JPEG at
            // quality 80.
            cameraColorCloud.SetPixels32(color);
            cameraColorCloud.Apply(false);
            imgData = ZalraVikUtils.MirPic(cameraColorCloud).EncodeToJPG(80);
        }
        
        return imgData;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool getFeatures() {
        int keyNum = 0;
        ZalraVikPlugin.zalravikGetFeaturesNumOfImage(out keyNum);
        LogUtil.Log("KeyNum: " + keyNum, null);
        bool result = true;
        // The minimum is 50 features: 49 rejects the frame and 50 passes.
        if (keyNum < 50) { //特征点数太少，云识别无意义
            result = false;
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void downLoadUnityPackage(JSONNode cloud)
    {
        JSONArray resources = cloud["instances"].AsArray[0]["resources"].AsArray;
        string url = "";
        string sourceId = "";
        string targetID = cloud["instances"].AsArray[0]["material"]["target_id"].ToString();
        // Takes the first resource whose resource_type equals the platform name; if none matches,
        // url and sourceId stay empty.
        for (int index = 0; index < resources.Count; ++index)
        {
            string resource_type = resources[index]["resource_type"].ToString();
            if (ZalraVikFileUtil.getPlatformName().Equals(resource_type))
            {
                url = resources[index]["resource_data"]["content"].ToString();
                sourceId = resources[index]["id"].ToString();
                break;
            }
        }

        // This check runs before the empty-url check. When no update is needed, success is
        // reported without downloading anything.
        if (!ZalraVikUtils.needUpdateU3D(targetID, sourceId))
        {
            if (engine != null)
            {
                engine.OnCloudSuccess(targetID);
            }
            state = CLOUD_STATE.STATE_SCUESS;
            return;
        }

        if(string.IsNullOrEmpty(url))
        {
            state = CLOUD_STATE.STATE_FAILD;
            return;
        }

        //goto download
        if (engine != null)
        {
            // DontRequireReceiver means no error is raised if nothing handles the message.
            engine.SendMessage("DownLoadAssetsStart", null, SendMessageOptions.DontRequireReceiver);
        }

        Request request = new Request(url, null);
        // Bundle downloads get five minutes (300 seconds), against 60 seconds for the API calls.
        request.Timeout = new TimeSpan(0, 0, 60*5);
        request.OnComplete.Add(entry => {
            Request requestEntry = entry as Request;
            if(requestEntry.error != null)
            {
                LogUtil.Log("downLoadUnityPackage error: " + requestEntry.error, null);
                state = CLOUD_STATE.STATE_FAILD;
                return ;
            }
            string path = Path.Combine(ZalraVikFileUtil.getCloudResourcePath(), "AssetBundles");
            if(!Directory.Exists(path)){
                Directory.CreateDirectory(path);
            }

            string zipPath = Path.Combine(path, targetID + ".zip");
            string tarPath = Path.Combine(path, targetID + ".unity3d");
            // Rejects a target_id whose zip or unity3d path resolves outside the AssetBundles
            // folder, for example one with .. segments, before anything is written.
            if (!isInFolder(path, zipPath) || !isInFolder(path, tarPath))
            {
                LogUtil.Log("downLoadUnityPackage invalid target_id: " + targetID, null);
                state = CLOUD_STATE.STATE_FAILD;
                return ;
            }
            // The response is copied to the zip path and the response file is deleted. The zip is
            // unpacked to the .unity3d path and then deleted whether or not unpacking succeeded.
            byte[] package = System.IO.File.ReadAllBytes(requestEntry.responseFile);
            ZalraVikFileUtil.saveByte(package, zipPath);
            System.IO.File.Delete(requestEntry.responseFile);
            bool unpacked = ZalraVikFileUtil.DecompressFile(zipPath, tarPath);
            ZalraVikFileUtil.deleteFile(zipPath);
            if (!unpacked)
            {
                state = CLOUD_STATE.STATE_FAILD;
                return ;
            }

            // The sourceId for this target is recorded only after a successful unpack.
            ZalraVikUtils.updateU3DList(targetID, sourceId);

            if (engine != null)
            {
                engine.OnCloudSuccess(targetID);
                engine.SendMessage("DownLoadAssetsComplete", null, SendMessageOptions.DontRequireReceiver);
            }

            LogUtil.Log("downLoadUnityPackage success", null);
            state = CLOUD_STATE.STATE_SCUESS;
        });
        // Progress values are forwarded to the engine while the bundle downloads.
        request.OnProgress.Add(OnProgress);

        Single<Ripple.Operation.Queue>.instance().Add(request, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void downLoadResult(JSONNode cloud) {
        string targetID = cloud["instances"].AsArray[0]["material"]["target_id"].ToString();
        string token = OauthResult.getToken();
        if(string.IsNullOrEmpty(token))
        {
            state = CLOUD_STATE.STATE_NULL;
            return;
        }
        string url = OauthResult.getKeyUrl();
        if (string.IsNullOrEmpty(url))
        {
            state = CLOUD_STATE.STATE_NULL;
            return;
        }
        // The key request asks for a package of files for this single targetID, using the same
        // token as the recognition call.
        Hashtable hashtable = Oauth.getPublicTable();
        hashtable.Add("token", token);
        hashtable.Add("retType", "package");
        hashtable.Add("type", "files");
        hashtable.Add("files", targetID);
        Request request = new Request(url, hashtable, true, "POST");
        request.Timeout = new TimeSpan(0, 0, 60);
        request.OnComplete.Add((entry) => {
            Request requestEntry = entry as Request;
            if(requestEntry.error != null)
            {
                LogUtil.Log("getKey Error: " + requestEntry.error, null);
                state = CLOUD_STATE.STATE_FAILD;
                return ;
            }
            string path = Path.Combine(ZalraVikFileUtil.getCloudResourcePath(),"ZalraVikCloud");
            if(!Directory.Exists(path)){
                Directory.CreateDirectory(path);
            }

            // The same containment check applies to the zip and .db names under the ZalraVikCloud
            // folder.
            if (!isInFolder(path, Path.Combine(path, targetID + ".zip")) || !isInFolder(path, Path.Combine(path, targetID + ".db")))
            {
                LogUtil.Log("getKey invalid target_id: " + targetID, null);
                state = CLOUD_STATE.STATE_FAILD;
                return ;
            }
            byte[] resPackage = System.IO.File.ReadAllBytes(requestEntry.responseFile);
            ZalraVikFileUtil.saveByte(resPackage, Path.Combine(path, targetID + ".zip"));
            System.IO.File.Delete(requestEntry.responseFile);
            string tarPath = Path.Combine(path, targetID + ".db");
            // Unpacking produces targetID.db, the file cloudRequest checks for before choosing
            // which download to start.
            bool unpacked = ZalraVikFileUtil.DecompressFile(Path.Combine(path, targetID + ".zip"), tarPath);
            ZalraVikFileUtil.deleteFile(Path.Combine(path, targetID + ".zip"));
            if (!unpacked)
            {
                state = CLOUD_STATE.STATE_FAILD;
                return ;
            }
            // After the key is unpacked, the bundle step runs with the same response, so state
            // stays PROCESS until that step sets it.
            downLoadUnityPackage(cloud);
            LogUtil.Log("getKey success", null);
        });
        Single<Ripple.Operation.Queue>.instance().Add(request, false);
    }

    private static bool isInFolder(string folder, string file)
    {
        // Trailing separators are trimmed and exactly one is appended, so a folder /a/b does not
        // match a file at /a/bc/x. The ordinal comparison is case-sensitive.
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(file).StartsWith(root, StringComparison.Ordinal);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnProgress(Entry entry,float p)
    {
        // The progress value p is passed on unchanged as the message argument.
        if(engine != null)
            engine.SendMessage("DownLoadAssetsProgress", p, SendMessageOptions.DontRequireReceiver);
    }
}
