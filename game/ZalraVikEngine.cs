/*
 * Runs a camera-based image-tracking AR session in Unity on top of the native ZalraVikPlugin.
 * Awake initialises the plugin and checks its algorithm version. Start loads targets, starts the
 * background camera and starts authorisation, and each Update pumps a queue and calls UpdateAR.
 * The first frame on which the native camera reports open, UpdateAR builds the projection matrix,
 * a textured background quad with its own orthographic camera, and the viewports of every
 * ZalraVikCamera; after that it copies each new frame into the texture. The orientation flags feed
 * all of these, so they must be set before that first configured frame, while pause, stop and
 * destroy tear down the native session and the generated objects.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Eye;
using System.Collections.Generic;
using Eye.Opencv;
using System.Threading;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.IO;
using LitJson;

/// <summary>
///AR引擎类。
/// </summary>
public class ZalraVikEngine : MonoBehaviour
{
    /// <summary>
    /// Static and shared by all instances; loadConfig overwrites it with the "isDebug" entry of the
    /// config asset.
    /// </summary>
    public static bool ISDEBUG = false;
    /// <summary>
    /// While false, StartAR appends " -format=BGRA" to the iOS and Android camera option strings.
    /// </summary>
    private bool AllowNonRGBCamera = false;
    /// <summary>
    /// If StartAR fails while this is set, Start returns at once, so orientation, Oauth keys,
    /// config loading and authorisation are all skipped.
    /// </summary>
    private bool AutoStartAR = true;
    /// <summary>
    /// An empty AppKey or Secret makes Awake skip plugin initialisation and makes the first StartAR
    /// call show an error dialog; trimmed copies go to Oauth and to the crash-log upload.
    /// </summary>
    public string AppKey = "";
    public string Secret = "";
    /// <summary>
    /// Set through useZalraVikCloudReco; while true and no target is recognised, UpdateAR passes
    /// the small camera texture to cloudReco every frame.
    /// </summary>
    public bool useCloudRecognition = false;
    public CloudReco cloudReco;

    #region Hide & Private

    /// <summary>
    /// StartAR copies this into NFTMultiMode, and maxImageNum reaches the plugin as the target
    /// limit only when this is true.
    /// </summary>
    [HideInInspector]
    public bool MultiMode;

    [HideInInspector]
    public int maxImageNum = 1;

    /// <summary>
    /// Set by FoundTarget and cleared by LostTarget; while true, UpdateAR skips cloud updates and
    /// resets cloudReco's count and state every frame.
    /// </summary>
    private bool isReco = false;

    #endregion

    /// <summary>
    /// Failure text from the authorisation request; OnGUI draws it at (commentX, commentY), but
    /// only after the camera scene is configured.
    /// </summary>
    private string comment;
    private int commentX = 0;
    private int commentY = 0;
    /// <summary>
    /// Replaced in Awake by the plugin's algorithm version, which is then compared with
    /// expectedVersion.
    /// </summary>
    private string _version = "0.0.0";
    /// <summary>
    /// True from a successful zalravikStartBackgroundCamera until StopAR or pauseAR, and every AR
    /// entry point checks it first; StartAR returns false while it is already true.
    /// </summary>
    private bool _running = false;
    /// <summary>
    /// Records that a pause stopped a running session, so the matching resume restarts it only in
    /// that case.
    /// </summary>
    private bool _runOnUnpause = false;

    /// <summary>
    /// Stays false until UpdateAR has built the projection, background and viewports for the open
    /// camera; StartAR resets both flags so each new run configures again and logs the wait message
    /// once.
    /// </summary>
    private bool _sceneConfigForCamera = false;
    private bool _sceneConfigForCameraWaitingMessageLogged = false;
    /// <summary>
    /// Selects the Color32 frame path in CreateCameraBackgroundMesh, the only path that also
    /// creates the small texture used for cloud recognition.
    /// </summary>
    bool _useColor32 = true;
    /// <summary>
    /// Name of a TextAsset under Resources/cameradata whose raw bytes StartAR hands to the plugin;
    /// if it is missing, StartAR returns false without a dialog.
    /// </summary>
    public string cameraParam = "320x240.0xe5b64a67.1.9.3105.20110608084919.r1455.r1455.dat";

    /// <summary>
    /// StartAR picks one of these option strings by Application.platform and passes it to the
    /// plugin; platforms it does not list get an empty string.
    /// </summary>
    private string cameraConfigMacOSX = "-device=0 -channel=0";
    private string cameraConfigiOS = "-device=0 -channel=0";
    private string cameraConfigWindows =
        "-showDialog=0 " +
        "-device=MS_WDM " +
        "-connectDisplay=add " +
        "-device_type=OVMEDIA1604_600 " +
        "-dual_camera=0 " +
        "-res=1280x720 " +
        "-fps=30 " +
        "-block_mode=1 " +
        "-AE=0 " +
        "-exposure=0 " +
        "-focus=FAR " +
        "-channel=0 " +
        "-dual_channel=1 " +
        "-dual_mode=0";
    private string cameraConfigWindowsStore =
        "-showSettings " +
        "-connectDisplay=false";
    private string cameraConfigAndroid =
        "-res=640x360 " +
        "-device=0 " +
        "-channel=0";

    /// <summary>
    /// Layer of the background quad; the background camera's culling mask is built from it, so that
    /// camera renders only this layer.
    /// </summary>
    protected int backgroundLayer = 30;
    Matrix4x4 _cameraProjectionMatrix;
    int _cameraWidth = 0, _cameraHeight = 0;
    Color32[] _cameraColor32Array = null;
    Color[] _cameraColorArray = null;
    Material _cameraMaterial = null;
    Texture2D _cameraTexture = null;
    Texture2D _smallCameraTexture = null;
    GameObject _cameraBgMesh = null;
    Camera _cameraBackground = null;
    GameObject _cameraBg = null;
    Camera clearCamera = null;

    /// <summary>
    /// The same clip planes go to the plugin in StartAR and to every ZalraVikCamera, which keeps
    /// their projections consistent.
    /// </summary>
    float FarPlane = 300f;
    float NearPlane = 3f;
    /// <summary>
    /// These three flags are set from the screen orientation on iOS and Android only, and are read
    /// by the projection matrix, the background camera and the quad's UVs.
    /// </summary>
    private bool ContentRotate90 = false;
    private bool ContentFlipV = false;
    private bool ContentFlipH = false;

    /// <summary>
    /// Static, so every engine instance shares it; GetZalraVikTargetManager fills it lazily.
    /// </summary>
    public static ZalraVikTargetManager _zalravikTargetManager;

    /// <summary>
    /// Backing value of CameraBackground; it is false until ConfigureForegroundCameras sets it, so
    /// no frame is copied into the texture before then.
    /// </summary>
    private bool currentCameraBg;
    private bool currentNFTMultiMode;
    /// <summary>
    /// Set in Awake when a key is empty; StartAR clears it when it raises the dialog, so that
    /// message appears once.
    /// </summary>
    private bool noAppkeyOrSecret;

    private string expectedVersion = "1.0";
    private bool versionError = false;

    private bool showGUIErrorDialog = false;
    private string showGUIErrorDialogContent = "";
    private Rect showGUIErrorDialogWinRect = new Rect(120f, 0, 360f, 100f);
    /// <summary>
    /// Target IDs already passed to OnCloudSuccess, so each ID starts at most one bundle load.
    /// </summary>
    private List<string> nftDataNames = new List<string>();
    private GameObject mGameObject;

    /// <summary>
    /// StartAR casts the plugin's zalravikGetErrorType result to this enum; only DEVICE_UNAVAILABLE
    /// gets its own dialog text.
    /// </summary>
    public enum ZalraVik_ERROR
    {
        ZalraVik_ERROR_NONE = 0,
        ZalraVik_ERROR_GENERIC = -1,
        ZalraVik_ERROR_OUT_OF_MEMORY = -2,
        ZalraVik_ERROR_OVERFLOW = -3,
        ZalraVik_ERROR_NODATA = -4,
        ZalraVik_ERROR_IOERROR = -5,
        ZalraVik_ERROR_EOF = -6,
        ZalraVik_ERROR_TIMEOUT = -7,
        ZalraVik_ERROR_INVALID_COMMAND = -8,
        ZalraVik_ERROR_INVALID_ENUM = -9,
        ZalraVik_ERROR_THREADS = -10,
        ZalraVik_ERROR_FILE_NOT_FOUND = -11,
        ZalraVik_ERROR_LENGTH_UNAVAILABLE = -12,
        ZalraVik_ERROR_DEVICE_UNAVAILABLE = -13,
        ZalraVik_ERROR_NO_APPKEY_OR_SECRET = -14,
    }

    // Awake is called when the script instance is being loaded.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        // On iOS the camera is requested natively, and the calling thread then blocks for two
        // seconds before initialisation goes on.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            NativePluginIM.zalravikRequestCamera();
            System.Threading.Thread.Sleep(2000);
        }

        // Returning here skips plugin init, the version check, target preparation, the target
        // manager lookup and the certificate callback.
        if (String.IsNullOrEmpty(AppKey) || String.IsNullOrEmpty(Secret))
        {
            noAppkeyOrSecret = true;
            return;
        }

        if (ZalraVikPlugin.zalravikInit())
        {
            _version = ZalraVikPlugin.zalravikGetAlgorithmVersion();

            try
            {
                // A mismatch only sets versionError, which OnGUI shows as a label; initialisation
                // carries on regardless.
                if (!expectedVersion.Equals(_version))
                {
                    versionError = true;
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }

            LogUtil.Log("ZalraVikEngine == ZalraVik version " + _version + " initialised.");
        }
        else
        {
            LogUtil.Log("ZalraVikEngine == ZalraVik initialising Error");
        }

        // Every ZalraVikTarget in the scene gets RemoveBgImg here, before Start calls Load on the
        // same targets.
        ZalraVikTarget[] targetList = GameObject.FindObjectsOfType(typeof(ZalraVikTarget)) as ZalraVikTarget[];

        for (int i = 0; i < targetList.Length; i++)
        {
            ZalraVikTarget target = targetList[i];
            target.RemoveBgImg();
            LogUtil.Log("ZalraVikEngine Awake: Load target");
        }

        _zalravikTargetManager = GetZalraVikTargetManager();

        // Process-wide setting: connections that go through ServicePointManager accept a server
        // certificate only when validation reports no SSL policy errors.
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
    }

    public static void Log(object message)
    {
        LogUtil.Log(message);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual ZalraVikTargetManager GetZalraVikTargetManager()
    {
        // Searches this object and its parents only while the static is null; later calls return
        // the cached manager, even when they come from another engine.
        if (_zalravikTargetManager == null)
        {
            _zalravikTargetManager = this.gameObject.GetComponentInParent<ZalraVikTargetManager>();
        }
        return _zalravikTargetManager;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnEnable()
    {
        RuntimePlatform platform = Application.platform;
        if (platform == RuntimePlatform.IPhonePlayer)
        {
            return;
        }
        else if (platform == RuntimePlatform.Android)
        {
            return;
        }
    }

    /// <summary>
    /// Start is called just before any of the Update methods is called the first time. Used to initialize AR.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        // CloudReco is built before anything else, because UpdateAR may call cloudReco.update on
        // the first frame after StartAR succeeds.
        cloudReco = new CloudReco(this);

        // Loads only the scene's local targets here; cloud targets are loaded later by LoadBundle
        // with isCloud true.
        loadTarget(false);

        if (Application.isPlaying)
        {
            if (AutoStartAR)
            {
                if (!StartAR())
                {
                    return;
                }
            }
        }

        // Sets the orientation flags here, before the first Update, so UpdateAR's first
        // configuration already uses them.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            SetContentForScreenOrientation(false);
        }

        // The keys go to Oauth before loadConfig and startAuth run, so the request sees both the
        // keys and any configured oauthUrl.
        Oauth.setAppKey(AppKey.Trim());

        Oauth.setAppSecret(Secret.Trim());

        loadConfig();

        // Authorisation is tried only when the network is reachable; without it, comment stays
        // empty and OnGUI draws no overlay.
        bool isNetWorkEnabled = Application.internetReachability != NetworkReachability.NotReachable;
        if (isNetWorkEnabled)
        {
            startAuth();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void loadTarget(bool isCloud)
    {
        // Calls Load on every ZalraVikTarget in the scene, passing isCloud through.
        ZalraVikTarget[] targetList = GameObject.FindObjectsOfType(typeof(ZalraVikTarget)) as ZalraVikTarget[];

        for (int i = 0; i < targetList.Length; i++)
        {
            ZalraVikTarget target = targetList[i];
            target.Load(isCloud);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void loadConfig()
    {
        // Reads an optional JSON TextAsset named "zalravikConfig" from Resources; if it is absent,
        // Oauth.oauthUrl and ISDEBUG keep their values.
        TextAsset needConfigAsset = Resources.Load("zalravikConfig", typeof(TextAsset)) as TextAsset;
        if (needConfigAsset != null)
        {
            string str = needConfigAsset.text.ToString();
            JSONNode config = JSONNode.Parse(str);
            string oauthUrl = config["oauthUrl"].ToString();
            ISDEBUG = config["isDebug"].AsBool;
            // An empty "oauthUrl" value leaves the Oauth default in place.
            if (!(String.IsNullOrEmpty(oauthUrl)))
            {
                Oauth.oauthUrl = oauthUrl;
            }
            LogUtil.Log(str);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void startAuth()
    {
        // The first callback uploads the crash log from the temporary cache folder, if one exists.
        // The second receives the failure text, stores it in comment and picks a random spot to
        // draw it.
        ZalraVikUtils.authRequest(delegate () {

            string logPath = Application.temporaryCachePath;
            string fileName = "crashlog.txt";
            if (File.Exists(Path.Combine(logPath, fileName)))
            {
                ZalraVikUtils.uploadCrashLog(Path.Combine(logPath, fileName), AppKey.Trim(), Secret.Trim());
            }
        }, delegate (string result) {
            comment = result;

            int screenW = Screen.width;

            int screenH = Screen.height;

            System.Random rnd = new System.Random();
            // On mobile the ranges start at 50; when not rotated, X is drawn from the screen
            // height and Y from the width.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if (ContentRotate90)
                {
                    commentX = rnd.Next(50, screenW - 500);
                    commentY = rnd.Next(50, screenH - 200);
                }
                else
                {
                    commentX = rnd.Next(50, screenH - 500);
                    commentY = rnd.Next(50, screenW - 200);
                }
            }
            else
            {
                // Math.Abs keeps the upper bound non-negative when the window is narrower than 500
                // or shorter than 70 pixels.
                commentX = rnd.Next(0, Math.Abs(screenW - 500));
                commentY = rnd.Next(0, Math.Abs(screenH - 70));
            }

            LogUtil.Log("ZalraVikEngine == screenW== " + screenW + " screenH== " + screenH);

            LogUtil.Log("ZalraVikEngine == auth failed: " + comment);
        });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnApplicationPause(bool paused)
    {
        LogUtil.Log("ZalraVikEngine == --OnApplicationPause:  " + paused.ToString());
        // A pause stops a running session and flags it; the resume restarts only a session that
        // the pause itself stopped.
        if (paused)
        {
            if (_running)
            {
                _runOnUnpause = true;
                // pauseAR stops only the native session and keeps the background objects; after
                // StartAR resets _sceneConfigForCamera, UpdateAR reuses them because it recreates
                // only null ones.
                pauseAR();
            }
        }
        else
        {
            if (_runOnUnpause)
            {
                _runOnUnpause = false;
                StartAR();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        // The operation queue is pumped every frame before UpdateAR, whether or not AR is running.
        Ripple.Operation.Single<Ripple.Operation.Queue>.instance().Update();
        if (Application.isPlaying)
        {
            UpdateAR();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnApplicationQuit()
    {
        LogUtil.Log("ZalraVikEngine == --OnApplicationQuit()");
        // StopAR returns false and does nothing if the session already stopped.
        StopAR();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDisable()
    {
        LogUtil.Log("ZalraVikEngine == ---OnDisable()");
        RuntimePlatform platform = Application.platform;
        // On iOS and Android the log callback stays registered; on other platforms it is cleared
        // with null.
        if (platform == RuntimePlatform.IPhonePlayer)
        {
            return;
        }
        else if (platform == RuntimePlatform.Android)
        {
            return;
        }
        ZalraVikPlugin.zalravikRegisterLogCallback(null);
    }

    /// <summary>
    /// 销毁AR（整个程序退出时调用）
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDestroy()
    {
        LogUtil.Log("ZalraVikEngine == ---OnDestroy()");
        LogUtil.Log("ZalraVikEngine == Shutting down ZalraVik");
        // The generated background objects are destroyed before the plugin is closed; a close
        // failure is only logged.
        DestroyCameraBackground();
        if (!ZalraVikPlugin.zalravikClose())
        {
            LogUtil.Log("ZalraVikEngine == Error shutting down ZalraVik.");
        }
    }

    /// <summary>
    /// 启动AR（播放视频）
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAR()
    {
        // This check runs before the running check, so with empty keys the first call shows the
        // dialog and returns false.
        if (noAppkeyOrSecret)
        {
            noAppkeyOrSecret = false;
            showGUIErrorDialogContent = "AppKey and Secret cant be empty !";
            showGUIErrorDialog = true;
            return false;
        }

        if (_running)
        {
            return false;
        }

        LogUtil.Log("ZalraVikEngine ==  StartAR()");
        // Clearing these flags makes UpdateAR configure the camera scene again and log the wait
        // message once for this run.
        _sceneConfigForCamera = _sceneConfigForCameraWaitingMessageLogged = false;
        // Reuses a Camera already on this object as is; only a newly added camera is set to clear
        // to solid colour with an empty culling mask.
        CreateClearCamera();

        string cameraConfig = "";
        string pixelformat = "BGRA";
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                cameraConfig = cameraConfigMacOSX;
                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                cameraConfig = cameraConfigWindows;
                break;
            case RuntimePlatform.IPhonePlayer:
                cameraConfig = cameraConfigiOS + (!AllowNonRGBCamera ? " -format=" + pixelformat : "");
                break;
            case RuntimePlatform.Android:
                cameraConfig = cameraConfigAndroid + " -cachedir=\"" + Application.temporaryCachePath + "\"" + (!AllowNonRGBCamera ? " -format=" + pixelformat : "");
                break;
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
                cameraConfig = cameraConfigWindowsStore;
                break;
            default:
                cameraConfig = "";
                break;
        }

        TextAsset cameraDataAsset = Resources.Load("cameradata/" + cameraParam, typeof(TextAsset)) as TextAsset;
        if (cameraDataAsset == null)
        {
            return false;
        }
        byte[] bytes = cameraDataAsset.bytes;

        // Returns whether the native camera started; _running is taken straight from it.
        _running = ZalraVikPlugin.zalravikStartBackgroundCamera(cameraConfig, bytes, bytes.Length, NearPlane, FarPlane);
        if (!_running)
        {
            ZalraVik_ERROR zalravikError = (ZalraVik_ERROR)ZalraVikPlugin.zalravikGetErrorType();
            if (zalravikError == ZalraVik_ERROR.ZalraVik_ERROR_DEVICE_UNAVAILABLE)
            {
                showGUIErrorDialogContent = "The camera may be in use by another app";
            }
            else
            {
                showGUIErrorDialogContent = "Please check that you have a camera connected";
            }
            if (noAppkeyOrSecret)
            {
                noAppkeyOrSecret = false;
                showGUIErrorDialogContent = "AppKey and Secret cant be empty !";
            }
            showGUIErrorDialog = true;
            return false;
        }

        LogUtil.Log("ZalraVikEngine == Setting ZalraVik tracking");
        // This assignment runs after _running is true, so the NFTMultiMode setter forwards the
        // value to the plugin.
        NFTMultiMode = MultiMode;
        if (MultiMode)
        {
            ZalraVikPlugin.zalravikSetMaxTargetNum(maxImageNum, 0);
        }
        return true;
    }

    /// <summary>
    /// 更新AR显示（内含画面的纹理变化及命令检查）
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    bool UpdateAR()
    {
        if (!_running)
        {
            return false;
        }

        // While the camera is not open yet, the method still goes on to the frame calls below;
        // only the scene setup waits.
        if (!_sceneConfigForCamera)
        {
            if (!ZalraVikPlugin.zalravikIsOpen())
            {
                if (!_sceneConfigForCameraWaitingMessageLogged)
                {
                    LogUtil.Log("ZalraVikEngine == UpdateAR(): Waiting for camera");
                    _sceneConfigForCameraWaitingMessageLogged = true;
                }
            }
            else
            {
                // If the camera size is unavailable, false is returned and the whole setup is
                // retried next frame.
                if (!ZalraVikPlugin.zalravikGetCameraParams(out _cameraWidth, out _cameraHeight))
                {
                    return false;
                }

                #region fov

                float[] projectionArray = new float[16];
                // The plugin fills a 16-float array that MathFunctions converts into a Unity
                // matrix.
                ZalraVikPlugin.zalravikGetProjectMatrix(projectionArray);
                _cameraProjectionMatrix = MathFunctions.MatrixFromFloatArray(projectionArray);

                // Each flag pre-multiplies the projection: a 90° turn about -Z for portrait, then
                // a Y mirror and an X mirror, in that order.
                if (ContentRotate90)
                {
                    _cameraProjectionMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(90, Vector3.back), Vector3.one) * _cameraProjectionMatrix;
                }

                if (ContentFlipV)
                {
                    _cameraProjectionMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, -1, 1)) * _cameraProjectionMatrix;
                }

                if (ContentFlipH)
                {
                    _cameraProjectionMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(-1, 1, 1)) * _cameraProjectionMatrix;
                }

                // On mobile the image fills the screen, so one axis of the projection is scaled by
                // the aspect mismatch. Example: a 640x480 camera on a 1920x1080 screen gives 1.78
                // > 1.33, so scale = (480*1920/640)/1080 = 1.333 on m11. This matches the UV crop
                // in newCameraMesh.
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    float screenWidth = Screen.width;
                    float screenHeight = Screen.height;
                    float screenRatio = screenWidth * 1f / screenHeight;
                    float scale = 1f;
                    Matrix4x4 scaleMatrix = Matrix4x4.identity;

                    if (!ContentRotate90)
                    {
                        float cameraRatio = _cameraWidth * 1f / _cameraHeight;
                        if (screenRatio > cameraRatio)
                        {
                            scale = (_cameraHeight * screenWidth * 1f / _cameraWidth) * 1f / screenHeight;
                            scaleMatrix.m11 = scale;
                        }
                        else if (screenRatio < cameraRatio)
                        {
                            scale = (_cameraWidth * screenHeight * 1f / _cameraHeight) * 1f / screenWidth;
                            scaleMatrix.m00 = scale;
                        }
                    }
                    else
                    {
                        // Rotated content is compared with the camera's height/width ratio, and
                        // the scaled axis moves with it: a wider screen scales m00 here, not m11.
                        float cameraRatio = _cameraHeight * 1f / _cameraWidth;
                        if (screenRatio > cameraRatio)
                        {
                            scale = (_cameraWidth * screenWidth * 1f / _cameraHeight) * 1f / screenHeight;
                            scaleMatrix.m00 = scale;
                        }
                        else if (screenRatio < cameraRatio)
                        {
                            scale = (_cameraHeight * screenHeight * 1f / _cameraWidth) * 1f / screenWidth;
                            scaleMatrix.m11 = scale;
                        }
                    }

                    _cameraProjectionMatrix *= scaleMatrix;
                }

                #endregion

                // Objects are created only when missing, so after a pause they are reused, and
                // after StopAR or OnDestroy they are rebuilt.
                if (_cameraBgMesh == null)
                {
                    _cameraBgMesh = CreateCameraBackgroundMesh(0, _cameraWidth, _cameraHeight, backgroundLayer, out _cameraColorArray, out _cameraColor32Array, out _cameraTexture, out _cameraMaterial);
                }
                if (_cameraBg == null)
                {
                    // The background camera must exist before ConfigureForegroundCameras, whose
                    // CameraBackground setter enables it, and before ConfigureViewports, which
                    // sets its pixelRect.
                    _cameraBg = CreateCameraBackground("camera background", backgroundLayer, out _cameraBackground);
                }

                ConfigureForegroundCameras();
                ConfigureViewports();
                _sceneConfigForCamera = true;
            }
        }

        // Both native calls run every frame; if processing fails, the texture and cloud steps are
        // skipped for that frame.
        bool gotFrame = ZalraVikPlugin.zalravikGetFrame();
        bool isProcessed = ZalraVikPlugin.zalravikProcessFrame();
        if (!isProcessed)
        {
            return false;
        }

        // The texture is updated only on a new frame, after setup, and only while some
        // ZalraVikCamera wants the camera background.
        if (gotFrame && _sceneConfigForCamera && CameraBackground)
        {
            UpdateTexture();
        }

        #region cloud

        if (useCloudRecognition && !isReco)
        {
            // _smallCameraTexture is null until the background mesh has been built with the
            // Color32 path.
            cloudReco.update(_smallCameraTexture);
        }

        if (isReco)
        {
            cloudReco.count = 0;
            cloudReco.state = CloudReco.CLOUD_STATE.STATE_NULL;
        }

        #endregion

        return true;
    }

    /// <summary>
    /// 停止AR运行
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StopAR()
    {
        if (!_running)
        {
            return false;
        }

        LogUtil.Log("ZalraVikEngine ==   StopAR()");
        // A failed native stop is only logged; the background objects are destroyed and _running
        // is cleared anyway.
        if (!ZalraVikPlugin.zalravikStop())
        {
            LogUtil.Log("ZalraVikEngine == StopAR() Error");
        }
        DestroyCameraBackground();
        DestroyClearCamera();
        _running = false;

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool pauseAR()
    {
        if (!_running)
        {
            return false;
        }

        LogUtil.Log("ZalraVikEngine ==   pauseAR()");
        if (!ZalraVikPlugin.zalravikStop())
        {
            LogUtil.Log("ZalraVikEngine == pauseAR() Error");
        }
        _running = false;

        return true;
    }

    #region private methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetContentForScreenOrientation(bool cameraIsFrontFacing)
    {
        // Portrait and PortraitUpsideDown turn on the 90° rotation, and the two upside-down
        // orientations add the vertical flip. Orientations not handled here leave all three flags
        // unchanged.
        ScreenOrientation orientation = Screen.orientation;

        if (orientation == ScreenOrientation.Portrait)
        {
            ContentRotate90 = true;
            ContentFlipV = false;
            ContentFlipH = cameraIsFrontFacing;
        }
        else if (orientation == ScreenOrientation.LandscapeLeft)
        {
            ContentRotate90 = false;
            ContentFlipV = false;
            ContentFlipH = cameraIsFrontFacing;
        }
        else if (orientation == ScreenOrientation.PortraitUpsideDown)
        {
            ContentRotate90 = true;
            ContentFlipV = true;
            ContentFlipH = !cameraIsFrontFacing;
        }
        else if (orientation == ScreenOrientation.LandscapeRight)
        {
            ContentRotate90 = false;
            ContentFlipV = true;
            ContentFlipH = !cameraIsFrontFacing;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetCameraAlpha(float a)
    {
        if (_cameraMaterial != null)
        {
            _cameraMaterial.color = new Color(1f, 1f, 1f, a);
        }
    }

    /// <summary>
    /// Reads and writes the plugin's frame debug mode directly, with no cached copy.
    /// </summary>
    private bool DebugCamera
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return ZalraVikPlugin.zalravikGetFrameDebugMode(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set { ZalraVikPlugin.zalravikSetFrameDebugMode(value); }
    }

    private String Version
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return _version; }
    }

    /// <summary>
    /// Caches the value so it can be set before the session starts; it is read from and written to
    /// the plugin only while running.
    /// </summary>
    private bool NFTMultiMode
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            if (_running)
            {
                currentNFTMultiMode = ZalraVikPlugin.zalravikGetNFTMultiMode();
            }
            return currentNFTMultiMode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            currentNFTMultiMode = value;
            if (_running)
            {
                ZalraVikPlugin.zalravikSetNFTMultiMode(currentNFTMultiMode);
            }
        }
    }

    /// <summary>
    /// Setting it enables or disables the background camera and makes the clear colour opaque or
    /// fully transparent black to match.
    /// </summary>
    private bool CameraBackground
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return currentCameraBg; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            currentCameraBg = value;
            if (_cameraBackground != null)
            {
                _cameraBackground.enabled = currentCameraBg;
            }
            if (clearCamera != null)
            {
                clearCamera.backgroundColor = new Color(0, 0, 0, currentCameraBg ? 1 : 0);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateTexture()
    {
        if ((!_running) || (_cameraTexture == null))
        {
            return;
        }
        // The Color32 array is used whenever it exists; the plugin fills it, and the texture is
        // uploaded without mipmaps only when that fill reports success.
        if (_cameraColor32Array != null)
        {
            if (ZalraVikPlugin.zalravikUpdateFrame32(_cameraColor32Array))
            {
                _cameraTexture.SetPixels32(_cameraColor32Array);
                _cameraTexture.Apply(false);
            }
        }
        else if (_cameraColorArray != null)
        {
            if (ZalraVikPlugin.zalravikUpdateFrame(_cameraColorArray))
            {
                // The Color path writes an explicit rectangle of _cameraWidth by _cameraHeight,
                // which is the array size made in CreateCameraBackgroundMesh.
                _cameraTexture.SetPixels(0, 0, _cameraWidth, _cameraHeight, _cameraColorArray);
                _cameraTexture.Apply(false);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CreateClearCamera()
    {
        clearCamera = this.gameObject.GetComponent<Camera>();
        // A camera added here has depth 0 and renders no layers; it only clears the screen before
        // the background camera at depth 1 draws.
        if (clearCamera == null)
        {
            clearCamera = this.gameObject.AddComponent<Camera>();
            clearCamera.depth = 0;
            clearCamera.cullingMask = 0;
            clearCamera.clearFlags = CameraClearFlags.SolidColor;
            if (CameraBackground)
            {
                clearCamera.backgroundColor = Color.black;
            }
            else
            {
                clearCamera.backgroundColor = new Color(0, 0, 0, 0);
            }
        }

        return true;
    }

    //Create a camera and background mesh to show the pixel data coming from the camera.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private GameObject CreateCameraBackgroundMesh(int index, int w, int h, int layer, out Color[] vbca, out Color32[] vbc32a, out Texture2D vbt, out Material vbm)
    {
        // Non-positive sizes produce no object and null out every out parameter, so UpdateTexture
        // later returns at once because the texture is null.
        if (w <= 0 || h <= 0)
        {
            vbca = null;
            vbc32a = null;
            vbt = null;
            vbm = null;
            return null;
        }

        GameObject go = new GameObject("camera source " + index);
        go.layer = layer;

        int width = w, height = h;
        if (_useColor32)
        {
            vbca = null;
            vbc32a = new Color32[w * h];
            // The small cloud texture is created only on this path, sized by calculateBestRatio.
            structureColor32ForCloud(w, h);
        }
        else
        {
            vbca = new Color[w * h];
            vbc32a = null;
        }

        // The texture has the camera's full size and starts opaque black, so nothing shows through
        // before the first frame arrives.
        vbt = new Texture2D(width, height, TextureFormat.ARGB32, false);
        vbt.hideFlags = HideFlags.HideAndDontSave;
        vbt.filterMode = FilterMode.Bilinear;
        vbt.wrapMode = TextureWrapMode.Clamp;
        vbt.anisoLevel = 0;

        Color32[] pixels32 = new Color32[width * height];
        Color32 c = new Color32(0, 0, 0, 255);
        for (int i = 0; i < pixels32.Length; i++)
        {
            pixels32[i] = c;
        }
        vbt.SetPixels32(pixels32);
        vbt.Apply();

        // The material uses a shader looked up by the name "cameraBg".
        Shader shader = Shader.Find("cameraBg");
        vbm = new Material(shader);
        vbm.hideFlags = HideFlags.HideAndDontSave;
        vbm.mainTexture = vbt;

        MeshFilter mf = go.AddComponent<MeshFilter>();
        // The vertical flip is inverted here, so the mesh is flipped in Y when ContentFlipV is
        // false and left upright when it is true.
        mf.mesh = newCameraMesh(ContentFlipH, !ContentFlipV, width, height);

        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;
        go.GetComponent<Renderer>().material = vbm;

        return go;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private GameObject CreateCameraBackground(string name, int layer, out Camera vbc)
    {
        GameObject go = new GameObject(name);
        // Owns the camera that draws only the background layer.
        vbc = go.AddComponent<Camera>();

        if (vbc == null)
        {
            return null;
        }

        vbc.orthographic = true;
        vbc.projectionMatrix = Matrix4x4.identity;
        if (ContentRotate90)
        {
            vbc.projectionMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(90, Vector3.back), Vector3.one) * vbc.projectionMatrix;
        }
        // The orthographic -1..1 box, with near 0 and far 1, exactly frames the quad built by
        // newCameraMesh, which has half size 1 at z 0.5. In portrait it is rotated 90°.
        vbc.projectionMatrix = Matrix4x4.Ortho(-1f, 1f, -1f, 1f, 0f, 1f) * vbc.projectionMatrix;
        vbc.transform.position = Vector3.zero;
        vbc.transform.rotation = Quaternion.identity;
        vbc.transform.localScale = Vector3.one;
        // Depth 1 with no clearing draws the quad over the clear camera's colour; the camera
        // starts enabled only if CameraBackground is already true.
        vbc.clearFlags = CameraClearFlags.Nothing;
        vbc.cullingMask = (1 << layer);
        vbc.depth = 1f;
        vbc.enabled = CameraBackground;

        return go;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DestroyCameraBackground()
    {
        // In the editor the objects are destroyed immediately, in players at the end of the frame.
        // Each field is then set to null so that UpdateAR rebuilds them.
        bool isEditor = Application.isEditor;

        // The background Camera component is not destroyed on its own; it goes with _cameraBg.
        _cameraBackground = null;

        if (_cameraBg != null)
        {
            if (isEditor)
            {
                UnityEngine.Object.DestroyImmediate(_cameraBg);
            }
            else
            {
                UnityEngine.Object.Destroy(_cameraBg);
            }
            _cameraBg = null;
        }

        if (_cameraMaterial != null)
        {
            if (isEditor)
            {
                UnityEngine.Object.DestroyImmediate(_cameraMaterial);
            }
            else
            {
                UnityEngine.Object.Destroy(_cameraMaterial);
            }
            _cameraMaterial = null;
        }

        if (_cameraTexture != null)
        {
            if (isEditor)
            {
                UnityEngine.Object.DestroyImmediate(_cameraTexture);
            }
            else
            {
                UnityEngine.Object.Destroy(_cameraTexture);
            }
            _cameraTexture = null;
        }

        if (_smallCameraTexture != null)
        {
            if (isEditor)
            {
                UnityEngine.Object.DestroyImmediate(_smallCameraTexture);
            }
            else
            {
                UnityEngine.Object.Destroy(_smallCameraTexture);
            }
            _smallCameraTexture = null;
        }

        if (_cameraColorArray != null)
        {
            _cameraColorArray = null;
        }

        if (_cameraColor32Array != null)
        {
            _cameraColor32Array = null;
        }

        if (_cameraBgMesh != null)
        {
            if (isEditor)
            {
                UnityEngine.Object.DestroyImmediate(_cameraBgMesh);
            }
            else
            {
                UnityEngine.Object.Destroy(_cameraBgMesh);
            }
            _cameraBgMesh = null;
        }

        // Unloading unused assets afterwards releases the meshes and textures that are no longer
        // referenced.
        Resources.UnloadUnusedAssets();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool DestroyClearCamera()
    {
        if (clearCamera != null)
        {
            // Only the reference is dropped; the Camera component stays on this object, and the
            // next CreateClearCamera finds it and keeps its settings.
            clearCamera = null;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Rect getViewport(int contentWidth, int contentHeight)
    {
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On mobile every camera covers the whole screen, because the aspect mismatch is
            // handled by the projection scale and the UV crop.
            return new Rect(0, 0, screenWidth, screenHeight);
        }

        int iContentWidth, iContentHeight;
        if (ContentRotate90) // If content is rotated, swap width and height here to compute contentScale correctly.
        {
            iContentWidth = contentHeight;
            iContentHeight = contentWidth;
        }
        else
        {
            iContentWidth = contentWidth;
            iContentHeight = contentHeight;
        }

        // Get device contentScale.
        float xScale = screenWidth * 1.0f / iContentWidth;
        float yScale = screenHeight * 1.0f / iContentHeight;

        // Letterboxes the content at the largest uniform scale. Example: 640x480 content on
        // 1920x1080 gives xScale 3 and yScale 2.25, so 2.25 is used; the viewport is 1440x1080 and
        // is offset by (240, 0).
        float contentScale = Math.Min(yScale, xScale);

        int viewportWidth = (int)(iContentWidth * contentScale);
        int viewportHeight = (int)(iContentHeight * contentScale);
        int viewportOffsetX = (screenWidth - viewportWidth) / 2;
        int viewportOffsetY = (screenHeight - viewportHeight) / 2;

        return new Rect(viewportOffsetX, viewportOffsetY, viewportWidth, viewportHeight);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ConfigureForegroundCameras()
    {
        // Any ZalraVikCamera can set this through the ref argument, and one request is enough to
        // turn the camera background off for all of them.
        bool requestsNoBackground = false;
        ZalraVikCamera[] cameraList = GameObject.FindObjectsOfType(typeof(ZalraVikCamera)) as ZalraVikCamera[];
        for (int i = 0; i < cameraList.Length; i++)
        {
            ZalraVikCamera targetCamera = cameraList[i];
            if (!targetCamera.initCamera(NearPlane, FarPlane, _cameraProjectionMatrix, ref requestsNoBackground))
            {
                LogUtil.Log("ZalraVikEngine == ZalraVikCamera Error setting up ");
            }
        }

        CameraBackground = !requestsNoBackground;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ConfigureViewports()
    {
        // Every ZalraVikCamera must carry a Camera component, and its pixelRect is set to the same
        // viewport as the background camera.
        ZalraVikCamera[] cameraList = GameObject.FindObjectsOfType(typeof(ZalraVikCamera)) as ZalraVikCamera[];
        for (int i = 0; i < cameraList.Length; i++)
        {
            ZalraVikCamera targetCamera = cameraList[i];
            targetCamera.gameObject.GetComponent<Camera>().pixelRect = getViewport(_cameraWidth, _cameraHeight);
        }
        _cameraBackground.pixelRect = getViewport(_cameraWidth, _cameraHeight);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Mesh newCameraMesh(bool flipX, bool flipY, float textureWidth, float textureHeight)
    {
        Mesh mesh = new Mesh();
        mesh.Clear();

        float halfSize = 1f;
        // The quad covers -1..1 on both axes at z 0.5, in the middle of the background camera's
        // 0..1 depth range.
        mesh.vertices = new Vector3[]
        {
            new Vector3(-halfSize, -halfSize, 0.5f),
            new Vector3( halfSize, -halfSize, 0.5f),
            new Vector3( halfSize,  halfSize, 0.5f),
            new Vector3(-halfSize,  halfSize, 0.5f),
        };
        mesh.normals = new Vector3[]{
            new Vector3(0, 0, 1),
            new Vector3(0, 0, 1),
            new Vector3(0, 0, 1),
            new Vector3(0, 0, 1),
        };

        // The full texture is used by default; on mobile only the axis that overflows the screen
        // is cropped, and a matching aspect leaves it full.
        float minu, minv, maxu, maxv;
        minu = minv = 0.0f;
        maxu = maxv = 1.0f;

        //uv 的平铺
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            float screenWidth = Screen.width;
            float screenHeight = Screen.height;
            float screenRatio = screenWidth * 1f / screenHeight;
            float textureRatio;
            float scaledSize;
            float offset = 1f;

            if (!ContentRotate90)
            {
                textureRatio = textureWidth * 1f / textureHeight;
                if (screenRatio > textureRatio)
                {
                    // Crops the texture to the screen aspect so the quad shows no black bars.
                    // Example: a 640x480 texture on a 1920x1080 screen gives scaledSize = 480*1920/640
                    // = 1440 and offset = (1 - 1080/1440)/2 = 0.125, so V runs 0.125..0.875. This
                    // matches the projection scale in UpdateAR and must change with it.
                    scaledSize = textureHeight * screenWidth * 1f / textureWidth;
                    offset = (1f - screenHeight * 1f / scaledSize) / 2f;
                    maxv = 1f - offset;
                    minv = offset;
                }
                else if (screenRatio < textureRatio)
                {
                    // Narrower screen: the crop moves to U. Example: a 640x480 texture on a
                    // 1024x1024 screen gives scaledSize 1365.3 and offset 0.125, so U runs
                    // 0.125..0.875.
                    scaledSize = textureWidth * screenHeight * 1f / textureHeight;
                    offset = (1f - screenWidth * 1f / scaledSize) / 2f;
                    maxu = 1f - offset;
                    minu = offset;
                }
            }
            else
            {
                // Rotated content compares the texture's height/width ratio, so the cropped axis
                // is the opposite of the unrotated case.
                textureRatio = textureHeight * 1f / textureWidth;
                if (screenRatio > textureRatio)
                {
                    scaledSize = textureWidth * screenWidth * 1f / textureHeight;
                    offset = (1f - screenHeight * 1f / scaledSize) / 2f;
                    maxu = 1f - offset;
                    minu = offset;
                }
                else if (screenRatio < textureRatio)
                {
                    scaledSize = textureHeight * screenHeight * 1f / textureWidth;
                    offset = (1f - screenWidth * 1f / scaledSize) / 2f;
                    maxv = 1f - offset;
                    minv = offset;
                }
            }
        }

        float leftU, rightU, bottomV, topV;
        // A flip is done by swapping the crop limits, so flipped UVs still stay inside the cropped
        // range.
        if (flipX)
        {
            leftU = maxu;
            rightU = minu;
        }
        else
        {
            leftU = minu;
            rightU = maxu;
        }
        if (flipY)
        {
            bottomV = maxv;
            topV = minv;
        }
        else
        {
            bottomV = minv;
            topV = maxv;
        }

        mesh.uv = new Vector2[]
        {
            new Vector2(leftU,  bottomV),
            new Vector2(rightU, bottomV),
            new Vector2(rightU, topV),
            new Vector2(leftU,  topV),
        };
        // Seen from the background camera at the origin, both triangles wind clockwise, which
        // Unity treats as front-facing.
        mesh.triangles = new int[]
        {
            2, 1, 0,
            3, 2, 0,
        };
        mesh.Optimize();
        return mesh;
    }

    #endregion

    #region cloud reco

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FoundTarget()
    {
        isReco = true;
        LogUtil.Log("ZalraVikEngine == FoundTarget");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LostTarget()
    {
        isReco = false;
        LogUtil.Log("ZalraVikEngine == LostTarget");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void structureColor32ForCloud(int w, int h)
    {
        // The aim is a short edge between 240 and 479 pixels. Example: 1280x720 gives ratio 2, so
        // the cloud texture is 640x360.
        int ratio = calculateBestRatio(w, h, 240);
        int width = w / ratio;
        int height = h / ratio;
        _smallCameraTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int calculateBestRatio(int imgWidth, int imgHeight, int bestEdge)
    {
        int sampleDivisor = 1;
        // Halves the shorter edge until it drops below twice bestEdge, doubling the divisor each
        // time. Example: 720 with 240 becomes 360, which returns 2. A short edge already below 480
        // returns 1.
        int nextLength = (imgWidth > imgHeight) ? imgHeight : imgWidth;

        while (nextLength >= (bestEdge * 2))
        {
            nextLength /= 2;
            sampleDivisor *= 2;
        }
        return sampleDivisor;
    }

    /// <summary>
    /// 设置识别模式,仅在线模式有效,关闭云识别模式,将只识别本地数据
    /// </summary>
    /// <param name="useCloud"></param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void useZalraVikCloudReco(bool useCloud)
    {
        // Only the flag changes; the next UpdateAR reads it.
        useCloudRecognition = useCloud;
    }

    #endregion
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnGUI()
    {
        if (showGUIErrorDialog)
        {
            // The first call lets GUILayout size the window. The rect is then centred on the
            // screen and drawn again with the same window id.
            showGUIErrorDialogWinRect = GUILayout.Window(0, showGUIErrorDialogWinRect, DrawErrorDialog, "Error");
            showGUIErrorDialogWinRect.x = (Screen.width - showGUIErrorDialogWinRect.width) * 0.5f;
            showGUIErrorDialogWinRect.y = (Screen.height - showGUIErrorDialogWinRect.height) * 0.5f;
            GUILayout.Window(0, showGUIErrorDialogWinRect, DrawErrorDialog, "Error");
        }

        // The failure text is drawn only when the auth failure set it and the camera scene is
        // configured.
        bool isLimted = ((string.IsNullOrEmpty(comment)) ? false : (_sceneConfigForCamera));
        if (isLimted)
        {
            GUIStyle dialogGUIStyle = new GUIStyle();
            dialogGUIStyle.normal.textColor = new Color(1, 1, 1, .5F);
            dialogGUIStyle.fontSize = 50;

            int screenWidth = Screen.width;
            int screenHeigth = Screen.height;
            // A label that would cross the right or bottom edge is moved to 0 on that axis and
            // drawn at font size 20.
            if (commentX + 300 > screenWidth)
            {
                dialogGUIStyle.fontSize = 20;
                commentX = 0;
            }

            if (commentY + 60 > screenHeigth)
            {
                dialogGUIStyle.fontSize = 20;
                commentY = 0;
            }

            GUI.Label(new Rect(commentX, commentY, 60f, 300f), comment, dialogGUIStyle);
        }

        // The warning is drawn every frame once Awake has found a version other than
        // expectedVersion.
        if (versionError)
        {
            GUIStyle itemHeadLabel = new GUIStyle();
            itemHeadLabel.normal.textColor = new Color(1, 1, 1, .5F);
            itemHeadLabel.fontSize = 50;
            GUI.Label(new Rect(20, 20, 60f, 300f), "Algorithm Version error!", itemHeadLabel);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DrawErrorDialog(int winID)
    {
        GUILayout.BeginVertical();
        GUILayout.Label(showGUIErrorDialogContent);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("OK"))
        {
            // Clicking OK hides the dialog until StartAR raises another error.
            showGUIErrorDialog = false;
        }
        GUILayout.EndVertical();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCloudSuccess(String targetID)
    {
        // The ID is recorded before loading begins, so a repeated success for that ID starts no
        // second load, even if the first bundle file was missing.
        if (nftDataNames.Contains(targetID))
            return;
        nftDataNames.Add(targetID);

        StartCoroutine(LoadBundle(targetID));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator LoadBundle(String targetID)
    {
        string bundleDir = Path.Combine(ZalraVikFileUtil.getCloudResourcePath(), "AssetBundles");
        // The bundle is expected at <cloud resource path>/AssetBundles/<targetID>.unity3d; if it
        // is absent, only a log line is written.
        string path = Path.Combine(bundleDir, targetID + ".unity3d");
        LogUtil.Log("------------LoadFromCacheOrDownload------path--------" + path);
        if (System.IO.File.Exists(path))
        {
            AssetBundle bundle = AssetBundle.CreateFromFile(path);
            LogUtil.Log("------------bundle.ToString--------" + bundle.GetAllAssetNames()[0]);
            // Only the first asset name in the bundle is used to get the prefab name, and that
            // prefab is loaded asynchronously as a GameObject.
            string prefabName = ZalraVikFileUtil.getPrefabName(bundle.GetAllAssetNames()[0]);
            AssetBundleRequest req = bundle.LoadAssetAsync(prefabName, typeof(GameObject));
            yield return req;
            mGameObject = req.asset as GameObject;

            LogUtil.Log("------------------mGameObject--------" + mGameObject);

            // The instance is parented to this engine object and activated before the bundle is
            // unloaded.
            mGameObject = UnityEngine.Object.Instantiate<GameObject>(mGameObject);
            mGameObject.transform.SetParent(this.transform);
            mGameObject.SetActive(true);

            // Unload(false) frees the bundle but keeps the loaded prefab and its instance alive.
            bundle.Unload(false);

            LogUtil.Log("-------------Hiartarget loadTarget--------LoadBundle---finish----");
            // Targets are reloaded in cloud mode so the new instance's targets are loaded, and
            // then the parent target manager is told to find targets again.
            this.loadTarget(true);

            ZalraVikTargetManager targetManager = this.gameObject.GetComponentInParent<ZalraVikTargetManager>();
            targetManager.FindTargets();
        }
        else
        {
            LogUtil.Log("------------LoadFromCacheOrDownload------no file--------" + path);
        }
    }

    public delegate void MediaPlayerPreparedEventHandler(string str);
    public MediaPlayerPreparedEventHandler handler;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void onMediaPlayerPrepared(string str)
    {
        LogUtil.Log("-------------onMediaPlayerPrepared------------" + str);
        // A fresh handler bound to VideoPlayerForAndroid.instance.onPrepared is built on each call
        // and invoked with the same string.
        handler = new MediaPlayerPreparedEventHandler(VideoPlayerForAndroid.instance.onPrepared);
        handler(str);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void onMediaPlayerError(string str)
    {
        LogUtil.Log("-------------onMediaPlayerError------------" + str);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMultiMode(bool isMulti)
    {
        // Sets both the inspector field, used by a later StartAR, and NFTMultiMode, which reaches
        // the plugin at once only if the session is running.
        MultiMode = isMulti;
        NFTMultiMode = isMulti;
    }
}
