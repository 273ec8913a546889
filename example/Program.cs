/*
 * Runs the game from the command line and reports what appears on screen. Main parses the options,
 * starts GameWebServer with the given port, version and users, points WebManager at it, loads
 * login_scene and then advances frames through Run. On each frame, Watch compares the active scene
 * and the UI tree with _scene, _shownToasts and _updatePanelShown and prints any change to Out.
 * Main's loop reads the same fields to decide whether to press the update panel's later button,
 * enter another login or stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Starts the game as Unity would: the stand-in web server on this machine, login_scene, and the frame loop. Types the
/// user name and password (arguments, else standard input) into the login screen, presses login and prints what the
/// game shows: toasts, the update panel, the scene it loads.
///   dotnet run --project example -- [--port 8080] [--version 1] [--force-update] [--user name:password:nickname]...
///                                   [name password]
/// </summary>
public static class Program
{
    /// <summary>
    /// Holds the real standard output. Main redirects Console to the engine log or to nowhere, so
    /// every line the example prints goes through this writer.
    /// </summary>
    static TextWriter Out;
    /// <summary>
    /// Stores each toast label already printed, so a toast that stays on screen for many frames
    /// prints only once.
    /// </summary>
    static readonly HashSet<Text> _shownToasts = new HashSet<Text>();
    /// <summary>
    /// Name of the last scene Watch saw as active. Main's loop and the exit code read it.
    /// </summary>
    static string _scene;
    /// <summary>
    /// Set by Watch when the update panel first appears and never cleared, so the panel's message
    /// prints only once.
    /// </summary>
    static bool _updatePanelShown;

    public static int Main(string[] args)
    {
        // Options that take a value consume the next argument with ++i. Every other argument goes
        // into login in order, read as user name then password. For example, `--port 9000 bob
        // secret` gives port 9000 and login [bob, secret].
        int port = 8080, version = WebManager.CurrentVersion;
        bool forceUpdate = false;
        var login = new List<string>();
        var users = new List<string[]>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--version": version = int.Parse(args[++i]); break;
                case "--force-update": forceUpdate = true; break;
                // Splits the value on ':'. AddUser below uses the name as the nickname when there
                // is no third part, so `amy:pw` gives nickname amy.
                case "--user": users.Add(args[++i].Split(':')); break;
                default: login.Add(args[i]); break;
            }
        }
        var server = new GameWebServer(port, version, forceUpdate);
        server.Start();
        foreach (var user in users)
            server.AddUser(user[0], user[1], user.Length > 2 ? user[2] : user[0]);
        // WebManager must point at this server before login_scene loads and sends its first
        // request.
        WebManager.ServerUrl = server.Url;
        Out = Console.Out;
        Console.SetOut(Environment.GetEnvironmentVariable("EXAMPLE_LOG") == null ? TextWriter.Null : Console.Error); // the engine's log; the example prints what the screen shows

        EngineHost.Reset();
        // Recording the current scene before loading means Watch prints the switch to login_scene
        // as a [scene] line.
        _scene = SceneManager.GetActiveScene().name;
        // The builders must be registered before LoadScene, because loading login_scene runs the
        // builder that Scenes.Register hands to EngineHost.
        Scenes.Register();
        SceneManager.LoadScene("login_scene");
        // start: system config, then the update panel or the auto-login
        Run(() => !WebManager.Instance.IsFirstStartApp, 5);
        Run(() => false, 1);
        // The loop stops when the scene changes, or when an update panel was seen and the system
        // config has forceupdate 1. In that second case no login is tried.
        while (_scene == "login_scene" && !(_updatePanelShown && GlobalListener.Instance._systemConfig.forceupdate == 1))
        {
            // An open update panel is dismissed with its later button before any credentials are
            // entered. The continue statement re-checks the loop condition.
            if (_updatePanelShown && GameObject.Find("Canvas/PanelPopupWindow/UpdatePanel") != null)
            {
                Out.WriteLine("[example] pressing \"later\"");
                GameObject.Find("Canvas/PanelPopupWindow/UpdatePanel/UpdateLaterBtn").GetComponent<Button>().onClick.Invoke();
                Run(() => false, 1);
                continue;
            }
            // Credentials come from the remaining arguments, or else from standard input. A null
            // name at end of input skips the password prompt, and either null ends the loop.
            string name = Next(login, "user name: "), password = name == null ? null : Next(login, "password: ");
            if (password == null) break;
            var screen = GameObject.Find("Canvas/PanelBottom/LoginScreenPanel").GetComponent<LoginScreen>();
            screen._UserNameInput.text = name;
            screen._PasswordInput.text = password;
            // Filling the inputs and invoking onClick runs the same LoginScreen handler that a
            // real click would.
            screen._loginBtn.onClick.Invoke();
            // First waits up to 10 seconds for a scene change or for the loading panel to
            // disappear. It then waits up to 1 more second for a scene switch that follows the
            // response.
            Run(() => _scene != "login_scene" || GameObject.Find("Canvas/PanelPopupTip/LoadingPanel") == null, 10);
            Run(() => _scene != "login_scene", 1);
            if (_scene == "login_scene")
                Out.WriteLine("[example] still on the login screen");
        }
        if (_scene == "hall_scene")
        {
            // Reads the name and level labels from the hall scene's home panel, as filled in by
            // UIHomePanelController.
            var home = GameObject.Find("Canvas/PanelBottom/UIHomePanel").GetComponent<UIHomePanelController>();
            Out.WriteLine("[home] " + home._userNameTxt.text + " " + home._userLevelTxt.text);
        }
        EngineHost.Quit();
        server.Stop();
        // Returns 0 only when hall_scene was reached, and 1 otherwise.
        return _scene == "hall_scene" ? 0 : 1;
    }

    static string Next(List<string> args, string prompt)
    {
        // Takes the next queued argument and removes it, so the next call gets the one after. With
        // none left, it prompts on Out and reads a line, which is null at end of input.
        if (args.Count > 0)
        {
            string value = args[0];
            args.RemoveAt(0);
            return value;
        }
        Out.Write(prompt);
        return Console.In.ReadLine();
    }

    /// <summary>Runs frames until <paramref name="done"/> or <paramref name="seconds"/> have passed, printing what appears.</summary>
    static void Run(Func<bool> done, float seconds)
    {
        EngineHost.RunUntil(() =>
        {
            // Watch runs inside the stop condition, so the screen is checked once per frame,
            // before done() is evaluated.
            Watch();
            return done();
        }, seconds);
    }

    static void Watch()
    {
        // Reports changes since the last check: a new scene, each new non-empty toast label under
        // the popup tip layer, and the first update panel. For that panel it also reports whether
        // the later button is active.
        if (SceneManager.GetActiveScene().name != _scene)
        {
            _scene = SceneManager.GetActiveScene().name;
            Out.WriteLine("[scene] " + _scene);
        }
        var tips = GameObject.Find("Canvas/PanelPopupTip");
        if (tips != null)
            foreach (Transform tip in tips.transform)
            {
                var label = tip.Find("LabelText");
                if (tip.name == "UIToast" && label != null && label.GetComponent<Text>().text != "" && _shownToasts.Add(label.GetComponent<Text>()))
                    Out.WriteLine("[toast] " + label.GetComponent<Text>().text);
            }
        var update = GameObject.Find("Canvas/PanelPopupWindow/UpdatePanel");
        if (update != null && !_updatePanelShown)
        {
            _updatePanelShown = true;
            var panel = update.GetComponent<UpdatePanelController>();
            Out.WriteLine("[update panel] " + panel._message.text + (panel._updateLaterBtn.activeSelf ? " (later / update now)" : " (update now only)"));
        }
    }
}
