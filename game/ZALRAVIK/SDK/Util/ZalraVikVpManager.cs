/*
 * Wraps a native video player library behind one instance, which the static constructor creates.
 * CreateDSVideoPlayer initialises the native environment on first use and then creates a player.
 * The finalizer releases the environment. Creating and releasing players, handing out random IDs
 * and swapping the single DSVideoPlayer all take the shared syncRoot lock. The public clip
 * functions are plain native calls that take a player id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ZALRAVIK.SDK.Util
{
	public sealed class ZalraVikVpManager
	{
		/// <summary>
		/// Set in the static constructor, so Instance is never null once the type is initialised.
		/// </summary>
		private static readonly ZalraVikVpManager instance;

		private static object syncRoot;

		/// <summary>
		/// Set true by the first successful InitEnviroment; only the finalizer sets it back to
		/// false.
		/// </summary>
		private bool inited;

		private DSVideoPlayer videoInstance;

		/// <summary>
		/// Holds IDs already handed out by CreateVideoPlayerID, so new IDs are not repeated;
		/// ReleaseSingleDSVideoPlayer clears it.
		/// </summary>
		private List<int> dsVideoPlayerList = new List<int>();

		public static ZalraVikVpManager Instance
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return instance;
			}
		}

		public bool Inited
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return inited;
			}
		}

		/// <summary>
		/// I1 reads the native return value as a one-byte boolean.
		/// </summary>
		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "InitEnviroment")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool InitEnviroment();

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReleaseEnviroment")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool ReleaseEnviroment();

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreatePlayer")]
		[return: MarshalAs(UnmanagedType.I4)]
		private static extern int CreatePlayer();

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReleasePlayer")]
		private static extern void ReleasePlayer(int playerId);

		/// <summary>
		/// CharSet.Unicode passes the clip path as a UTF-16 string.
		/// </summary>
		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "OpenClip")]
		public static extern void OpenClip(int playerId, string szFile);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CloseClip")]
		public static extern void CloseClip(int playerId);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PlayClip")]
		public static extern void PlayClip(int playerId);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PauseClip")]
		public static extern void PauseClip(int playerId);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "StopClip")]
		public static extern void StopClip(int playerId);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetLoop")]
		public static extern void SetLoop(int playerId, bool loop);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetMute")]
		public static extern void SetMute(int playerId, bool mute);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetCurrentImage")]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int GetCurrentImage(int playerId, IntPtr pic);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetVideoWidthHeight")]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int GetVideoWidthHeight(int playerId, ref int width, ref int height);

		[DllImport("HiARDSVC", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetPreparedNotifyCallBack")]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int SetPreparedNotifyCallBack(int playerId, MulticastDelegate callback);

		[MethodImpl(MethodImplOptions.NoInlining)]
		~ZalraVikVpManager()
		{
			// The static field keeps the instance reachable, so this only runs once that reference
			// is gone, and then it releases the native environment.
			ReleaseEnviroment();
			inited = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int CreateDSVideoPlayer()
		{
			// Callers get -1 when the native environment cannot be initialised, and no player is
			// created.
			int result = -1;
			if (!inited)
			{
				inited = InitVideoPlayer();
				if (!inited)
				{
					return result;
				}
			}
			lock (syncRoot)
			{
				result = CreatePlayer();
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseDSVideoPlayer(int playerId)
		{
			lock (syncRoot)
			{
				ReleasePlayer(playerId);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int CreateVideoPlayerID()
		{
			int result = -1;
			bool duplicated = true;
			lock (syncRoot)
			{
				while (duplicated)
				{
					duplicated = false;
					// The upper bound is exclusive, so candidates run from 0 to int.MaxValue − 1.
					// A clash with a stored ID sets duplicated, and the loop draws again.
					int candidate = UnityEngine.Random.Range(0, int.MaxValue);
					foreach (int existing in dsVideoPlayerList)
					{
						if (existing == candidate)
						{
							duplicated = true;
							break;
						}
					}
					result = candidate;
				}
				// Recording the ID keeps later calls from returning it until the list is cleared.
				dsVideoPlayerList.Add(result);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DSVideoPlayer CreateSingleDSVideoPlayer()
		{
			// An existing player is returned without taking the lock; a new one is created only
			// when none is held.
			if (videoInstance != null)
			{
				return videoInstance;
			}
			lock (syncRoot)
			{
				videoInstance = new DSVideoPlayer();
			}
			return videoInstance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ReleaseSingleDSVideoPlayer()
		{
			lock (syncRoot)
			{
				if (videoInstance != null)
				{
					// Dropping the reference before GC.Collect lets the old player be collected.
					// Clearing the list makes every earlier ID available again.
					videoInstance = null;
					dsVideoPlayerList.Clear();
					System.GC.Collect();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool InitVideoPlayer()
		{
			if (inited)
			{
				return true;
			}
			lock (syncRoot)
			{
				// The native result is stored, so a failed init is tried again on the next
				// CreateDSVideoPlayer.
				inited = InitEnviroment();
			}
			return inited;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ZalraVikVpManager()
		{
			// The instance is created before syncRoot is assigned; its constructor does not use
			// the lock.
			instance = new ZalraVikVpManager();
			syncRoot = new object();
		}
	}
}
