/*
 * Declares the entry points of the native library on Android and Windows as P/Invoke stubs. None
 * has a managed body, so what each does lies in the library. The library and each function are
 * looked up on that function's first call, so a missing library or export fails with
 * DllNotFoundException or EntryPointNotFoundException at that call, not at startup. Default
 * marshalling applies: strings are copied in as 8-bit character strings and bool travels as a
 * 4-byte integer. Float or byte arrays are pinned for the call, so values the library writes into
 * them land in the caller's array.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

/*
 * ZalraVik_Unity 原生库接口 (Android / Windows)
 * */
public static class NativePluginAW
{
    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikInit();

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikRegisterLogCallback(ZalraVikPlugin.LogCallback callback);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetAlgorithmVersion(StringBuilder buffer, int length);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikGetErrorType();

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikClose();

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikIsOpen();

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikStop();

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikStartBackgroundCamera(float nearPlane, float farPlane, string vconf, byte[] cparaBuff, int cparaBuffLen, int reserved1, int reserved2, int reserved3);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetProjectMatrix(float nearPlane, float farPlane, float[] matrix);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetCameraParams(out int width, out int height);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetFrame();

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikProcessFrame();

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikUpdateFrame(IntPtr colors);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikUpdateFrame32(IntPtr colors32);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikUpdateSmallFrame32(int maxShortEdge, IntPtr colors32);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikUpdateFrameGL(int textureID);

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetUnityRenderTextureID(int textureID);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetTargetPatternInfo(int targetID, float[] matrix, out float width, out float height, out int imageSizeX, out int imageSizeY);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetTargetOptionBool(int targetID, int option);

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetTargetOptionFloat(int targetID, int option, float value);

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetTargetOptionBool(int targetID, int option, bool value);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetFrameDebugMode();

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetFrameDebugMode(bool debug);

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetFrameThreshold(int threshold);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikGetFrameThreshold();

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetFrameThresholdMode(int mode);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikGetFrameThresholdMode();

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikGetLabelingMode();

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetLabelingMode(int mode);

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetMatrixCodeType(int type);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikGetMatrixCodeType();

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetImageProcMode(int mode);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikGetImageProcMode();

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikSetNFTMultiMode(bool on);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetNFTMultiMode();

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikAddTarget(string cfg);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikRemoveTarget(int targetID);

    [DllImport("ZalraVik_Unity")]
    public static extern bool zalravikGetTargetTransformation(int targetID, float[] matrix);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikAuthEncryption(string str1, string str2, string str3, string str4,
        string str5, string str6, string str7, string str8, StringBuilder cipher, int length);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikRequestEncryption(string str1, string str2, string str3, string str4,
        string str5, string str6, string str7, string str8, string str9, int i, string str11, StringBuilder cipher, int length);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikResetMotionDetector();

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikDetectMotion();

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikGetFeaturesNumOfImage(out int keyNum);

    [DllImport("ZalraVik_Unity")]
    public static extern int zalravikSetMaxTargetNum(int num, int type);
}
