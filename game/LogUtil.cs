using UnityEngine;
using LitJson;

class LogUtil
{
    /// <summary>
    /// Writes nothing unless ZalraVikEngine.ISDEBUG is set. Callers still build the message either
    /// way.
    /// </summary>
    public static void Log(object message, Object context = null)
    {
        /// <summary>
        /// 如果不是调试版本则不打印日志
        /// </summary>
        if (ZalraVikEngine.ISDEBUG)
        {
            Debug.Log(message, context);
        }
    }

    public static void LogError(object message, Object context = null)
    {
        /// <summary>
        /// 如果不是调试版本则不打印日志
        /// </summary>
        if (ZalraVikEngine.ISDEBUG)
        {
            Debug.LogError(message, context);
        }
    }
}
