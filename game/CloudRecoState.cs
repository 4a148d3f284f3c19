/*
 * Sends a camera frame to a cloud recognition service and fetches local resources for the matched
 * target, as one step of a state machine. On the first call, process checks connectivity, the
 * token, the frame and the feature count, then takes a reduced frame from the native plugin and
 * starts the cloudReco coroutine. Later calls only poll the shared requestFinished flag. cloudReco
 * goes to downLoadUnityPackage directly when the target's .db file already exists, or through
 * downLoadResult, which fetches and unpacks that file first. resumeState resets mResult so that
 * the next process call sends a new request.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.IO;
using LitJson;
using ICSharpCode.SharpZipLib.Zip;


public class CloudRecoState : FSMState {

	public string TAG = "CloudRecoState";
	/// <summary>
	/// Written by the coroutines and read by process; it is reset before each new request so that a
	/// finished earlier request can't end this one.
	/// </summary>
	private bool requestFinished = false;

	public override string getStateName(){
		return TAG;
	}

	/// <summary>
	/// Returns true on every path and reports the outcome only through mResult. The begin branch
	/// runs only while mResult is FSMStateBegin, so the upload happens once per resumeState.
	/// </summary>
	public override bool process(Texture2D cameraColorCloud, bool hasReco, MonoBehaviour mono)
	{
		if (mResult == FSMStateResult.FSMStateBegin) {
			printState();
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				mResult = FSMStateResult.FSMStateFail;
				return true;
			}
			if (string.IsNullOrEmpty (OauthResult.getToken ())) {
				mResult = FSMStateResult.FSMStateFail;
				return true;
			}
			if (cameraColorCloud == null) {
				mResult = FSMStateResult.FSMStateFail;
				return true;
			}

			int keyNum = 0;
			ZalraVikPlugin.zalravikGetFeaturesNumOfImage (out keyNum);
			ZalraVikEngine.Log ("KeyNum: " + keyNum);
			// Frames with too few features fail before any upload is made; for example, a keyNum
			// of 99 gives Fail at once.
			if (keyNum < 100) {
				mResult = FSMStateResult.FSMStateFail;
				return true;
			}

			requestFinished = false;

			byte[] cloudRecoImageData = null;
			int result;
			int length = 0;
			// For a 640x480 frame, shortEdge is 480. The plugin receives it when producing the
			// reduced frame.
			var shortEdge = cameraColorCloud.width > cameraColorCloud.height ? cameraColorCloud.height : cameraColorCloud.width;
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				// The buffer is sized at four bytes per pixel of the full frame. Only the first
				// length bytes reported by the plugin are copied into the upload data.
				var pixels = new byte[cameraColorCloud.width * cameraColorCloud.height * 4];
				result = ZalraVikPlugin.zalravikUpdateSmallFrame32_iOS (shortEdge, pixels, out length);
				if (result != 0) {
					mResult = FSMStateResult.FSMStateFail;
					return true;
				}
				cloudRecoImageData = new byte[length];
				for (int i = 0; i < length; i ++) {
					cloudRecoImageData [i] = pixels [i];
				}
			} else {
				Color32[] pixels = new Color32[cameraColorCloud.width * cameraColorCloud.height];
				result = ZalraVikPlugin.zalravikUpdateSmallFrame32 (shortEdge, pixels);
				if (result != 0) {
					mResult = FSMStateResult.FSMStateFail;
					return true;
				}
				// The plugin output is written into the texture so it can be mirrored and
				// JPEG-encoded at quality 80.
				cameraColorCloud.SetPixels32 (pixels);
				cameraColorCloud.Apply (false);
				cloudRecoImageData = ZalraVikUtils.MirPic (cameraColorCloud).EncodeToJPG (80);
			}

			if (cloudRecoImageData != null) {
				// The coroutine runs on the caller's MonoBehaviour, and process doesn't wait for
				// it. Later calls watch requestFinished instead.
				mono.StartCoroutine (cloudReco (cloudRecoImageData, mono));
				cloudRecoImageData = null;
				ZalraVikEngine.Log ("StartCoroutine(cloudReco(data))");
			}
		}

		// Each call after the first reports Processing until a coroutine sets requestFinished.
		mResult = FSMStateResult.FSMStateProcessing;
		// requestFinished means the cloud chain has finished, not that recognition matched; failure
		// paths set it too.
		if (requestFinished)
		{
			ZalraVikEngine.Log("FSMStateSuccess");
			mResult = FSMStateResult.FSMStateSuccess;
		}
		// A later call with a null frame reports Fail, even when the request has finished.
		if (cameraColorCloud == null)
		{
			mResult = FSMStateResult.FSMStateFail;
		}
		return true;
	}

	public override void resumeState(){
		mResult = FSMStateResult.FSMStateBegin;
	}

	/// <summary>
	/// Accepts only a bare name, because target ids become local file names. For example, "abc"
	/// passes, but "../x" fails because GetFileName returns "x".
	/// </summary>
	private static bool isPlainFileName(string name)
	{
		return !string.IsNullOrEmpty (name) && name != "." && name != ".."
			&& name == Path.GetFileName (name);
	}

	private IEnumerator cloudReco(byte[] data, MonoBehaviour mo)
	{
		string url = OauthResult.getRecognizeUrl ();
		// With no recognize URL, the chain ends at once and no upload is made.
		if (string.IsNullOrEmpty (url)) {
			requestFinished = true;
			yield break;
		}
		WWWForm form = Oauth.getPublicForm ();
		form.AddBinaryData ("image", data, "image.jpg", "image/jpg");
		form.AddField ("token", OauthResult.getToken ());

		var w = new WWW (url, form);
		yield return w;
		if (!String.IsNullOrEmpty (w.error)) {
			ZalraVikEngine.Log (w.error);
			requestFinished = true;
		} else {
			string retStr = w.text;
			if (retStr != null && !"".Equals (retStr)) {
				JSONNode json = JSON.Parse (retStr);
				string retCode = json ["retCode"].ToString ();
				// The parsed retCode is compared as text against "0"; any other value ends the
				// chain.
				if (!"0".Equals (retCode)) {
					ZalraVikEngine.Log ("cloud failed: " + json ["comment"].ToString ());
					requestFinished = true;
				} else {
					// Only the first instance is used, and its target_id names every local file
					// that follows.
					string itemId = json ["instances"].AsArray [0] ["material"] ["target_id"].ToString ();
					if (!isPlainFileName (itemId)) {
						ZalraVikEngine.Log ("cloud failed: invalid target id");
						requestFinished = true;
						yield break;
					}
					string path = Path.Combine (ZalraVikFileUtil.getCloudResourcePath(), "ZalraVikCloud");
					// An existing .db file means the key package is already present, so only the
					// platform asset bundle is checked.
					if (File.Exists (Path.Combine (path, itemId + ".db"))) {
						mo.StartCoroutine (downLoadUnityPackage(json, mo));
					} else {
						mo.StartCoroutine (downLoadResult(json, mo));
					}
					ZalraVikEngine.Log ("cloud success");
				}
			} else {
				requestFinished = true;
			}
			ZalraVikEngine.Log (w.text);
		}
	}

	private IEnumerator downLoadUnityPackage(JSONNode cloud, MonoBehaviour mo)
	{
		JSONArray resources = cloud ["instances"].AsArray[0] ["resources"].AsArray;
		string contentUrl = "";
		string version = "";
		string itemId = cloud ["instances"].AsArray [0] ["material"] ["target_id"].ToString ();
		if (!isPlainFileName (itemId)) {
			requestFinished = true;
			yield break;
		}
		// Takes the first resource whose resource_type equals the platform name. Its id serves as
		// the version given to needUpdateU3D.
		for (var i = 0; i < resources.Count; i ++){
			string resourceType = resources [i] ["resource_type"].ToString ();
			if (ZalraVikFileUtil.getPlatformName ().Equals (resourceType)) {
				contentUrl = resources [i] ["resource_data"] ["content"].ToString ();
				version = resources [i] ["id"].ToString ();
				break;
			}
		}

		// When no update is needed, success is signalled without any download. An empty content
		// URL or a download error sends no message, but still reaches the end flag.
		if (ZalraVikUtils.needUpdateU3D (itemId, version)) {
			if (!string.IsNullOrEmpty (contentUrl)) {
				var w = new UnityEngine.WWW (contentUrl);
				yield return w;

				if (String.IsNullOrEmpty (w.error)) {
					string dirPath = Path.Combine (ZalraVikFileUtil.getCloudResourcePath(), "AssetBundles");
					if (!Directory.Exists (dirPath)) {
						Directory.CreateDirectory (dirPath);
					}
					ZalraVikFileUtil.saveByte(w.bytes, Path.Combine (dirPath, itemId + ".zip"));
					bool unpacked = ZalraVikFileUtil.DecompressFile (Path.Combine (dirPath, itemId + ".zip"), Path.Combine (dirPath, itemId + ".unity3d"));
					// The zip is deleted whether or not unpacking succeeded. The version list is
					// updated only after success, so a failed unpack is tried again on a later
					// request.
					ZalraVikFileUtil.deleteFile (Path.Combine (dirPath, itemId + ".zip"));
					if (!unpacked) {
						requestFinished = true;
						yield break;
					}
					ZalraVikUtils.updateU3DList (itemId, version);
					// DontRequireReceiver makes the message a no-op when no receiver handles it.
					mo.SendMessage ("OnCloudSuccess", itemId,  SendMessageOptions.DontRequireReceiver);
				}
			}
		} else {
			mo.SendMessage ("OnCloudSuccess", itemId,  SendMessageOptions.DontRequireReceiver);
		}
		requestFinished = true;
	}

	private IEnumerator downLoadResult(JSONNode cloud, MonoBehaviour mo)
	{
		string itemId = cloud ["instances"].AsArray [0] ["material"] ["target_id"].ToString ();
		if (!isPlainFileName (itemId)) {
			requestFinished = true;
			yield break;
		}

		string url = OauthResult.getKeyUrl ();
		if (string.IsNullOrEmpty (url)) {
			requestFinished = true;
			yield break;
		}
		WWWForm form = Oauth.getPublicForm ();
		// Requests the target's key package. The reply bytes are saved as a zip and unpacked to
		// the .db file that cloudReco checks for.
		form.AddField ("type", "files");
		form.AddField ("files", itemId);
		form.AddField ("retType", "package");
		form.AddField ("token", OauthResult.getToken ());
		var w = new UnityEngine.WWW (url, form);
		yield return w;
		if (!String.IsNullOrEmpty (w.error)) {
			requestFinished = true;
			ZalraVikEngine.Log ("getKey error: " + w.error);
		} else {
			string path = Path.Combine (ZalraVikFileUtil.getCloudResourcePath(), "ZalraVikCloud");
			if (!Directory.Exists (path)) {
				Directory.CreateDirectory (path);
			}
			ZalraVikFileUtil.saveByte(w.bytes, Path.Combine (path, itemId + ".zip"));
			bool unpacked = ZalraVikFileUtil.DecompressFile (Path.Combine (path, itemId + ".zip"), Path.Combine (path, itemId + ".db"));
			ZalraVikFileUtil.deleteFile (Path.Combine (path, itemId + ".zip"));
			if (!unpacked) {
				requestFinished = true;
				yield break;
			}
			// The chain goes on to the asset bundle step, which sets requestFinished when it ends;
			// this method does not set it on success.
			mo.StartCoroutine (downLoadUnityPackage(cloud, mo));
			ZalraVikEngine.Log ( "getKey: "+ w.text);
		}
	}
}
