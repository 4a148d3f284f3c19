/*
 * Drives the plugin's cloud side against a local test server: the sign-in form and its signature,
 * crash-log upload, cloud recognition with key and content download, the failure paths of a single
 * recognition request, and the recognition state machine. Most tests route fixed answers on the
 * server and store a sign-in result with OauthResult.setResult, so later calls find their token
 * and URLs without a real sign-in. They then advance frames until the expected request, state or
 * scene object appears, and check request bodies and the files written. ConsoleCapture redirects
 * Console.Out so a test can wait on, or order, logged lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>What Debug.Log writes while it is in use.</summary>
public sealed class ConsoleCapture : IDisposable
{
    /// <summary>
    /// Kept so Dispose can put back the writer that was current when the capture began, which lets
    /// captures nest if they are disposed in reverse order.
    /// </summary>
    private readonly TextWriter old = Console.Out;
    private readonly StringWriter text = new StringWriter();

    public ConsoleCapture()
    {
        // The synchronized wrapper serializes writes made from any thread against each other.
        Console.SetOut(TextWriter.Synchronized(text));
    }

    public List<string> Lines
    {
        // Rebuilt from all output so far on every read; trimming drops the '\r' of "\r\n" endings,
        // and a trailing newline leaves a final empty entry.
        get { return text.ToString().Split('\n').Select(line => line.Trim()).ToList(); }
    }

    public void Dispose()
    {
        Console.SetOut(old);
    }
}

public class CloudTests : SceneTest
{
    /// <summary>
    /// An accepted sign-in answer: retCode "0", the token, and crash, recognize and get_keys URLs
    /// on the given server at /crash, /reco and /keys.
    /// </summary>
    private static string Accepted(string server, string token)
    {
        return "{\"retCode\":\"0\",\"token\":\"" + token + "\",\"apis\":{\"log\":{\"crash\":\"" + server + "/crash\"},"
            + "\"recognize\":{\"recognize\":\"" + server + "/reco\",\"get_keys\":\"" + server + "/keys\"}}}";
    }

    /// <summary>
    /// One matched instance whose target_id is the given id, with two resources: type "9" with id
    /// "ios" at /ios.zip and type "8" with id "src1" at /content.zip; the match test expects only
    /// the second to be fetched.
    /// </summary>
    private static string Match(string server, string targetId)
    {
        return "{\"retCode\":\"0\",\"instances\":[{\"material\":{\"target_id\":\"" + targetId + "\"},\"resources\":["
            + "{\"resource_type\":\"9\",\"id\":\"ios\",\"resource_data\":{\"content\":\"" + server + "/ios.zip\"}},"
            + "{\"resource_type\":\"8\",\"id\":\"src1\",\"resource_data\":{\"content\":\"" + server + "/content.zip\"}}]}]}";
    }

    private static byte[] Zip(string entry, string text)
    {
        MemoryStream buffer = new MemoryStream();
        using (ZipOutputStream zip = new ZipOutputStream(buffer))
        {
            zip.PutNextEntry(new ZipEntry(entry));
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            zip.Write(bytes, 0, bytes.Length);
        }
        // Read after the using block because disposing the ZipOutputStream finishes the archive;
        // MemoryStream.ToArray still works once the stream is closed.
        return buffer.ToArray();
    }

    /// <summary>
    /// Counts recorded requests on exactly this path, which lets a test prove that a download
    /// happened once or never.
    /// </summary>
    private static int Count(TestServer server, string path)
    {
        return server.Requests.Count(r => r.path == path);
    }

    [Fact]
    public void SignInAtStartShowsTheRefusalAndBehindItUploadsTheCrashLog()
    {
        TestServer server = Server;
        // The sign-in endpoint refuses, so the scene must show the answer's comment as a GUI
        // label.
        server.Text("/auth/sdk", "{\"retCode\":\"1\",\"comment\":\"licence refused\"}");

        Host.LoadScene("ufo");
        FramesUntil(() => Host.Gui.Any(line => line.StartsWith("label 'licence refused'")));
        string signIn = server.Requests.First(r => r.path == "/auth/sdk").body;
        Assert.Contains("name=\"data\"", signIn);
        // "appKey=test-key" is 15 bytes, a multiple of 3, so its 20-character base64 appears
        // unchanged at the start of the encoded data field; this proves the form starts with the
        // app key.
        Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("appKey=test-key")), signIn);

        // Behind the licence: a result as a sign-in would store it.
        string token = "tok-" + Guid.NewGuid().ToString("N");
        // Storing the result directly gives the token and crash URL that the upload reads, since
        // the scene's own sign-in was refused.
        OauthResult.setResult(Accepted(server.Url, token));
        Assert.Equal(token, OauthResult.getToken());
        Assert.Equal(server.Url + "/reco", OauthResult.getRecognizeUrl());
        server.Text("/crash", "{\"retCode\":\"0\"}");
        string crashLog = Path.Combine(Data, "crashlog.txt");
        Directory.CreateDirectory(Data);
        File.WriteAllText(crashLog, "crash at frame 7");
        ZalraVikUtils.uploadCrashLog(crashLog, "test-key", "test-secret");
        FramesUntil(() => Count(server, "/crash") == 1);
        string crash = server.Requests.First(r => r.path == "/crash").body;
        Assert.Contains("crash at frame 7", crash);
        // The upload body must carry both the file's text and the stored token.
        Assert.Contains(token, crash);
    }

    [Fact]
    public void SignedFormsCarryNoSecretAndATransportErrorCallsNoCallback()
    {
        Oauth.setAppKey("key-1");
        Oauth.setAppSecret("s3cr3t-value");

        Hashtable auth = Oauth.getAuthTable();
        // The sign-in table carries only the base64 "data" field; the secret goes in only through
        // the signature.
        Assert.Equal(new[] { "data" }, auth.Keys.Cast<string>());
        string data = Encoding.UTF8.GetString(Convert.FromBase64String((string)auth["data"]));
        Assert.DoesNotContain("s3cr3t", data);
        // Splitting at the first '=' only keeps any '=' inside a value.
        string[][] pairs = data.Split('&').Select(pair => pair.Split('=', 2)).ToArray();
        // The field order is fixed, with the signature last at index 17.
        Assert.Equal(new[] { "appKey", "timestamp", "nonce", "longitude", "latitude", "nettype", "version", "udid", "client", "appName",
            "identifier", "companyName", "unityVersion", "resolution", "os", "osVersion", "deviceType", "signature" }, pairs.Select(p => p[0]));
        string[] v = pairs.Select(p => p[1]).ToArray();
        Assert.Equal("key-1", v[0]);
        Assert.Matches("^[0-9]{13}$", v[1]);
        Assert.Equal(8, v[2].Length);
        Assert.Equal("wifi", v[5]);
        // The signature is recomputed from key, secret and fields 1 to 6 (timestamp, nonce,
        // longitude, latitude, nettype, version), so any change to those fields or their order
        // breaks the match.
        Assert.Equal(ZalraVikPlugin.zalravikAuthEncryption("key-1", "s3cr3t-value", v[1], v[2], v[3], v[4], v[5], v[6]), v[17]);
        Assert.Matches("^[0-9a-f]{16}$", v[17]);

        Hashtable pub = Oauth.getPublicTable();
        // The public table sends the signature as its own field beside the data; the keys are
        // sorted because Hashtable order is not fixed.
        Assert.Equal(new[] { "data", "signature" }, pub.Keys.Cast<string>().OrderBy(k => k));
        string pubData = Encoding.UTF8.GetString(Convert.FromBase64String((string)pub["data"]));
        Assert.DoesNotContain("s3cr3t", pubData);
        Assert.DoesNotContain("signature=", pubData);
        // Values are taken by position only, so w[1] to w[6] must hold the same six fields that
        // the sign-in form has at those indexes.
        string[] w = pubData.Split('&').Select(pair => pair.Split('=', 2)[1]).ToArray();
        Assert.Equal(ZalraVikPlugin.zalravikRequestEncryption("key-1", "s3cr3t-value", w[1], w[2], w[3], w[4], w[5], w[6], "", 0, ""), pub["signature"]);

        // The server is disposed before use, so its URL leads to a closed listener and the request
        // fails in transport.
        string closed;
        using (TestServer gone = new TestServer())
        {
            closed = gone.Url;
        }
        // Saved because oauthUrl is static; the finally block restores it for later tests.
        string oauthUrl = Oauth.oauthUrl;
        bool called = false;
        try
        {
            using ConsoleCapture console = new ConsoleCapture();
            ZalraVikEngine.ISDEBUG = true;
            Oauth.oauthUrl = closed + "/auth";
            ZalraVikUtils.authRequest(() => called = true, _ => called = true);
            // Pumps the operation queue by hand, up to 1000 times 10 ms apart (about 10 s), until
            // the error line is logged.
            for (int i = 0; i < 1000 && !console.Lines.Any(line => line.StartsWith("Request error :")); i++)
            {
                Ripple.Operation.Single<Ripple.Operation.Queue>.instance().Update();
                System.Threading.Thread.Sleep(10);
            }
            Assert.Contains(console.Lines, line => line.StartsWith("Request error :"));
        }
        finally
        {
            Oauth.oauthUrl = oauthUrl;
        }
        // Neither the success nor the failure callback may run on a transport error.
        Assert.False(called);
    }

    [Fact]
    public void CloudMatchDownloadsKeyAndContentAndLoadsTheModel()
    {
        TestServer server = Server;
        server.Text("/reco", Match(server.Url, "cloudcard"));
        server.Bytes("/keys", Zip("cloudcard.db", "key data"));
        server.Bytes("/content.zip", Zip("cloudcard.unity3d", "assets/cloud/cloudmodel.prefab\n"));
        OauthResult.setResult(Accepted(server.Url, "tok"));

        using ConsoleCapture console = new ConsoleCapture();
        Host.LoadScene("video");
        Frames(2);
        ZalraVikEngineMonoBehaviour engine = Find<ZalraVikEngineMonoBehaviour>("ZalraVikCamera");
        // Set after the scene has started, so the next unmatched frame goes to the cloud.
        engine.useCloudRecognition = true;
        See("cloudcard");
        FramesUntil(() => engine.transform.FindChild("cloudmodel(Clone)") != null);

        string reco = server.Requests.First(r => r.path == "/reco").body;
        Assert.Contains("filename=\"image.jpg\"", reco);
        Assert.Matches("name=\"token\"\\s+tok\\s", reco);
        Assert.Contains("cloudcard", server.Requests.First(r => r.path == "/keys").body);
        // The key file is named after the target id and unpacked under ZalraVikCloud.
        Assert.Equal("key data", File.ReadAllText(Path.Combine(Host.PersistentDataPath, "ZalraVikCloud", "cloudcard.db")));
        Assert.True(File.Exists(Path.Combine(Host.PersistentDataPath, "AssetBundles", "cloudcard.unity3d")));
        // The content zip is unpacked into its unity3d file and the zip itself removed.
        Assert.False(File.Exists(Path.Combine(Host.PersistentDataPath, "AssetBundles", "cloudcard.zip")));
        JSONNode list = JSONNode.LoadFromFile(Path.Combine(Host.PersistentDataPath, "AssetBundles", "unity3dlist.txt"));
        // The bundle list maps the target id to the resource id "src1".
        Assert.Equal("cloudcard", (string)list["hiarlist"][0]["key"]);
        Assert.Equal("src1", (string)list["hiarlist"][0]["value"]);
        List<string> lines = console.Lines;
        // The logged progress must run "start", then "1", then "complete".
        Assert.True(lines.IndexOf("start") >= 0 && lines.IndexOf("start") < lines.IndexOf("1") && lines.IndexOf("1") < lines.IndexOf("complete"));

        // A second recognition of the same card must succeed while reusing what it already has:
        // keys and content are fetched once, the "ios" resource never, and only one model is
        // instantiated.
        FramesUntil(() => Count(server, "/reco") >= 2 && engine.cloudReco.state == CloudReco.CLOUD_STATE.STATE_SCUESS);
        Assert.Equal(1, Count(server, "/keys"));
        Assert.Equal(1, Count(server, "/content.zip"));
        Assert.Equal(0, Count(server, "/ios.zip"));
        Assert.Single(Enumerable.Range(0, engine.transform.childCount), i => engine.transform.GetChild(i).name == "cloudmodel(Clone)");
    }

    [Fact]
    public void CloudErrorPathsLeaveTheirState()
    {
        TestServer server = Server;
        Host.LoadScene("video");
        Frames(2);
        CloudReco reco = new CloudReco(null);

        // Stores the given result, sets what the camera sees, forces the PROCESS state, sends one
        // request and waits until the state leaves PROCESS.
        CloudReco.CLOUD_STATE Run(string card, string result)
        {
            OauthResult.setResult(result);
            See(card);
            reco.state = CloudReco.CLOUD_STATE.STATE_PROCESS;
            reco.cloudRequest(new Texture2D(320, 240));
            FramesUntil(() => reco.state != CloudReco.CLOUD_STATE.STATE_PROCESS);
            return reco.state;
        }

        // A retCode other than "0" fails the request.
        server.Text("/reco", "{\"retCode\":\"1\",\"comment\":\"no match\"}");
        Assert.Equal(CloudReco.CLOUD_STATE.STATE_FAILD, Run("cloudcard", Accepted(server.Url, "tok")));

        // A 500 status fails even with a "0" body.
        server.Text("/reco", "{\"retCode\":\"0\"}", 500);
        Assert.Equal(CloudReco.CLOUD_STATE.STATE_FAILD, Run("cloudcard", Accepted(server.Url, "tok")));

        // The target id holds a parent-directory step: the keys are still asked for once, but
        // nothing named x.* is written anywhere and ZalraVikCloud stays empty.
        server.Text("/reco", Match(server.Url, "../x"));
        server.Bytes("/keys", Zip("x.db", "key data"));
        Assert.Equal(CloudReco.CLOUD_STATE.STATE_FAILD, Run("cloudcard", Accepted(server.Url, "tok")));
        Assert.Equal(1, Count(server, "/keys"));
        Assert.Empty(Directory.GetFiles(Host.PersistentDataPath, "x.*", SearchOption.AllDirectories));
        Assert.Empty(Directory.GetFiles(Path.Combine(Host.PersistentDataPath, "ZalraVikCloud")));

        server.Text("/reco", "");
        Assert.Equal(CloudReco.CLOUD_STATE.STATE_FAILD, Run("cloudcard", Accepted(server.Url, "tok")));

        // Content that is not a zip fails the request and leaves no bundle list.
        server.Text("/reco", Match(server.Url, "bad"));
        server.Bytes("/keys", Zip("bad.db", "key data"));
        server.Bytes("/content.zip", Encoding.UTF8.GetBytes("not a zip"));
        Assert.Equal(CloudReco.CLOUD_STATE.STATE_FAILD, Run("cloudcard", Accepted(server.Url, "tok")));
        Assert.False(File.Exists(Path.Combine(Host.PersistentDataPath, "AssetBundles", "unity3dlist.txt")));

        int asked = Count(server, "/reco");
        // With no card seen, or a stored result without token, the state falls back to NULL and no
        // recognition request is sent, as the unchanged count shows.
        Assert.Equal(CloudReco.CLOUD_STATE.STATE_NULL, Run(null, Accepted(server.Url, "tok")));
        Assert.Equal(CloudReco.CLOUD_STATE.STATE_NULL, Run("cloudcard", "{\"apis\":{\"recognize\":{\"recognize\":\"" + server.Url + "/reco\"}}}"));
        Assert.Equal(asked, Count(server, "/reco"));
    }

    [Fact]
    public void RecoFsmMovesBetweenItsStates()
    {
        TestServer server = Server;
        Host.LoadScene("video");
        Frames(2);
        // An empty result holds no cloud URLs, so the cloud state can act without a server.
        OauthResult.setResult("{}");
        MonoBehaviour mono = Find<ZalraVikEngineMonoBehaviour>("ZalraVikCamera");
        Texture2D frame = new Texture2D(320, 240);
        RecoFSMManager manager = new RecoFSMManager();
        manager.initFSM();
        RecoFSM fsm = manager.fsm;

        // Runs one frame through the machine; process must report true, and the name of the state
        // it now holds is returned.
        string Step(bool isReco, bool useCloud)
        {
            Assert.True(fsm.process(frame, isReco, mono, useCloud));
            return fsm.mFsmState.getStateName();
        }

        Assert.Equal("LocalRecoState", fsm.mFsmState.getStateName());
        // Each change needs two frames of the same input: two seen frames enter TrackingState,
        // which holds while the card stays seen; two unseen frames return to LocalRecoState, two
        // more go to StableTestState, and with cloud use on the cycle runs through CloudRecoState
        // instead.
        Step(true, false);
        Assert.Equal("TrackingState", Step(true, false));
        Assert.Equal("TrackingState", Step(true, false));
        Step(false, false);
        Assert.Equal("LocalRecoState", Step(false, false));
        Step(false, false);
        Assert.Equal("StableTestState", Step(false, false));
        Step(false, false);
        Assert.Equal("LocalRecoState", Step(false, true));
        Step(false, true);
        Assert.Equal("CloudRecoState", Step(false, true));
        Step(false, true);
        Assert.Equal("StableTestState", Step(false, true));

        // An empty answer from the recognition server ends the cloud step too.
        OauthResult.setResult(Accepted(server.Url, "tok"));
        server.Text("/reco", "");
        See("card1");
        CloudRecoState cloud = new CloudRecoState();
        cloud.resumeState();
        // process is polled once a frame until the fresh cloud state stops reporting Processing.
        FramesUntil(() => cloud.process(frame, false, mono) && cloud.getFSMStateResult() != FSMState.FSMStateResult.FSMStateProcessing);
        Assert.Equal(FSMState.FSMStateResult.FSMStateSuccess, cloud.getFSMStateResult());
    }
}
