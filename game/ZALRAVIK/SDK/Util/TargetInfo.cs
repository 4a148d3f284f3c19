/*
 * Holds one target's name, extension and display size, which is either a square placeholder or
 * scaled from integer sizes.
 */
using System.Runtime.CompilerServices;

namespace ZALRAVIK.SDK.Util
{
	public struct TargetInfo
	{
		public string name;

		public string extension;

		public float width;

		public float height;

		/// <summary>
		/// The placeholder reuses its name as the extension and takes DefaultLength (6) for both
		/// sides.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TargetInfo(string strName)
		{
			name = strName;
			extension = strName;
			float defaultLength = LoadDataSetHelper.DefaultLength;
			width = defaultLength;
			height = defaultLength;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TargetInfo(string strName, int iWidth, int iHeight, string strExt)
		{
			name = strName;
			// With a ratio of 0.01, a 640×480 target becomes 6.4×4.8.
			width = iWidth * LoadDataSetHelper.DefaultDisplayRatio;
			height = iHeight * LoadDataSetHelper.DefaultDisplayRatio;
			extension = strExt;
		}
	}
}
