/*
 * Drives the account screens end to end against the in-memory web server and checks what the
 * player sees and what is stored. Each test starts from World.Reset. It then either stops at the
 * login screen once the system config has arrived or logs straight in to the hall, and registers
 * the panel prefabs before clicking. Panels are reached through the buttons a player would use and
 * looked up by path under the canvas layers. A change the server must keep is proven by logging
 * out and in again with it.
 */
using System.Collections;
using cn.sharesdk.unity3d;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static AccountPanels;

/// <summary>Third-party login, register, find/change password, bind phone, options, game menu, user info, rules.</summary>
public class AccountTests
{
    const string Phone = "13800138000";
    /// <summary>
    /// Both are looked up anew on each read, so after a scene change they give the new scene's
    /// panel or null.
    /// </summary>
    static LoginScreen Screen => Find<LoginScreen>("PanelBottom/LoginScreenPanel");
    static UIHomePanelController Home => Find<UIHomePanelController>("PanelBottom/UIHomePanel");

    static GameWebServer AtLoginScreen()
    {
        World.Reset();
        var server = World.Server();
        World.StartGame();
        // Panels are registered only after the client has fetched the system config; the server is
        // returned so a test can add accounts to it.
        World.Until(() => !WebManager.Instance.IsFirstStartApp, "the system config");
        AccountPanels.Register();
        EngineHost.Frame();
        return server;
    }

    static GameWebServer InHall()
    {
        World.Reset();
        // The account logged in here is used by later tests as "alice" with password "secret" and
        // nickname "Alice".
        var server = World.LoggedIn();
        AccountPanels.Register();
        return server;
    }

    /// <summary>
    /// This only fills in the fields and clicks; callers wait for the scene they expect.
    /// </summary>
    static void Login(string name, string password)
    {
        Screen._UserNameInput.text = name;
        Screen._PasswordInput.text = password;
        Click(Screen._loginBtn);
    }

    static void LogOutAndIn(string name, string password)
    {
        // The client is taken before quitting so the wait checks that this connection, not a later
        // one, has closed.
        var client = GlobalListener.Instance.client;
        GameMainLogic.QuitGameClearData();
        World.Until(() => World.Scene == "login_scene" && Screen != null && !client.isconnected, "login_scene");
        // The condition never holds, so this just runs frames up to the 0.25 limit before the next
        // login.
        EngineHost.RunUntil(() => false, 0.25f);
        Login(name, password);
        World.Until(() => World.Scene == "hall_scene", "the login with " + name + "/" + password);
    }

    static UIOptionsPanelController OpenOptions()
    {
        Click(Home._settingBtn);
        Click(Find<UIGameMenuController>("PanelPopupWindow/UIGameMenuPanel")._optionsBtn);
        EngineHost.Frame();
        // From the hall the options panel sits under PanelTop; opened inside a game it sits under
        // PanelPopupTip instead.
        return Find<UIOptionsPanelController>("PanelTop/UIOptionsPanel");
    }

    static T OpenFromOptions<T>(string panel) where T : Component
    {
        var options = OpenOptions();
        // Any name other than "ChangePasswordPanel" clicks the bind-phone button.
        Click(panel == "ChangePasswordPanel" ? options._changePasswordBtn : options._bindingPhoneBtn);
        EngineHost.Frame();
        return Find<T>("PanelPopupWindow/" + panel);
    }

    /// <summary>The sign-in SDK's answer for a new account: WeChat's user info, or QQ's with the account in its auth info.</summary>
    static UISetNicknameController Authorised(PlatformType type = PlatformType.WeChat, string userId = "wx-union-7", string logintype = "2")
    {
        AtLoginScreen();
        // The sign-in buttons are hidden, so the test calls the SDK's user handler directly
        // instead of clicking them.
        Assert.False(Screen._QQLoginBtn.gameObject.activeSelf);
        Assert.False(Screen._WechatLoginBtn.gameObject.activeSelf);
        // For QQ, the account id comes from the auth info and the user info carries only the
        // nickname; WeChat's user info carries the unionid itself.
        if (type == PlatformType.QQ)
            Screen._ssdk.SetAuthInfo(type, new Hashtable { ["userID"] = userId, ["userName"] = "华生" });
        Screen._ssdk.showUserHandler(1, ResponseState.SimpleResponse, type, type == PlatformType.QQ
            ? new Hashtable { ["nickname"] = "华生" } : new Hashtable { ["unionid"] = userId, ["nickname"] = "华生" });
        World.Until(() => Find<UISetNicknameController>("PanelPopupWindow/UISetNicknamePanel") != null, "the set-nickname window");
        EngineHost.Frames(2);
        // The stored login type tells the platforms apart: the data rows expect "2" for WeChat and
        // "3" for QQ.
        Assert.Equal(logintype, PlayerPrefs.GetString("logintype"));
        return Find<UISetNicknameController>("PanelPopupWindow/UISetNicknamePanel");
    }

    [Theory]
    [InlineData(PlatformType.WeChat, "wx-union-7", "2")]
    [InlineData(PlatformType.QQ, "qq-open-9", "3")]
    public void ThirdPartyFirstLoginSetsTheNicknameAndConnects(PlatformType type, string userId, string logintype)
    {
        var window = Authorised(type, userId, logintype);
        // The window starts with the nickname from the sign-in SDK's answer.
        Assert.Equal("华生", window._nicknameField.text);
        window._nicknameField.text = "Watson";
        Click(window._confirmBtn);

        World.Until(() => World.Scene == "hall_scene", "hall_scene");
        EngineHost.Frame();
        Assert.Equal("Watson", Home._userNameTxt.text);
        Assert.True(GlobalListener.Instance.client.isconnected);
        // The saved user name is the platform's id, not the nickname.
        Assert.Equal(userId, PlayerPrefs.GetString("login_user_name"));
    }

    [Fact]
    public void EmptyNicknameShowsAMessageAndSendsNothing()
    {
        var window = Authorised();
        window._nicknameField.text = "";
        Click(window._confirmBtn);
        EngineHost.Frames(10);

        // Nothing is sent: no loading panel shows, no client was made, and the window stays open.
        Assert.Contains("请设置正确的昵称", World.Toasts());
        Assert.Null(GameObject.Find("Canvas/PanelPopupTip/LoadingPanel"));
        Assert.Null(GlobalListener.Instance.client);
        Assert.NotNull(Find<UISetNicknameController>("PanelPopupWindow/UISetNicknamePanel"));
    }

    static UIRegisterPanelController OpenRegister()
    {
        Click(Screen._registBtn);
        EngineHost.Frame();
        return Find<UIRegisterPanelController>("PanelBottom/UIRegisterPanel");
    }

    [Fact]
    public void RegisterWithTheSmsCodeThenLogsInAsTheNewUser()
    {
        AtLoginScreen();
        var panel = OpenRegister();
        panel._phoneNumInput.text = Phone;
        panel._captchaInput.text = SmsCode(panel._getCaptchaBtn);
        World.Until(() => World.Toasts().Contains("等待接收验证码"), "the code sent");
        panel._nickNameInput.text = "Holmes";
        panel._passwordInput.text = panel._passwordAgainInput.text = "baker221";
        Click(panel._registerBtn);

        World.Until(() => World.Scene == "hall_scene", "hall_scene");
        EngineHost.Frame();
        Assert.Equal("Holmes", Home._userNameTxt.text);
        // A successful register saves the phone and the password as the login.
        Assert.Equal(Phone, PlayerPrefs.GetString("login_user_name"));
        Assert.Equal("baker221", PlayerPrefs.GetString("login_password"));
    }

    /// <summary>
    /// Each row breaks one check and keeps every later field valid, so only that check's toast is
    /// expected. With getCode false no code was ever requested, so even "1234" is refused for that
    /// reason. A captcha of "code" is replaced by the code actually sent. For example,
    /// "12000000000" has 11 digits but is still refused as a phone number.
    /// </summary>
    [Theory]
    [InlineData("", false, "", "Holmes", "baker221", "baker221", "手机号不能为空")]
    [InlineData("1380013800", false, "", "Holmes", "baker221", "baker221", "请输入11位手机号")]
    [InlineData("12000000000", false, "", "Holmes", "baker221", "baker221", "请输入正确的手机号")]
    [InlineData(Phone, false, "1234", "Holmes", "baker221", "baker221", "还未获取验证码")]
    [InlineData(Phone, true, "", "Holmes", "baker221", "baker221", "验证码不能为空")]
    [InlineData(Phone, true, "code", "", "baker221", "baker221", "昵称不能为空")]
    [InlineData(Phone, true, "code", "HolmesWatson", "baker221", "baker221", "昵称不能超过10个字")]
    [InlineData(Phone, true, "code", "Holmes", "", "", "密码不能为空")]
    [InlineData(Phone, true, "code", "Holmes", "12345", "12345", "密码长度为6-16位")]
    [InlineData(Phone, true, "code", "Holmes", "baker221", "", "请再次输入密码")]
    [InlineData(Phone, true, "code", "Holmes", "baker221", "baker222", "两次输入的密码不一致")]
    [InlineData(Phone, true, "0000", "Holmes", "baker221", "baker221", "验证码错误")]
    public void RegisterRefusesWhatFailsTheChecks(string phone, bool getCode, string captcha, string nick, string password, string again, string toast)
    {
        AtLoginScreen();
        var panel = OpenRegister();
        panel._phoneNumInput.text = phone;
        string code = getCode ? SmsCode(panel._getCaptchaBtn) : null;
        EngineHost.Frames(2);
        panel._captchaInput.text = captcha == "code" ? code : captcha;
        panel._nickNameInput.text = nick;
        panel._passwordInput.text = password;
        panel._passwordAgainInput.text = again;
        Click(panel._registerBtn);
        EngineHost.Frames(10);

        // After a refusal no loading panel shows, the register button can be pressed again and the
        // scene stays at the login screen.
        Assert.Contains(toast, World.Toasts());
        Assert.Null(GameObject.Find("Canvas/PanelPopupTip/LoadingPanel"));
        Assert.True(panel._registerBtn.interactable);
        Assert.Equal("login_scene", World.Scene);
    }

    [Fact]
    public void FindPasswordWithTheSmsCodeAndTheNewPasswordWorksAtTheNextLogin()
    {
        // AddUser with login type 1 also sets the phone to the name, so this account can be found
        // by the phone.
        AtLoginScreen().AddUser(Phone, "oldpass1", "Holmes");
        Click(Screen._forgetPasswordBtn);
        EngineHost.Frame();
        var panel = Find<FindPasswordPanelController>("PanelPopupWindow/FindPasswordPanel");
        panel._phoneNumInput.text = Phone;
        panel._captchaInput.text = SmsCode(panel._getCaptchaBtn);
        World.Until(() => World.Toasts().Contains("等待接收验证码"), "the code sent");
        panel._passwordInput.text = panel._passwordAgainInput.text = "newpass1";
        Click(panel._confirmBtn);

        World.Until(() => World.Toasts().Contains("修改密码成功"), "the new password");
        // Unity's == treats a destroyed component as null, so this waits until the panel is
        // destroyed.
        World.Until(() => panel == null, "the panel closed");
        Login(Phone, "newpass1");
        World.Until(() => World.Scene == "hall_scene", "the login with the new password");
    }

    [Fact]
    public void FindPasswordRefusesAWrongCode()
    {
        AtLoginScreen().AddUser(Phone, "oldpass1", "Holmes");
        Click(Screen._forgetPasswordBtn);
        EngineHost.Frame();
        var panel = Find<FindPasswordPanelController>("PanelPopupWindow/FindPasswordPanel");
        panel._phoneNumInput.text = Phone;
        SmsCode(panel._getCaptchaBtn);
        panel._captchaInput.text = "0000";
        panel._passwordInput.text = panel._passwordAgainInput.text = "newpass1";
        Click(panel._confirmBtn);
        EngineHost.Frames(10);

        Assert.Contains("验证码错误", World.Toasts());
        // The old password still works, so the refused change never reached the account.
        Login(Phone, "oldpass1");
        World.Until(() => World.Scene == "hall_scene", "the login with the old password");
    }

    [Fact]
    public void ChangePasswordFromTheOptionsWorksAtTheNextLogin()
    {
        InHall();
        var panel = OpenFromOptions<ChangePasswordPanelController>("ChangePasswordPanel");
        panel._oldPasswordInput.text = "secret";
        panel._passwordInput.text = panel._passwordAgainInput.text = "newsecret";
        Click(panel._confirmBtn);

        World.Until(() => World.Toasts().Contains("修改密码成功"), "the password changed");
        World.Until(() => panel == null, "the panel closed");
        // The saved login is updated too, and the fresh login below shows that the server kept the
        // new password.
        Assert.Equal("newsecret", PlayerPrefs.GetString("login_password"));
        LogOutAndIn("alice", "newsecret");
    }

    [Theory]
    [InlineData("wrong", "原密码错误")]
    [InlineData("", "请输入原密码")]
    public void WrongOldPasswordChangesNothing(string old, string toast)
    {
        InHall();
        var panel = OpenFromOptions<ChangePasswordPanelController>("ChangePasswordPanel");
        panel._oldPasswordInput.text = old;
        panel._passwordInput.text = panel._passwordAgainInput.text = "newsecret";
        Click(panel._confirmBtn);

        World.Until(() => World.Toasts().Contains(toast), toast);
        // The extra frames give the panel time to close; it must still be open, and the saved
        // password must be unchanged.
        EngineHost.Frames(15);
        Assert.False(panel == null);
        Assert.Equal("secret", PlayerPrefs.GetString("login_password"));
        LogOutAndIn("alice", "secret");
    }

    [Fact]
    public void BindPhoneFromTheOptionsThenThePhoneLogsIn()
    {
        InHall();
        var panel = OpenFromOptions<BindingPhonePanelController>("BindingPhonePanel");
        panel._phoneNumInput.text = "13900139000";
        panel._captchaInput.text = SmsCode(panel._getCaptchaBtn);
        World.Until(() => World.Toasts().Contains("等待接收验证码"), "the code sent");
        Click(panel._confirmBtn);

        World.Until(() => World.Toasts().Contains("绑定手机成功"), "the phone bound");
        World.Until(() => panel == null, "the panel closed");
        // The server's login by name falls back to matching a bound phone, so the phone with the
        // old password reaches the hall.
        LogOutAndIn("13900139000", "secret");
    }

    [Theory]
    [InlineData(false, "验证码错误")]
    [InlineData(true, "该手机号已被绑定")]
    public void BindPhoneRefusals(bool rightCode, string toast)
    {
        // Bob's account takes Phone as its phone. With the right code, the refusal comes from the
        // server, which finds Phone bound to another account.
        InHall().AddUser(Phone, "bobpass", "Bob");
        var panel = OpenFromOptions<BindingPhonePanelController>("BindingPhonePanel");
        panel._phoneNumInput.text = Phone;
        string code = SmsCode(panel._getCaptchaBtn);
        EngineHost.Frames(2);
        panel._captchaInput.text = rightCode ? code : "0000";
        Click(panel._confirmBtn);

        World.Until(() => World.Toasts().Contains(toast), toast);
        EngineHost.Frames(15);
        Assert.False(panel == null);
        Assert.DoesNotContain("绑定手机成功", World.Toasts());
    }

    [Fact]
    public void OptionsStoreTheTogglesAndReadThemBack()
    {
        InHall();
        var options = OpenOptions();
        foreach (var key in new[] { "PushStatus", "MusicStatus", "SoundStatus" })
            Assert.Equal("true", PlayerPrefs.GetString(key));
        // The effects source's one-shot list counts click sounds: with sound on, a feedback click
        // adds one.
        var clicks = SoundManager.instance._exfSoundSource.PlayedOneShots;
        int played = clicks.Count;
        Click(options._feedbackBtn);
        Assert.Equal(played + 1, clicks.Count);

        Click(options._pushBtn);
        Click(options._musicBtn);
        Click(options._soundBtn);
        foreach (var key in new[] { "PushStatus", "MusicStatus", "SoundStatus" })
            Assert.Equal("false", PlayerPrefs.GetString(key));
        Click(options._feedbackBtn);
        Click(options._backBtn);
        // With sound off, neither the feedback click nor the back click plays anything.
        Assert.Equal(played + 1, clicks.Count);

        // Reopening reads the toggles back; turning sound on again makes the next feedback click
        // audible, which is the second counted play.
        options = OpenOptions();
        Assert.False(options._pushBtn.GetComponent<ToggleButtonController>().IsOn);
        Assert.False(options._soundBtn.GetComponent<ToggleButtonController>().IsOn);
        Assert.Equal("false", PlayerPrefs.GetString("MusicStatus"));
        Click(options._soundBtn);
        Click(options._feedbackBtn);
        Assert.Equal(played + 2, clicks.Count);
    }

    [Fact]
    public void MusicStartsAndStopsFromTheOptionsInAGame()
    {
        InHall();
        var music = SoundManager.instance._backgroundMusicSource;
        music.clip = AudioClip.Create("bgm", 44100, 1, 44100, false);
        // Music is stored as off before the game scene loads, and that scene is built with only a
        // canvas.
        PlayerPrefs.SetString("MusicStatus", "false");
        EngineHost.OnSceneLoad("game_scene", () => Scenes.Canvas());
        SceneManager.LoadScene("game_scene");
        World.Until(() => World.Scene == "game_scene", "game_scene");
        PanelMainUIController.Instance.ShowGameOptionsPanel();
        EngineHost.Frame();
        Click(Find<GameOptionsPanelController>("PanelPopupWindow/GameOptionsPanel")._optionsBtn);
        EngineHost.Frame();
        var options = Find<UIOptionsPanelController>("PanelPopupTip/UIOptionsPanel");
        Assert.False(options._musicBtn.GetComponent<ToggleButtonController>().IsOn);
        Assert.False(music.isPlaying);

        // The music toggle starts and stops the background source directly and stores its state
        // each time.
        Click(options._musicBtn);
        Assert.True(music.isPlaying);
        Assert.Equal("true", PlayerPrefs.GetString("MusicStatus"));
        Click(options._musicBtn);
        Assert.False(music.isPlaying);
        Assert.Equal("false", PlayerPrefs.GetString("MusicStatus"));
    }

    [Fact]
    public void ChangeUserClosesTheConnectionForgetsTheLoginAndShowsTheLoginScreen()
    {
        InHall();
        var client = GlobalListener.Instance.client;
        Click(Home._settingBtn);
        Click(Find<UIGameMenuController>("PanelPopupWindow/UIGameMenuPanel")._changeUserBtn);
        var confirm = Find<UIConfirmWindowController>("PanelPopupWindow/UIConfirmWindowPanel");
        Assert.Equal("确定退出当前账户？", confirm._labelText.text);
        Click(confirm._confirmBtn);

        World.Until(() => World.Scene == "login_scene" && Screen != null && !client.isconnected, "the logout");
        // The extra frames check that nothing logs back in; all three saved login keys must be
        // gone.
        EngineHost.Frames(30);
        Assert.Equal("login_scene", World.Scene);
        Assert.False(PlayerPrefs.HasKey("login_user_name") || PlayerPrefs.HasKey("login_password") || PlayerPrefs.HasKey("logintype"));
    }

    [Fact]
    public void CancelledChangeUserKeepsTheLoginWhenQuitting()
    {
        InHall();
        Click(Home._settingBtn);
        Click(Find<UIGameMenuController>("PanelPopupWindow/UIGameMenuPanel")._changeUserBtn);
        Click(Find<UIConfirmWindowController>("PanelPopupWindow/UIConfirmWindowPanel")._cancelBtn);
        World.Until(() => Find<UIConfirmWindowController>("PanelPopupWindow/UIConfirmWindowPanel") == null, "the window closed");
        Click(Home._settingBtn);
        Click(Find<UIGameMenuController>("PanelPopupWindow/UIGameMenuPanel")._quitBtn);
        Click(Find<UIConfirmWindowController>("PanelPopupWindow/UIConfirmWindowPanel")._confirmBtn);
        // Quitting after a cancelled change-user keeps the saved login.
        EngineHost.Frames(5);

        Assert.True(EngineHost.QuitRequested);
        Assert.Equal("secret", PlayerPrefs.GetString("login_password"));
    }

    [Fact]
    public void QuitAsksThenClosesTheApp()
    {
        InHall();
        var client = GlobalListener.Instance.client;
        Click(Home._settingBtn);
        Click(Find<UIGameMenuController>("PanelPopupWindow/UIGameMenuPanel")._quitBtn);
        var confirm = Find<UIConfirmWindowController>("PanelPopupWindow/UIConfirmWindowPanel");
        Assert.Equal("确定要退出吗？", confirm._labelText.text);
        // Quit is requested only after the confirmation.
        Assert.False(EngineHost.QuitRequested);
        Click(confirm._confirmBtn);

        Assert.True(EngineHost.QuitRequested);
        World.Until(() => !client.isconnected, "the connection closed");
    }

    /// <summary>Jack: 2 won, 1 lost; detective: none.</summary>
    [Fact]
    public void UserInfoShowsTheUserWithTheGamesPlayed()
    {
        var server = InHall();
        // These are three Jack games for the logged-in account, two won and one lost; the counts
        // are read after a fresh login.
        foreach (bool won in new[] { true, true, false })
            server.RecordGame(GlobalListener.Instance.UserModel.userid, true, won);
        LogOutAndIn("alice", "secret");
        // The head icon is given a Button here, wired to the home panel's click handler.
        var head = Home._userHeadIconImage.gameObject.AddComponent<Button>();
        head.onClick.AddListener(Home.UserHeadIconClick);
        Click(head);

        var info = Find<UserInfoPanelController>("PanelPopupWindow/UserInfoPanel");
        var shown = new[] { info._userNameTxt, info._userLevelTxt, info._accountTxt, info._experienceTxt, info._totalPlayTxt,
            info._jackPlayTxt, info._jackRateTxt, info._detectivePlayTxt, info._detectiveRateTxt };
        // The rate is cut, not rounded, so 2 of 3 Jack wins shows "66%". With no detective games
        // the detective rate shows "0%". The account line shows the user id.
        Assert.Equal(new[] { "Alice", "LV.1", GlobalListener.Instance.UserModel.userid, "0", "3", "3", "66%", "0", "0%" },
            System.Array.ConvertAll(shown, t => t.text));
        Assert.True(PanelMainUIController.Instance.PanelPopupWindow.activeSelf);
        Click(info._closeBtn);
        Assert.Null(GameObject.Find("Canvas/PanelPopupWindow/UserInfoPanel"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RulesPageOpensTheConfiguredUrl(bool configured)
    {
        World.Reset();
        var server = World.Server();
        // An empty rules URL is set before login, so the config the client fetches names no page.
        if (!configured) server.RuleIntroduceUrl = "";
        World.LoggedIn();
        AccountPanels.Register();
        Click(Home._directionBtn);
        EngineHost.Frame();

        var page = Find<UIRuleIntroductionController>("PanelTop/UIRuleIntroductionPanel");
        if (!configured)
        {
            // Without a URL, no page opens and a toast is shown instead.
            Assert.Null(page);
            Assert.Contains("未获取到链接，请退出重试", World.Toasts());
            return;
        }
        // The web view child added in Register gets the configured address, which is the server's
        // default, Url plus "rule".
        Assert.Equal(server.Url + "rule", page.transform.Find("WebView").GetComponent<UniWebView>().urlOnStart);
        Click(page._backBtn);
        Assert.Null(GameObject.Find("Canvas/PanelTop/UIRuleIntroductionPanel"));
    }
}
