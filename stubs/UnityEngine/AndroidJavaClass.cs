// Stand-in for the Unity engine: AndroidJavaClass calls public static methods of the C# class whose full name is the Java class name.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        private readonly Type type;

        public AndroidJavaClass(string className)
        {
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
                ?? throw new Exception("java.lang.ClassNotFoundException: " + className);
        }

        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args);

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => (ReturnType)Invoke(methodName, args);

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where it releases the underlying Java
        /// class reference.
        /// </summary>
        public void Dispose() { }

        private object Invoke(string methodName, object[] args)
        {
            args ??= new object[0];
            var candidates = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => m.Name == methodName && m.GetParameters().Length == args.Length).ToList();
            var method = candidates.FirstOrDefault(m => m.GetParameters().Zip(args, (p, a) => a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(ok => ok))
                ?? candidates.FirstOrDefault()
                ?? throw new Exception("java.lang.NoSuchMethodError: no static method " + methodName + " with " + args.Length + " arguments in " + type.FullName);
            return method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
