using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Ripple.Operation
{
	/// <summary>
	/// Process-wide lazy singleton for any type with a public parameterless constructor.
	/// </summary>
	public class Single<T> where T : new()
	{
		private static T _instance;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static T instance()
		{
			object obj = typeof(T);
			// Locks on the Type object of T, so every call, even after creation, takes the lock
			// before reading the instance.
			Monitor.Enter(obj);
			try
			{
				if (_instance == null)
				{
					_instance = new T();
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
			return _instance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Single()
		{
		}
	}
}
