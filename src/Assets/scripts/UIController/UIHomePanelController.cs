/*
 * Drives the home screen. It shows the current user's nickname, level and avatar, keeps the screen
 * awake while it exists, and routes each bottom and top button to a panel, a web request or the
 * Gang SDK. The robot-room and quick-join buttons post forms through WebManager coroutines. The
 * matching success callbacks reuse or create a RoomCell under the root and fill it with the
 * returned room data. The panel is created lazily on the bottom UI layer. If the player came back
 * from a game scene, the room panel is reopened on Start.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;


public class UIHomePanelController : MonoBehaviour
{
    public static UIHomePanelController _instance = null;
    public static readonly object _lockHelper = new object();
    public Image _userHeadIconImage;
    public Text _userNameTxt;
    public Text _userLevelTxt;
    public Button _goldAddBtn;
    public Text _goldNumTxt;
    public Button _diamondAddBtn;
    public Text _diamondNumTxt;
    public Button _directionBtn;
    public Button _quickStartBtn;
    public Button _vSRobotBtn;
    public Button _gameHallBtn;
    public Button _packageBtn;
    public Button _storeBtn;
    public Button _homeBtn;
    public Button _settingBtn;

    public static UIHomePanelController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        // The home panel sits on the bottom layer with order 0, under the panels
                        // that other buttons add on the same layer.
                        GameObject go = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Bottom, "UIHomePanel", 0);
                        _instance = go.GetComponent<UIHomePanelController>();
                    }
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (UIControllerConst.IsiPhoneX)
        {
            // These child paths must exist in the prefab, because Find followed by GetComponent on
            // a missing child throws. On iPhone X the user info moves 50 units right, and the
            // settings button and currency block move 35 units left.
            RectTransform userInfo = transform.Find("UpBorderImage/UserInfo").GetComponent<RectTransform>();
            RectTransform settingBtn = transform.Find("UpBorderImage/SettingBtn").GetComponent<RectTransform>();
            RectTransform userCurrency = transform.Find("UpBorderImage/UserCurrency").GetComponent<RectTransform>();
            userInfo.localPosition += Vector3.right * 50;
            settingBtn.localPosition += Vector3.left * 35;
            userCurrency.localPosition += Vector3.left * 35;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The screen is kept awake while the home panel exists. OnDestroy restores the system
        // setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        InitUI();
        // The GameDefaultManager flag marks a return from a game scene. In that case the room
        // panel is added on the bottom layer with order 3.
        if (GameDefaultManager.Instance._IsGameSceneBackToRoom)
        {
            PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Bottom, "UIRoomPanel", 3);
        }
    }

    void InitUI()
    {
        _goldAddBtn.onClick.AddListener(GoldAddBtnClick);
        _diamondAddBtn.onClick.AddListener(DiamondAddBtnClick);
        _directionBtn.onClick.AddListener(DirectionBtnClick);
        _vSRobotBtn.onClick.AddListener(VSRobotBtnClick);
        _quickStartBtn.onClick.AddListener(QuickStartBtnClick);
        _gameHallBtn.onClick.AddListener(GameHallBtnClick);
        _packageBtn.onClick.AddListener(PackageBtnClick);
        _storeBtn.onClick.AddListener(StoreBtnClick);
        _homeBtn.onClick.AddListener(HomeBtnClick);
        _settingBtn.onClick.AddListener(SettingBtnClick);
        // The labels and avatar are filled from GlobalListener's user model on Start. For example,
        // level 5 shows "LV.5".
        _userNameTxt.text = GlobalListener.Instance.UserModel.nickname;
        _userLevelTxt.text = "LV." + GlobalListener.Instance.UserModel.level;
        //异步加载图片
        AsyncImageDownload.Instance.SetAsyncImage(GlobalListener.Instance.UserModel.avatarurl, _userHeadIconImage);
    }

    void VSRobotBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);

        // A robot room is requested with roomtime "0" and isbot "1" for the current user id.
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("roomtime", "0");
        wwwForm.AddField("roomtitle", "机器房");
        wwwForm.AddField("isbot", "1");
        wwwForm.AddField("userid", GlobalListener.Instance.UserModel.userid);
        // The flag is set before the request starts. CreateRobotRoomFail clears it again.
        WebManager.Instance.isCreateRobotRoom = true;
        StartCoroutine(WebManager.Instance.CreateRoomRequest(wwwForm));

    }
    public void CreateRobotRoomSuccess(JsonData jsonData)
    {
        GameObject roomCell = null;
        // A RoomCell found under the root by name is reused. Otherwise one is instantiated,
        // parented to the root and given that name, so later lookups find it.
        if (transform.root.Find("RoomCell") != null)
        {
            roomCell = transform.root.Find("RoomCell").gameObject;
        }
        else
        {
            roomCell = Instantiate<GameObject>(GameResourcesManager.GetUIPrefab("RoomCell"));
            roomCell.transform.SetParent(transform.root);
            roomCell.name = "RoomCell";
        }
        try
        {
            RoomModel roomModel = new RoomModel();
            // Only the "data" object of the response is serialised back to JSON and overwritten
            // onto a new RoomModel. JoinRoomSuccess then runs with that model.
            JsonUtility.FromJsonOverwrite(jsonData["data"].ToJson(), roomModel);
            roomCell.GetComponent<RoomCell>().RoomModel = roomModel;
            roomCell.GetComponent<RoomCell>().JoinRoomSuccess();
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
            throw e;
        }
    }

    public void CreateRobotRoomFail()
    {
        WebManager.Instance.isCreateRobotRoom = false;
    }


    void GoldAddBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
    }

    void DiamondAddBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
    }

    void DirectionBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        // A missing or empty rule URL shows a message and opens nothing.
        if (string.IsNullOrEmpty(GlobalListener.Instance._systemConfig.ruleintroduceurl))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("未获取到链接，请退出重试", 1f);
            return;
        }
        // The panel is added directly through AddUI with the same layer and order that
        // UIRuleIntroductionController.Instance uses. The popup layer is hidden before the web
        // view's start URL is set from the system config.
        GameObject ruleIntroductionPanel = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Top, "UIRuleIntroductionPanel", 100);
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        ruleIntroductionPanel.transform.Find("WebView").GetComponent<UniWebView>().urlOnStart= GlobalListener.Instance._systemConfig.ruleintroduceurl;
    }

    void GameHallBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Bottom, "HallPanel1", 10);
    }

    public void QuickStartBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("userid", GlobalListener.Instance.UserModel.userid);
        StartCoroutine(WebManager.Instance.QuickJoinRequest(wwwForm));
    }

    void PackageBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
    }

    void HomeBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        // The home button plays the click sound and then starts the Gang SDK.
        GangSDKUnity.GangSDK.start();
    }

    void StoreBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
    }

    /// <summary>
    /// 设置
    /// </summary>
    public void SettingBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);

        // Settings opens the game menu panel rather than the options panel, and activates the
        // popup layer for it.
        PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UIGameMenuPanel", 10);
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
    }

    public void UserHeadIconClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);

        // The user info panel is shown for the current user's model, and the popup layer is
        // activated.
        PanelMainUIController.Instance.ShowUserInfoPanel(GlobalListener.Instance.UserModel);
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
    }

    public void QuickJoinSuccess(JsonData jsonData)
    {
        Debug.Log("QuickJoinSuccess");
        GameObject roomCell = null;
        // The same RoomCell reuse and fill steps as CreateRobotRoomSuccess, applied to the
        // quick-join response.
        if (transform.root.Find("RoomCell") != null)
        {
            roomCell = transform.root.Find("RoomCell").gameObject;
        }
        else
        {
            roomCell = Instantiate<GameObject>(GameResourcesManager.GetUIPrefab("RoomCell"));
            roomCell.transform.SetParent(transform.root);
            roomCell.name = "RoomCell";
        }
        try
        {
            RoomModel roomModel = new RoomModel();
            JsonUtility.FromJsonOverwrite(jsonData["data"].ToJson(), roomModel);
            roomCell.GetComponent<RoomCell>().RoomModel = roomModel;
            roomCell.GetComponent<RoomCell>().JoinRoomSuccess();
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
            throw e;
        }
    }

    public void QuickJoinFail()
    {
        // On failure the loading indicator is closed, and no message is shown.
        PanelMainUIController.Instance.CloseUILoading();
        Debug.Log("QuickJoinFail");
    }
    private void OnDestroy()
    {
        // Restores the device sleep timeout that Start set to never sleep.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
}
