/*
 * Builds signed request payloads for an authentication service. getStringArrayList gathers the app
 * key, a millisecond timestamp, an 8-character nonce, coordinates, network type, SDK version and
 * device and app details, and puts the secret last. Each of the four builder methods joins that
 * list with paramsName into name=value pairs and gets a signature from ZalraVikPlugin. It then
 * Base64-encodes the joined text into a "data" entry of a WWWForm or Hashtable. The auth builders
 * put the signature inside the encoded text, while the public builders send it as a separate
 * field. setAppKey and setAppSecret fill the static key and secret that the list reads, so they
 * need to run before any builder.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Security;


public class Oauth {

	private static string appKey;
	private static string secret;
	private static double latitude;
	private static double longtitude;
	private static string versionName = "1.1.12.release";
	public static string oauthUrl = "https://api.arvendor.example/auth/sdk";


	/// <summary>
	/// Created once and reused by every randomString call, so nonces built in quick succession come
	/// from one sequence rather than from separately seeded generators.
	/// </summary>
	private static System.Random randGen = new System.Random();


	/// <summary>
	/// Alphabet for nonce characters; the digits appear in two places in the joined string.
	/// </summary>
	private static char[] numbersAndLetters = (
		"0123456789abcdefghijklmnopqrstuvwxyz" +
		"0123456789" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ").ToCharArray();

	/// <summary>
	/// Matched to getStringArrayList's values by index. The builders' loops stop one short of the
	/// end, so the last name and the secret in the list's last slot are never written into the
	/// encoded data.
	/// </summary>
	private static string[] paramsName = {
						  "appKey", //appKey
					      "timestamp", //时间戳
						  "nonce", //nonce(8位随机数)
						  "longitude", //longtitude
						  "latitude", //latitude
						  "nettype", //网络类型
						  "version", //SDK版本
						  "udid", //udid
						  "client", //手机客户端类型
						  "appName", //应用名称
						  "identifier", //bundleIdentifier
						  "companyName", //应用开发商名称
						  "unityVersion", //Unity版本
						  "resolution", //设备分辨率
						  "os", //os
						  "osVersion", //os版本号
						  "deviceType", //设备型号
								  "secret"}; //app钥匙

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static void setAppKey(string key) {
		appKey = key;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static void setAppSecret(string sec) {
		secret = sec;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static WWWForm getAuthForm() {
		return getSignatureValue4AuthForm (getStringArrayList ());
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static Hashtable getAuthTable() {
		return getSignatureValue4AuthTable (getStringArrayList ());
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static WWWForm getPublicForm() {
		return getPublicPost(getStringArrayList());
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static Hashtable getPublicTable() {
		return getPublicPostTable(getStringArrayList());
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static Hashtable getCrashLogTable(string appKey, string secret, string token, string log) {
		// Starts from the signed auth table, then adds token and log as plain entries outside the
		// Base64 data. They are not passed to the signature call.
		Hashtable table = getSignatureValue4AuthTable (getStringArrayList ());

		table.Add ("token", token);

		table.Add ("content", log);

		return table;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static WWWForm getCrashLogFrom(string appKey, string secret, string token, string log) {
		// Form counterpart of getCrashLogTable: token and content sit beside the encoded data and
		// are not passed to the signature call.
		WWWForm form = getSignatureValue4AuthForm (getStringArrayList());

		form.AddField ("token", token);

		form.AddField ("content", log);

		return form;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static ArrayList getStringArrayList(){
		ArrayList paraIfNum = new ArrayList ();

		paraIfNum.Add (appKey);

		// false selects milliseconds since the Unix epoch, for example "1500" for 1.5 seconds.
		paraIfNum.Add (GetTimeStamp (false));

		paraIfNum.Add (randomString (8));

		paraIfNum.Add (longtitude);

		paraIfNum.Add (latitude);

		// NetworkReachability has just these three values, so exactly one label is added. This
		// keeps index 5, which the builders cast to string as nettype.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			paraIfNum.Add ("nonet");
		} else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
			paraIfNum.Add ("wifi");
		} else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
			paraIfNum.Add ("3g");
		}

		paraIfNum.Add (versionName);

		paraIfNum.Add (SystemInfo.deviceUniqueIdentifier);

		// EscapeUriString percent-encodes characters such as spaces, so "My Co" becomes "My%20Co"
		// before it is joined into the name=value text.
		paraIfNum.Add (System.Uri.EscapeUriString (Application.companyName == null ? "" : Application.companyName));

		string appName = Application.productName;
		if (appName == null) {
			appName = "";
		}
		string encodeAppName = System.Uri.EscapeUriString (appName);
		paraIfNum.Add (encodeAppName);

		paraIfNum.Add (Application.bundleIdentifier == null ? "" : Application.bundleIdentifier);

		string companyName = Application.companyName;
		if (companyName == null) {
			companyName = "";
		}

		string enCompanyName = System.Uri.EscapeUriString (companyName == null?"":companyName);
		paraIfNum.Add (enCompanyName);

		paraIfNum.Add (Application.unityVersion == null?"": Application.unityVersion);

		// Current screen size in pixels, for example "1920x1080".
		paraIfNum.Add (Screen.width + "x" + Screen.height);

		string client = System.Uri.EscapeUriString (Application.platform +"");
		paraIfNum.Add (client);

		string os = SystemInfo.operatingSystem;
		if (os == null) {
			os = "";
		}
		string encodeOs = System.Uri.EscapeUriString (os);
		paraIfNum.Add (encodeOs);

		string deviceModel = SystemInfo.deviceModel;
		if (deviceModel == null) {
			deviceModel = "";
		}
		string encodeDeviceModel = System.Uri.EscapeUriString (deviceModel);
		paraIfNum.Add (encodeDeviceModel);

		// Must stay the final element, because the builders read the secret with ls.Count - 1
		// rather than a fixed index.
		paraIfNum.Add (secret);
		return paraIfNum;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static WWWForm getSignatureValue4AuthForm(ArrayList ls){
		WWWForm form = new WWWForm ();
		StringBuilder data = new StringBuilder();

		// Produces "appKey=...&timestamp=...&" and so on, each pair ending in '&', pairing names
		// and values by position.
		for (int i = 0; i < paramsName.Length - 1; ++i) {
			data.Append (paramsName [i] + "=" + ls [i] + "&");
		}

		// If setAppKey was never called, this slot holds null, and the cast keeps it as null.
		string appKey = (string)ls [0];
		string secret = (string)ls[ls.Count - 1];

		string timestamp = (string)ls [1];
		string nonce = (string)ls [2];
		// Slots 3 and 4 hold boxed doubles, so ToString is used; a (string) cast on them would
		// throw InvalidCastException.
		string longitude = ls [3].ToString ();
		string latitude = ls [4].ToString ();
		string nettype = (string)ls [5];
		string version = (string)ls [6];

		// Only the key, secret, timestamp, nonce, coordinates, network type and version feed the
		// signature; the device fields are carried in the data only.
		string signature = ZalraVikPlugin.zalravikAuthEncryption(appKey, secret, timestamp, nonce, longitude, latitude, nettype, version);

		// The signature joins the encoded text as one more pair, with the same trailing '&'.
		data.Append("signature=" + signature + "&");

		string realData = data.ToString ();
		// Substring drops the final '&', turning "a=1&signature=x&" into "a=1&signature=x". The
		// text is never empty here because the signature pair is always appended.
		byte[] realByteData = Encoding.Default.GetBytes(realData.Substring(0, realData.Length - 1));
		form.AddField ("data", Convert.ToBase64String (realByteData)); 

		return form;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static Hashtable getSignatureValue4AuthTable(ArrayList ls){

		Hashtable table = new Hashtable ();
		StringBuilder data = new StringBuilder();

		for (int i = 0; i < paramsName.Length - 1; ++i) {
			data.Append (paramsName [i] + "=" + ls [i] + "&");
		}

		string appKey = (string)ls [0];
		string secret = (string)ls[ls.Count - 1];

		string timestamp = (string)ls [1];
		string nonce = (string)ls [2];
		string longitude = ls [3].ToString ();
		string latitude = ls [4].ToString ();
		string nettype = (string)ls [5];
		string version = (string)ls [6];

		string signature = ZalraVikPlugin.zalravikAuthEncryption(appKey, secret, timestamp, nonce, longitude, latitude, nettype, version);

		data.Append("signature=" + signature + "&");

		string realData = data.ToString ();
		byte[] realByteData = Encoding.Default.GetBytes(realData.Substring(0, realData.Length - 1));
		table.Add ("data", Convert.ToBase64String (realByteData)); 

		return table;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static WWWForm getPublicPost(ArrayList ls){

		WWWForm form = new WWWForm ();

		StringBuilder data = new StringBuilder();

		for (int i = 0; i < paramsName.Length - 1; ++i) {
			data.Append (paramsName [i] + "=" + ls [i] + "&");
		}

		string appKey = (string)ls [0];
		string secret = (string)ls[ls.Count - 1];

		string timestamp = (string)ls [1];
		string nonce = (string)ls [2];
		string longitude = ls [3].ToString ();
		string latitude = ls [4].ToString ();
		string nettype = (string)ls [5];
		string version = (string)ls [6];

		// The request variant takes three further arguments, passed here as "", 0 and "".
		string signature = ZalraVikPlugin.zalravikRequestEncryption(appKey, secret, timestamp, nonce, longitude, latitude,
			nettype, version, "", 0, "");

		// Unlike the auth builders, the signature travels as its own field and is not part of the
		// Base64 text.
		form.AddField ("signature", signature);

		string realData = data.ToString ();
			
		// Here the trimmed '&' is the one after the last loop pair, since no signature pair was
		// appended.
		byte[] realByteData = Encoding.Default.GetBytes(realData.Substring(0, realData.Length - 1));

		form.AddField ("data", Convert.ToBase64String (realByteData)); 

		return form;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static Hashtable getPublicPostTable( ArrayList ls){

		Hashtable table = new Hashtable ();

		StringBuilder data = new StringBuilder();

		for (int i = 0; i < paramsName.Length - 1; ++i) {
			data.Append (paramsName [i] + "=" + ls [i] + "&");
		}

		string appKey = (string)ls [0];
		string secret = (string)ls[ls.Count - 1];

		string timestamp = (string)ls [1];
		string nonce = (string)ls [2];
		string longitude = ls [3].ToString ();
		string latitude = ls [4].ToString ();
		string nettype = (string)ls [5];
		string version = (string)ls [6];

		string signature = ZalraVikPlugin.zalravikRequestEncryption(appKey, secret, timestamp, nonce, longitude, latitude,
			nettype, version, "", 0, "");

		// The table form keeps the same split: signature as its own key, beside the encoded data.
		table.Add ("signature", signature);

		string realData = data.ToString ();

		byte[] realByteData = Encoding.Default.GetBytes(realData.Substring(0, realData.Length - 1));

		table.Add ("data", Convert.ToBase64String (realByteData));

		return table;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static string randomString(int length) {
		// Returned unchanged when length is below 1, so a caller gets "-1" instead of an empty
		// nonce.
		string result = "-1";
		if (length < 1) {
			return result;
		}
		char[] randBuffer = new char[length];
		for (int i=0; i<randBuffer.Length; i++) {
			// Each position is filled independently by the shared randGen.
			randBuffer[i] = numbersAndLetters[randGen.Next(71)];
		}
		result = new string(randBuffer);
		return result;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static string GetTimeStamp(bool bflag) {
		// Elapsed time since the Unix epoch, measured in UTC so that the device's time zone does
		// not change the value.
		TimeSpan ts = DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0, 0);
		string ret = string.Empty;
		long tmp;
		if ( bflag ) {
			// Convert.ToInt64 on a double rounds to the nearest integer, with halves going to
			// even, so 2.5 seconds gives 2.
			tmp = Convert.ToInt64 (ts.TotalSeconds);
			ret = tmp.ToString ();
		}
		else
		{
			// The same rounding applies here, so 1500.4 milliseconds gives "1500".
			tmp = Convert.ToInt64 (ts.TotalMilliseconds);
			ret = tmp.ToString ();
		}
		return ret;
	}
}
