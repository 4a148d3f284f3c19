/*
 * Keeps one lazily created T for each type argument and creates it under a lock on typeof(T) the
 * first time instance() is called.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Ripple.Operation
{
	public class Single<T> where T : new()
	{
		private static T _instance;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static T instance()
		{
			lock (typeof(T))
			{
				if (_instance == null)
				{
					_instance = new T();
				}
			}
			return _instance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Single()
		{
		}
	}
}
