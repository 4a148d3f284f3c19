// Stand-in for the Unity engine: GL.IssuePluginEvent calls the native render-event function it is given.
using System;

namespace UnityEngine
{
    public static class GL
    {
        public static unsafe void IssuePluginEvent(IntPtr callback, int eventID)
        {
            if (callback != IntPtr.Zero)
                ((delegate* unmanaged[Cdecl]<int, void>)callback)(eventID);
        }
    }
}
