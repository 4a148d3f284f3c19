/*
 * Declares the same native entry points for iOS, bound to "__Internal". Unity's iOS player
 * resolves these against functions linked into the app binary itself rather than against a library
 * loaded at run time. Signatures and marshalling match the Android and Windows set, with two
 * exceptions. zalravikRequestCamera exists only here, and the small-frame update takes a managed
 * byte array and an out size instead of a raw pointer. Callers choosing between the two classes
 * must allow for those differences.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

/*
 * ZalraVik_Unity 原生库接口 (iOS)
 * */
public static class NativePluginIM
{
    [DllImport("__Internal")]
    public static extern void zalravikRequestCamera();

    [DllImport("__Internal")]
    public static extern bool zalravikInit();

    [DllImport("__Internal")]
    public static extern void zalravikRegisterLogCallback(ZalraVikPlugin.LogCallback callback);

    [DllImport("__Internal")]
    public static extern bool zalravikGetAlgorithmVersion(StringBuilder buffer, int length);

    [DllImport("__Internal")]
    public static extern int zalravikGetErrorType();

    [DllImport("__Internal")]
    public static extern bool zalravikClose();

    [DllImport("__Internal")]
    public static extern bool zalravikIsOpen();

    [DllImport("__Internal")]
    public static extern bool zalravikStop();

    [DllImport("__Internal")]
    public static extern bool zalravikStartBackgroundCamera(float nearPlane, float farPlane, string vconf, byte[] cparaBuff, int cparaBuffLen, int reserved1, int reserved2, int reserved3);

    [DllImport("__Internal")]
    public static extern bool zalravikGetProjectMatrix(float nearPlane, float farPlane, float[] matrix);

    [DllImport("__Internal")]
    public static extern bool zalravikGetCameraParams(out int width, out int height);

    [DllImport("__Internal")]
    public static extern bool zalravikGetFrame();

    [DllImport("__Internal")]
    public static extern bool zalravikProcessFrame();

    [DllImport("__Internal")]
    public static extern bool zalravikUpdateFrame(IntPtr colors);

    [DllImport("__Internal")]
    public static extern bool zalravikUpdateFrame32(IntPtr colors32);

    [DllImport("__Internal")]
    public static extern int zalravikUpdateSmallFrame32_iOS(int maxShortEdge, byte[] buffer, out int bufferSize);

    [DllImport("__Internal")]
    public static extern bool zalravikUpdateFrameGL(int textureID);

    [DllImport("__Internal")]
    public static extern void zalravikSetUnityRenderTextureID(int textureID);

    [DllImport("__Internal")]
    public static extern bool zalravikGetTargetPatternInfo(int targetID, float[] matrix, out float width, out float height, out int imageSizeX, out int imageSizeY);

    [DllImport("__Internal")]
    public static extern bool zalravikGetTargetOptionBool(int targetID, int option);

    [DllImport("__Internal")]
    public static extern void zalravikSetTargetOptionFloat(int targetID, int option, float value);

    [DllImport("__Internal")]
    public static extern void zalravikSetTargetOptionBool(int targetID, int option, bool value);

    [DllImport("__Internal")]
    public static extern bool zalravikGetFrameDebugMode();

    [DllImport("__Internal")]
    public static extern void zalravikSetFrameDebugMode(bool debug);

    [DllImport("__Internal")]
    public static extern void zalravikSetFrameThreshold(int threshold);

    [DllImport("__Internal")]
    public static extern int zalravikGetFrameThreshold();

    [DllImport("__Internal")]
    public static extern void zalravikSetFrameThresholdMode(int mode);

    [DllImport("__Internal")]
    public static extern int zalravikGetFrameThresholdMode();

    [DllImport("__Internal")]
    public static extern int zalravikGetLabelingMode();

    [DllImport("__Internal")]
    public static extern void zalravikSetLabelingMode(int mode);

    [DllImport("__Internal")]
    public static extern void zalravikSetMatrixCodeType(int type);

    [DllImport("__Internal")]
    public static extern int zalravikGetMatrixCodeType();

    [DllImport("__Internal")]
    public static extern void zalravikSetImageProcMode(int mode);

    [DllImport("__Internal")]
    public static extern int zalravikGetImageProcMode();

    [DllImport("__Internal")]
    public static extern void zalravikSetNFTMultiMode(bool on);

    [DllImport("__Internal")]
    public static extern bool zalravikGetNFTMultiMode();

    [DllImport("__Internal")]
    public static extern int zalravikAddTarget(string cfg);

    [DllImport("__Internal")]
    public static extern bool zalravikRemoveTarget(int targetID);

    [DllImport("__Internal")]
    public static extern bool zalravikGetTargetTransformation(int targetID, float[] matrix);

    [DllImport("__Internal")]
    public static extern int zalravikAuthEncryption(string str1, string str2, string str3, string str4,
        string str5, string str6, string str7, string str8, StringBuilder cipher, int length);

    [DllImport("__Internal")]
    public static extern int zalravikRequestEncryption(string str1, string str2, string str3, string str4,
        string str5, string str6, string str7, string str8, string str9, int i, string str11, StringBuilder cipher, int length);

    [DllImport("__Internal")]
    public static extern int zalravikResetMotionDetector();

    [DllImport("__Internal")]
    public static extern int zalravikDetectMotion();

    [DllImport("__Internal")]
    public static extern int zalravikGetFeaturesNumOfImage(out int keyNum);

    [DllImport("__Internal")]
    public static extern int zalravikSetMaxTargetNum(int num, int type);
}
