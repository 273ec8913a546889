/*
 * Drives the two-seat room screen. Awake caches UI references found under fixed child paths. Start
 * fills the room labels and the local player's lower panel, wires the buttons, and subscribes to
 * the room's message, leave and kick events. Room messages with action "readystatus" draw the
 * other player in the upper panel and the local ready state in the lower one, while "startgame"
 * and "gameinfo" load the game scene. Leaving, changing room or being kicked clears the shared
 * room state in GameDefaultManager, then either quick-joins another room or shrinks and destroys
 * this screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using XMPP;
using LitJson;
using UnityEngine.SceneManagement;

public class RoomController : MonoBehaviour
{
    /// <summary>
    /// The A fields belong to the upper panel, which ReceiveMessageInRoom fills with the other
    /// player; the B fields belong to the lower panel, which Start fills with the local user.
    /// </summary>
    private Transform _playerA;
    private Transform _playerB;
    private Text _playerAName;
    private Text _playerBName;
    private GameObject _playerAReadyStatus;
    private GameObject _playerBReadyStatus;    
    private Image _playerAIcon;
    private Image _playerBIcon;
    private Text _playerALevel;
    private Text _playerBLevel;
    /// <summary>
    /// Becomes true when a readystatus reply puts the local user in state 2; the ready button sends
    /// the negation of this flag as the requested ready value.
    /// </summary>
    bool _playerReadyFlag = false;    
    private Button _leaveRoomBtn;
   

    private Text _roomDetail;
    private Text _roomId;
    private Text _roomTitle;
   
    private Button _startGameBtn;
    private Button _changeRoomBtn;
    private Button _inviteBtn;

    /// <summary>
    /// Last other-player model drawn for each seat; ReceiveMessageInRoom compares its userid with
    /// the incoming one so the upper panel is only redrawn when that seat's occupant changes.
    /// </summary>
    private UserModel _userModel1;
    private UserModel _userModel2;
    /// <summary>
    /// userid of seat 1 from the latest readystatus message, used to pick which seat model is the
    /// opponent once both seats are ready.
    /// </summary>
    private string _userid1;

    /// <summary>
    /// 准备按钮的图片
    /// </summary>
    public Sprite _readyBtnImage;
    /// <summary>
    /// 已经准备按钮的图片
    /// </summary>
    public Sprite _readiedBtnImage;

    public Sprite _bgImage;
    public Sprite _bgImageX;

    /// <summary>
    /// Set only by the change-room button, so RoomLeaveCallback starts a quick join instead of
    /// closing this screen.
    /// </summary>
    bool _isChangeRoom = false;

    /// <summary>
    /// While true, further ready clicks are ignored; it is cleared by a readystatus reply for the
    /// local seat or by Update after _netRequestDelay seconds.
    /// </summary>
    bool _netRequesting = false;
    float _duringTime = 0f;
    private float _netRequestDelay = 3f; //请求间隔：3秒
    void Awake()
    {
        _roomDetail = transform.Find("UpBorderImage/RoomInfo/RoomDetail").GetComponent<Text>();
        _roomId = transform.Find("UpBorderImage/RoomInfo/RoomId").GetComponent<Text>();
        _roomTitle = transform.Find("UpBorderImage/RoomInfo/RoomTitle").GetComponent<Text>();       
        _playerA = transform.Find("UpBorderImage/PlayerAInfo");
        _playerAName = _playerA.Find("UserNameTxt").GetComponent<Text>();
        _playerAIcon = _playerA.Find("BoderImage/UserHeadIconImage").GetComponent<Image>();
        // The upper icon's initial sprite becomes the shared download placeholder, which
        // SetPlaceholderImage puts back when the other seat empties.
        AsyncImageDownload.Instance.placeholder = _playerAIcon.sprite;
        _playerALevel = _playerA.Find("UserLevelTxt").GetComponent<Text>();
        _playerAReadyStatus = _playerA.Find("BoderImage/ReadyStatus").gameObject;
        _playerB = transform.Find("DownBorderImage/PlayerBInfo");
        _playerBName = _playerB.Find("UserNameTxt").GetComponent<Text>();
        _playerBIcon = _playerB.Find("BoderImage/UserHeadIconImage").GetComponent<Image>();
        _playerBLevel = _playerB.Find("UserLevelTxt").GetComponent<Text>();
       _playerBReadyStatus = _playerB.Find("BoderImage/ReadyStatus").gameObject;

        _startGameBtn = transform.Find("CenterObj/StartGameBtn").GetComponent<Button>();
        _changeRoomBtn = transform.Find("CenterObj/ChangeRoomBtn").GetComponent<Button>();
        _inviteBtn = transform.Find("CenterObj/InviteBtn").GetComponent<Button>();
        _leaveRoomBtn = transform.Find("UpBorderImage/LeaveRoomBtn").GetComponent<Button>();

        //是不是iPhone x
        if (UIControllerConst.IsiPhoneX)
        {
            // On iPhone X both player panels move 50 units toward the center, the leave button
            // moves 50 units left and the background switches to _bgImageX.
            _playerA.localPosition += (Vector3.right * 50f);  
            _playerB.localPosition += (Vector3.left * 50f);
            _leaveRoomBtn.transform.localPosition += Vector3.left * 50f;
            transform.Find("BackgroundImage").GetComponent<Image>().sprite = _bgImageX;
        }
    }

    /// <summary>
    /// 机器人房间，隐藏换桌，邀请按钮，开始游戏按钮居中
    /// </summary>
    public void HideCenterObj_InviteAndChangeRoom()
    {
        Debug.Log("HideCenterObj_InviteAndChangeRoom");
        transform.Find("CenterObj/ChangeRoomBtn").gameObject.SetActive(false);
        transform.Find("CenterObj/InviteBtn").gameObject.SetActive(false);
        // Centers the start button by moving its pivot to the middle and its local position to the
        // parent's origin; the global flag set next makes Start call this again on a later
        // instance while still in a robot room.
        transform.Find("CenterObj/StartGameBtn").GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        transform.Find("CenterObj/StartGameBtn").GetComponent<RectTransform>().localPosition = Vector3.zero;
        GlobalListener.Instance.isInRobotRoom = true;
    }
    // Use this for initialization
    void Start()
    {

        _roomDetail.text = "伦敦基础版";
        // GameDefaultManager.roomModel and GameDefaultManager.room must already be set when this
        // screen starts, since both are dereferenced here and in the button handlers.
        _roomId.text = "房间号：" + GameDefaultManager.roomModel.roomid.ToString();
        _roomTitle.text = "房间名称：" + GameDefaultManager.roomModel.roomtitle;
        _playerBName.text = GlobalListener.Instance.UserModel.nickname;
        AsyncImageDownload.Instance.SetAsyncImage(GlobalListener.Instance.UserModel.avatarurl,_playerBIcon);
        _playerBLevel.text = "LV."+ GlobalListener.Instance.UserModel.level.ToString();

        // Example: with _playerReadyFlag false the message carries ready=true; the button image
        // and the flag change only when a readystatus reply arrives, not in this handler.
        _startGameBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            if (_netRequesting)
            {
                return;
            }
            //开始网络请求，开始计时
            _netRequesting = true;
            bool ready = false;
            if (_playerReadyFlag)
            {
                ready = false;
            }
            else
            {
                ready = true;
            }
            // The room name from the room config is sent as room_id together with the local
            // userid.
            string message = JsonMapper.ToJson(new JsonData() { ["msg_type"] = (int)GlobalListener.MsgType.roomCtrl, ["action"] = "player_ready", ["ready"] = ready, ["room_id"] = GameDefaultManager.room.config.roomname,  ["userid"] = GlobalListener.Instance.UserModel.userid });

            GameDefaultManager.room.sendMessage(message);
        });
        _changeRoomBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            Debug.Log("换桌");
            _isChangeRoom = true;
            LeaveRoom();
        });
        _inviteBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            Debug.Log("邀请");
        });

        _leaveRoomBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            LeaveRoom();
        });

        // The handlers are attached before request_userinfo may be sent below, so a reply can
        // reach ReceiveMessageInRoom; OnDestroy detaches them again.
        GlobalListener._receiveMessageInRoom += ReceiveMessageInRoom;
        GameDefaultManager.room.leaveCallback += RoomLeaveCallback;      
        GameDefaultManager.room.beKickCallback += BeKickCallback;
        // When coming back from the game scene the flag is cleared so this runs once, and the
        // current seat information is requested from the room.
        if (GameDefaultManager.Instance._IsGameSceneBackToRoom)
        {
            GameDefaultManager.Instance._IsGameSceneBackToRoom = false;
            GameOverReComeToRoom();
        }
        if (GlobalListener.Instance.isInRobotRoom)
        {
            HideCenterObj_InviteAndChangeRoom();
        }

    }


    /// <summary>
    /// Requests the opponent's profile only when both seats are filled and no opponent model is
    /// cached; userid is the seat that is not the local user and currentuserid is the local user.
    /// If either seat is empty the cache is cleared, so the next full pair triggers a fresh
    /// request.
    /// </summary>
    void GetOtherInfo(UserModel userModel1, UserModel userModel2)
    {
        if (userModel1 != null && userModel2 != null && GameDefaultManager._otherPlayerModel == null)
        {
            WWWForm wwwForm = new WWWForm();
            if (userModel1.userid == GlobalListener.Instance.UserModel.userid)
            {
                wwwForm.AddField("userid", userModel2.userid);
                wwwForm.AddField("currentuserid", userModel1.userid);
            }
            else
            {
                wwwForm.AddField("userid", userModel1.userid);
                wwwForm.AddField("currentuserid", userModel2.userid);
            }
            StartCoroutine(WebManager.Instance.GetUserInfoServiceRequest(wwwForm));
            
        }
        else if (userModel1 == null || userModel2 == null)
        {
            GameDefaultManager._otherPlayerModel = null;
        }

    }

  
    //获取对方头像
    public static void ReceiveOtherInfo(JsonData data)
    {

        // A null "data" value leaves the cached opponent unchanged.
        if (data["data"] != null)
        {
            GameDefaultManager._otherPlayerModel = JsonMapper.ToObject<UserModel>(data["data"].ToJson());
        }
    }


    //弹出玩家A（upper）信息面板
    public void PlayerAAvatorClick()
    {
        // Nothing is shown until a profile response or a both-ready readystatus message has filled
        // the opponent cache.
        Debug.Log("Player*A(upper)*AvatorClick");
        if (GameDefaultManager._otherPlayerModel != null)
        {
            PanelMainUIController.Instance.ShowUserInfoPanel(GameDefaultManager._otherPlayerModel);
        }
    }

    //弹出玩家B（down）信息面板
    public void PlayerBAvatorClick()
    {
        // The lower panel always shows the local user, so its profile comes from GlobalListener.
        Debug.Log("Player*B(down)*AvatorClick");
        if (GlobalListener.Instance.UserModel != null)
        {
            PanelMainUIController.Instance.ShowUserInfoPanel(GlobalListener.Instance.UserModel);
        }
    }

    /// <summary>
    /// Only the robot-room flag is cleared here; the rest of the cleanup runs in RoomLeaveCallback
    /// once the room reports the leave.
    /// </summary>
    public void LeaveRoom()
    {
        GlobalListener.Instance.isInRobotRoom = false;
        GameDefaultManager.room.leave();
    }

    /// <summary>
    /// Asks the room for the current seat information with a request_userinfo control message.
    /// </summary>
    private void GameOverReComeToRoom()
    {
        string message = JsonMapper.ToJson(new JsonData() { ["msg_type"] = (int)GlobalListener.MsgType.roomCtrl, ["action"] = "request_userinfo", ["room_id"] = GameDefaultManager.room.config.roomname, ["userid"] = GlobalListener.Instance.UserModel.userid });
        GameDefaultManager.room.sendMessage(message);
    }
    /// <summary>
    /// Every room message is parsed as JSON with an "action" field. user1 and user2 are seat
    /// states, which the switches below treat as 0 for an empty seat, 1 for seated but not ready
    /// and 2 for ready.
    /// </summary>
    public void ReceiveMessageInRoom(XMPPRoom proom, string nickname, string message)
    {
        Debug.Log("RoomController ReceiveMessage : " + message);
        JsonData data = JsonMapper.ToObject(message);
        string action = (string)data["action"];
        if (action == "readystatus")
        {

            
            int user1 = (int)data["user1"];
            int user2 = (int)data["user2"];         
            // A seat state of 0 forgets that seat's stored model, so whoever takes the seat next
            // is always drawn.
            if (user1 == 0)
            {
                _userModel1 = null;
            }
            if (user2 == 0)
            {
                _userModel2 = null;
            }
            _userid1 = (string)data["userid1"];
            UserModel otherUserModel1 = null;UserModel otherUserModel2 = null;
            // A usermodel field is parsed only when it is a JSON object; any other value leaves
            // that seat's model null.
            if (data["usermodel1"].GetJsonType() == JsonType.Object)
            {
                otherUserModel1 = JsonMapper.ToObject<UserModel>(data["usermodel1"].ToJson());
            }
            if (data["usermodel2"].GetJsonType() == JsonType.Object)
            {
                otherUserModel2 = JsonMapper.ToObject<UserModel>(data["usermodel2"].ToJson());
            }

            // Runs before the panels update, so a newly completed pair of occupants starts the
            // opponent profile request.
            GetOtherInfo(otherUserModel1, otherUserModel2);

            // If seat 1 holds someone else, they go to the upper panel and its ready mark. If seat
            // 1 holds the local user, the state drives the lower ready mark, the start-button
            // image and _playerReadyFlag, and unlocks the ready button. Example: local user in
            // seat 1 with user1=2 shows the lower mark and the readied image, and sets the flag
            // true, so the next click sends ready=false.
            if (otherUserModel1 != null)
            {
                if (otherUserModel1.userid != GlobalListener.Instance.UserModel.userid)
                {
                    if (_userModel1 != null)
                    {
                        if (otherUserModel1.userid != _userModel1.userid)
                        {
                            _playerAName.text = otherUserModel1.nickname;
                            AsyncImageDownload.Instance.SetAsyncImage(otherUserModel1.avatarurl, _playerAIcon);
                            _playerALevel.text = "LV." + otherUserModel1.level.ToString();
                            _userModel1 = otherUserModel1;
                        }
                    }
                    else
                    {
                        _playerAName.text = otherUserModel1.nickname;
                        AsyncImageDownload.Instance.SetAsyncImage(otherUserModel1.avatarurl, _playerAIcon);
                        _playerALevel.text = "LV." + otherUserModel1.level.ToString();
                        _userModel1 = otherUserModel1;
                    }
                    switch (user1)
                    {
                        case 0:
                            Debug.Log("user1的位置为空");
                            break;
                        case 1:
                            _playerAReadyStatus.SetActive(false);
                            break;
                        case 2:
                            _playerAReadyStatus.SetActive(true);
                            break;
                    }

                }
                else
                {

                    switch (user1)
                    {
                        case 0:
                            Debug.Log("user1的位置为空");
                            break;
                        case 1:
                            _playerBReadyStatus.SetActive(false);
                            _startGameBtn.GetComponent<Image>().sprite = _readyBtnImage;
                            _playerReadyFlag = false;
                            _netRequesting = false;
                            _duringTime = 0;//计时清零
                            break;
                        case 2:
                            _playerBReadyStatus.SetActive(true);
                            _startGameBtn.GetComponent<Image>().sprite = _readiedBtnImage;
                            _playerReadyFlag = true;
                            _netRequesting = false;
                            _duringTime = 0;//计时清零
                            break;
                    }
                }
            }
            else
            {
                // Seat 1 is empty while the local user sits in seat 2, so the upper panel is reset
                // to the empty-seat text, the placeholder icon and level 0.
                if (otherUserModel2 != null && otherUserModel2.userid == GlobalListener.Instance.UserModel.userid)
                {
                    _playerAName.text = "空位置";
                    _playerAReadyStatus.SetActive(false);
                    AsyncImageDownload.Instance.SetPlaceholderImage(_playerAIcon);
                    _playerALevel.text = "LV.0";
                    _userModel1 = null;
                }
            }
            // Mirrors the seat 1 handling: another occupant of seat 2 is also drawn in the upper
            // panel, and the local user in seat 2 drives the lower panel and the start button.
            if (otherUserModel2 != null)
            {
                if (otherUserModel2.userid != GlobalListener.Instance.UserModel.userid)
                {
                    if (_userModel2 != null)
                    {
                        if (otherUserModel2.userid != _userModel2.userid)
                        {
                            _playerAName.text = otherUserModel2.nickname;
                            AsyncImageDownload.Instance.SetAsyncImage(otherUserModel2.avatarurl, _playerAIcon);
                            _playerALevel.text = "LV." + otherUserModel2.level.ToString();
                            _userModel2 = otherUserModel2;
                        }
                    }
                    else
                    {
                        _playerAName.text = otherUserModel2.nickname;
                        AsyncImageDownload.Instance.SetAsyncImage(otherUserModel2.avatarurl, _playerAIcon);
                        _playerALevel.text = "LV." + otherUserModel2.level.ToString();
                        _userModel2 = otherUserModel2;
                    }
                    switch (user2)
                    {
                        case 0:
                            Debug.Log("user2的位置为空");
                            break;
                        case 1:
                            _playerAReadyStatus.SetActive(false);
                            break;
                        case 2:
                            _playerAReadyStatus.SetActive(true);
                            break;
                    }

                }
                else
                {
                    switch (user2)
                    {
                        case 0:
                            Debug.Log("user2的位置为空");
                            break;
                        case 1:
                            _playerBReadyStatus.SetActive(false);
                            _startGameBtn.GetComponent<Image>().sprite = _readyBtnImage;
                            _playerReadyFlag = false;
                            _netRequesting = false;
                            _duringTime = 0;//计时清零
                            break;
                        case 2:
                            _playerBReadyStatus.SetActive(true);
                            _startGameBtn.GetComponent<Image>().sprite = _readiedBtnImage;
                            _playerReadyFlag = true;
                            _netRequesting = false;
                            _duringTime = 0;//计时清零
                            break;
                    }
                }
            }
            else
            {
                if (otherUserModel1 != null && otherUserModel1.userid == GlobalListener.Instance.UserModel.userid)
                {
                    _playerAName.text = "空位置";
                    _playerAReadyStatus.SetActive(false);
                    AsyncImageDownload.Instance.SetPlaceholderImage(_playerAIcon);
                    _playerALevel.text = "LV.0";
                    _userModel1 = null;
                }
            }
            // With both seats ready, the opponent is the seat that does not belong to the local
            // user. Example: if the local userid equals userid1, _userModel2 is cached as the
            // opponent.
            if (user1 == 2 && user2 == 2)
            {
                Debug.Log("user1 == 2 && user2 == 2");
                if (GlobalListener.Instance.UserModel.userid == _userid1)
                {
                    GameDefaultManager._otherPlayerModel = _userModel2;
                }
                else
                {
                    GameDefaultManager._otherPlayerModel = _userModel1;
                }
            }
        }
            else if (action == "startgame")
            {
                _playerReadyFlag = false;
                SceneManager.LoadScene("game_scene");
            }
        else if(action == "gameinfo")
        {
            // The whole gameinfo message is handed to Map through a static field before the scene
            // loads.
            Map._resetGameData = data;
            SceneManager.LoadScene("game_scene");
        }
        }

    /// <summary>
    /// Detaches itself and drops the shared room, the room model and the opponent cache. It then
    /// either starts a quick join for the local user (change room) or shrinks the screen to zero
    /// over 0.5 seconds and destroys it.
    /// </summary>
    void RoomLeaveCallback(XMPPRoom proom)
    {
        GlobalListener.Instance.isInRobotRoom = false;
        Debug.Log("RoomLeaveCallback_room");
        if (GameDefaultManager.room != null)
        {
            GameDefaultManager.room.leaveCallback -= RoomLeaveCallback;
            GameDefaultManager.room = null;
        }
        GameDefaultManager.roomModel = null;
        GameDefaultManager._otherPlayerModel = null;
        if (_isChangeRoom)
        {
            WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("userid", GlobalListener.Instance.UserModel.userid);
            StartCoroutine(WebManager.Instance.QuickJoinRequest(wwwForm));
        }
        else
        {
            //离开房间结束，动画退出
            if (this.isActiveAndEnabled)
            {
                // If the screen is inactive or disabled, no tween runs, so the object is not
                // destroyed by this path.
                transform.DOScale(new Vector3(0f, 0f, 1f), 0.5f).OnComplete(() =>
                {
                    Destroy(this.gameObject);
                });
            }
        }
    }

    /// <summary>
    /// Detaches from kicks on the reporting room, shows the kick window with the reason, and leaves
    /// the cleanup to the window's confirm button.
    /// </summary>
    void BeKickCallback(XMPPRoom proom,string reason)
    {
        proom.beKickCallback -= BeKickCallback;
        KickoutWindowController.Instance.ShowKickoutWindow("你被踢出房间 "+ reason);
        KickoutWindowController._confirmBtnOnClick += BeKick_KickoutWindowConfirmBtnOnClickCallBack;
        Debug.Log("BeKickCallback_room :"+reason);
    }

    /// <summary>
    /// The static confirm event is unsubscribed first so a later kick window cannot call back into
    /// this controller. Then the same shared state as in RoomLeaveCallback is cleared and the same
    /// shrink-and-destroy animation plays.
    /// </summary>
    private void BeKick_KickoutWindowConfirmBtnOnClickCallBack()
    {
        KickoutWindowController._confirmBtnOnClick -= BeKick_KickoutWindowConfirmBtnOnClickCallBack;
        GlobalListener.Instance.isInRobotRoom = false;
        GameDefaultManager.room.beKickCallback -= BeKickCallback;
        GameDefaultManager.room = null;
        GameDefaultManager.roomModel = null;
        GameDefaultManager._otherPlayerModel = null;
        transform.DOScale(new Vector3(0f, 0f, 1f), 0.5f).OnComplete(() =>
        {
            Destroy(this.gameObject);
        });
    }

    /// <summary>
    /// The static message event is always detached; the room callbacks are detached only if a room
    /// still exists, because the leave and kick paths may already have set it to null.
    /// </summary>
    private void OnDestroy()
    {
        GlobalListener._receiveMessageInRoom -= ReceiveMessageInRoom;
        if (GameDefaultManager.room != null)
        {
            GameDefaultManager.room.leaveCallback -= RoomLeaveCallback;
            GameDefaultManager.room.beKickCallback -= BeKickCallback;
        }
      
    }
    /// <summary>
    /// Time is counted only while a ready request is pending. With the 3-second delay, once more
    /// than 3 seconds pass without a reply the button unlocks and the timer restarts from 0.
    /// </summary>
    void Update()
    {
        if (_netRequesting)
        {
            _duringTime += Time.deltaTime;
            if (_duringTime > _netRequestDelay)
            {
                _netRequesting = false;
                _duringTime = 0;
            }
        }
    }
   
}
