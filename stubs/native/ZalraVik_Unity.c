/* Stand-in for the native ZalraVik_Unity library (camera, tracker, media player): plain state, no real vision or decoding. */
#define _POSIX_C_SOURCE 200809L
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>

#define EXPORT __attribute__((visibility("default")))

enum { ERR_NONE = 0, ERR_GENERIC = -1, ERR_OUT_OF_MEMORY = -2, ERR_IOERROR = -5, ERR_FILE_NOT_FOUND = -11 };
enum { MAX_TARGETS = 256, MAX_OPTIONS = 32, NAME_LEN = 256, PATH_LEN = 4096 };

typedef void (*LogFn)(const char *msg);
typedef void (*MessageFn)(const char *objectName, const char *method, const char *arg);

typedef struct {
    int used;
    char name[NAME_LEN];
    float optFloat[MAX_OPTIONS];
    int optBool[MAX_OPTIONS];
} Target;

static int errorType;
static LogFn logCallback;
static MessageFn messageCallback;
static char seenCard[NAME_LEN];

static int running;
static int camWidth, camHeight;
static double camFx, camFy, camCx, camCy;
static float camNear, camFar;
static int renderTextureID, frameGLTextureID;

static int debugMode, threshold = 100, thresholdMode, labelingMode, matrixCodeType, imageProcMode, nftMultiMode;
static int maxTargetNum = 1, maxTargetType;

static Target targets[MAX_TARGETS];
static int targetCount;

static int cardInView(void) { return running && seenCard[0] != '\0'; }

static int isFile(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

static uint32_t readBE32(const unsigned char *p)
{
    return (uint32_t)p[0] << 24 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 8 | p[3];
}

static double readBEDouble(const unsigned char *p)
{
    uint64_t u = (uint64_t)readBE32(p) << 32 | readBE32(p + 4);
    double d;
    memcpy(&d, &u, sizeof d);
    return d;
}

static Target *findTarget(int id)
{
    return id >= 0 && id < targetCount && targets[id].used ? &targets[id] : NULL;
}

/* ---------- AR ---------- */

EXPORT int zalravikInit(void) { errorType = ERR_NONE; return 1; }

EXPORT int zalravikClose(void) { running = 0; return 1; }

EXPORT void zalravikRegisterLogCallback(LogFn fn) { logCallback = fn; }

EXPORT int zalravikGetAlgorithmVersion(char *buffer, int length)
{
    static const char version[] = "1.0";
    if (!buffer || length <= 0) return 0;
    snprintf(buffer, (size_t)length, "%s", version);
    return length > (int)strlen(version);
}

EXPORT int zalravikGetErrorType(void) { return errorType; }

EXPORT int zalravikStartBackgroundCamera(float nearPlane, float farPlane, const char *vconf,
                                         const unsigned char *cparaBuff, int cparaBuffLen, int r1, int r2, int r3)
{
    (void)vconf; (void)r1; (void)r2; (void)r3;
    if (!cparaBuff || cparaBuffLen < 136) { errorType = ERR_IOERROR; return 0; }
    int w = (int)readBE32(cparaBuff), h = (int)readBE32(cparaBuff + 4);
    double m[12];
    for (int i = 0; i < 12; i++) m[i] = readBEDouble(cparaBuff + 8 + 8 * i);
    if (w <= 0 || h <= 0 || !(m[0] > 0) || !(m[5] > 0)) { errorType = ERR_IOERROR; return 0; }
    if (!(nearPlane > 0) || !(farPlane > nearPlane)) { errorType = ERR_GENERIC; return 0; }
    camWidth = w; camHeight = h;
    camFx = m[0]; camCx = m[2]; camFy = m[5]; camCy = m[6];
    camNear = nearPlane; camFar = farPlane;
    running = 1;
    errorType = ERR_NONE;
    return 1;
}

EXPORT int zalravikIsOpen(void) { return running; }

EXPORT int zalravikStop(void) { running = 0; return 1; }

EXPORT int zalravikGetCameraParams(int *width, int *height)
{
    *width = running ? camWidth : 0;
    *height = running ? camHeight : 0;
    return running;
}

/* OpenGL right-handed projection, column-major, from the intrinsics; image origin top-left. */
EXPORT int zalravikGetProjectMatrix(float nearPlane, float farPlane, float *m)
{
    if (!running || !m) return 0;
    double n = camNear, f = camFar, w = camWidth, h = camHeight;
    if (nearPlane > 0 && farPlane > nearPlane) { n = nearPlane; f = farPlane; }
    memset(m, 0, 16 * sizeof *m);
    m[0] = (float)(2.0 * camFx / w);
    m[5] = (float)(2.0 * camFy / h);
    m[8] = (float)(1.0 - 2.0 * camCx / w);
    m[9] = (float)(2.0 * camCy / h - 1.0);
    m[10] = (float)(-(f + n) / (f - n));
    m[11] = -1.0f;
    m[14] = (float)(-2.0 * f * n / (f - n));
    return 1;
}

EXPORT int zalravikGetFrame(void) { return running; }

EXPORT int zalravikProcessFrame(void) { return running; }

static void frameColour(unsigned char rgba[4])
{
    if (cardInView()) { rgba[0] = 96; rgba[1] = 160; rgba[2] = 96; }
    else { rgba[0] = 128; rgba[1] = 128; rgba[2] = 128; }
    rgba[3] = 255;
}

static void fill32(unsigned char *pixels, long count)
{
    unsigned char c[4];
    frameColour(c);
    for (long i = 0; i < count; i++) memcpy(pixels + 4 * i, c, 4);
}

EXPORT int zalravikUpdateFrame(float *pixels)
{
    if (!running || !pixels) return 0;
    unsigned char c[4];
    frameColour(c);
    long count = (long)camWidth * camHeight;
    for (long i = 0; i < count; i++)
        for (int k = 0; k < 4; k++) pixels[4 * i + k] = c[k] / 255.0f;
    return 1;
}

EXPORT int zalravikUpdateFrame32(unsigned char *pixels)
{
    if (!running || !pixels) return 0;
    fill32(pixels, (long)camWidth * camHeight);
    return 1;
}

EXPORT int zalravikUpdateSmallFrame32(int maxShortEdge, unsigned char *pixels)
{
    if (!running || !pixels || maxShortEdge <= 0) return -1;
    long shortEdge = camWidth < camHeight ? camWidth : camHeight;
    long w = (long)camWidth * maxShortEdge / shortEdge, h = (long)camHeight * maxShortEdge / shortEdge;
    fill32(pixels, w * h);
    return 0;
}

EXPORT int zalravikUpdateFrameGL(int textureID) { frameGLTextureID = textureID; return running; }

EXPORT void zalravikSetUnityRenderTextureID(int textureID) { renderTextureID = textureID; }

/* ---------- targets ---------- */

EXPORT int zalravikAddTarget(const char *cfg)
{
    static const char *exts[] = { "", ".fset", ".fset3", ".iset", ".db" };
    if (!cfg || strncmp(cfg, "nft;", 4) != 0 || !cfg[4]) { errorType = ERR_GENERIC; return -1; }
    const char *path = cfg + 4;
    int found = 0;
    for (size_t i = 0; i < sizeof exts / sizeof *exts && !found; i++) {
        char file[PATH_LEN];
        if (snprintf(file, sizeof file, "%s%s", path, exts[i]) < (int)sizeof file) found = isFile(file);
    }
    if (!found) { errorType = ERR_FILE_NOT_FOUND; return -1; }
    if (targetCount >= MAX_TARGETS) { errorType = ERR_OUT_OF_MEMORY; return -1; }
    const char *base = path;
    for (const char *p = path; *p; p++)
        if (*p == '/' || *p == '\\') base = p + 1;
    Target *t = &targets[targetCount];
    memset(t, 0, sizeof *t);
    t->used = 1;
    snprintf(t->name, sizeof t->name, "%s", base);
    return targetCount++;
}

EXPORT int zalravikRemoveTarget(int targetID)
{
    Target *t = findTarget(targetID);
    if (!t) return 0;
    t->used = 0;
    return 1;
}

EXPORT int zalravikGetTargetPatternInfo(int targetID, float *matrix, float *width, float *height, int *imageSizeX, int *imageSizeY)
{
    int known = findTarget(targetID) != NULL;
    *width = known ? 100.0f : 0.0f;
    *height = known ? 100.0f : 0.0f;
    *imageSizeX = known ? 1000 : 0;
    *imageSizeY = known ? 1000 : 0;
    if (known && matrix) {
        memset(matrix, 0, 16 * sizeof *matrix);
        matrix[0] = matrix[5] = matrix[10] = matrix[15] = 1.0f;
    }
    return known;
}

EXPORT int zalravikGetTargetTransformation(int targetID, float *matrix)
{
    Target *t = findTarget(targetID);
    if (!t || !matrix || !cardInView() || strcmp(t->name, seenCard) != 0) return 0;
    memset(matrix, 0, 16 * sizeof *matrix);
    matrix[0] = matrix[5] = matrix[10] = matrix[15] = 1.0f;
    matrix[14] = -300.0f;
    return 1;
}

EXPORT void zalravikSetTargetOptionFloat(int targetID, int option, float value)
{
    Target *t = findTarget(targetID);
    if (t && option >= 0 && option < MAX_OPTIONS) t->optFloat[option] = value;
}

EXPORT void zalravikSetTargetOptionBool(int targetID, int option, int value)
{
    Target *t = findTarget(targetID);
    if (t && option >= 0 && option < MAX_OPTIONS) t->optBool[option] = value != 0;
}

EXPORT int zalravikGetTargetOptionBool(int targetID, int option)
{
    Target *t = findTarget(targetID);
    return t && option >= 0 && option < MAX_OPTIONS ? t->optBool[option] : 0;
}

/* ---------- settings ---------- */

EXPORT void zalravikSetFrameDebugMode(int debug) { debugMode = debug != 0; }
EXPORT int zalravikGetFrameDebugMode(void) { return debugMode; }
EXPORT void zalravikSetFrameThreshold(int value) { threshold = value; }
EXPORT int zalravikGetFrameThreshold(void) { return threshold; }
EXPORT void zalravikSetFrameThresholdMode(int mode) { thresholdMode = mode; }
EXPORT int zalravikGetFrameThresholdMode(void) { return thresholdMode; }
EXPORT void zalravikSetLabelingMode(int mode) { labelingMode = mode; }
EXPORT int zalravikGetLabelingMode(void) { return labelingMode; }
EXPORT void zalravikSetMatrixCodeType(int type) { matrixCodeType = type; }
EXPORT int zalravikGetMatrixCodeType(void) { return matrixCodeType; }
EXPORT void zalravikSetImageProcMode(int mode) { imageProcMode = mode; }
EXPORT int zalravikGetImageProcMode(void) { return imageProcMode; }
EXPORT void zalravikSetNFTMultiMode(int on) { nftMultiMode = on != 0; }
EXPORT int zalravikGetNFTMultiMode(void) { return nftMultiMode; }
EXPORT int zalravikSetMaxTargetNum(int num, int type) { maxTargetNum = num; maxTargetType = type; return 0; }

EXPORT int zalravikGetFeaturesNumOfImage(int *keyNum)
{
    *keyNum = !running ? 0 : cardInView() ? 500 : 10;
    return 0;
}

EXPORT int zalravikResetMotionDetector(void) { return 0; }
EXPORT int zalravikDetectMotion(void) { return 0; }

/* ---------- signatures: FNV-1a 64 over the values joined with '&' ---------- */

static uint64_t fnvAdd(uint64_t h, const char *s)
{
    for (; s && *s; s++) { h ^= (unsigned char)*s; h *= 0x100000001b3ULL; }
    return h;
}

static int digest(const char **values, int count, char *cipher, int length)
{
    if (!cipher || length < 17) return -1;
    uint64_t h = 0xcbf29ce484222325ULL;
    for (int i = 0; i < count; i++) {
        if (i > 0) h = fnvAdd(h, "&");
        h = fnvAdd(h, values[i]);
    }
    snprintf(cipher, (size_t)length, "%016llx", (unsigned long long)h);
    return 0;
}

EXPORT int zalravikAuthEncryption(const char *s1, const char *s2, const char *s3, const char *s4,
                                  const char *s5, const char *s6, const char *s7, const char *s8,
                                  char *cipher, int length)
{
    const char *v[] = { s1, s2, s3, s4, s5, s6, s7, s8 };
    return digest(v, 8, cipher, length);
}

EXPORT int zalravikRequestEncryption(const char *s1, const char *s2, const char *s3, const char *s4,
                                     const char *s5, const char *s6, const char *s7, const char *s8,
                                     const char *s9, int i, const char *s11, char *cipher, int length)
{
    char num[16];
    snprintf(num, sizeof num, "%d", i);
    const char *v[] = { s1, s2, s3, s4, s5, s6, s7, s8, s9, num, s11 };
    return digest(v, 11, cipher, length);
}

/* ---------- host ---------- */

EXPORT void zalravikHostSeeCard(const char *name) { snprintf(seenCard, sizeof seenCard, "%s", name ? name : ""); }

EXPORT void zalravikHostSetMessageCallback(MessageFn cb) { messageCallback = cb; }

/* ---------- media player ---------- */

enum { MP_IDLE, MP_INITIALIZED, MP_PREPARED, MP_STARTED, MP_PAUSED, MP_STOPPED };

static struct {
    int created, state, looping, position, textureID;
    char source[PATH_LEN];
} player;
static int lastRenderEvent = -1;
static int surfaceToken;

static void sendMessage(const char *method, const char *arg)
{
    if (messageCallback) messageCallback("ZalraVikCamera", method, arg);
}

EXPORT int InitMediaPlayer(int textureID) { player.textureID = textureID; return 1; }

EXPORT int InitMediaPlayer2(void *surface) { (void)surface; return 1; }

EXPORT int CreateMediaPlayer(void)
{
    memset(&player, 0, sizeof player);
    player.created = 1;
    return 1;
}

EXPORT void ReleaseMediaPlayer(void) { memset(&player, 0, sizeof player); }

EXPORT int BindMediaPlayerWithTextureID(int textureID)
{
    if (!player.created) return 0;
    player.textureID = textureID;
    return 1;
}

EXPORT int GetCurrTextureID(void) { return player.textureID; }

EXPORT int isPlaying(void) { return player.state == MP_STARTED; }

EXPORT void *Media_Surface(int surfaceTexId) { (void)surfaceTexId; return &surfaceToken; }

EXPORT int Android_Video_CMD1(const char *method, const char *sourcePath)
{
    if (!method || strcmp(method, "setDataSource") != 0 || !player.created || player.state != MP_IDLE) return 0;
    snprintf(player.source, sizeof player.source, "%s", sourcePath ? sourcePath : "");
    player.state = MP_INITIALIZED;
    return 1;
}

EXPORT int Android_Video_CMD2(const char *method)
{
    if (!method || !player.created) return 0;
    if (!strcmp(method, "prepareAsync") || !strcmp(method, "prepare")) {
        if (player.state != MP_INITIALIZED && player.state != MP_STOPPED) return 0;
        if (!isFile(player.source)) {
            sendMessage("onMediaPlayerError", player.source);
            return 0;
        }
        player.state = MP_PREPARED;
        player.position = 0;
        sendMessage("onMediaPlayerPrepared", player.source);
        return 1;
    }
    if (!strcmp(method, "start")) {
        if (player.state != MP_PREPARED && player.state != MP_PAUSED && player.state != MP_STARTED) return 0;
        player.state = MP_STARTED;
        return 1;
    }
    if (!strcmp(method, "pause")) {
        if (player.state != MP_STARTED && player.state != MP_PAUSED) return 0;
        player.state = MP_PAUSED;
        return 1;
    }
    if (!strcmp(method, "stop")) {
        if (player.state < MP_PREPARED) return 0;
        player.state = MP_STOPPED;
        return 1;
    }
    if (!strcmp(method, "reset")) {
        player.state = MP_IDLE;
        player.source[0] = '\0';
        player.position = 0;
        player.looping = 0;
        return 1;
    }
    return 0;
}

EXPORT int Android_Video_CMD3(const char *method, int flag)
{
    if (!method || strcmp(method, "setLooping") != 0 || !player.created) return 0;
    player.looping = flag != 0;
    return 1;
}

EXPORT int Android_Video_CMD4(const char *method, int value)
{
    if (!method || strcmp(method, "seekTo") != 0 || !player.created || player.state < MP_PREPARED) return 0;
    player.position = value < 0 ? 0 : value;
    return 1;
}

static void onRenderEvent(int eventId) { lastRenderEvent = eventId; }

EXPORT void (*GetRenderEventFunc(void))(int) { return onRenderEvent; }
