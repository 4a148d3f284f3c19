using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The scripts share static state (GameData, the engine, the Unity stand-in's scene, the native library).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene and its own data folders, set up as the example does; the
/// SDK's sign-in at start goes to the test's own server (a zalravikConfig found first).
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "zalravik-tests", Guid.NewGuid().ToString("N"));
    protected readonly TestServer Server = new TestServer();
    private readonly string resources;

    protected SceneTest()
    {
        resources = Path.Combine(Data, "resources");
        Directory.CreateDirectory(resources);
        File.WriteAllText(Path.Combine(resources, "zalravikConfig.json"), "{\"oauthUrl\":\"" + Server.Url + "/auth/sdk\",\"isDebug\":true}");
        Host.ResourceFolders.Insert(0, resources);
        Environment.SetEnvironmentVariable("ZALRAVIK_DATA", Data);
        Environment.SetEnvironmentVariable("unityPlay", null);
        Environment.SetEnvironmentVariable("hostUrl", null);
        Scenes.WebClip = Server.Url + "/web.mp4";
        Scenes.AppKey = "test-key";
        Scenes.Secret = "test-secret";
        Host.Reset();
        Program.zalravikHostSeeCard(null);
        Program.Setup();
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Host.Frame();
        }
    }

    /// <summary>Runs frames until the condition holds; background work (HTTP) gets real time.</summary>
    protected static void FramesUntil(Func<bool> condition, int maxFrames = 1500)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
        {
            Host.Frame();
            Thread.Sleep(2);
        }
        Assert.True(condition(), "condition not reached in " + maxFrames + " frames");
    }

    protected static void See(string card)
    {
        Program.zalravikHostSeeCard(card);
    }

    protected static T Find<T>(string path) where T : Component
    {
        return GameObject.Find(path).GetComponent<T>();
    }

    public void Dispose()
    {
        Host.Reset();
        Program.zalravikHostSeeCard(null);
        Host.ResourceFolders.Remove(resources);
        Server.Dispose();
        try
        {
            Directory.Delete(Data, true);
        }
        catch (IOException)
        {
        }
    }
}

/// <summary>
/// A test's own HTTP listener on 127.0.0.1: each path answers with a status and a body, and every
/// request's path and body are kept.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    public readonly Dictionary<string, Func<string, (int, byte[])>> Routes = new Dictionary<string, Func<string, (int, byte[])>>();
    public readonly ConcurrentQueue<(string path, string body)> Requests = new ConcurrentQueue<(string, string)>();
    public readonly string Url;

    public TestServer()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        Task.Run(Serve);
    }

    public void Text(string path, string body, int status = 200)
    {
        Routes[path] = _ => (status, Encoding.UTF8.GetBytes(body));
    }

    public void Bytes(string path, byte[] body)
    {
        Routes[path] = _ => (200, body);
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = context.Request.Url.AbsolutePath;
            Requests.Enqueue((path, body));
            (int status, byte[] answer) = Routes.TryGetValue(path, out var route) ? route(body) : (404, new byte[0]);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Stop();
        listener.Close();
    }
}
