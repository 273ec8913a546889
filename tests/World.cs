using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh stand-in world for each test: the engine, tweens, the XMPP server and the game's statics.</summary>
public static class World
{
    [DllImport("XMPP")] static extern void xmppTestReset();
    [DllImport("XMPP")] public static extern void xmppTestEndConnection(string identifier, int error);
    [DllImport("XMPP")] public static extern void xmppTestReconnect(string identifier);
    [DllImport("XMPP")] public static extern void xmppTestKick(string roomname, string service, string nickname, string reason);

    public static void Reset()
    {
        xmppTestReset();
        EngineHost.Reset();
        DG.Tweening.DOTween.Clear();
        var game = typeof(GlobalListener).Assembly;
        // The bridge's static maps are emptied rather than nulled, so the library can keep using
        // them in the next test.
        foreach (var f in game.GetType("XMPP.XMPPBridge").GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            (f.GetValue(null) as IDictionary)?.Clear();
        // the game's static state: singletons and the events of objects of the previous world
        foreach (var type in game.GetTypes())
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && !f.IsLiteral && !type.IsGenericTypeDefinition
                    && (f.FieldType == type || typeof(Delegate).IsAssignableFrom(f.FieldType)))
                    f.SetValue(null, null);
        // Further game state from the previous test, cleared by name.
        GameDefaultManager.room = null;
        GameDefaultManager.roomModel = null;
        GameDefaultManager._otherPlayerModel = null;
        Map._resetGameData = null;
        // Stopped and forgotten so the next Server() or LoggedIn() starts a fresh server.
        _server?.Stop();
        _server = null;
    }

    static GameWebServer _server;

    /// <summary>A port of this machine that nothing listens on.</summary>
    public static int FreePort()
    {
        // Port 0 makes the system pick an unused port. The probe is stopped so the game server can
        // bind the port itself.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>The stand-in web server on a free port of this machine, with WebManager pointed at it.</summary>
    public static GameWebServer Server(int version = 1, bool forceUpdate = false)
    {
        // Each call takes a new port, so a server from an earlier test can never answer.
        _server = new GameWebServer(FreePort(), version, forceUpdate);
        _server.Start();
        // Set before the game starts, so every web request from the login screen reaches this
        // server.
        WebManager.ServerUrl = _server.Url;
        return _server;
    }

    /// <summary>Registers the game's prefabs and scenes (as the example does) and loads login_scene.</summary>
    public static void StartGame()
    {
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("login_scene");
        // LoadScene only switches the scene on a later frame, so frames are run until it is
        // active.
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "login_scene", "login_scene");
    }

    /// <summary>A user the server knows, logged in through the login screen (saved login, auto-login) and in hall_scene.</summary>
    public static GameWebServer LoggedIn(string name = "alice", string password = "secret", string nickname = "Alice")
    {
        // A server already made with Server(version, forceUpdate) is kept, so a test can choose
        // those options before logging in.
        var server = _server ?? Server();
        server.AddUser(name, password, nickname);
        // The saved login that the login screen picks up for auto-login.
        PlayerPrefs.SetString("login_user_name", name);
        PlayerPrefs.SetString("login_password", password);
        PlayerPrefs.SetString("logintype", "1");
        StartGame();
        Until(() => Scene == "hall_scene", "hall_scene");
        // Lets hall_scene run its first frames before the test acts on it.
        EngineHost.Frames(2);
        return server;
    }

    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>The texts of the toasts on screen.</summary>
    public static System.Collections.Generic.List<string> Toasts()
    {
        var texts = new System.Collections.Generic.List<string>();
        // Only children named UIToast count; other children of the popup panel are skipped.
        foreach (Transform tip in PanelMainUIController.Instance.PanelPopupTip.transform)
            if (tip.name == "UIToast")
                texts.Add(tip.Find("LabelText").GetComponent<UnityEngine.UI.Text>().text);
        return texts;
    }

    /// <summary>Runs frames 10 ms apart in real time, so that answers from other threads come in meanwhile.</summary>
    public static void RealTimeFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Real time passes between frames so that answers from other threads can arrive.
            System.Threading.Thread.Sleep(10);
            EngineHost.Frame();
        }
    }

    /// <summary>Runs frames until <paramref name="done"/>, failing the test if it never happens.</summary>
    public static void Until(Func<bool> done, string what)
    {
        // On timeout the test fails, naming what it waited for.
        Assert.True(EngineHost.RunUntil(done, 10f), "timed out waiting for " + what);
    }
}
