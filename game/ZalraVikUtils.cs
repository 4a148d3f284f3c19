/*
 * Sends authentication and crash-log POST requests through a shared request queue, keeps two JSON
 * list files under the cloud resource path that record the last value stored for each key, and
 * flips textures horizontally. authRequest saves the raw reply through OauthResult, and
 * uploadCrashLog later reads the crash URL and token back from it, so authentication has to
 * succeed before an upload. needUpdate and updateList read and write the same "hiarlist" layout,
 * one file for asset bundles and one for videos.
 */
using UnityEngine;
using System.IO;
using System;
using Ripple.Operation;
using LitJson;
using System.Collections.Generic;

public class ZalraVikUtils
{
    /// <summary>
    /// 鉴权请求
    /// </summary>
    public static void authRequest(Action actionSuccess, Action<string> actionFail)
    {
        Request a = new Request(Oauth.oauthUrl, Oauth.getAuthTable(), true, "POST");
        a.Timeout = new TimeSpan(0, 0, 30);
        // On a transport error only the error is logged, and neither actionSuccess nor actionFail
        // is called, so the caller gets no callback in that case.
        a.OnComplete.Add(delegate(Entry entry)
        {
            Request c = (Request)entry;
            if (c.error != null)
            {
                LogUtil.Log("Request error :" + c.error);
            }
            else
            {
                // The reply body arrives as a file, which is deleted right after reading, so it
                // can be read only once here.
                string v = File.ReadAllText(c.responseFile);
                File.Delete(c.responseFile);
                JSONNode obj = JSON.Parse(v);
                string e = obj["retCode"].ToString();
                // Any retCode other than "0" counts as failure, but only when actionFail is given;
                // with a null actionFail, a failing reply goes to the success branch and is
                // stored.
                if (e != null && !("0".Equals(e)) && actionFail != null)
                {
                    string f = obj["comment"].ToString();
                    actionFail(f);
                }
                else
                {
                    // The whole reply text is stored before actionSuccess runs, so the success
                    // callback can already read the token.
                    OauthResult.setResult(v);
                    actionSuccess();
                }
                LogUtil.Log("Request success");
            }
        });
        Single<Queue>.instance().Add(a);
    }

    public static void uploadCrashLog(string crashFile, string AppKey,string Secret)
    {
        // The entire crash file is read into memory and sent as one field of the form.
        string crashInfo = File.ReadAllText(crashFile);
        LogUtil.Log("crashInfo: " + crashInfo);
        // Both values come from the reply stored by a successful authRequest.
        string crashUrl = OauthResult.getCrashUrl();
        string token = OauthResult.getToken();
        Request request = new Request(crashUrl, Oauth.getCrashLogTable(AppKey, Secret,token,crashInfo), true, "POST");
        request.OnComplete.Add(delegate(Entry entry)
        {
            Request requestEntry = (Request)entry;

            if (requestEntry.error != null)
            {
                LogUtil.Log("uploadCrashLog: " + requestEntry.error);
            }
            else
            {
                string response = File.ReadAllText(requestEntry.responseFile);
                // The reply is only logged, and no callback reports the outcome to the caller.
                LogUtil.Log("uploadCrashLog: " + response);
            }
        });
        Single<Queue>.instance().Add(request);
    }

    public static bool needUpdateU3D(string targetId, string sourceId)
    {
        return needUpdate(targetId, sourceId, Path.Combine(ZalraVikFileUtil.getCloudResourcePath(), "AssetBundles"), "unity3dlist.txt");
    }

    public static bool needUpdateVideo(string targetId, string videoUrl)
    {
        return needUpdate(targetId, videoUrl, Path.Combine(ZalraVikFileUtil.getCloudResourcePath(), "Video"), "videolist.txt");
    }

    /// <summary>
    /// Returns true when the directory or list file is missing, when no entry has the key, or when
    /// the stored value is non-empty and different. It returns false only when the key is found
    /// with the same value or an empty stored value. Example: with {"key":"a","value":"v1"}, value
    /// "v2" gives true and "v1" gives false.
    /// </summary>
    public static bool needUpdate(string key, string value, string directory, string fileName)
    {
        bool res = true;
        if (!Directory.Exists(directory))
        {
            return res;
        }

        if (!File.Exists(Path.Combine(directory, fileName)))
        {
            return res;
        }
        JSONNode root = JSONNode.LoadFromFile(Path.Combine(directory, fileName));
        JSONArray array = root["hiarlist"].AsArray;
        foreach (JSONNode node in array)
        {
            string nTargetId = node["key"];

            // The first entry with this key decides the result, and any later duplicates are not
            // read.
            if (nTargetId.Equals(key))
            {
                string nSourceId = node["value"];
                if (!String.IsNullOrEmpty(nSourceId) && !nSourceId.Equals(value))
                {
                    res = true;
                    return res;
                }
                LogUtil.Log("-----nTargetId----" + nTargetId + "-----nSourceId----" + nSourceId);
                return false;
            }
        }
        return res;
    }

    /// <summary>
    /// 更新视频目录
    /// </summary>
    /// <param name="targetId">标识id</param>
    /// <param name="videoUrl">视频文件名称</param>
    public static bool updateVideoList(string targetId, string videoUrl)
    {
        return updateList(targetId, videoUrl,  Path.Combine(ZalraVikFileUtil.getCloudResourcePath(), "Video"), "videolist.txt");
    }

    /// <summary>
    /// 更新U3D目录
    /// </summary>
    /// <param name="targetId">标识id</param>
    /// <param name="sourceId">U3D文件名称</param>
    public static bool updateU3DList(string targetId, string sourceId)
    {
        return updateList(targetId, sourceId, Path.Combine(ZalraVikFileUtil.getCloudResourcePath(), "AssetBundles"), "unity3dlist.txt");
    }


    /// <summary>
    /// Creates the directory and list file when they are missing, then writes the pair. It returns
    /// true whenever no exception is thrown.
    /// </summary>
    public static bool updateList(string key, string value, string directory, string fileName)
    {
        bool res = false;

        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
            
        JSONNode root;
        JSONArray array;
        if (!File.Exists(Path.Combine(directory, fileName)))
        {
            root = JSON.Parse("{\"hiarlist\":[]}");
            array = root["hiarlist"].AsArray;

            // Key and value are placed into the JSON text as they are, between quotes.
            JSONNode targetNode = JSON.Parse("{\"key\":" + "\"" + key + "\"" +", \"value\":" + "\"" + value + "\"" + "}");
            array.Add(targetNode);

            LogUtil.Log(root.ToString());

            root.SaveToFile(Path.Combine(directory, fileName));
            res = true;
        }
        else
        {
            root = JSONNode.LoadFromFile(Path.Combine(directory, fileName));
            array = root["hiarlist"].AsArray;

            foreach (JSONNode node in array)
            {
                string tmpTargetId = node["key"];

                if (tmpTargetId.Equals(key))
                {
                    // The loop breaks right after the removal, so it never continues over the
                    // changed array, and only the first matching entry is removed.
                    array.Remove(node);
                    break;
                }
            }

            JSONNode targetFileNameNode = JSON.Parse("{\"key\":" + "\"" + key + "\"" + ", \"value\":" + "\"" + value + "\"" + "}");
            // The pair is appended at the end, so a replaced key moves to the last position.
            array.Add(targetFileNameNode);

            LogUtil.Log(root.ToString());

            // The whole file is rewritten on every call.
            root.SaveToFile(Path.Combine(directory, fileName));
            res = true;
        }
        return res;
    }

    /// <summary>
    /// 图片水平翻转
    /// </summary>
    public static Texture2D MirPic(Texture2D resource)
    {
        int w = resource.width;
        int h = resource.height;

        Texture2D res = new Texture2D(w, h);
        // Copies one-pixel-wide columns in reverse order. For w = 4, i = 1 copies source column 3
        // to column 0, and i = 4 copies column 0 to column 3.
        for (int i = 1; i <= w; i++)
        {
            res.SetPixels(i - 1, 0, 1, h, resource.GetPixels(w - i, 0, 1, h));
        }
        // Apply uploads the pixels set above, and the texture does not show them until this call.
        res.Apply();
        return res;
    }


}
