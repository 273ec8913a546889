/*
 * Runs the login screen. On the app's first start it makes sure the shared singleton objects exist
 * and fetches the server's system config, then either shows the update panel or replays a saved
 * login. Account, WeChat and QQ logins all go to WebManager.LoginServiceRequest with logintype 1,
 * 2 or 3. The public LoginXMPP, LoginFail and SetNickname… methods take a JSON reply or a failure
 * and carry the flow on. A successful reply stores the credentials and opens the XMPP connection
 * through GlobalListener, first asking for a nickname when the returned user has none. The connect
 * callback starts GangSDK and loads the hall scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using XMPP;
using System.Collections;
using UnityEngine.UI;
using System;
using LitJson;
using System.Net.NetworkInformation;
using GangSDKUnity;
using DG.Tweening;

public class LoginScreen : MonoBehaviour
{
    public InputField _UserNameInput;
    public InputField _PasswordInput;
    public Button _loginBtn, _registBtn, _QQLoginBtn, _WechatLoginBtn, _forgetPasswordBtn;
    public GameObject _elementPanel;

    /// <summary>
    /// Credentials of the login in progress. They are copied to PlayerPrefs only in LoginXMPP and
    /// SetNicknameSuccess, which is where AutoLogin later reads them from.
    /// </summary>
    private string _userName;
    private string _userPassword;
    public bool loadingFinished = false;
    // 分享相关代码
    public cn.sharesdk.unity3d.ShareSDK _ssdk;
    public cn.sharesdk.unity3d.PlatformType _platform;
    /// <summary>
    /// Filled by OnGetUserInfoResultHandler and never cleared, so a reply without an id or nickname
    /// leaves an earlier value in place. The nickname is offered as the default in the set-nickname
    /// window.
    /// </summary>
    string thirdLogin_nickname;
    string thirdLogin_userid;
    public Sprite _bgImagePX;  //iPhoneX的背景图

    /// <summary>
    /// Each singleton is created from its prefab only when its Instance is null, so coming back to
    /// this scene does not duplicate it.
    /// </summary>
    void Awake()
    {
        if (UIControllerConst.IsiPhoneX)
        {
            GetComponent<Image>().sprite = _bgImagePX;
        }

        // A scene object named globalListener or globalListener(Clone) counts as present. The
        // prefab is instantiated only when neither name is found.
        if (GlobalListener.Instance == null)
        {
            GameObject globalListener = GameObject.Find("globalListener");
            if (globalListener == null)
            {
                globalListener = GameObject.Find("globalListener(Clone)");
            }
            if (globalListener == null)
            {
                GameObject globalListenerPrefab = GameResourcesManager.GetPrefab("globalListener");
                globalListener = Instantiate(globalListenerPrefab);
            }

        }

        if (SoundManager.instance == null)
        {
            GameObject soundManagerPrefab = GameResourcesManager.GetPrefab("SoundManager");
            GameObject soundManager = Instantiate(soundManagerPrefab);
            soundManager.name = "SoundManager";
        }

        if (AsyncImageDownload.Instance == null)
        {
            GameObject asyncImageDownloadPrefab = GameResourcesManager.GetPrefab("AsyncImageDownload");
            GameObject asyncImageDownload = Instantiate(asyncImageDownloadPrefab);
            asyncImageDownload.name = "AsyncImageDownload";
        }

        // GetCurrentSystemConfigSuccess clears this flag, so on later visits the version check and
        // the AutoLogin it leads to are skipped.
        if (WebManager.Instance.IsFirstStartApp)
        {
            GetSystemConfig();
        }
    }

    void Start()
    {
        // These are static events, so the handlers outlive the scene unless OnDestroy removes
        // them. The update-panel cancel handler added below is the exception: it removes itself
        // when it fires.
        GlobalListener._connectedAfterLogin += ConnectedCallback;
        GlobalListener._disConnected += DisConnected;
        GlobalListener._connectedFail += ConnectedFail;
        UISetNicknameController._confirmBtnOnClick += SetNickname;
        UISetNicknameController._cancelBtnOnClick += CancelSetNickname;

        //分享相关代码
        _ssdk = gameObject.GetComponent<cn.sharesdk.unity3d.ShareSDK>();
        _ssdk.showUserHandler = OnGetUserInfoResultHandler;
        GameMainLogic.IsQuitBySelf = false;
        Debug.Log("IsQuitBySelf " + GameMainLogic.IsQuitBySelf);

        InitUI();
        UpdatePanelController._cancelBtnOnClick += UpdataPanelCancelBtnOnClick;
    }

    void InitUI()
    {
        _loginBtn.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            // An empty field stops the login with a one-second toast. Nothing is trimmed, so input
            // made only of spaces is sent.
            if (_UserNameInput.text.Length == 0)
            {
                UIToastController.Instance.ShowMsg("请输入用户名", 1.0f);
                return;
            }
            else if (_PasswordInput.text.Length == 0)
            {
                UIToastController.Instance.ShowMsg("请输入密码", 1.0f);
                return;
            }
            _userName = _UserNameInput.text;
            _userPassword = _PasswordInput.text;
            LoginInBtnOnClick(1, _userName, _userPassword);
        });
        _registBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            RegistBtnOnClick();
        });
        _forgetPasswordBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            ForgetPassWordBtnOnClick();
        });
        _QQLoginBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            ThirdLoginBtnOnClick(cn.sharesdk.unity3d.PlatformType.QQ);
        });
        _WechatLoginBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            ThirdLoginBtnOnClick(cn.sharesdk.unity3d.PlatformType.WeChat);
        });
        //判断是否安装QQ和微信,没有则隐藏对应的登录按钮
        if (!_ssdk.IsClientValid(cn.sharesdk.unity3d.PlatformType.QQ))
        {
            _QQLoginBtn.gameObject.SetActive(false);
        }
        if (!_ssdk.IsClientValid(cn.sharesdk.unity3d.PlatformType.WeChat))
        {
            _WechatLoginBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 获取系统配置信息
    /// </summary>
    void GetSystemConfig()
    {
        WWWForm form = new WWWForm();
        StartCoroutine(WebManager.Instance.GetCurrentSystemConfigRequest(form));
    }

    /// <summary>
    /// 自动登录
    /// </summary>
    void AutoLogin()
    {
        // "defaultValue" marks a missing key. A saved login is replayed only when all three keys
        // are present.
        string userName = PlayerPrefs.GetString("login_user_name", "defaultValue");
        string password = PlayerPrefs.GetString("login_password", "defaultValue");
        string logintype = PlayerPrefs.GetString("logintype", "defaultValue");

        Debug.Log("user_name " + userName);
        // The password is masked in the log unless it is the missing-key marker.
        Debug.Log("password " + (password == "defaultValue" ? password : "******"));
        Debug.Log("Logintype " + logintype);

        if (userName != "defaultValue" && password != "defaultValue" && logintype != "defaultValue")
        {
            // The name field shows the stored name only for logintype 1. For WeChat (2) and QQ (3)
            // it shows a label, because the stored name is a platform id. Any other value leaves
            // the field untouched but still logs in.
            if (logintype.Equals("1"))
            {
                _UserNameInput.text = userName;
            }
            else if (logintype.Equals("2"))
            {
                _UserNameInput.text = "微信登录";
            }
            else if (logintype.Equals("3"))
            {
                _UserNameInput.text = "QQ登录";
            }
            _PasswordInput.text = password;
            _userName = userName;
            _userPassword = password;

            // int.Parse throws if the stored value is not an integer. This class only ever writes
            // int.ToString() values to that key.
            LoginInBtnOnClick(int.Parse(logintype), _userName, _userPassword);
        }
    }
    /// <summary>
    /// The handler unsubscribes itself before logging in, so a repeated cancel event cannot start a
    /// second AutoLogin.
    /// </summary>
    void UpdataPanelCancelBtnOnClick()
    {
        UpdatePanelController._cancelBtnOnClick -= UpdataPanelCancelBtnOnClick;
        AutoLogin();
    }
    #region UI界面登录相关方法
    //获取系统配置信息
    public void GetCurrentSystemConfigSuccess(string json)
    {
        // The flag is cleared before parsing, so a reply that fails to parse still stops Awake
        // from asking again.
        WebManager.Instance.IsFirstStartApp = false;
        GlobalListener.Instance._systemConfig = JsonMapper.ToObject<SystemConfig>(json);
        int serviceVersion = GlobalListener.Instance._systemConfig.version;
        if (serviceVersion > WebManager.CurrentVersion)
        {
            PanelMainUIController.Instance.ShowUpdataPanel();
        }
        else
        {
            AutoLogin();
        }
    }

    public void GetCurrentSystemConfigFail()
    {

    }

    // 玩家点击登录触发
    public void LoginInBtnOnClick(int logintype, string userName, string userPassword)
    {
        Debug.Log("logintype " + logintype);
        _userName = userName;
        _userPassword = userPassword;
        WWWForm form = new WWWForm();
        form.AddField("username", userName);
        form.AddField("password", userPassword);
        form.AddField("logintype", logintype);
        form.AddField("fromtype", 2);
        // The logintype key is saved before the server answers. The name and password are saved
        // only once LoginXMPP runs.
        PlayerPrefs.SetString("logintype", logintype.ToString());
        StartCoroutine(WebManager.Instance.LoginServiceRequest(form));
    }

    void OnToggleClick(Toggle toggle, bool value)
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
    }

    //登陆XMPP服务器
    public void LoginXMPP(string json)
    {
        UserModel userinfo = JsonMapper.ToObject<UserModel>(json);
        // Credentials are saved before the nickname check, so AutoLogin can replay this login even
        // if the nickname step is abandoned.
        PlayerPrefs.SetString("login_password", _userPassword);
        PlayerPrefs.SetString("login_user_name", _userName);
        GlobalListener.Instance.UserModel = userinfo;
        if (GlobalListener.Instance.UserModel.nickname == null)
        {
            Debug.Log("第三方账号第一次登录");
            PanelMainUIController.Instance.CloseUILoading();
            UISetNicknameController.Instance.ShowSetNicknameWindow(thirdLogin_nickname);
        }
        else
        {
            //验证成功后调用连接，登陆方法
            GlobalListener.Instance.CreateClientAndConnect();
        }


    }
    /// <summary>
    /// Makes the same connect call as LoginXMPP's normal branch, without reading a reply.
    /// </summary>
    void LoginXMPPAfterDelay()
    {
        GlobalListener.Instance.CreateClientAndConnect();
    }

    /// <summary>
    /// Closes the loading overlay and tweens _elementPanel back to full scale over 0.2 s with
    /// DOTween.
    /// </summary>
    public void LoginFail()
    {
        PanelMainUIController.Instance.CloseUILoading();
        Debug.Log("登录失败");
        _elementPanel.transform.DOScale(Vector3.one, 0.2f);
    }
    #endregion

    #region xmpp登录相关方法
    /// <summary>
    /// Fired by GlobalListener after the login connection is made. GangSDK login starts before
    /// hall_scene loads, and loading that scene in single mode replaces this one.
    /// </summary>
    void ConnectedCallback(XMPPClient client)
    {
        PanelMainUIController.Instance.CloseUILoading();
        Debug.Log("LogonScreen/connectSuccessCallback");
        InitGangSDK();
        SceneManager.LoadScene("hall_scene");
    }

    /// <summary>
    /// Initialises GangSDK with the app keys and applies the iPhone X fix when needed. It then logs
    /// in with the current UserModel; the outcome reaches only the two static callbacks below,
    /// which just log.
    /// </summary>
    private void InitGangSDK()
    {
        GangSDK.init("YOUR_GANGSDK_APP_KEY");
        GangSDK.initAliPay("YOUR_ALIPAY_APP_ID");

        if (UIControllerConst.IsiPhoneX)
        {
            GangSDK.fixiPhoneX();
        }

        // 调用登录
        UserModel model = GlobalListener.Instance.UserModel;
        GangSDK.login(model.userid, model.nickname, model.avatarurl, model.level, null, null, GangSDKLoginSuccessCallback, GangSDKLoginFailureCallback);
    }


    static void GangSDKLoginSuccessCallback()
    {
        Debug.Log("GangSDKLoginSuccessCallback");
    }

    static void GangSDKLoginFailureCallback(string errorDomain, int errorCode, string errorDescription)
    {
        Debug.Log("GangSDKLoginFailureCallback");
    }

    /// <summary>
    /// Only closes the loading overlay. No message is shown and no state is reset.
    /// </summary>
    void ConnectedFail(XMPPClient client)
    {
        PanelMainUIController.Instance.CloseUILoading();
        Debug.Log("LogonScreen/ConnectedFail");

    }

    /// <summary>
    /// Unsubscribes on the first disconnect, so later disconnects are not handled here.
    /// </summary>
    void DisConnected(XMPPClient client)
    {
        GlobalListener._disConnected -= DisConnected;
        Debug.Log("LogonScreen/DisConnectedCallback");
    }

    #endregion

    #region 面板跳转按钮相关方法
    //跳转注册
    void RegistBtnOnClick()
    {
        Debug.Log("RegistBtnOnClick");
        // Repeated clicks add nothing while a child named UIRegisterPanel exists under
        // PanelBottom.
        if (PanelMainUIController.Instance.PanelBottom.transform.Find("UIRegisterPanel") == null)
            PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Bottom, "UIRegisterPanel");
    }

    //跳转找回密码
    void ForgetPassWordBtnOnClick()
    {
        Debug.Log("add FindPasswordPanel");
        // Unlike registration, this adds the panel on every click, then shows the popup layer that
        // holds it.
        PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "FindPasswordPanel");
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
    }

    //第三方登录
    void ThirdLoginBtnOnClick(cn.sharesdk.unity3d.PlatformType platformType)
    {
        _platform = platformType;
        Debug.Log("ThirdLoginBtnOnClick " + platformType);
        _ssdk.GetUserInfo(platformType);
    }

    /// <summary>
    /// Turns a platform user-info reply into a login request. WeChat supplies unionid and nickname
    /// in result, while QQ's userID and userName come from GetAuthInfo. The id becomes the user
    /// name with a fixed password, and logintype is 2 for WeChat or 3 for QQ, matching the labels
    /// AutoLogin shows.
    /// </summary>
    void OnGetUserInfoResultHandler(int reqID, cn.sharesdk.unity3d.ResponseState state, cn.sharesdk.unity3d.PlatformType type, Hashtable result)
    {
        Debug.Log("OnGetUserInfoResultHandler");
        if (state == cn.sharesdk.unity3d.ResponseState.SimpleResponse)
        {
            if (result != null && result.Count > 0)
            {
                //result数据可参考API文档: http://wiki.mob.com/Android_%E8%8E%B7%E5%8F%96%E7%94%A8%E6%88%B7%E8%B5%84%E6%96%99
                print("GetUserInfo success!Platform : " + type + "result : " + MiniJSON.jsonEncode(result));
                if (type == cn.sharesdk.unity3d.PlatformType.WeChat)
                {
                    // Without a unionid, neither the id nor the nickname is taken from this WeChat
                    // reply.
                    if (result["unionid"] != null)
                    {
                        if (result["unionid"] != null)
                        {
                            thirdLogin_userid = ((string)result["unionid"]);
                        }
                        string nickname = (string)result["nickname"];
                        if (nickname != null)
                        {
                            thirdLogin_nickname = nickname;
                        }
                    }
                }
                else if (type == cn.sharesdk.unity3d.PlatformType.QQ)
                {
                    Hashtable authInfoResult = _ssdk.GetAuthInfo(cn.sharesdk.unity3d.PlatformType.QQ);
                    Debug.Log("QQ GetAuthInfo result : " + MiniJSON.jsonEncode(authInfoResult));
                    if (authInfoResult["userID"] != null)
                    {
                        thirdLogin_userid = (string)authInfoResult["userID"];
                    }
                    string nickname = (string)authInfoResult["userName"];
                    if (nickname != null)
                    {
                        thirdLogin_nickname = nickname;
                    }
                }
                else
                {
                    print("PlatformType unknown");
                    return;
                }
                // thirdLogin_userid is a field, so an id from an earlier reply still counts here
                // when this reply has none.
                if (thirdLogin_userid != null)
                {
                    WWWForm form = new WWWForm();
                    form.AddField("username", thirdLogin_userid);
                    form.AddField("password", "123456");
                    int logintype = 0;
                    if (type == cn.sharesdk.unity3d.PlatformType.QQ)
                    {
                        logintype = 3;
                    }
                    else if (type == cn.sharesdk.unity3d.PlatformType.WeChat)
                    {
                        logintype = 2;
                    }
                    form.AddField("logintype", logintype);
                    form.AddField("fromtype", 2);
                    _userName = thirdLogin_userid;
                    _userPassword = "123456";
                    PlayerPrefs.SetString("logintype", logintype.ToString());
                    StartCoroutine(WebManager.Instance.LoginServiceRequest(form));
                }
            }
            else
            {
                // A success with an empty result is only logged; no login is sent.
                print("authorize success !Platform :" + type);
            }
        }
        else if (state == cn.sharesdk.unity3d.ResponseState.Fail)
        {
            print("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
        }
        else if (state == cn.sharesdk.unity3d.ResponseState.Cancel)
        {
            print("cancel !");
        }
    }
    #endregion

    #region 设置用户昵称
    /// <summary>
    /// Raised by the nickname window's confirm button. It sends the chosen nickname together with
    /// the logged-in user's userid.
    /// </summary>
    private void SetNickname(string nickname)
    {
        WWWForm form = new WWWForm();
        form.AddField("userid", GlobalListener.Instance.UserModel.userid);
        form.AddField("nickname", nickname);
        StartCoroutine(WebManager.Instance.UpdateUserinfoRequest(form));
    }

    private void CancelSetNickname()
    {
        UISetNicknameController.Instance.Destoryself();
    }

    /// <summary>
    /// Ends the same way as LoginXMPP's normal branch: it stores the credentials, replaces the
    /// UserModel with the updated one and connects.
    /// </summary>
    public void SetNicknameSuccess(string json)
    {
        UserModel userinfo = JsonMapper.ToObject<UserModel>(json);
        PlayerPrefs.SetString("login_password", _userPassword);
        PlayerPrefs.SetString("login_user_name", _userName);
        GlobalListener.Instance.UserModel = userinfo;
        GlobalListener.Instance.CreateClientAndConnect();
    }

    public void SetNicknameFail()
    {

    }
    #endregion

    /// <summary>
    /// Mirrors the static subscriptions made in Start. Without this, those events would keep
    /// calling into a destroyed screen.
    /// </summary>
    void OnDestroy()
    {
        UISetNicknameController._cancelBtnOnClick -= CancelSetNickname;
        UISetNicknameController._confirmBtnOnClick -= SetNickname;
        GlobalListener._connectedAfterLogin -= ConnectedCallback;
        GlobalListener._disConnected -= DisConnected;
        GlobalListener._connectedFail -= ConnectedFail;
    }
}
