using UnityEngine;
using System;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Registers one image target with ZalraVikPlugin and then reads its pose every frame. Load must
/// run after the plugin is inited, and Unload releases the target id.
/// </summary>
public class ZalraVikTarget : MonoBehaviour{
	[NonSerialized]
	private int TargetID = -1;
	public string NFTDataSetName;
	public string NFTDataName;
	public int NFTDataSetId = -1;
	public int NFTDataId = -1;

	//target in image pixel
	public float NFTPixelWidth = 0.0f;
	public float NFTPixelHeight = 0.0f;
	//target in world space
	[NonSerialized]
	private float NFTWidth = 0.0f;
	[NonSerialized]
	private float NFTHeight = 0.0f;
	public float NFTShowRatio = 0.0f;

	/// <summary>
	/// Load copies one file named NFTDataName plus each of these extensions. If any copy fails, the
	/// whole load is abandoned.
	/// </summary>
	private readonly string[] NFTDataExts = new string[]{ "fset", "fset3", "iset" };

	private bool visible;
	private Matrix4x4 transformationMatrix;


	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Awake(){
		TargetID = -1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool unpackStreamingAssetToCacheDir(string basename){
		String cachePath = UnityEngine.Application.temporaryCachePath  + "/ZalraVik/" + NFTDataSetName;
		String srcFilePath = UnityEngine.Application.streamingAssetsPath + "/ZalraVik/" + NFTDataSetName;
		if (!Directory.Exists (cachePath)) {
			Directory.CreateDirectory (cachePath);
		}
		// A file already in the cache is reused as is, so copying happens only on the first load.
		if (!File.Exists(Path.Combine(cachePath, basename))) {
			String assetPath = Path.Combine(srcFilePath, basename);

			// Because no JVM anymore, this package can be unpack directly, let unity do the unpacking work
			WWW www = new WWW (assetPath); // 不要使用zip里的相对路径,对于在apk中的assets目录,会报file not found

			while (!www.isDone) ;

			if (!string.IsNullOrEmpty (www.error)) {
				www.Dispose();
				return false;
			}
			File.WriteAllBytes(Path.Combine(cachePath, basename), www.bytes);
			www.Dispose();
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Load(bool isCloud){
		// Calling Load again while a target is loaded does nothing.
		if(TargetID != -1){
			return;
		}
		if (!ZalraVikPlugin.inited) {
			return;
		}

		string NFTFilePath = Application.streamingAssetsPath;
		string cfg = "";

		// A "://" means streamingAssetsPath is a URL that File APIs cannot read, as inside an APK,
		// so the files are copied to the cache first.
		if (NFTFilePath.Contains("://")) {
			NFTFilePath = Application.temporaryCachePath;

			if (!isCloud) {
				for (int i = 0; i < NFTDataExts.Length; i++) {
					string ext = NFTDataExts [i];
					string basename = NFTDataName + "." + ext;
					if (!unpackStreamingAssetToCacheDir (basename)) {
						// An empty path leaves cfg empty, so Load logs and returns below.
						NFTFilePath = "";
						break;
					}
				}
			}
		}

		if (!string.IsNullOrEmpty(NFTFilePath) && !string.IsNullOrEmpty(NFTDataName) && !string.IsNullOrEmpty (NFTDataSetName)) { // multiple targets in dataset
			// For example, set "Set" and name "poster" give "nft;<path>/ZalraVik/Set/poster". The
			// plugin gets the base path without an extension.
			cfg = "nft;" + Path.Combine (NFTFilePath + "/ZalraVik/" + NFTDataSetName, NFTDataName);

			if(isCloud){
				cfg = "nft;" + Path.Combine ((ZalraVikFileUtil.getCloudResourcePath() + "/ZalraVikCloud"), NFTDataName);
			}

			LogUtil.Log ( "cfg: " + cfg);
		}

		if (string.IsNullOrEmpty (cfg)) {
			LogUtil.Log("ZalraVikTarget === no file : " + NFTDataName);
			return;
		}

		TargetID = ZalraVikPlugin.zalravikAddTarget (cfg);

		if(TargetID == -1){
			LogUtil.Log("ZalraVikTarget === load target on Error : " + cfg);
			return;
		}

		// This must come after TargetID is assigned, because the setter forwards the value to the
		// plugin under that id.
		NFTScale = currentNFTScale;
		int dataSetId;
		int dataId;
		ZalraVikPlugin.zalravikGetTargetPatternInfo (TargetID, 0, null, out NFTWidth, out NFTHeight, out dataSetId, out dataId);
		// For example, a width of 200 from the plugin and an NFTPixelWidth of 800 give a ratio of
		// 0.25.
		NFTShowRatio = NFTWidth / NFTPixelWidth;
		LogUtil.Log("ZalraVikTarget === load target complete: " + cfg);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void LateUpdate() {
		float[] transformationArray = new float[16];
		if (TargetID == -1 || !ZalraVikPlugin.inited) {
			visible = false;
			return;
		}

		if (!Application.isPlaying) {
			return;
		}

		//get computed transform matrix
		visible = ZalraVikPlugin.zalravikGetTargetTransformation (TargetID, transformationArray);
		if (!visible) {
			return;
		}
		Matrix4x4 rhMatrix = MathFunctions.MatrixFromFloatArray (transformationArray);

		// convert to left-hand matrix from right-hand matrix
		transformationMatrix = MathFunctions.LHMatrixFromRHMatrix (rhMatrix);
		Matrix4x4 scale = Matrix4x4.Scale (Vector3.one * NFTShowRatio);
		Matrix4x4 x270deg = Matrix4x4.TRS (Vector3.zero, Quaternion.Euler(Vector3.right * 270), Vector3.one);
		Matrix4x4 centerOffscale = Matrix4x4.TRS (new Vector3 (NFTWidth / 2, 0, NFTHeight / 2), Quaternion.identity, Vector3.one);
		// The rightmost matrix applies first: scale, then the half-size shift, then a 270° turn
		// about X, then the target pose. For example, a 200×100 target is shifted by (100, 0, 50).
		transformationMatrix = transformationMatrix * x270deg * centerOffscale * scale;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Unload(){
		if (TargetID == -1) {
			return;
		}
		if (ZalraVikPlugin.inited) {
			ZalraVikPlugin.zalravikRemoveTarget (TargetID);
		}
		// The id is cleared even when the plugin is not inited, so Load can run again later.
		TargetID = -1;
	}

	public Matrix4x4 TransformationMatrix{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get{
			return transformationMatrix;
		}
	}

	public bool Visible{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get { 
			return visible;
		}
	}

	private float currentNFTScale = 0;


	private float NFTScale
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get { 
			return currentNFTScale;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set { 
			currentNFTScale = value;
			// Setting the value also sends it to the plugin as option 7 for this target.
			ZalraVikPlugin.zalravikSetTargetOptionFloat(TargetID, 7, value);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool RemoveBgImg(){//clear background image
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if (meshFilter != null){
			Destroy(meshFilter);
		}
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer != null){
			Destroy(meshRenderer);
		}
		return true;
	}
}
