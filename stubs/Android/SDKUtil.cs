// Stand-in for the Android host app: its Java class com.braroto.utils.unity.SDKUtil, reached through AndroidJavaClass.
using System;

namespace com.braroto.utils.unity
{
    public class SDKUtil
    {
        public static string getUnityParameter(string name) => Environment.GetEnvironmentVariable(name);

        public static void _ShowWndTest(int wndId) => UnityEngine.Debug.Log("SDKUtil._ShowWndTest: " + wndId);
    }
}
