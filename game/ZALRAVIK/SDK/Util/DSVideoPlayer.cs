/*
 * Wraps one native clip player kept by ZalraVikVpManager. The constructor asks the manager for a
 * player id once, and every other method passes that id with its arguments to the manager's static
 * calls. Close also puts CurrentID back to -1, the value it starts with.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ZALRAVIK.SDK.Util
{
	/// <summary>
	/// One native clip player of ZalraVikVpManager; CurrentID names the VideoPlayerForWindows that
	/// opened the clip last.
	/// </summary>
	public sealed class DSVideoPlayer
	{
		private readonly int m_playerId;

		public int CurrentID { get; set; } = -1;

		public DSVideoPlayer()
		{
			m_playerId = ZalraVikVpManager.Instance.CreateDSVideoPlayer();
		}

		public void Open(string file)
		{
			ZalraVikVpManager.OpenClip(m_playerId, file);
		}

		public void Loop(bool loop)
		{
			ZalraVikVpManager.SetLoop(m_playerId, loop);
		}

		public void GetDimension(ref int width, ref int height)
		{
			ZalraVikVpManager.GetVideoWidthHeight(m_playerId, ref width, ref height);
		}

		public int GetFrame(Color32[] frame)
		{
			// The array is pinned so its address stays fixed while the native side writes pixels
			// into it. The finally block frees the pin even if the call throws.
			GCHandle handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
			try
			{
				return ZalraVikVpManager.GetCurrentImage(m_playerId, handle.AddrOfPinnedObject());
			}
			finally
			{
				handle.Free();
			}
		}

		public void Play()
		{
			ZalraVikVpManager.PlayClip(m_playerId);
		}

		public void Pause()
		{
			ZalraVikVpManager.PauseClip(m_playerId);
		}

		public void Stop()
		{
			ZalraVikVpManager.StopClip(m_playerId);
		}

		public void Close()
		{
			ZalraVikVpManager.CloseClip(m_playerId);
			CurrentID = -1;
		}
	}
}
