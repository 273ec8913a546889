/*
 * Drives the running game through World and EngineHost to check what happens when the XMPP
 * connection ends or reconnects, what the Escape key does in each scene, and which log messages
 * turn into Crashlytics reports. Each test starts with World.Reset and sets up a login, a room or
 * a game. It then triggers the event with one of World's xmppTest calls or a key press, and waits
 * with World.Until for the resulting UI before it asserts. The helpers look popups up by name
 * under the canvas's popup window, so a popup counts as open only while its object exists there.
 */
using System.Collections.Generic;
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.UI;
using XMPP;
using Xunit;

/// <summary>Connection loss, the back key, crash reports.</summary>
public class ConnectionTests
{
    /// <summary>
    /// An expression-bodied static property reads Instance again on every access, so after
    /// World.Reset it refers to the current canvas.
    /// </summary>
    static PanelMainUIController Canvas => PanelMainUIController.Instance;
    /// <summary>
    /// Find returns null when no child has that name, and the conditional access then yields null,
    /// so callers use Popup(...) != null as the test for an open window.
    /// </summary>
    static T Popup<T>(string name) where T : Component => Canvas.PanelPopupWindow.transform.Find(name)?.GetComponent<T>();
    static UIConfirmWindowController Confirm => Popup<UIConfirmWindowController>("UIConfirmWindowPanel");

    /// <summary>
    /// The error is passed as its int value, together with the current client's identifier.
    /// </summary>
    static void EndConnection(XMPPClient.ConnectionError error) =>
        World.xmppTestEndConnection(GlobalListener.Instance.client.identifier, (int)error);

    static void Back()
    {
        // Two frames run after the press before the caller checks anything, so whatever the key
        // opens or closes has had frames to apply.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Frames(2);
    }

    /// <summary>Whether a window's static click event still holds a handler (the event's compiler-made field).</summary>
    static bool Hooked<T>(string clickEvent) =>
        typeof(T).GetField(clickEvent, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null) != null;

    /// <summary>
    /// True only when both hold: the scene is login_scene and all three saved login keys are gone.
    /// The first test waits on this.
    /// </summary>
    static bool LoggedOut() => World.Scene == "login_scene" && !PlayerPrefs.HasKey("login_user_name")
        && !PlayerPrefs.HasKey("login_password") && !PlayerPrefs.HasKey("logintype");

    /// <summary>
    /// The stream-error rows expect the kickout window and press its ConfirmBtn, and the IO-error
    /// row expects the confirm window and presses CancelBtn. The last row repeats the stream error
    /// after a room kickout window has already been shown and confirmed.
    /// </summary>
    [Theory]
    [InlineData(XMPPClient.ConnectionError.ConnStreamError, "KickoutWindowPanel", "ConfirmBtn", "你的账号在其他设备登录，请重新登录~！")]
    [InlineData(XMPPClient.ConnectionError.ConnIoError, "UIConfirmWindowPanel", "CancelBtn", "当前网络状态较差，是否重试？")]
    [InlineData(XMPPClient.ConnectionError.ConnStreamError, "KickoutWindowPanel", "ConfirmBtn", "你的账号在其他设备登录，请重新登录~！", true)]
    public void ConnectionLossWindowLeadsBackToLoginWithTheSavedLoginCleared(XMPPClient.ConnectionError error, string window, string button, string text, bool kickedFromARoom = false)
    {
        World.Reset();
        HallPanels.Register();
        World.LoggedIn();
        if (kickedFromARoom)
        {
            // The quick start button puts the player into a room before they are kicked from it.
            GameObject.Find("Canvas/PanelBottom/UIHomePanel").GetComponent<UIHomePanelController>()._quickStartBtn.onClick.Invoke();
            // Waits for both a room and the loading spinner to be gone. The kick is sent only
            // after that, plus two more frames.
            World.Until(() => GameDefaultManager.room != null && Canvas.PanelPopupTip.transform.Find("LoadingPanel") == null, "the room");
            EngineHost.Frames(2);
            // Kicks this user from the room's conference with an empty reason.
            World.xmppTestKick(GameDefaultManager.room.config.roomname, "conference", GlobalListener.Instance.UserModel.userid, "");
            World.Until(() => Popup<KickoutWindowController>("KickoutWindowPanel") != null, "the room's kickout window");
            Popup<KickoutWindowController>("KickoutWindowPanel")._confirmBtn.onClick.Invoke();
            // The room's kickout window must be closed before the connection ends, so the window
            // that checks the connection loss is a second one.
            World.Until(() => Popup<KickoutWindowController>("KickoutWindowPanel") == null, "the window closed");
        }

        EndConnection(error);

        World.Until(() => Popup<Transform>(window) != null, window);
        Assert.True(Canvas.PanelPopupWindow.activeSelf);
        Assert.Equal(text, Popup<Transform>(window).Find("LabelText").GetComponent<Text>().text);
        Popup<Transform>(window).Find(button).GetComponent<Button>().onClick.Invoke();
        World.Until(LoggedOut, "login_scene with the saved login cleared");
        // Ten more frames after the scene change let late work show up in the following asserts.
        EngineHost.Frames(10);
        Assert.Equal("login_scene", World.Scene);
        Assert.False(GlobalListener.Instance.client.isconnected);
        // Neither window's static click event may still hold a handler once the window has closed.
        Assert.False(Hooked<UIConfirmWindowController>("_confirmBtnOnClick") || Hooked<KickoutWindowController>("_confirmBtnOnClick"),
            "a closed window's handler is left to run at the next window's confirm");
    }

    [Fact]
    public void RetryAfterANetworkErrorConnectsAgainAndLaterWindowsDoNotLogOut()
    {
        World.Reset();
        World.LoggedIn();
        EndConnection(XMPPClient.ConnectionError.ConnIoError);
        World.Until(() => Confirm != null, "the retry window");

        // On the IO-error window, confirm means retry.
        Confirm._confirmBtn.onClick.Invoke();

        World.Until(() => GlobalListener.Instance.client.isconnected && Confirm == null, "connected again");
        Assert.Equal("hall_scene", World.Scene);
        // A retry keeps the saved password, unlike the logout path in the previous test.
        Assert.True(PlayerPrefs.HasKey("login_password"));
        // Escape on the hall brings up the quit question. Cancelling it, and running ten frames,
        // must leave the scene and connection as they were, so no handler from the retry window
        // fires at this later window.
        Back();
        Assert.Equal("确定要退出游戏吗？", Confirm._labelText.text);
        Confirm._cancelBtn.onClick.Invoke();
        World.Until(() => Confirm == null, "the quit window closed");
        EngineHost.Frames(10);
        Assert.Equal("hall_scene", World.Scene);
        Assert.True(GlobalListener.Instance.client.isconnected);
    }

    [Fact]
    public void ReconnectShowsReconnectingThenReconnected()
    {
        World.Reset();
        World.LoggedIn();

        // Simulates a reconnect for the current client rather than ending the connection.
        World.xmppTestReconnect(GlobalListener.Instance.client.identifier);

        World.Until(() => World.Toasts().Contains("重新连接成功"), "the reconnected message");
        // The reconnecting toast is still listed when the reconnected one appears.
        Assert.Contains("重新连接......", World.Toasts());
        Assert.True(GlobalListener.Instance.client.isconnected);
    }

    [Fact]
    public void InAGameAReconnectLeavesTheRoomAndJoinsItAgain()
    {
        World.Reset();
        GameBoard.Start();
        var seen = new List<string>();
        // The callbacks sit on the game server peer's room, so they see this player's leave and
        // join as other members see them.
        GameBoard.Server.Room.memberLeaveCallback = (r, nick) => seen.Add(nick + " left");
        GameBoard.Server.Room.memberJoinCallback = (r, nick, a, role) => seen.Add(nick + " joined");

        World.xmppTestReconnect(GlobalListener.Instance.client.identifier);

        World.Until(() => Canvas.PanelPopupTip.transform.Find("LoadingPanel") != null, "the loading spinner");
        // Exactly two events are expected, in the order leave then join, both for this player.
        World.Until(() => seen.Count == 2, "the player leaving and joining again");
        Assert.Equal(new[] { GameBoard.Me + " left", GameBoard.Me + " joined" }, seen);
        World.Until(() => Canvas.PanelPopupTip.transform.Find("LoadingPanel") == null, "the spinner closed");
        Assert.Contains("重新连接成功", World.Toasts());
        Assert.Null(Popup<KickoutWindowController>("KickoutWindowPanel"));
        // After the rejoin, a room timer message sent to this player must be handled while the
        // game scene stays.
        GameBoard.Send("roomtimer", GameBoard.Me, ("timenum", 30));
        Assert.Equal("game_scene", World.Scene);
    }

    [Fact]
    public void AfterTheGameAReconnectLeavesThePlayerInTheRoom()
    {
        World.Reset();
        HallPanels.Register();
        GameBoard.Start();
        GameBoard.Roles(true, ChessUnitKind.John_Smith);
        // Ending the game with its confirm button leads back to the hall with the room panel still
        // open.
        Assert.True(GameBoard.Click(GameBoard.EndGame().Find("Confirmbtn").GetComponent<Button>()));
        World.Until(() => World.Scene == "hall_scene" && Canvas.PanelBottom.transform.Find("UIRoomPanel") != null, "the room");
        var left = new List<string>();
        GameBoard.Server.Room.memberLeaveCallback = (r, nick) => left.Add(nick);

        World.xmppTestReconnect(GlobalListener.Instance.client.identifier);

        World.Until(() => World.Toasts().Contains("重新连接成功"), "the reconnected message");
        World.RealTimeFrames(60); // 2 s, past the 1.5 s a game waits before it joins again
        // No member left the room during the reconnect, and no loading spinner is up afterwards.
        Assert.Empty(left);
        Assert.Null(Canvas.PanelPopupTip.transform.Find("LoadingPanel"));
    }

    [Fact]
    public void BackKeyClosesTheTopPanel()
    {
        World.Reset();
        World.LoggedIn();
        AccountPanels.Register();
        // The settings button opens the game menu as a popup.
        GameObject.Find("Canvas/PanelBottom/UIHomePanel").GetComponent<UIHomePanelController>()._settingBtn.onClick.Invoke();
        Assert.NotNull(Popup<UIGameMenuController>("UIGameMenuPanel"));

        Back();

        Assert.Null(Popup<UIGameMenuController>("UIGameMenuPanel"));
        // Closing the only popup also hides the popup window layer.
        Assert.False(Canvas.PanelPopupWindow.activeSelf);
        Assert.NotNull(GameObject.Find("Canvas/PanelBottom/UIHomePanel"));
        Assert.False(EngineHost.QuitRequested);
    }

    [Fact]
    public void BackKeyOnTheHomePanelAsksToQuitAndAgainClosesTheQuestion()
    {
        World.Reset();
        World.LoggedIn();

        // The first Escape asks the quit question and the second closes it. The third opens it
        // again, and confirming it requests quit.
        Back();
        Assert.Equal("确定要退出游戏吗？", Confirm._labelText.text);
        Back();
        World.Until(() => Confirm == null, "the question closed");
        Assert.False(EngineHost.QuitRequested);
        Back();
        Confirm._confirmBtn.onClick.Invoke();

        World.Until(() => EngineHost.QuitRequested, "quit");
    }

    [Fact]
    public void BackKeyInARoomLeavesIt()
    {
        World.Reset();
        HallPanels.Register();
        World.LoggedIn();
        GameObject.Find("Canvas/PanelBottom/UIHomePanel").GetComponent<UIHomePanelController>()._quickStartBtn.onClick.Invoke();
        World.Until(() => GameObject.Find("Canvas/PanelBottom/UIRoomPanel") != null, "the room panel");
        string me = GlobalListener.Instance.UserModel.userid, left = null;
        // A separate peer joins the room as the game server only to observe this player leaving
        // it.
        var server = new Peer("gameserver").Join(GameDefaultManager.room.config.roomname, "gameserver");
        server.Room.memberLeaveCallback = (r, nick) => left = nick;

        Back();

        // Waits for both the leave seen by the other peer and the room panel being gone.
        World.Until(() => left == me && GameObject.Find("Canvas/PanelBottom/UIRoomPanel") == null, "the room left");
        Assert.Null(GameDefaultManager.room);
        Assert.NotNull(GameObject.Find("Canvas/PanelBottom/UIHomePanel"));
        Assert.Equal("hall_scene", World.Scene);
    }

    [Fact]
    public void BackKeyInAGameOpensTheGameOptions()
    {
        World.Reset();
        GameBoard.Start();

        Back();

        Assert.True(Popup<GameOptionsPanelController>("GameOptionsPanel").gameObject.activeInHierarchy);
        Assert.Equal("game_scene", World.Scene);
        Assert.False(EngineHost.QuitRequested);
    }

    [Fact]
    public void BackKeyOnTheLoginScreenQuits()
    {
        World.Reset();
        World.Server();
        World.StartGame();
        // Escape is pressed only once the start-up config has been loaded.
        World.Until(() => !WebManager.Instance.IsFirstStartApp, "the system config");

        Back();

        World.Until(() => EngineHost.QuitRequested, "quit");
    }

    [Fact]
    public void ErrorsExceptionsAndAssertsInTheLogAreReportedAndOtherLogsAreNot()
    {
        World.Reset();
        World.Server();
        World.StartGame();
        // A fresh tag picks out this test's reports from the shared list.
        string tag = System.Guid.NewGuid().ToString();

        Debug.Log("log " + tag);
        Debug.LogWarning("warning " + tag);
        Debug.LogError("error " + tag);
        Debug.LogException(new System.InvalidOperationException("exception " + tag));
        Debug.Assert(false, "assert " + tag);
        // Logs one error from another thread. Join waits for it before the reports are read.
        var thread = new System.Threading.Thread(() => Debug.LogError("thread " + tag));
        thread.Start();
        thread.Join();

        List<string> reports;
        // The list is read under its own lock because this test has logged to it from a second
        // thread.
        lock (Crashlytics.Reports) reports = Crashlytics.Reports.FindAll(r => r.reason.Contains(tag)).ConvertAll(r => r.name + ": " + r.reason);
        // Log and LogWarning produce no report. The others appear in logging order, and the
        // exception's reason is prefixed with its type name.
        Assert.Equal(new[] { "Error: error " + tag, "Exception: InvalidOperationException: exception " + tag, "Assert: assert " + tag, "Error: thread " + tag }, reports);
    }
}
