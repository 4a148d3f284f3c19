/*
 * Wraps a native marker-tracking library for Unity behind one static entry point per native
 * function, each choosing its binding at run time: NativePluginIM when Application.platform is
 * IPhonePlayer, NativePluginAW on every other platform, including the editor. Most methods forward
 * their arguments and return the native result unchanged, adding no caching or validation of their
 * own. The only managed state is the inited flag, changed by zalravikInit and zalravikClose, and
 * the registered log delegate with the GC handle that keeps it reachable. Frame pixels reach
 * managed arrays through pinned pointers. Strings come back through StringBuilder buffers whose
 * capacity is passed as the length limit.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using UnityEngine;

/// <summary>
/// Every branch tests only for IPhonePlayer, so a new platform added to the build falls through to
/// NativePluginAW unless the condition is changed in each method.
/// </summary>
public static class ZalraVikPlugin
{
  /// <summary>
  /// Set to true only by a successful zalravikInit and back to false only by a successful
  /// zalravikClose; a failed init or close leaves it unchanged.
  /// </summary>
  [NonSerialized]
  public static bool inited;
  /// <summary>
  /// LPStr marshalling turns the native char pointer into a managed string on each callback, so the
  /// handler never works with native memory directly.
  /// </summary>
  public delegate void LogCallback([MarshalAs(UnmanagedType.LPStr)] string msg);
  /// <summary>
  /// Holds the registered delegate in a static field so the instance whose function pointer native
  /// code received stays reachable after zalravikRegisterLogCallback returns.
  /// </summary>
  private static LogCallback logCallback;
  /// <summary>
  /// A normal (not pinned) handle on logCallback; IsAllocated tells whether one is outstanding,
  /// which lets both the replace and the unregister paths free it exactly once.
  /// </summary>
  private static GCHandle logCallbackGCH;

  /*
   * zalravikInit
   * HIROキャリブレーションデータの読み込み
   * 使用環境の初期化
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikInit()
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // Only this assignment or the one in the else branch decides the result; the false
      // initializer never survives, since both branches overwrite it.
      exeed_platform_result = NativePluginAW.zalravikInit();
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikInit();
    }

    if(exeed_platform_result)
    {
      inited = true;
    }

    return exeed_platform_result;
  }

  /*
   * zalravikRegisterLogCallback
   * ログ出力用のコールバック関数を登録する
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikRegisterLogCallback(LogCallback lcb)
  {
    // Registering a new callback frees the previous handle first; passing null frees the last one.
    if (lcb != null)
    {
      // Freeing the old handle before allocating keeps at most one handle alive: registering A and
      // then B leaves a single handle, on B.
      if (logCallbackGCH.IsAllocated) logCallbackGCH.Free();
      logCallback = lcb;
      // GCHandle.Alloc with the default Normal type keeps the delegate from being collected
      // without pinning it, which is enough for the function pointer handed to native code to stay
      // valid.
      logCallbackGCH = GCHandle.Alloc(logCallback);
    }
    // With a null argument the native side gets null before the handle is released below.
    if(Application.platform != RuntimePlatform.IPhonePlayer)
    {
      // Passes lcb rather than logCallback; on the non-null path they are the same delegate, and
      // on the null path this forwards null to unregister.
      NativePluginAW.zalravikRegisterLogCallback(lcb);
    }
    else
    {
      NativePluginIM.zalravikRegisterLogCallback(lcb);
    }
    // Unregistering frees the handle after the native call, if one was registered.
    if (lcb == null)
    {
      // Calling with null twice does no harm: the second time IsAllocated is false, so Free is
      // skipped.
      logCallback = null;
      if (logCallbackGCH.IsAllocated) logCallbackGCH.Free();
    }
  }

  /*
   * zalravikGetAlgorithmVersion()
   * アルゴリズムのバージョンを取得する
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string zalravikGetAlgorithmVersion()
  {
    // The 128-character capacity is also passed as the length argument, so the native side is told
    // how much room the buffer has.
    StringBuilder buf = new StringBuilder(128);
    bool gotVersion;
    if (Application.platform != RuntimePlatform.IPhonePlayer) // android
    {
      gotVersion = NativePluginAW.zalravikGetAlgorithmVersion (buf, buf.Capacity);
    }
    else // iOS
    {
      gotVersion = NativePluginIM.zalravikGetAlgorithmVersion (buf, buf.Capacity);
    }
    // Callers never get null here: on a false native result the buffer is ignored and the fixed
    // text "unknown" is returned.
    return gotVersion ? buf.ToString() : "unknown";
  }

  /*
   * zalravikGetErrorType()
   * エラータイプを取得する
   * int型での返却となるので、実行環境側の対応するenumを参照する事
   * 正常時は0、異常の場合はプラットフォーム毎に異なります
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikGetErrorType ()
  {
    // The -1 initializer is overwritten in both branches, so the caller always sees the native
    // error code; per the header, 0 means no error.
    int err_type = -1;
    if (Application.platform != RuntimePlatform.IPhonePlayer) // android
    {
      err_type = NativePluginAW.zalravikGetErrorType ();
    }
    else // iOS
    {
      err_type = NativePluginIM.zalravikGetErrorType ();
    }
    return err_type;
  }

  /*
   * zalravikClose
   * 終了処理
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikClose()
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      exeed_platform_result = NativePluginAW.zalravikClose();
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikClose();
    }

    if(exeed_platform_result)
    {
      inited = false;
    }

    return exeed_platform_result;
  }

  /*
   * zalravikIsOpen
   * hiarが起動されているかチェック
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikIsOpen()
  {
    // Asks the native side directly instead of reading inited, so the two can differ, for example
    // after a failed zalravikClose.
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      exeed_platform_result = NativePluginAW.zalravikIsOpen();
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikIsOpen();
    }
    return exeed_platform_result;
  }

  /*
   * zalravikStop
   * 解析停止
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikStop()
  {
    // Stopping leaves inited untouched; only a successful zalravikClose clears it.
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      exeed_platform_result = NativePluginAW.zalravikStop();
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikStop();
    }
    return exeed_platform_result;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikStartBackgroundCamera(string vconf, byte[] cparaBuff, int cparaBuffLen, float nearPlane, float farPlane) {
    bool exeed_platform_result = false;
    if (Application.platform != RuntimePlatform.IPhonePlayer)
    {
      // The native argument order differs from this method's: nearPlane and farPlane come first,
      // then vconf, cparaBuff and cparaBuffLen. The three trailing arguments are fixed at 0 and
      // cannot be set through this wrapper.
      exeed_platform_result = NativePluginAW.zalravikStartBackgroundCamera(nearPlane, farPlane, vconf, cparaBuff, cparaBuffLen, 0, 0, 0);
    }
    else
    {
      // cparaBuffLen is forwarded as given rather than taken from cparaBuff.Length, so the caller
      // must keep the two consistent.
      exeed_platform_result = NativePluginIM.zalravikStartBackgroundCamera(nearPlane, farPlane, vconf, cparaBuff, cparaBuffLen, 0, 0, 0);
    }
    return exeed_platform_result;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikGetProjectMatrix(float[] matrix)
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // matrix must already be allocated by the caller; it is passed straight through, and the two
      // leading arguments are fixed at 0.0f here.
      exeed_platform_result = NativePluginAW.zalravikGetProjectMatrix(0.0f, 0.0f, matrix);
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikGetProjectMatrix(0.0f, 0.0f, matrix);
    }
    return exeed_platform_result;
  }

  /*
   * zalravikGetCameraParams
   * カメラパラメータの取得
   *
   * width  :カメラ画像横幅
   * height :カメラ画像縦幅
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikGetCameraParams(out int width, out int height)
  {
    bool ret = false;
    if (Application.platform != RuntimePlatform.IPhonePlayer) // android
    {
      // Both branches assign width and height through the native out parameters, which is what
      // lets the method satisfy C#'s definite-assignment rule for its own outs.
      ret = NativePluginAW.zalravikGetCameraParams (out width, out height);
    }
    else // iOS
    {
      ret = NativePluginIM.zalravikGetCameraParams (out width, out height);
    }
    return ret;
  }

  /*
   * zalravikGetFrame
   * カメラ画像の取得
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikGetFrame()
  {
    // カメラ画像を取り込む準備
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // Returns the native success flag unchanged; nothing here tracks whether a frame was fetched
      // before zalravikProcessFrame or the UpdateFrame methods are called.
      exeed_platform_result = NativePluginAW.zalravikGetFrame();
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikGetFrame();
    }
    return exeed_platform_result;
  }

  /*
   * zalravikProcessFrame
   * マーカー認識 姿勢推定
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikProcessFrame()
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      exeed_platform_result = NativePluginAW.zalravikProcessFrame();
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikProcessFrame();
    }
    return exeed_platform_result;
  }

  /*
   * zalravikUpdateFrame
   * カメラ画像の展開
   *
   * ※事前にhiarGetImageSizeで取得した画像サイズの12倍の配列確保が必要
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikUpdateFrame([In, Out] Color[] colors)
  {
    // Pinning stops the GC from moving colors while native code writes through outArrayP. The
    // pointer is valid only until the Free below, so writing must be finished by the time the
    // native call returns.
    GCHandle hColors = GCHandle.Alloc (colors, GCHandleType.Pinned);
    IntPtr outArrayP = hColors.AddrOfPinnedObject ();
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      exeed_platform_result = NativePluginAW.zalravikUpdateFrame(outArrayP);
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikUpdateFrame(outArrayP);
    }

    // Released right after the call, whether the native side reported success or failure, so no
    // pinned handle outlives a frame update.
    hColors.Free ();

    return exeed_platform_result;
  }

  /*
   * zalravikUpdateFrame32
   * カメラ画像の展開
   *
   * ※事前にhiarGetImageSizeで取得した画像サイズの3倍の配列確保が必要
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikUpdateFrame32([In, Out] Color32[] colors32)
  {
    // Same pinning rule as zalravikUpdateFrame: the Color32 buffer must be large enough for the
    // whole frame, because the native side gets only a raw pointer and no length.
    GCHandle hColors = GCHandle.Alloc (colors32, GCHandleType.Pinned);
    IntPtr outArrayP = hColors.AddrOfPinnedObject ();
    bool exeed_platform_result = false;

    if ( Application.platform != RuntimePlatform.IPhonePlayer )
    {
      // Color32 is four bytes per element, against four floats for Color, which is why this path
      // and zalravikUpdateFrame need differently sized arrays for the same frame.
      exeed_platform_result = NativePluginAW.zalravikUpdateFrame32( outArrayP ); 
    }
    else
    {
      exeed_platform_result = NativePluginIM.zalravikUpdateFrame32( outArrayP );
    }
    hColors.Free ();
    return exeed_platform_result;
  }

  /// <summary>
  /// Calls only the NativePluginAW binding with no platform check; iOS callers use
  /// zalravikUpdateSmallFrame32_iOS instead.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikUpdateSmallFrame32(int max_short_edge, [In, Out] Color32[] smallBuffer)
  {
    // smallBuffer is pinned the same way as the full-frame buffers; only a pointer and
    // max_short_edge reach native code, so the array must already be large enough.
    GCHandle hBuff = GCHandle.Alloc(smallBuffer, GCHandleType.Pinned);
    IntPtr arrayP = hBuff.AddrOfPinnedObject();

    int size = 0;

    // The int from native code is returned as is; the 0 initializer is never returned, because
    // this line always overwrites it.
    size = NativePluginAW.zalravikUpdateSmallFrame32(max_short_edge, arrayP);

    hBuff.Free ();
    return size;
  }
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikUpdateSmallFrame32_iOS(int max_short_edge, [In, Out] byte[] smallBuffer, out int bufferSize )
  {
    // Passes the byte array itself instead of a pinned pointer, leaving the interop marshaller to
    // handle it for the duration of the call. bufferSize is assigned by the native out parameter.
    return NativePluginIM.zalravikUpdateSmallFrame32_iOS(max_short_edge, smallBuffer, out bufferSize);
  }    

  /*
   * zalravikUpdateFrameGL
   * 背景カメラ画像の展開 (GL)
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikUpdateFrameGL(int textureID)
  {
    bool exeed_platform_result = false;
    if (Application.platform != RuntimePlatform.IPhonePlayer){
      // textureID is forwarded as a plain int handle; only the boolean result shows whether the
      // update happened.
      exeed_platform_result = NativePluginAW.zalravikUpdateFrameGL(textureID);
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikUpdateFrameGL(textureID);
    }
    return exeed_platform_result;
  }

  /*
   * zalravikSetUnityRenderTextureID
   * Unity側のRenderTextureIDの設定
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetUnityRenderTextureID(int textureID)
  {
    if (Application.platform != RuntimePlatform.IPhonePlayer){
      // Returns nothing, so callers cannot tell from this method whether the texture ID was
      // accepted.
      NativePluginAW.zalravikSetUnityRenderTextureID(textureID);
    }
    else{
      NativePluginIM.zalravikSetUnityRenderTextureID(textureID);
    }
  }

  /*
   * zalravikGetTargetPatternInfo
   * マーカーのパターン情報を取得
   *
   * ターゲットID   targetID          in
   * パターンID     patternID         in
   * 変換行列       matrix            out
   * 横幅(mm)       width             out
   * 高さ(mm)       height            out
   * 画像サイズX幅  imageSizeX        out
   * 画像サイズY幅  imageSizeY        out
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikGetTargetPatternInfo(int targetID, int patternID, float[] matrix, out float width, out float height, out int imageSizeX, out int imageSizeY)
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // The out values come from whichever binding runs, and matrix is written into the caller's
      // array.
      exeed_platform_result = NativePluginAW.zalravikGetTargetPatternInfo(targetID, matrix, out width, out height, out imageSizeX, out imageSizeY);
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikGetTargetPatternInfo(targetID, matrix, out width, out height, out imageSizeX, out imageSizeY);
    }
    return exeed_platform_result;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikGetTargetOptionBool(int targetID, int option)
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // option is an integer code forwarded untouched; the wrapper defines no constants for it.
      exeed_platform_result = NativePluginAW.zalravikGetTargetOptionBool(targetID, option);
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikGetTargetOptionBool(targetID, option);
    }
    return exeed_platform_result;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetTargetOptionFloat(int targetID, int option, float value)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // The float and bool option setters have no return value, so a rejected option or target ID
      // gives no signal here.
      NativePluginAW.zalravikSetTargetOptionFloat(targetID, option, value);
    }
    else{
      NativePluginIM.zalravikSetTargetOptionFloat(targetID, option, value);
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetTargetOptionBool(int targetID, int option, bool value)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      NativePluginAW.zalravikSetTargetOptionBool(targetID, option, value);
    }
    else{
      NativePluginIM.zalravikSetTargetOptionBool(targetID, option, value);
    }
  }

  /*
   * zalravikGetFrameDebugMode
   * getFrame時のデバッグ表示モードの設定取得
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikGetFrameDebugMode()
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // Neither the getter nor zalravikSetFrameDebugMode caches the mode on the managed side, so
      // every get reads the current native setting.
      exeed_platform_result = NativePluginAW.zalravikGetFrameDebugMode();
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikGetFrameDebugMode();
    }
    return exeed_platform_result;
  }

  /*
   * zalravikSetFrameDebugMode
   * getFrame時のデバッグ表示モードの変更
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetFrameDebugMode(bool debug)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      NativePluginAW.zalravikSetFrameDebugMode(debug);
    }
    else{
      NativePluginIM.zalravikSetFrameDebugMode(debug);
    }
  }

  /*
   * zalravikSetFrameThreshold
   * 2値化しきい値の設定
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetFrameThreshold(int threshold)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // No range check is applied; any int, including a negative one, reaches the native threshold
      // setter.
      NativePluginAW.zalravikSetFrameThreshold(threshold);
    }
    else{
      NativePluginIM.zalravikSetFrameThreshold(threshold);
    }
  }

  /*
   * zalravikGetFrameThreshold
   * 2値化しきい値の設定取得
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikGetFrameThreshold()
  {
    int ret = 0;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // Like the other getters, this reads back the native value on every call rather than
      // remembering what zalravikSetFrameThreshold was given.
      ret = NativePluginAW.zalravikGetFrameThreshold();
    }
    else{
      ret = NativePluginIM.zalravikGetFrameThreshold();
    }
    return ret;
  }

  /*
   * zalravikSetFrameThresholdMode
   * 2値化しきい値のモード切替
   *
   * mode  0: 自動（デフォルト）  1: 手動
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetFrameThresholdMode(int mode)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // mode is forwarded without validation, so values other than those listed in the header also
      // reach native code.
      NativePluginAW.zalravikSetFrameThresholdMode(mode);
    }
    else{
      NativePluginIM.zalravikSetFrameThresholdMode(mode);
    }
  }

  /*
   * zalravikGetFrameThresholdMode
   * 2値化しきい値のモード取得
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikGetFrameThresholdMode()
  {
    int ret = 0;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      ret = NativePluginAW.zalravikGetFrameThresholdMode();
    }
    else{
      ret = NativePluginIM.zalravikGetFrameThresholdMode();
    }
    return ret;
  }

  /*
   * zalravikGetLabelingMode
   * ラベリング手法の取得
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikGetLabelingMode()
  {
    int ret = 0;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // The 0 initializer is always replaced by the native value, so 0 from this method is a real
      // native answer.
      ret = NativePluginAW.zalravikGetLabelingMode();
    }
    else{
      ret = NativePluginIM.zalravikGetLabelingMode();
    }
    return ret;
  }

  /*
   * zalravikSetLabelingMode
   * ラベリング手法の変更
   *
   * mode  0: 黒マーカー 1: 白マーカー 2: 黒,白マーカー両方
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetLabelingMode(int mode)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // Setter and getter share only native state; changing the mode here is visible through
      // zalravikGetLabelingMode on the next call.
      NativePluginAW.zalravikSetLabelingMode(mode);
    }
    else{
      NativePluginIM.zalravikSetLabelingMode(mode);
    }
  }

  /*
   * zalravikSetMatrixCodeType
   * 行列コードマーカー種別切り替え
   *
   * type  0: 従来品種 1: ECC200品種
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetMatrixCodeType(int type)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // The type code passes through unchecked; zalravikGetMatrixCodeType returns whatever native
      // code then reports.
      NativePluginAW.zalravikSetMatrixCodeType(type);
    }
    else{
      NativePluginIM.zalravikSetMatrixCodeType(type);
    }
  }

  /*
   * zalravikGetMatrixCodeType
   * 行列コードマーカー種別取得
   *
   * type  0: 従来品種 1: ECC200品種
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikGetMatrixCodeType()
  {
    int ret = 0;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      ret = NativePluginAW.zalravikGetMatrixCodeType();
    }
    else{
      ret = NativePluginIM.zalravikGetMatrixCodeType();
    }
    return ret;
  }

  /*
   * zalravikSetImageProcMode
   * 画像の取得方向の切り替え
   *
   * mode  0: 通常（デフォルト）  1: HMD用
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetImageProcMode(int mode)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // mode is forwarded as an int without validation; zalravikGetImageProcMode reads it back
      // from native code.
      NativePluginAW.zalravikSetImageProcMode(mode);
    }
    else{
      NativePluginIM.zalravikSetImageProcMode(mode);
    }
  }

  /*
   * zalravikGetImageProcMode
   * 画像の取得方向の取得
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikGetImageProcMode()
  {
    int ret = 0;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      ret = NativePluginAW.zalravikGetImageProcMode();
    }
    else{
      ret = NativePluginIM.zalravikGetImageProcMode();
    }
    return ret;
  }

  /*
   * zalravikSetNFTMultiMode
   * NFTマルチの切り替え
   *
   * mode true: オン false: オフ
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void zalravikSetNFTMultiMode(bool on)
  {
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // The bool is passed directly; zalravikGetNFTMultiMode below reports the native setting
      // rather than a managed copy.
      NativePluginAW.zalravikSetNFTMultiMode(on);
    }
    else{
      NativePluginIM.zalravikSetNFTMultiMode(on);
    }
  }

  /*
   * zalravikGetNFTMultiMode
   * NFTマルチの設定取得
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikGetNFTMultiMode()
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      exeed_platform_result = NativePluginAW.zalravikGetNFTMultiMode();
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikGetNFTMultiMode();
    }
    return exeed_platform_result;
  }

  /*
   * zalravikAddTarget
   *
   *ターゲットを追加する
   *cfg :ターゲット定義ファイル情報
   *ret :ターゲットID。エラー時は-1
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikAddTarget(string cfg)
  {
    int targetID = 0;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // The returned ID is the key later passed to zalravikRemoveTarget,
      // zalravikGetTargetTransformation, zalravikGetTargetPatternInfo and the target option calls.
      targetID = NativePluginAW.zalravikAddTarget(cfg);
    }
    else{
      targetID = NativePluginIM.zalravikAddTarget(cfg);
    }
    return targetID;
  }

  /*
   * zalravikRemoveTarget
   *
   *ターゲットを削除する
   *targetID:ターゲットID
   *ret     :処理実行結果
   *
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikRemoveTarget(int targetID)
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // Removing does not touch any managed state; the ID is simply forwarded, and the native
      // result is returned.
      exeed_platform_result = NativePluginAW.zalravikRemoveTarget(targetID);
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikRemoveTarget(targetID);
    }
    return exeed_platform_result;
  }

  /*
   * zalravikGetTargetTransformation
   * 指定したターゲットの変換行列を取得
   * 指定したターゲットが見つからない場合はfalse
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static bool zalravikGetTargetTransformation(int targetID, float[] matrix)
  {
    bool exeed_platform_result = false;
    if(Application.platform != RuntimePlatform.IPhonePlayer){
      // matrix is written in place; the wrapper neither allocates it nor checks its length before
      // handing it to native code.
      exeed_platform_result = NativePluginAW.zalravikGetTargetTransformation(targetID, matrix);
    }
    else{
      exeed_platform_result = NativePluginIM.zalravikGetTargetTransformation(targetID, matrix);
    }
    return exeed_platform_result;
  }

  /*
   * zalravikAuthEncryption
   *
   *暗号化キー文字列生成
   *
   *str1 :データストリーミング基準時間
   *str2 :データ通信開放時間
   *str3 :ローカル同一ユーザー除外識別ID
   *str4 :クラウド同一ユーザー除外識別ID
   *str5 :ローカルコンテンツ名
   *str6 :クラウドコンテンツ名
   *str7 :制約条件対象名
   *str8 :制約条件対象名値
   *ret  :暗号化キー文字列(失敗時は"unknown")
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string zalravikAuthEncryption(string str1, string str2, string str3, string str4,
      string str5, string str6, string str7, string str8)
  {
    // The 512 capacity doubles as the length limit passed to native code, which writes the key
    // into cipher.
    StringBuilder cipher = new StringBuilder(512);
    int ret;
    if(Application.platform != RuntimePlatform.IPhonePlayer){ // android
      ret = NativePluginAW.zalravikAuthEncryption(str1, str2, str3, str4, str5,
          str6, str7, str8, cipher, cipher.Capacity);
    }else{ // iOS
      ret = NativePluginIM.zalravikAuthEncryption(str1, str2, str3, str4, str5,
          str6, str7, str8, cipher, cipher.Capacity);
    }

    // Only a native return of 0 yields the buffer contents; any other value, for example 1, gives
    // "unknown", so callers must compare against that string.
    return (ret == 0) ? cipher.ToString() : "unknown";
  }

  /*
   * zalravikRequestEncryption
   *
   *解析要求用暗号化キー文字列生成
   *
   *str1:データストリーミング基準時間
   *str2:データ通信開放時間
   *str3:暗号化キー文字列
   *str4:キー管理共有生成時間
   *str5:運用管理ユーザー識別ID
   *str6:運用管理ユーザー共有キ－
   *str7:クラウドコンテンツ名
   *str8:制約条件対象名
   *str9:制約条件対象名値
   *i   :解析枚数
   *str11:データ種別
   *ret  :暗号化キー文字列(失敗時は"unknown")
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string zalravikRequestEncryption(string str1, string str2, string str3, string str4,
      string str5, string str6, string str7, string str8, string str9, int i, string str11)
  {
    // Capacity 1024 gives the request key twice the room of zalravikAuthEncryption's 512; a zero
    // native result means success.
    StringBuilder cipher = new StringBuilder(1024);
    int ret;

    if(Application.platform != RuntimePlatform.IPhonePlayer){ // android
      ret = NativePluginAW.zalravikRequestEncryption(str1, str2, str3, str4, str5,
          str6, str7, str8, str9, i, str11, cipher, cipher.Capacity);
    }else{ // iOS
      // The same argument order goes to both bindings, with the integer i placed between str9 and
      // str11.
      ret = NativePluginIM.zalravikRequestEncryption(str1, str2, str3, str4, str5,
          str6, str7, str8, str9, i, str11, cipher, cipher.Capacity);
    }
    // As in zalravikAuthEncryption, only a zero result returns the buffer contents; everything
    // else becomes "unknown".
    return (ret == 0) ? cipher.ToString() : "unknown";
  }

  /*
   * zalravikResetMotionDetector
   * モーションベースモードでの追跡対象異動検知をリセットする
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikResetMotionDetector()
  {
    int exeed_platform_result = 0;

    if (Application.platform != RuntimePlatform.IPhonePlayer)
    {
      // The native int result is returned unchanged; the 0 initializer is always overwritten
      // before the return.
      exeed_platform_result = NativePluginAW.zalravikResetMotionDetector();
    }
    else
    {
      exeed_platform_result = NativePluginIM.zalravikResetMotionDetector();
    }
    
    return exeed_platform_result;
  }
  
  /*
   * zalravikDetectMotion
   * 現在のフレームがモーションベースモードでの追跡対象異動に該当するか検知
   */
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikDetectMotion()
  {
    int exeed_platform_result = 0;

    if (Application.platform != RuntimePlatform.IPhonePlayer)
    {
      // Reports the native result for the current frame as an int, with no interpretation on the
      // managed side.
      exeed_platform_result = NativePluginAW.zalravikDetectMotion();
    }
    else
    {
      exeed_platform_result = NativePluginIM.zalravikDetectMotion();
    }
    
    return exeed_platform_result;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikGetFeaturesNumOfImage(out int keyNum)
  {
    // Needs no initializer, because each branch assigns it; keyNum is likewise set by the native
    // out parameter on either path.
    int exeed_platform_result;
    if (Application.platform != RuntimePlatform.IPhonePlayer)
    {
      exeed_platform_result = NativePluginAW.zalravikGetFeaturesNumOfImage(out keyNum);
    }
    else
    {
      exeed_platform_result = NativePluginIM.zalravikGetFeaturesNumOfImage(out keyNum);
    }
    return exeed_platform_result;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static int zalravikSetMaxTargetNum(int num, int type)
  {
    int exeed_platform_result = 0;
    if (Application.platform != RuntimePlatform.IPhonePlayer)
    {
      // num and type are forwarded as given, with no check against the number of targets already
      // added.
      exeed_platform_result = NativePluginAW.zalravikSetMaxTargetNum(num, type);
    }
    else
    {
      exeed_platform_result = NativePluginIM.zalravikSetMaxTargetNum(num, type);
    }
    return exeed_platform_result;
  }
}
