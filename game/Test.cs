/*
 * Static bridge to native code. On iOS it calls a C function linked into the app, and on Android
 * it calls static methods of the Java class named in SDK_JAVA_CLASS.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class Test 
{

	private const string SDK_JAVA_CLASS = "com.braroto.utils.unity.SDKUtil"; 
	
	//用于xcode导入的C接口
	[DllImport("__Internal")]
	public static extern void _ShowWndTest(int  wndId);

	/// <summary>
	/// 用于把交互模型ID保存到Unity内存里
	/// </summary>
	public static void SendTargetId(string targetId)
	{
		
		Debug.Log("Test SendTargetId:"+targetId);
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) 
		{
			
		}
		
	}
    
	
	/// <summary>
	/// 测试aar 和 framework接口
	/// </summary>
	/// <param name="wndId">窗口ID</param>
    //调调取Android的接口
	public static void ShowWndTest(int wndId)
	{
		// Other platforms only log the call.
		Debug.Log("ShowWndTest:"+wndId);
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) 
		{

            //调用这个方法完成返回功能
			_ShowWndTest(wndId);
		}
        //安卓调用Android的方法
		else if (Application.platform == RuntimePlatform.Android)
		{
            //运用反射机制调用Android的包名以及方法名
            callTestApi("_ShowWndTest", wndId);
		}
		
		
	}


	//通过反射调用java类的方法，并传入参数
    //安卓的反射机制
	private static void callTestApi(string apiName, params object[] args)
	{
		// The using block disposes of the Java class reference after each call.
		using (AndroidJavaClass ajc = new AndroidJavaClass(SDK_JAVA_CLASS))
		{
			ajc.CallStatic(apiName, args);//调用静态方法
		}
	}
	
	public static int nTmpSave = 0;
	

    public static string GetParameter(string name)
    {
        // This makes an Android call with no platform check and returns the string from
        // getUnityParameter.
        using (AndroidJavaClass ajc = new AndroidJavaClass(SDK_JAVA_CLASS))
        {
            return ajc.CallStatic<string>("getUnityParameter", name);
        }
    }
}
