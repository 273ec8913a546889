using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using cn.SMSSDK.Unity;
using LitJson;
using XMPP;
using Fabric.Crashlytics;

public class GlobalListener : MonoBehaviour,SMSSDKHandler {
    public GameObject obj;

	private static readonly object lockHelper = new object();
	private static GlobalListener _instance;
	public static GlobalListener Instance{
		get{
			if(_instance == null){
				lock(lockHelper)
				{
					if (_instance == null){
						var go = Instantiate(Resources.Load<GameObject>("Prefabs/globalListener"));
						_instance = go.GetComponent<GlobalListener>();
					}
					return _instance;
				}
			}
			else{
				return _instance;
			}
		}
	}
	public XMPPClient client;
	public bool isInRobotRoom;
	// 短信验证
	public SMSSDK _smssdk;
	// 系统配置
	public SystemConfig _systemConfig;
	//房间号
	private static string _room_id;
	//玩家账号信息
	private UserModel _userModel;
	//登入成功连接成功
	public delegate void ConnectedAfterLogin(XMPPClient client);
	public static event ConnectedAfterLogin _connectedAfterLogin;
	//登入成功连接失败
	public delegate void ConnectedFail(XMPPClient client);
	public static event ConnectedFail _connectedFail;
	//推出
	public delegate void DisConnected(XMPPClient client);
	public static event DisConnected _disConnected;
	//重新连接
	public delegate void ReConnecting(XMPPClient client);
	public static event ReConnecting _reConnecting;
	//重新连接成功
	public delegate void ReConnected(XMPPClient client);
	public static event ReConnected _reConnected;

	public delegate void ReceiveMessageInRoom(XMPPRoom room, string nickname, string message);

	public static event ReceiveMessageInRoom _receiveMessageInRoom;

	public delegate void ReceiveMessageInGame(XMPPRoom room, string nickname, string message);

	public static event ReceiveMessageInGame _receiveMessageInGame;

	public delegate void SMSSDKCallbackSuccessCallback(int action, object resp);

	public static event SMSSDKCallbackSuccessCallback _SMSSDKCallbackSuccessCallback;

	public delegate void SMSSDKCallbackFailedCallback(int action, object resp);

	public static event SMSSDKCallbackFailedCallback _SMSSDKCallbackFailedCallback;

    public enum MsgType
    {
        roomCtrl = 1,
        gameCtrl,
        jackmaster,
    };
	void Awake() {
        Application.logMessageReceivedThreaded += ReportCrash;

    }
    /// 自定义模式->初始化
    void Start () {
        DontDestroyOnLoad(obj);
		InitSMSSDK();
		string networkState = "";
		
		switch (Application.internetReachability)
		{
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				networkState = "当前使用移动网络2G/3G/4G";
				break;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				networkState = "当前使用的是wifi";
                break;
            case NetworkReachability.NotReachable:
                networkState = "断网状态";
                break;
        }
		Debug.Log(networkState);
	}


    private void ReportCrash(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
        {
            Crashlytics.RecordCustomException(type.ToString(), condition, stackTrace);
        }
    }

	private void InitSMSSDK(){
		_smssdk = GetComponent<SMSSDK>();
        _smssdk.init(_smssdk.appKey,_smssdk.appSerect,false);
        _smssdk.setHandler(this);
		_smssdk.useGUILayout = false;
        _smssdk.enableWarn(false);
    }
	/// <summary>
	/// 创建连接
	/// </summary>
	public void CreateClientAndConnect() {
        Debug.Log("CreateClientAndConnect");
        XMPPClient.Config config;
		#if UNITY_EDITOR
		config = new XMPPClient.Config ();
		config.host = "openfire.chat-server.example";
		config.port = 5004;
		config.username = "Jack_"+Instance.UserModel.userid;
		config.password = "<XMPP_PASSWORD>";
		config.resource = "unity";
		#else
		config = new XMPPClient.Config ();
	    config.host = "openfire.chat-server.example";
		config.port = 5004;
		config.username = "Jack_" + Instance.UserModel.userid;
		config.password = "<XMPP_PASSWORD>";
		config.resource = "unity";
		#endif
		client = new XMPPClient (config,10);
		client.debug = false;
		client.connectCallback = Instance.ConnectCallback;
		client.disConnectCallback = Instance.DisConnectCallback;
		client.receivedMessageCallback = Instance.ReceivedMessageCallback;
        client.connectFailCallback = Instance.ConnectFailCallback;
		client.reConnectingCallback = Instance.ReConnectingCallback;
		client.reConnectedCallback = Instance.ReConnectedCallback;
        client.connect ();
	}
    /// 登录后的链接回调
	private void ConnectCallback (XMPPClient p_client) {
        Debug.Log("ConnectCallback");
        if (_connectedAfterLogin != null) 
        {
			_connectedAfterLogin(p_client);
		}
	}
    /// 登录后连接失败回调
	private void ConnectFailCallback(XMPPClient p_client,XMPPClient.ConnectionError error) {
		Debug.Log ("ConnectFailCallback");
		if (_connectedFail != null) 
        {
			_connectedFail(p_client);
		}
	}
	/// 连接中断回调
	private void DisConnectCallback (XMPPClient p_client,XMPPClient.ConnectionError error) {
		Debug.Log ("DisConnectCallback " + error);
		if (GameDefaultManager.room != null) 
        {
			GameDefaultManager.room.leave ();
		}
		if (_disConnected != null) 
        {
			_disConnected(p_client);
		}
		if (SoundManager.instance) 
        {
			SoundManager.instance.StopBackgroundMusic();
		}

		Debug.Log("Application.isPlaying " + Application.isPlaying);
		if (Application.isPlaying)
		{
			if (error == XMPPClient.ConnectionError.ConnUserDisconnected) {
				return;
			} else {
				if (error == XMPPClient.ConnectionError.ConnStreamError) {
					KickoutWindowController.Instance.ShowKickoutWindow ("你的账号在其他设备登录，请重新登录~！");
					KickoutWindowController._confirmBtnOnClick += KickoutWindowConfirmBtnOnClickCallBack;
				} else {
					PanelMainUIController.Instance.ShowUIConfirmWindow ("当前网络状态较差，是否重试？", null);
					UIConfirmWindowController._confirmBtnOnClick += UIConfirmWindowConfirmCallBack;
					UIConfirmWindowController._cancelBtnOnClick += UIConfirmWindowCancelCallBack;
				}
			}
		}
	}

	void KickoutWindowConfirmBtnOnClickCallBack() {
		KickoutWindowController._confirmBtnOnClick -= KickoutWindowConfirmBtnOnClickCallBack;
		GameMainLogic.QuitGameClearData ();
	}

	void UIConfirmWindowCancelCallBack() {
		UIConfirmWindowController._cancelBtnOnClick -= UIConfirmWindowCancelCallBack;
		UIConfirmWindowController._confirmBtnOnClick -= UIConfirmWindowConfirmCallBack;
		GameMainLogic.QuitGameClearData ();
	}
	/// <summary>
	/// ui确认回调
	/// </summary>
	void UIConfirmWindowConfirmCallBack()
	{
		UIConfirmWindowController._confirmBtnOnClick -= UIConfirmWindowConfirmCallBack;
		UIConfirmWindowController._cancelBtnOnClick -= UIConfirmWindowCancelCallBack;
		if (client != null)
		{
			client.connect();
		} else
		{
			CreateClientAndConnect();
		}
	}
	/// <summary>
	/// 重新连接的回调
	/// </summary>
	/// <param name="p_client">P client.</param>
	private void ReConnectingCallback (XMPPClient p_client){
		PanelMainUIController.Instance.ShowUIMsgBox ("重新连接......",2.5f);
		Debug.Log ("ReConnectingCallback");
		if (_reConnecting != null) {
			_reConnecting (p_client);
		}
	}
	/// <summary>
	///  重连成功回调
	/// </summary>
	private void ReConnectedCallback (XMPPClient p_client) {
		Debug.Log ("ReConnectedCallback");
		PanelMainUIController.Instance.ShowUIMsgBox ("重新连接成功", 2.5f);
		if (_reConnected != null) {
			_reConnected(p_client);
		}
	}

	public void ReceivedMessageCallback (XMPPClient client,string message,string username,XMPPClient.MessageType type) {
		if (message != null) {
			
		}
	}
    /// 收到房间内的消息回调
	public static void ReceivedRoomMessageCallback(XMPPRoom room,string nickname,string message) {
        if (message != null){
			
			JsonData jsonData = JsonMapper.ToObject (message);
			if (jsonData.Keys.Contains ("msg_type")) {
				MsgType msgType = (MsgType)(int)jsonData ["msg_type"];
				if (jsonData.Keys.Contains ("action")) {
					string action = (string)jsonData ["action"];
					if (msgType == MsgType.roomCtrl) {
						if (action != null) {
							if (_receiveMessageInRoom != null) {
								_receiveMessageInRoom(room,nickname,message);
							}
							if (action == UIControllerConst.Gameinfo) 
                            {
								if (SceneManager.GetActiveScene ().name == "game_scene" && _receiveMessageInGame != null) {
									_receiveMessageInGame(room,nickname,message);
								}
							}
						}
					}else if (msgType == MsgType.gameCtrl) {
                        //Player_ready Start_game
                        
                        if (action != null && _receiveMessageInGame != null)
                        {
                            _receiveMessageInGame(room, nickname, message);
						}
					}else if (msgType == MsgType.jackmaster) {
                        if (action != null)
                        {
                            PanelMainUIController.Instance.ShowUIMsgBox(message, 1.5f);
                        }
					}else{
						Debug.Log ("Listener : do nothing");
					}
				}
			}
		}
	}
	/// <summary>
	/// 登录后重连的账号
	/// </summary>
	/// <value>The roomid.</value>
	public static string Roomid{
		get {
			_room_id = GameDefaultManager.room.config.roomname;
			return _room_id;
		}
		set { 
			_room_id = value;
		}
	}
	/// <summary>
	/// Gets or sets the user model.
	/// </summary>
	/// <value>The user model.</value>

	public UserModel UserModel{
		get { 
			return _userModel;
		}
		set {
			_userModel = value;
		}
	}

	/// 推出程序的回调做连接重置
	void OnApplicationQuit () {
        Debug.Log("OnApplicationQuit");
      
        if (GameDefaultManager.room != null) {
			GameDefaultManager.room.leave ();
		}
		if (Instance != null && Instance.client != null) {
			Instance.client.connectCallback = null;
			Instance.client.disConnectCallback = null;
			Instance.client.receivedMessageCallback = null;
			Instance.client.connectFailCallback = null;
			Instance.client.reConnectingCallback = null;
			Instance.client.reConnectedCallback = null;
			Instance.client.disConnect ();
		}
    }

	public void onComplete(int action, object resp)
	{
        Debug.Log("onComplete");

        Debug.Log("onComplete : " +action);
		Debug.Log("onComplete : " +resp);

        _SMSSDKCallbackSuccessCallback(action, resp);
	}

	public void onError(int action, object resp)
	{
        Debug.Log("onError");

        Debug.Log("onError : " +action);
		Debug.Log("onError : " +resp);
        
        _SMSSDKCallbackFailedCallback(action, resp);
    }

    /// <summary>
    /// 核心包括设备静默和主机UI相应
    /// </summary>
	void Update()
	{

		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			// 监听返回键
            if (Input.GetKeyDown(KeyCode.Escape))
			{
                Debug.Log("Esc Click");
                ClosePanel();
			}
            // 监听Home键
            if (Input.GetKeyDown(KeyCode.Home))
			{
                Debug.Log("Home Click");
                Application.runInBackground = true;
			}
		}else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            if (Input.GetKeyDown(KeyCode.Home))
            {
                Debug.Log("Home Click");
                Application.runInBackground = true;
            }
        }
	}
	/// 监听返回键做出响应 关闭UI界面
	private void ClosePanel()
	{
		var canvasTrans = PanelMainUIController.Instance.transform;

		for (int index = canvasTrans.childCount - 1; index >= 0; index--)
		{
			var trans = canvasTrans.GetChild(index);
			if (trans.name == "PanelDebug")
			{
				continue;
			}
			if (trans.gameObject.activeSelf && trans.childCount > 0)
			{
				for (int panelIndex = trans.childCount - 1; panelIndex >= 0; panelIndex--)
				{
				    var panelTrans = trans.GetChild(panelIndex);
					if (! panelTrans.gameObject.activeSelf)
					{
						continue;
					}
					//倒数第一个panel
					if (panelTrans.name == "UIHomePanel")
					{
						PanelMainUIController.Instance.ShowUIConfirmWindow("确定要退出游戏吗？", null);
						UIConfirmWindowController._confirmBtnOnClick += ConfirmBtnClick;
						UIConfirmWindowController._cancelBtnOnClick += CancelBtnClick;
						return;
					}
					if (panelTrans.name == "UIRoomPanel")
					{
						panelTrans.GetComponent<RoomController>().LeaveRoom();
						return;
					}
					if (panelTrans.name == "UICardListPanel" || panelTrans.name == "VSPanel" || panelTrans.name == "HideRoleCardListBtn" || panelTrans.name == "ShowRoleCardListBtn" || panelTrans.name == "MessageBox")
					{
						canvasTrans.GetChild(1).GetChild(0).GetComponent<Map>().SettingBtnClick();
						return;
					}
					if (panelTrans.name == "UIConfirmWindowPanel")
					{
						panelTrans.GetComponent<UIConfirmWindowController>().CancelBtnClick();
						return;
					}
					if (panelTrans.name == "UIEndGamePanel")
					{
						panelTrans.GetComponent<UIEndGamePanel>().ConfirmBtnClick();
						return;
					}
					if (panelTrans.name == "LoginScreenPanel")
					{
                        Debug.Log ("****runbackground*****");
                        Application.Quit();
						return;
					}
					SoundManager.instance.PlayExfSound(SoundType.btn_click);
					Debug.Log(panelTrans.transform.name);
					Destroy(panelTrans.gameObject);
					if (trans.name == "PanelPopupWindow" && trans.childCount <= 1)//倒数第二个panel，不删除，设为不显示
					{
						trans.gameObject.SetActive(false);
					}
					return;
				}
			}
		}
	}

	private void ConfirmBtnClick()
	{
		UIConfirmWindowController._confirmBtnOnClick -= ConfirmBtnClick;
		UIConfirmWindowController._cancelBtnOnClick -= CancelBtnClick;
		Application.Quit();
	}

	private void CancelBtnClick()
	{
		UIConfirmWindowController._confirmBtnOnClick -= ConfirmBtnClick;
		UIConfirmWindowController._cancelBtnOnClick -= CancelBtnClick;
	}
}
