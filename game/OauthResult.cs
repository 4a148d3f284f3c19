/*
 * Holds an auth response in static fields. setResult stores the raw JSON text and caches the
 * crash-log URL, token, recognize URL and key URL. Each getter returns its cached value or, if
 * that is empty, re-parses the stored text. Only getToken starts an auth request when nothing is
 * stored.
 */
using LitJson;
using System;

public class OauthResult
{
	private static string oauthResult = "";

	private static string crashUrl = null;

	private static string token = null;

	private static string recognizeUrl = null;

	private static string keyUrl = null;

	public static void setResult(string result)
	{
		// Stored before parsing, so if a lookup below throws, the getters can still re-parse this
		// text later.
		oauthResult = result;
		JSONNode jSONNode = JSON.Parse(oauthResult);
		crashUrl = jSONNode["apis"]["log"]["crash"].ToString();
		token = jSONNode["token"].ToString();
		recognizeUrl = jSONNode["apis"]["recognize"]["recognize"].ToString();
		keyUrl = jSONNode["apis"]["recognize"]["get_keys"].ToString();
	}

	public static string getCrashUrl()
	{
		if (!string.IsNullOrEmpty(crashUrl))
		{
			return crashUrl;
		}
		// "".EndsWith(x) is true only for an empty x, so this branch needs non-empty stored text.
		if (oauthResult != null && !"".EndsWith(oauthResult))
		{
			JSONNode jSONNode = JSON.Parse(oauthResult);
			return jSONNode["apis"]["log"]["crash"].ToString();
		}
		return null;
	}

	public static string getToken()
	{
		if (!string.IsNullOrEmpty(token))
		{
			return token;
		}
		if (oauthResult != null && !"".EndsWith(oauthResult))
		{
			JSONNode jSONNode = JSON.Parse(oauthResult);
			return jSONNode["token"].ToString();
		}
		// With no stored response, this starts an auth request and returns null at once, without
		// waiting; the callbacks shown only log.
		ZalraVikUtils.authRequest(delegate
		{
			LogUtil.Log("auth scuess", null);
		}, delegate(string result)
		{
			LogUtil.Log("auth fail: " + result, null);
		});
		return null;
	}

	public static string getRecognizeUrl()
	{
		if (!string.IsNullOrEmpty(recognizeUrl))
		{
			return recognizeUrl;
		}
		if (oauthResult != null && !"".EndsWith(oauthResult))
		{
			JSONNode jSONNode = JSON.Parse(oauthResult);
			return jSONNode["apis"]["recognize"]["recognize"].ToString();
		}
		return null;
	}

	public static string getKeyUrl()
	{
		if (!string.IsNullOrEmpty(keyUrl))
		{
			return keyUrl;
		}
		if (oauthResult != null && !"".EndsWith(oauthResult))
		{
			JSONNode jSONNode = JSON.Parse(oauthResult);
			return jSONNode["apis"]["recognize"]["get_keys"].ToString();
		}
		return null;
	}
}
