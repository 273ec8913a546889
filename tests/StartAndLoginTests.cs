using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The start (system config, update panel, auto-login) and the login.</summary>
public class StartAndLoginTests
{
    /// <summary>
    /// Found by path on each read, since the screen exists only while login_scene is loaded.
    /// </summary>
    static LoginScreen Screen => GameObject.Find("Canvas/PanelBottom/LoginScreenPanel").GetComponent<LoginScreen>();

    /// <summary>
    /// The three keys auto-login reads, the same ones World.LoggedIn writes.
    /// </summary>
    static void SaveLogin(string name, string password)
    {
        PlayerPrefs.SetString("login_user_name", name);
        PlayerPrefs.SetString("login_password", password);
        PlayerPrefs.SetString("logintype", "1");
    }

    [Fact]
    public void StartAutoLogsInWithTheSavedLogin()
    {
        World.Reset();
        // World.LoggedIn goes through the saved login and auto-login to hall_scene; the checks are
        // the connected XMPP client and the objects and singletons the start creates.
        World.LoggedIn();

        Assert.True(GlobalListener.Instance.client.isconnected);
        Assert.NotNull(GameObject.Find("globalListener(Clone)"));
        Assert.NotNull(SoundManager.instance);
        Assert.NotNull(AsyncImageDownload.Instance);
    }

    [Fact]
    public void NewerServerVersionOpensTheUpdatePanelAndLaterGoesOnToAutoLogin()
    {
        World.Reset();
        // A server version one above the game's makes the version check open the update panel.
        World.Server(version: WebManager.CurrentVersion + 1).AddUser("alice", "secret", "Alice");
        SaveLogin("alice", "secret");
        World.StartGame();

        World.Until(() => GameObject.Find("Canvas/PanelPopupWindow/UpdatePanel") != null, "the update panel");
        var panel = GameObject.Find("Canvas/PanelPopupWindow/UpdatePanel").GetComponent<UpdatePanelController>();
        // Three frames more with the panel open and the game still in login_scene: auto-login
        // waits for the player's choice.
        EngineHost.Frames(3);
        Assert.Equal("login_scene", World.Scene);
        Assert.True(panel._updateLaterBtn.activeSelf);

        panel._updateLaterBtn.GetComponent<Button>().onClick.Invoke();
        World.Until(() => World.Scene == "hall_scene", "auto-login after \"later\"");
    }

    [Fact]
    public void ForcedUpdateHidesLater()
    {
        World.Reset();
        // A forced update offers no way past the panel: both later and close are hidden.
        World.Server(version: WebManager.CurrentVersion + 1, forceUpdate: true);
        World.StartGame();

        World.Until(() => GameObject.Find("Canvas/PanelPopupWindow/UpdatePanel") != null, "the update panel");
        var panel = GameObject.Find("Canvas/PanelPopupWindow/UpdatePanel").GetComponent<UpdatePanelController>();
        Assert.False(panel._updateLaterBtn.activeSelf);
        Assert.False(panel._closeBtn.activeSelf);
    }

    [Fact]
    public void RightPasswordStoresTheLoginConnectsAndLoadsTheHall()
    {
        World.Reset();
        World.Server().AddUser("alice", "secret", "Alice");
        World.StartGame();
        World.Until(() => !WebManager.Instance.IsFirstStartApp, "the system config");

        Screen._UserNameInput.text = "alice";
        Screen._PasswordInput.text = "secret";
        Screen._loginBtn.onClick.Invoke();

        World.Until(() => World.Scene == "hall_scene", "hall_scene");
        // A successful login saves the name and password it used.
        Assert.Equal("alice", PlayerPrefs.GetString("login_user_name"));
        Assert.Equal("secret", PlayerPrefs.GetString("login_password"));
        Assert.True(GlobalListener.Instance.client.isconnected);
        // The XMPP username is "Jack_" followed by the user id from the server.
        Assert.Equal("Jack_" + GlobalListener.Instance.UserModel.userid, GlobalListener.Instance.client.config.username);
    }

    [Fact]
    public void WrongPasswordKeepsTheLoginScreen()
    {
        World.Reset();
        World.Server().AddUser("alice", "secret", "Alice");
        World.StartGame();
        World.Until(() => !WebManager.Instance.IsFirstStartApp, "the system config");

        Screen._UserNameInput.text = "alice";
        Screen._PasswordInput.text = "wrong";
        Screen._loginBtn.onClick.Invoke();

        // The answer is in once the spinner closes; ten more frames show that no scene change
        // follows.
        World.Until(() => GameObject.Find("Canvas/PanelPopupTip/LoadingPanel") == null, "the answer");
        EngineHost.Frames(10);
        Assert.Equal("login_scene", World.Scene);
        Assert.Null(GlobalListener.Instance.client);
        // A failed login saves no password.
        Assert.False(PlayerPrefs.HasKey("login_password"));
    }

    [Fact]
    public void AnErrorPageFromTheServerClosesTheSpinnerAndKeepsTheLoginScreen()
    {
        World.Reset();
        World.Server().AddUser("alice", "secret", "Alice");
        World.StartGame();
        World.Until(() => !WebManager.Instance.IsFirstStartApp, "the system config");
        string url = "http://127.0.0.1:" + World.FreePort() + "/";
        // Serves the first request on a free local port with a 502 status and an HTML body,
        // instead of the JSON the login expects.
        using var gateway = new System.Net.HttpListener(); // a proxy in front of the server that answers 502 with a page
        gateway.Prefixes.Add(url);
        gateway.Start();
        bool answered = false;
        // Runs on a thread-pool thread when the request arrives, so answered is set off the test
        // thread.
        gateway.GetContextAsync().ContinueWith(t =>
        {
            t.Result.Response.StatusCode = 502;
            t.Result.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("<html><body>502 Bad Gateway</body></html>"));
            t.Result.Response.Close();
            answered = true;
        });
        WebManager.ServerUrl = url;

        Screen._UserNameInput.text = "alice";
        Screen._PasswordInput.text = "secret";
        Screen._loginBtn.onClick.Invoke();

        World.Until(() => answered, "the error page");
        // Frames spaced in real time let the reply reach the game's request; the spinner must then
        // be gone because of the error.
        World.RealTimeFrames(100); // 3 s, well before the spinner closes itself
        Assert.Null(GameObject.Find("Canvas/PanelPopupTip/LoadingPanel"));
        Assert.Equal("login_scene", World.Scene);
        Assert.Null(GlobalListener.Instance.client);
    }

    [Theory]
    [InlineData("", "secret", "请输入用户名")]
    [InlineData("alice", "", "请输入密码")]
    public void EmptyFieldShowsAToastAndSendsNothing(string name, string password, string toast)
    {
        World.Reset();
        World.Server().AddUser("alice", "secret", "Alice");
        World.StartGame();
        World.Until(() => !WebManager.Instance.IsFirstStartApp, "the system config");

        Screen._UserNameInput.text = name;
        Screen._PasswordInput.text = password;
        Screen._loginBtn.onClick.Invoke();
        EngineHost.Frames(5);

        Assert.Contains(toast, World.Toasts());
        // No logintype key and no spinner show that nothing was saved or sent.
        Assert.False(PlayerPrefs.HasKey("logintype"));
        Assert.Null(GameObject.Find("Canvas/PanelPopupTip/LoadingPanel"));
    }
}
