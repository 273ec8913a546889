/*
 * Runs one match's board scene: it builds the side bars, shows both players, and turns room
 * messages into board, card and timer changes. ReceiveMessageInGame handles timer and
 * reconnect-restore messages at once and puts game-action messages into a queue. MessageExcute
 * runs queued actions one at a time, and the next one starts only when EndMessageExcute is called,
 * half a second later. A reconnect that returns full game state is kept in the static
 * _resetGameData and the scene is reloaded; Start then rebuilds the board through
 * ResetGameWithData and ResetGameStatus. Local buttons send end-round messages or undo through the
 * CommandManager, and OnDestroy unsubscribes the handlers Start added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using UnityEngine.SceneManagement;
using DG.Tweening;
using XMPP;


/// <summary>
/// Lives on the game scene's root object. Paths such as map_root_mask/map_root/map,
/// bg_border/RoomInfo and the two side bars are all looked up under this object's own transform.
/// </summary>
public class Map : MonoBehaviour
{
    /// <summary>
    /// Hidden from the Inspector because InitUIModule fills these from the side-bar prefabs it
    /// instantiates in Start. Scene references dragged in here would be overwritten.
    /// </summary>
    [HideInInspector]
    public Button _endRoundBtn;
    [HideInInspector]
    public Button _cancelBtn;
    [HideInInspector]
    public Button _settingBtn;
    [HideInInspector]
    public Text _oddDayTitle;
    [HideInInspector]
    public Text _evenDayTitle;
    [HideInInspector]
    public Transform _showRound;
    [HideInInspector]
    public Transform _roundBg;
    [HideInInspector]
    public Transform _roundCardRightBar;
    [HideInInspector]
    public Transform _left_bar;
    [HideInInspector]
    public Transform _right_bar;

    /// <summary>
    /// Destination of the tween that carries a removed light off the board in RemoveChessOnMapUnit.
    /// </summary>
    public Transform _mapRoot;
    public Sprite _img_exposeStatus0;
    public Sprite _img_exposeStatus1;
    /// <summary>
    /// The four round icons mark the eight round slots in _showRound. Green marks the current round
    /// and blue a finished one, with Jack or police by whose turn that round is. The green ones
    /// also serve as the role badges on the avatars.
    /// </summary>
    public Sprite _iconJackBlue;
    public Sprite _iconJackGreen;
    public Sprite _iconPoliceBlue;
    public Sprite _iconPoliceGreen;

    /// <summary>
    /// 用以处理命令的管理器
    /// </summary>
    public CommandManager _commandManager;

    /// <summary>
    /// Holds received game-action messages waiting to run. It is set to null when a give-up
    /// game_end arrives, and after that new actions are ignored and EndMessageExcute does nothing.
    /// </summary>
    Queue<JsonData> _messageQueue;
    /// <summary>
    /// True from when a queued message starts until EndMessageExcute finds the queue empty.
    /// ReceiveMessageInGame starts a message directly only while this is false.
    /// </summary>
    bool _messageExcuting;

    /// <summary>
    /// Static so it survives the reload of game_scene. ReceiveMessageInGame stores a gameinfo
    /// snapshot here, the next Map's Start applies it, and ResetGameWithData sets it back to null
    /// at its end.
    /// </summary>
    public static JsonData _resetGameData;
    //计时器
    private int _timenum;
    /// <summary>
    /// While true, Update counts _timenum down once per accumulated second. It is cleared when the
    /// count reaches zero.
    /// </summary>
    private bool _timerRunning;
    /// <summary>
    /// Seconds gathered since the last decrement. TickTimer resets it to zero, not by subtracting
    /// one.
    /// </summary>
    private float _totalTime;
    private GameObject _timerObj;
    private Text _timerText;

    /// <summary>
    /// Cleared whenever a move_chess message runs. While it is true, search_route messages are
    /// skipped so a route search cannot overwrite a pending move.
    /// </summary>
    public bool _moveChessMessageIsRequesting = false;

    void Awake()
    {
        // Created in Awake, which Unity runs before any Start, so the manager exists before the
        // first CanUndo, Undo or CancelAction call.
        _commandManager = new CommandManager();
    }


    void Start()
    {
        //初始化常亮设置
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        //初始化声音
        if (SoundManager.instance)
        {
            SoundManager.instance.PlayBackgroundMusic();
            SoundManager.instance.PlayExfSound(SoundType.game_start);
        }

        //初始化游戏数据
        GameDefaultManager._mapTrans = transform.Find("map_root_mask/map_root/map");
        GameDefaultManager._chessTrans = transform.Find("map_root_mask/map_root/chess");
        GameDefaultManager._routeTrans = transform.Find("map_root_mask/map_root/route");
        // The map, chess and route containers are stored in static fields first. ChangeTheMap and
        // every message handler below find map cells and chess pieces through them.
        GameDefaultManager.Instance._mapScript = this;

        ChangeTheMap.ChangeTheDefaultMap();
        //初始化UI模块
        InitUIModule();
        // The left bar always shows the opponent and the right bar the local user. The opponent's
        // name and avatar are filled only when the opponent model is known.
        if (GameDefaultManager._otherPlayerModel != null)
        {
            _left_bar.Find("UserInfoLeft/nickname/RivalNameTxt").GetComponent<Text>().text = GameDefaultManager._otherPlayerModel.nickname;
            Image img = _left_bar.Find("UserInfoLeft/avatar/image").GetComponent<Image>();
            AsyncImageDownload.Instance.SetAsyncImage(GameDefaultManager._otherPlayerModel.avatarurl, img);
        }
        _right_bar.Find("UserInfoRight/nickname/RivalNameTxt").GetComponent<Text>().text = GlobalListener.Instance.UserModel.nickname;
        Image img1 = _right_bar.Find("UserInfoRight/avatar/image").GetComponent<Image>();
        AsyncImageDownload.Instance.SetAsyncImage(GlobalListener.Instance.UserModel.avatarurl, img1);
        if (GameDefaultManager.roomModel != null)
        {
            Transform RoomInfo = transform.Find("bg_border/RoomInfo");
            RoomInfo.Find("RoomDetail").GetComponent<Text>().text = "基础版伦敦";
            RoomInfo.Find("RoomId").GetComponent<Text>().text = "房间号：" + GameDefaultManager.roomModel.roomid;
            RoomInfo.Find("RoomTitle").GetComponent<Text>().text = "房间名称：" + GameDefaultManager.roomModel.roomtitle;
        }
        // The mask layer is shown and the card list panel is added before any message can arrive.
        // Role handlers later hide or show the mask depending on whose turn it is.
        PanelMainUIController.Instance.ShowLayer(PanelMainUIController.UILayer.L_Mask);
        PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Top, "UICardListPanel", 1);
        // The queue must exist before the event subscriptions below, because ReceiveMessageInGame
        // enqueues into it. The role is set to Undefine so a restore or an allocation_role message
        // can set it.
        _messageQueue = new Queue<JsonData>();
        //恢复游戏初始化
        GameDefaultManager.Instance._roleKind = RoleKind.Undefine;
        // A non-null value here means this scene was loaded by a gameinfo reconnect. The board is
        // rebuilt from that snapshot before any new message can be received.
        if (_resetGameData != null)
        {
            ResetGameWithData(_resetGameData);
        }

        //监听回调初始化
        GlobalListener._receiveMessageInGame += new GlobalListener.ReceiveMessageInGame(ReceiveMessageInGame);
        // These events outlive this component, so OnDestroy removes the same handlers. Without
        // that, a reload of game_scene would leave a destroyed Map still subscribed.
        GlobalListener._reConnected += new GlobalListener.ReConnected(Reconnected);
        GlobalListener._reConnecting += new GlobalListener.ReConnecting(Reconnecting);
        GameDefaultManager.room.beKickCallback += new XMPPRoom.RoomBeKickCallback(BeKickCallback);
        RoleCard._finishChoose += new RoleCard.PlayerFinishChoose(FinishChoose);
    }

    #region 计时器相关

    /// <summary>
    /// A count of zero stops the timer and hides it on the next frame. A roomtimer message carrying
    /// 0 therefore shows "0" for one frame only.
    /// </summary>
    void Update()
    {
        if (_timerRunning)
        {
            if (_timenum > 0)
            {
                TickTimer();
            }
            else
            {
                _timerRunning = false;
                _timerObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each frame adds its deltaTime. Once the sum reaches a second, the count drops by one and the
    /// sum is reset to 0. With 0.4 s frames the sums are 0.4, 0.8 and 1.2; the third frame
    /// decrements, and the extra 0.2 s is dropped.
    /// </summary>
    void TickTimer()
    {
        _totalTime += Time.deltaTime;
        if (_totalTime >= 1)
        {
            _timenum--;
            _timerText.text = _timenum.ToString();
            _totalTime = 0;
        }
    }

    #endregion

    /// <summary>
    /// The iPhone X variants are renamed to the same Left_bar and Right_bar names, so every later
    /// path lookup works for both layouts. SetParent with false keeps each prefab's local layout
    /// under this canvas.
    /// </summary>
    void InitUIModule()
    {
        if (UIControllerConst.IsiPhoneX)
        {
            GameObject leftBar = Instantiate(GameResourcesManager.GetUIPrefab("Left_bar_x"));
            leftBar.transform.SetParent(transform, false);
            leftBar.name = "Left_bar";
            GameObject rightBar = Instantiate(GameResourcesManager.GetUIPrefab("Right_bar_x"));
            rightBar.transform.SetParent(transform, false);
            rightBar.name = "Right_bar";
        }
        else
        {
            GameObject leftBar = Instantiate(GameResourcesManager.GetUIPrefab("Left_bar"));
            leftBar.transform.SetParent(transform, false);
            leftBar.name = "Left_bar";
            GameObject rightBar = Instantiate(GameResourcesManager.GetUIPrefab("Right_bar"));
            rightBar.transform.SetParent(transform, false);
            rightBar.name = "Right_bar";
        }
        // Every child path below must exist in both prefab variants. A missing child makes the
        // GetComponent call throw, and the rest of Start would not run.
        _left_bar = transform.Find("Left_bar");
        _right_bar = transform.Find("Right_bar");
        _timerObj = _right_bar.Find("Timerbg/Timer").gameObject;
        _timerText = _timerObj.transform.Find("Text").GetComponent<Text>();
        _endRoundBtn = _right_bar.Find("EndRoundBtn").GetComponent<Button>();
        _endRoundBtn.onClick.AddListener(EndRound);
        _cancelBtn = _right_bar.Find("CancelBtn").GetComponent<Button>();
        _cancelBtn.onClick.AddListener(CancelAction);
        _settingBtn = _right_bar.Find("SettingBtn").GetComponent<Button>();
        _settingBtn.onClick.AddListener(SettingBtnClick);
        _oddDayTitle = _right_bar.Find("RoundDetail/OddRoundTitle/Text").GetComponent<Text>();
        _evenDayTitle = _right_bar.Find("RoundDetail/EvenRoundTitle/Text").GetComponent<Text>();
        _showRound = _right_bar.Find("RoundDetail/Round");
        _roundBg = _right_bar.Find("RoundDetail/RoundCard_bg");
        _roundCardRightBar = _right_bar.Find("RoundDetail/RoundCard");
    }


    #region 消息体执行相关方法

    /// <summary>
    /// Every message is parsed and its canoperate value applied first. Only messages that carry
    /// userid go on to the action switch; a message without userid is just logged.
    /// </summary>
    void ReceiveMessageInGame(XMPPRoom room, string nickname, string message)
    {
        Debug.Log("--------收到消息 \n" + message);
        JsonData j_obj = JsonMapper.ToObject(message);
        if (j_obj.Keys.Contains("canoperate"))
        {
            GameDefaultManager.Instance.Canoperate = (int)j_obj["canoperate"];
        }
        string userid = null;
        if (j_obj.Keys.Contains("userid"))
        {
            string cmd = (string)j_obj["action"];
            // A give-up game_end skips the queue. It drops the queue, so pending and later actions
            // are ignored, and shows the end window at once. The && means overtype is read only
            // when the action is game_end.
            if (cmd == "game_end" && (int)j_obj["overtype"] == (int)EndMode.GiveUp)
            {
                _messageQueue = null;
                GameEnd(j_obj);
                return;
            }
            switch (cmd)
            {
                // Timer updates bypass the queue, so the countdown stays current even while a long
                // action, such as the end-of-day light animation, is still running.
                case "roomtimer":
                    MessageExcuteTimmer(j_obj);
                    break;
                case "search_route_result"://忽略掉后台自动发送的 寻路消息
                case "suspect_list"://忽略掉后台自动发送的 嫌疑列表消息
                    Debug.Log("忽略消息 " + cmd);
                    break;
                // A gameinfo addressed to this user is the full state after a reconnect. It is
                // stored statically and the scene is reloaded, so the new Map restores from it in
                // Start. A gameinfo for the other player is ignored.
                case "gameinfo":
                    userid = (string)j_obj["userid"];
                    if (userid == GlobalListener.Instance.UserModel.userid)
                    {
                        Debug.Log("游戏内重连成功恢复现场 " + cmd);
                        _resetGameData = j_obj;
                        SceneManager.LoadScene("game_scene");
                    }
                    break;
                case "allocation_role":
                case "jack_choose_card":
                case "system_allocation_card":
                case "player_choosed_card":
                case "move_chess":
                case "search_route":
                case "holmes_show_innocent_list":
                case "holmes_choose_innocent":
                case "gull_exchange":
                case "goodlay_call_chess":
                case "light_goodlay_call":
                case "cancel_move":
                case "end_round":
                case "john_H_Waston_rotate":
                case "game_end":
                    // When nothing is running and this is the only queued item, it is dequeued and
                    // started with no delay. Otherwise it waits until EndMessageExcute pulls it
                    // with a 0.5 s delay. Unknown actions fall through the switch and are dropped.
                    if (_messageQueue != null)
                    {
                        userid = (string)j_obj["userid"];
                        _messageQueue.Enqueue(j_obj);
                        if (_messageQueue.Count == 1 && !_messageExcuting)
                        {
                            _messageExcuting = true;
                            StartCoroutine(MessageExcuteIEnumerator(_messageQueue.Dequeue(), userid, 0f));
                        }
                    }
                    break;
            }
        }
        else
        {
            Debug.Log("收到消息 没有Userid" + message);
        }
    }

    /// <summary>
    /// Each roomtimer message restarts the countdown from timenum and shows the timer. The fraction
    /// already gathered in _totalTime is kept.
    /// </summary>
    void MessageExcuteTimmer(JsonData data)
    {
        _timenum = (int)data["timenum"];
        _timerRunning = true;
        if (!_timerObj.activeSelf)
        {
            _timerObj.SetActive(true);
        }
        _timerText.text = _timenum.ToString();
    }

    /// <summary>
    /// Runs one queued action. Some branches call EndMessageExcute themselves. For allocation_role,
    /// jack_choose_card, system_allocation_card, player_choosed_card, move_chess,
    /// holmes_show_innocent_list, holmes_choose_innocent and gull_exchange, _messageExcuting stays
    /// true and the queue waits until EndMessageExcute is called elsewhere.
    /// </summary>
    void MessageExcute(JsonData data, string userid)
    {
        Debug.Log("--------执行消息 \n" + JsonMapper.ToJson(data));
        switch ((string)data["action"])//解析服务器消息
        {
            case "allocation_role":
                // role_kind is the role of the user named in the message. If that user is the
                // local one, the local role is the same; otherwise it is the opposite. For
                // example, the opponent's message says Jack, so the local role becomes Detective.
                // Any other value leaves the role unchanged.
                RoleKind role_kind = (RoleKind)(int)data["role_kind"];
                if (userid == GlobalListener.Instance.UserModel.userid)
                {
                    if (role_kind == RoleKind.Jack)
                    {
                        GameDefaultManager.Instance._roleKind = RoleKind.Jack;
                    }
                    else if (role_kind == RoleKind.Detective)
                    {
                        GameDefaultManager.Instance._roleKind = RoleKind.Detective;
                    }
                }
                else
                {
                    if (role_kind == RoleKind.Jack)
                    {
                        GameDefaultManager.Instance._roleKind = RoleKind.Detective;
                    }
                    else if (role_kind == RoleKind.Detective)
                    {
                        GameDefaultManager.Instance._roleKind = RoleKind.Jack;
                    }
                }
                PanelMainUIController.Instance.ShowVsPanel(data);
                break;

            case "jack_choose_card":
                // Once a Jack card is recorded, a repeated jack_choose_card is skipped and the
                // queue moves on. The first one also starts the game clock at day 1, round 1.
                if (GameDefaultManager.Instance._jackChessUnitKind != ChessUnitKind.defaultKind)
                {
                    EndMessageExcute();
                    return;
                }
                SoundManager.instance.PlayExfSound(SoundType.choose_card);
                GameDefaultManager.Instance.CurrentDay = 1;
                GameDefaultManager.Instance.CurrentRound = 1;
                ChessUnitKind back_kind = (ChessUnitKind)(int)data["jack_choose_card"];
                GameDefaultManager.Instance._jackChessUnitKind = back_kind;
                Debug.Log("GameDefaultManager.Instance._jackChessUnitKind" + GameDefaultManager.Instance._jackChessUnitKind);
                // Raycasts are blocked on the innocent card list so no further card can be tapped
                // while the chosen back card plays its reveal.
                UICardListController.Instance._innocentCardList.transform.Find("CardList").GetComponent<CanvasGroup>().blocksRaycasts = false;
                Transform back = UICardListController.Instance._innocentCardList.transform.Find("CardList/" + back_kind + "/back");
                back.GetComponent<InnocentCardBack>().ReceiveChooseInnocentMessage(userid);
                UICardListController.Instance.ChooseJackFinishHideInnocentCardList();
                break;

            case "system_allocation_card":
                GameDefaultManager.Instance._oddRoundCardList.Clear();
                GameDefaultManager.Instance._evenRoundCardList.Clear();
                // game_cards must hold exactly eight comma-separated kind numbers. Positions 0 to
                // 3 become the odd-day round cards and positions 4 to 7 the even-day ones. For
                // "1,2,3,4,5,6,7,8", kinds 1 to 4 go to the odd list.
                string role_list = (string)data["game_cards"];
                string[] role_cards = role_list.Split(',');
                if (role_cards.Length == 8)
                {
                    for (int i = 0; i < role_cards.Length; i++)
                    {
                        ChessUnitKind temp = (ChessUnitKind)int.Parse(role_cards[i]);
                        if (i <= 3)
                        {
                            GameDefaultManager.Instance._oddRoundCardList.Add(temp);
                        }
                        else
                        {
                            GameDefaultManager.Instance._evenRoundCardList.Add(temp);
                        }
                    }
                    // Destroy only takes effect at the end of the frame, so iterating the children
                    // while destroying them is allowed. The old cards still count as children
                    // until then.
                    if (_roundCardRightBar.childCount != 0)
                    {
                        foreach (Transform t in _roundCardRightBar)
                        {
                            Debug.Log("destroy the gameobject :" + t.name);
                            Destroy(t.gameObject);
                        }
                    }
                    UICardListController.Instance.ShowAllocatedRoleCardList();
                }
                else
                {
                    Debug.Log("map/System_allocation_card error");
                    // Any other card count throws from inside the coroutine. The lists have
                    // already been cleared at that point, and nothing is shown.
                    throw new ArgumentOutOfRangeException();
                }
                break;

            case "player_choosed_card":
                SoundManager.instance.PlayExfSound(SoundType.choose_card);
                ChessUnitKind chooseKind = (ChessUnitKind)(int)data["player_choosed_card"];
                // The chosen role card is found by a child named after the kind's enum name, so
                // the card objects must be named that way.
                Transform unit = UICardListController.Instance._roleCardList.transform.Find("CardList/" + chooseKind);
                unit.GetComponent<RoleCard>().ReceiveCardHadChoosed();
                break;

            case "move_chess":
                // A move ends any selection and releases the hold on search_route messages. The
                // moving piece is the first chess child whose kind number equals move_chess.
                ChessUnit._selectedChess = null;
                _moveChessMessageIsRequesting = false;
                Transform chessTrans = null;
                foreach (Transform chessunit in GameDefaultManager._chessTrans)
                {
                    if ((int)chessunit.GetComponent<ChessUnit>().chessUnitKind == (int)data["move_chess"])
                    {
                        chessTrans = chessunit;
                        break;
                    }
                }
                // The selection glow is turned off only for an ordinary move. When IsGoodlayCall
                // is not 0, the piece was pulled by Goodley's call and its glow state is left as
                // it was.
                if ((int)data["IsGoodlayCall"] == 0)
                {
                    chessTrans.Find("select_effect").gameObject.SetActive(false);
                }
                int target_num = (int)data["target_position"];
                // target_position is a child index into the map container, so the server's cell
                // numbers must match the order of the map's children.
                MapUnit mapUnit = GameDefaultManager._mapTrans.GetChild(target_num).GetComponent<MapUnit>();
                Debug.Log(mapUnit.name);
                Debug.Log(mapUnit.movedChess);
                Debug.Log(mapUnit._putOnObject);
                mapUnit.SyncMove(data);
                break;

            case "search_route":
                // This branch calls EndMessageExcute itself and does not put the message back into
                // the queue, so the next queued message runs.
                if (_moveChessMessageIsRequesting)//如果在请求执行moveChessMessage 则放后不执行 等待移动消息体执行完后执行 会兼容搜路returnCMD的竞态条件
                {
                    EndMessageExcute();
                    return;
                }
                else//执行搜路
                {
                    HideMessageBox();
                    Transform chessTrans1 = null;
                    foreach (Transform chessunit in GameDefaultManager._chessTrans)
                    {
                        if ((int)chessunit.GetComponent<ChessUnit>().chessUnitKind == (int)data["move_chess"])
                        {
                            chessTrans1 = chessunit;
                            break;
                        }
                    }
                    // The piece is marked as selected and old highlights are cleared before
                    // SyncRoute draws the new reachable cells for the given route form and chess
                    // kind.
                    chessTrans1.Find("select_effect").gameObject.SetActive(true);
                    HexAStar.ClearHighlightImage(GameDefaultManager._routeTrans);
                    RouteForm _route_form = (RouteForm)(int)data["route_form"];
                    string chess_kind = (string)data["chess_kind"];
                    chessTrans1.GetComponent<ChessUnit>().SyncRoute(_route_form, chess_kind);
                    EndMessageExcute();
                }
                break;

            // Switching Player_CMD to holmes_choose_innocent makes the next card pick in the shown
            // list count as Holmes's choice.
            case "holmes_show_innocent_list":
                UICardListController.Instance.ShowInnocentCardList();
                GameDefaultManager.Instance.Player_CMD = CMD.holmes_choose_innocent;
                break;

            case "holmes_choose_innocent":
                SoundManager.instance.PlayExfSound(SoundType.choose_card);
                // The chosen card reveals itself at once, and DelayRemoveChooseInnocentCard
                // removes it from the list and hides the list two seconds later.
                ChessUnitKind holmes_back_kind = (ChessUnitKind)(int)data["holmes_choose_innocent"];
                Transform holmes_backCard = UICardListController.Instance._innocentCardList.transform.Find("CardList/" + holmes_back_kind + "/back");
                Debug.Log("backCard " + holmes_backCard);
                InnocentCardBack back_card_script = holmes_backCard.GetComponent<InnocentCardBack>();
                back_card_script.ReceiveChooseInnocentMessage(userid);
                StartCoroutine(DelayRemoveChooseInnocentCard(holmes_back_kind));
                break;

            case "gull_exchange":
                // Any open message box is closed first, then the piece named by move_chess
                // performs the exchange itself through GullExchangeRole.
                HideMessageBox();
                Transform _gull = null;
                foreach (Transform chessunit in GameDefaultManager._chessTrans)
                {
                    if ((int)chessunit.GetComponent<ChessUnit>().chessUnitKind == (int)data["move_chess"])
                    {
                        _gull = chessunit;
                        break;
                    }
                }
                ChessUnit gullScript = _gull.GetComponent<ChessUnit>();
                gullScript.GullExchangeRole();
                break;

            case "goodlay_call_chess":
                // The call is replayed only while the mask is up, so a user who is not allowed to
                // act sees it. When the mask is down, the message just advances the queue. The
                // piece is found by a child named after the kind.
                if (PanelMainUIController.Instance.PanelMask.activeSelf)
                {
                    ChessUnitKind chessKind = (ChessUnitKind)(int)data["goodlay_call_chess"];
                    Transform t = GameDefaultManager._chessTrans.Find(chessKind.ToString());
                    t.GetComponent<ChessUnit>().ChessClickWithData(data);
                }
                EndMessageExcute();
                break;

            case "light_goodlay_call":
                //清除多余千里眼和神探技能
                HexAStar.ClearHighlightImage(GameDefaultManager._routeTrans);
                // steps is copied into a list of ints for SyncLight. first_steps, second_steps and
                // third_steps are map child indices, turned into map cell transforms on a fresh
                // HexAStar attached to the piece.
                if (data["steps"] != null)
                {
                    List<int> _steps = new List<int>();
                    for (int i = 0; i < data["steps"].Count; i++)
                    {
                        _steps.Add((int)data["steps"][i]);
                    }
                    Transform chessTrans2 = null;
                    foreach (Transform chessunit in GameDefaultManager._chessTrans)
                    {
                        if ((int)chessunit.GetComponent<ChessUnit>().chessUnitKind == (int)data["move_chess"])
                        {
                            chessTrans2 = chessunit;
                            break;
                        }
                    }
                    ChessUnit chessUnit = chessTrans2.GetComponent<ChessUnit>();
                    chessUnit._hexAStar = new HexAStar();
                    if (data["first_steps"] != null)
                    {
                        Debug.Log("data[\"first_steps\"].Count = " + data["first_steps"].Count);
                        if (chessUnit._hexAStar._firstSteps == null)
                        {
                            chessUnit._hexAStar._firstSteps = new List<Transform>();
                        }
                        else
                        {
                            chessUnit._hexAStar._firstSteps.Clear();
                        }
                        for (int i = 0; i < data["first_steps"].Count; i++)
                        {
                            Debug.Log("(int) data[\"first_steps\"][n] = " + (int)data["first_steps"][i]);
                            chessUnit._hexAStar._firstSteps.Add(GameDefaultManager._mapTrans.GetChild((int)data["first_steps"][i]));
                        }
                    }
                    if (data["second_steps"] != null)
                    {
                        Debug.Log("second_steps");
                        if (chessUnit._hexAStar._secondSteps == null)
                        {
                            chessUnit._hexAStar._secondSteps = new List<Transform>();
                        }
                        else
                        {
                            chessUnit._hexAStar._secondSteps.Clear();
                        }
                        for (int i = 0; i < data["second_steps"].Count; i++)
                        {
                            chessUnit._hexAStar._secondSteps.Add(GameDefaultManager._mapTrans.GetChild((int)data["second_steps"][i]));
                        }
                    }
                    if (data["third_steps"] != null)
                    {
                        Debug.Log("third_steps");
                        if (chessUnit._hexAStar._thirdSteps == null)
                        {
                            chessUnit._hexAStar._thirdSteps = new List<Transform>();
                        }
                        else
                        {
                            chessUnit._hexAStar._thirdSteps.Clear();
                        }
                        for (int i = 0; i < data["third_steps"].Count; i++)
                        {
                            chessUnit._hexAStar._thirdSteps.Add(GameDefaultManager._mapTrans.GetChild((int)data["third_steps"][i]));
                        }
                    }
                    // SyncLight gets both the flat step list and the piece's transform, after the
                    // three per-stage lists have been filled on its _hexAStar.
                    chessTrans2.GetComponent<ChessUnit>().SyncLight(_steps, chessTrans2);
                }
                EndMessageExcute();
                break;

            case "cancel_move":
                // SyncCancelMove puts the piece back on its start cell and restores the turn
                // state; then the queue moves on.
                SyncCancelMove(data);
                EndMessageExcute();
                break;

            case "john_H_Waston_rotate":
                // The angle index picks one of the rotate buttons under Watson. The buttons are
                // shown first so the simulated click lands on an active object.
                int _angle_index = (int)data["john_H_Waston_angle_index"];
                Transform _angleBtn = GameDefaultManager._chessTrans.Find("John_H_Watson/RotateAngle");
                _angleBtn.gameObject.SetActive(true);
                _angleBtn.GetChild(_angle_index).GetComponent<JohnRotateAngle>().ReceiveBtnClickMessage();
                EndMessageExcute();
                break;

            case "end_round":
                // EndRound(JsonData) decides when to call EndMessageExcute. After a day change,
                // that happens only at the end of the timed light and toast chain.
                EndRound(data);
                break;

            case "game_end":
                // A game_end that is not a give-up arrives in turn through the queue. It shows the
                // result and still releases the queue.
                GameEnd(data);
                EndMessageExcute();
                break;
        }
    }

    /// <summary>
    /// A message missing winner or overtype shows nothing. The local player wins when winner equals
    /// their own side: a Jack wins when winner is the Jack value. Any other role, Undefine
    /// included, wins when winner is anything else. For example, a Detective with winner = Jack
    /// loses.
    /// </summary>
    private void GameEnd(JsonData data)
    {
        int winnerGroup;
        if (data.Keys.Contains("winner"))
        {
            winnerGroup = (int)data["winner"];
        }
        else
        {
            return;
        }
        int mode;
        if (data.Keys.Contains("overtype"))
        {
            mode = (int)data["overtype"];
        }
        else
        {
            return;
        }
        bool isWin = false;
        if (GameDefaultManager.Instance._roleKind == RoleKind.Jack)
        {
            if (winnerGroup == (int)RoleKind.Jack)
            {
                isWin = true;
            }
            else
            {
                isWin = false;
            }
        }
        else
        {
            if (winnerGroup == (int)RoleKind.Jack)
            {
                isWin = false;
            }
            else
            {
                isWin = true;
            }
        }
        GameMainLogic.ShowGameEndWindow(isWin, (EndMode)mode);
    }

    /// <summary>
    /// Applies an end_round message: it locks every piece and both buttons, takes day and round
    /// from the message, greys the finished round card, and moves the round marker. Then it either
    /// runs the end-of-day sequence or goes straight to the next round's flow.
    /// </summary>
    private void EndRound(JsonData data)
    {
        HideMessageBox();
        // Each piece stops blinking and becomes non-interactable, and Goodley's and Gull's pending
        // skill flags are cleared. This way no tap from the finished round carries over.
        foreach (Transform chess in GameDefaultManager._chessTrans)
        {
            chess.GetComponent<ChessUnit>().ChessIconStopBlink();
            chess.GetComponent<ChessUnit>()._interactable = false;
        }
        GameDefaultManager.Instance.GoodlayCallRole = false;
        GameDefaultManager.Instance._gullExchangeRole = false;
        if (_endRoundBtn)
        {
            _endRoundBtn.interactable = false;
        }
        if (_cancelBtn)
        {
            _cancelBtn.interactable = false;
        }


        int currentDay = (int)data["day"];
        GameDefaultManager.Instance.CurrentDay = currentDay;
        int day = currentDay;
        int currentRound = (int)data["round"];
        GameDefaultManager.Instance.CurrentRound = currentRound;
        int round = currentRound;
        // Day 9 or later means the eight days are over. The queue is released without touching the
        // round track or the titles.
        if (day >= 9)
        {
            Debug.Log("回合数大于8");
            EndMessageExcute();
            return;
        }
        // ShadowRightBarCard uses the CurrentDay and CurrentRound just stored, so it greys the
        // card of the round that has just ended.
        ShadowRightBarCard();
        //Left_bar
        if (day % 2 == 1)
        {
            // Titles change only at the start of an odd day, when the right bar switches to a new
            // pair of days. Days 1, 3, 5 and 7 give day/2 = 0 to 3; anything else throws.
            switch (day / 2)
            {
                case 0:
                    _oddDayTitle.text = "第一天";
                    _evenDayTitle.text = "第二天";
                    break;
                case 1:
                    _oddDayTitle.text = "第三天";
                    _evenDayTitle.text = "第四天";
                    break;
                case 2:
                    _oddDayTitle.text = "第五天";
                    _evenDayTitle.text = "第六天";
                    break;
                case 3:
                    _oddDayTitle.text = "第七天";
                    _evenDayTitle.text = "第八天";
                    break;
                default:
                    Debug.LogError("day error");
                    throw new ArgumentOutOfRangeException();
            }
        }
        //8天棋盘
        int index = Math.Abs(day % 2 - 1) * 4 + round - 1;
        // index is round-1 on odd days (0 to 3) and 4+round-1 on even days (4 to 7); for day 2
        // round 3 it is 6. round%3==1 is true for rounds 1 and 4, so the XOR gives Jack to rounds
        // 2 and 3 of odd days and to rounds 1 and 4 of even days. The previous slot turns from
        // green to the matching blue.
        if (round % 3 == 1 ^ day % 2 == 1)
        {
            _showRound.GetChild(index).GetComponent<Image>().sprite = _iconJackGreen;
            _showRound.GetChild(index - 1).GetComponent<Image>().sprite = _showRound.GetChild(index - 1).GetComponent<Image>().sprite == _iconJackGreen ? _iconJackBlue : _iconPoliceBlue;
        }
        else
        {
            _showRound.GetChild(index).GetComponent<Image>().sprite = _iconPoliceGreen;
            // In this branch index is 0, 3, 5 or 6. Index 0, day 1 round 1, would give -1, so the
            // previous slot wraps to 7. The check compares with 0, which is never reached here.
            _showRound.GetChild(index - 1 > 0 ? index - 1 : 7).GetComponent<Image>().sprite = _showRound.GetChild(index - 1 > 0 ? index - 1 : 7).GetComponent<Image>().sprite == _iconJackGreen ? _iconJackBlue : _iconPoliceBlue;
        }

        // isAddedDay is 1 when the ended round was the fourth of a day. Then the Jack expose state
        // is worked out and shown, and TakeAwayLight starts the timed chain that ends in
        // ToastEndBeginLastDay and EndMessageExcute.
        int isAddedDay = (int)data["isAddedDay"];
        if (isAddedDay == 1)//一天回合结束的调用
        {
            bool jackExposeFlag = GameMainLogic.JackExposeFlag();
            GameMainLogic.ChangeExposeFlag(jackExposeFlag);
            TakeAwayLight(jackExposeFlag);
        }
        else
        {
            // In round 1 of an even day, the even-day cards are dealt. In round 1 of an odd day,
            // the command is set to card allocation, but only for the user without the mask. These
            // are the same steps ToastEndBeginLastDay runs after a day change.
            if (GameDefaultManager.Instance.CurrentRound == 1)
            {
                if (GameDefaultManager.Instance.CurrentDay % 2 == 0)
                {
                    UICardListController.Instance.EvenRoundDealCards();
                }
                else if (!PanelMainUIController.Instance.PanelMask.activeSelf)
                {
                    GameDefaultManager.Instance.Player_CMD = CMD.system_allocation_card;
                }
            }
            GameMainLogic.RoundEndGameFlowLogicControl();
            GameMainLogic.RoundEndMaskControl();
            EndMessageExcute();
        }
    }

    /// <summary>
    /// Last step of the day-change chain, reached through Invoke about four seconds after the light
    /// is removed. It repeats the round-start logic of EndRound's other branch and releases the
    /// message queue.
    /// </summary>
    private void ToastEndBeginLastDay()
    {
        Debug.Log("come to ToastEndBeginLastDay");
        Debug.Log(GameDefaultManager.Instance.CurrentRound);
        Debug.Log(GameDefaultManager.Instance.CurrentDay);

        if (GameDefaultManager.Instance.CurrentRound == 1)
        {
            if (GameDefaultManager.Instance.CurrentDay % 2 == 0)
            {
                UICardListController.Instance.EvenRoundDealCards();
            }
            else if (!PanelMainUIController.Instance.PanelMask.activeSelf)
            {
                GameDefaultManager.Instance.Player_CMD = CMD.system_allocation_card;
            }
        }
        GameMainLogic.RoundEndGameFlowLogicControl();
        GameMainLogic.RoundEndMaskControl();
        EndMessageExcute();
    }

    /// <summary>
    /// Only a popup child named MessageBox is removed. The popup layer is hidden only in that case,
    /// so other popups keep their layer visible.
    /// </summary>
    private void HideMessageBox()
    {
        if (PanelMainUIController.Instance.PanelPopupWindow.transform.childCount > 0)
        {
            if (PanelMainUIController.Instance.PanelPopupWindow.transform.Find("MessageBox") != null)
            {
                GameObject obj = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("MessageBox").gameObject;
                Destroy(obj);
                PanelMainUIController.Instance.HideLayer(PanelMainUIController.UILayer.L_PopupWindow);
            }
        }
    }

    #endregion 消息体执行相关方法

    #region 在map方法体中的方法,杰克选牌等

    /// <summary>
    /// jack_cards must list eight kind numbers. They are added to RoleChessList without clearing it
    /// first, and the innocent cards are built from that list. Any other count just releases the
    /// queue.
    /// </summary>
    public void ToastRole(JsonData data)
    {
        string jack_list = (string)data["jack_cards"];
        string[] jack_card = jack_list.Split(',');
        if (jack_card.Length == 8)
        {
            foreach (string t in jack_card)
            {
                GameDefaultManager.Instance.RoleChessList.Add((ChessUnitKind)int.Parse(t));
            }
            UICardListController.Instance._innocentCardListScript.AddInnocentCard();
            string toast = null;
            // The role badges are opposite on the two bars: the right bar shows the local role and
            // the left bar the opponent's. An undefined role only produces an error toast.
            if (GameDefaultManager.Instance._roleKind == RoleKind.Jack)
            {
                toast = "本局你的身份是: 杰克";
                _left_bar.Find("UserInfoLeft/avatar/role").GetComponent<Image>().sprite = _iconPoliceGreen;
                _right_bar.Find("UserInfoRight/avatar/role").GetComponent<Image>().sprite = _iconJackGreen;
            }
            else if (GameDefaultManager.Instance._roleKind == RoleKind.Detective)
            {
                toast = "本局你的身份是: 警探";
                _left_bar.Find("UserInfoLeft/avatar/role").GetComponent<Image>().sprite = _iconJackGreen;
                _right_bar.Find("UserInfoRight/avatar/role").GetComponent<Image>().sprite = _iconPoliceGreen;
            }
            else
            {
                toast = "出错了";
            }
            Debug.Log(toast);
            PanelMainUIController.Instance.ShowIdentityMsg(toast, 2);
            StartCoroutine(ShowInnocentCardList());
        }
        else
        {
            EndMessageExcute();
            return;
        }
    }

    /// <summary>
    /// Waits two seconds, for the identity toast shown by ToastRole, then opens the innocent card
    /// list for Jack's pick. The mask is hidden for Jack and shown for the detective, so only Jack
    /// can choose.
    /// </summary>
    IEnumerator ShowInnocentCardList()
    {
        yield return new WaitForSeconds(2);
        GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_card;
        UICardListController.Instance.ShowInnocentCardList();
        if (GameDefaultManager.Instance._roleKind == RoleKind.Jack)
        {
            PanelMainUIController.Instance.HideLayer(PanelMainUIController.UILayer.L_Mask);
        }
        else if (GameDefaultManager.Instance._roleKind == RoleKind.Detective)
        {
            PanelMainUIController.Instance.ShowLayer(PanelMainUIController.UILayer.L_Mask);
        }
    }

    /// <summary>
    /// Only waits two seconds and does nothing after that.
    /// </summary>
    IEnumerator AfterRoundEndCheckExpose()
    {
        yield return new WaitForSeconds(2);
    }

    /// <summary>
    /// The delay gives the chosen card's reveal, started by ReceiveChooseInnocentMessage, time to
    /// play before the card leaves the list.
    /// </summary>
    IEnumerator DelayRemoveChooseInnocentCard(ChessUnitKind chessUnitKind)
    {
        yield return new WaitForSeconds(2);
        InnocentCardList innocentCardListScript = UICardListController.Instance._innocentCardList.GetComponent<InnocentCardList>();
        innocentCardListScript.RemoveChooseCard(chessUnitKind);
        UICardListController.Instance.HideInnocentCardList();
    }


    /// <summary>
    /// Lets the first message run at once (time 0) and later ones after 0.5 s, all on Unity's main
    /// thread through a coroutine.
    /// </summary>
    IEnumerator MessageExcuteIEnumerator(JsonData data, string userid, float time)
    {
        yield return new WaitForSeconds(time);
        MessageExcute(data, userid);
    }

    #endregion 在map方法体中的方法,杰克选牌等

    #region 回合结束选牌

    /// <summary>
    /// Raised when a player finishes picking a round card. The picked card is moved into the
    /// current round's slot on the right bar, then the matching piece is made interactable and
    /// clicked. The click starts that piece's turn.
    /// </summary>
    void FinishChoose(ChessUnitKind selectChessUnitKind)
    {
        Debug.Log("selectChessUnitKind is " + selectChessUnitKind);

        // The current slot uses the same formula as the round track: day 4, round 2 gives 1*4 + 1
        // = 5. When the card already sits there, no swap is needed and FinishChooseEnd is set at
        // once.
        if (_roundCardRightBar.GetChild((Math.Abs(GameDefaultManager.Instance.CurrentDay % 2 - 1)) * 4 + (GameDefaultManager.Instance.CurrentRound - 1)).name != selectChessUnitKind.ToString())
        {
            for (int i = 0; i < _roundCardRightBar.childCount; i++)
            {
                if (_roundCardRightBar.GetChild(i).name == selectChessUnitKind.ToString())
                {
                    Transform A = _roundCardRightBar.GetChild((Math.Abs(GameDefaultManager.Instance.CurrentDay % 2 - 1)) * 4 + (GameDefaultManager.Instance.CurrentRound - 1));
                    Transform B = _roundCardRightBar.GetChild(i);
                    // Sibling indices are swapped so child order, which later index lookups use,
                    // matches the slots. The visual positions then follow through the two tweens.
                    int ASibling = A.GetSiblingIndex();
                    int BSibling = B.GetSiblingIndex();
                    A.SetSiblingIndex(BSibling);
                    B.SetSiblingIndex(ASibling);
                    // Both targets are read before either tween has advanced, so A goes to B's old
                    // spot and B to A's old spot. FinishChooseEnd is set when B's one-second move
                    // finishes.
                    A.DOLocalMove(B.localPosition, 1, false).OnComplete(
                        () =>
                        {
                            Debug.Log("card  A exchange success");
                        });
                    B.DOLocalMove(A.localPosition, 1, false).OnComplete(
                        () =>
                        {
                            Debug.Log("card  B exchange success");
                            RoleCard.FinishChooseEnd = true;
                        });
                    break;
                }
            }
        }
        else
        {
            Debug.Log("exchange is not necessary");
            RoleCard.FinishChooseEnd = true;
        }
        Transform chessTrans = GameDefaultManager._chessTrans;

        // Every piece whose kind equals the chosen card is enabled and clicked. The loop does not
        // stop at the first match.
        foreach (Transform chess in chessTrans)
        {
            ChessUnit chessUnit = chess.gameObject.GetComponent<ChessUnit>();
            if (chessUnit.chessUnitKind == selectChessUnitKind)
            {
                chess.GetComponent<ChessUnit>()._interactable = true;
                chessUnit.ChessClick();
            }
        }
    }

    #endregion 回合结束选牌

    #region 撤回

    /// <summary>
    /// CanUndo and Undo only pass through to the CommandManager created in Awake.
    /// </summary>
    public bool CanUndo()
    {
        return _commandManager.IsUndoAvailable();
    }

    public void Undo()
    {
        _commandManager.Undo();
    }

    #endregion 撤回

    #region 特殊标志判断

    /// <summary>
    /// Runs after a day ends. It clears cleared suspects and greys their pieces, reports the list,
    /// then takes one street light off for days 2 to 5: day 2 removes light1 and day 5 removes
    /// light4. After the removal animation, or at once if there is no light, it shows the expose
    /// message and invokes ToastDayEnd after two seconds.
    /// </summary>
    public void TakeAwayLight(bool JackExposeFlag)
    {
        RemoveCardOnSuspectList();
        GameObject light_ = null;
        string msg = JackExposeFlag ? "杰克暴露中" : "杰克隐藏中";
        switch (GameDefaultManager.Instance.CurrentDay)
        {
            case 2:
                light_ = GameDefaultManager._chessTrans.Find("light1").gameObject;
                break;
            case 3:
                light_ = GameDefaultManager._chessTrans.Find("light2").gameObject;
                break;
            case 4:
                light_ = GameDefaultManager._chessTrans.Find("light3").gameObject;
                break;
            case 5:
                light_ = GameDefaultManager._chessTrans.Find("light4").gameObject;
                break;
            default:
                break;
        }
        // The callback, with the two-second ToastDayEnd step, runs only when RemoveChessOnMapUnit
        // finds a cell holding this light. Otherwise the chain stops there.
        if (light_ != null)
        {
            RemoveChessOnMapUnit(light_, () =>
            {
                Destroy(light_);
                Debug.Log("RemoveChessOnMap");
                if (msg != null)
                {
                    PanelMainUIController.Instance.ShowUIMsgBox(msg, 1);
                    Invoke("ToastDayEnd", 2);
                }
            });
        }
        else
        {
            PanelMainUIController.Instance.ShowUIMsgBox(msg, 1);
            Invoke("ToastDayEnd", 2);
        }
    }

    /// <summary>
    /// CurrentDay has already been advanced from the message, so the ended day is CurrentDay - 1: a
    /// message with day 3 shows that day 2 is over. ToastEndBeginLastDay follows two seconds later.
    /// </summary>
    void ToastDayEnd()
    {
        Debug.Log("ToastDayEnd");
        UIToastController.Instance.ShowMsg("第 " + (GameDefaultManager.Instance.CurrentDay - 1) + " 天结束", 1);
        Invoke("ToastEndBeginLastDay", 2);
    }

    /// <summary>
    /// Finds the first cell whose _putOnObject is obj and unlinks it. The callback runs only in
    /// that case, after the tween finishes. If no cell holds obj, nothing animates and the callback
    /// never runs.
    /// </summary>
    private void RemoveChessOnMapUnit(GameObject obj, TweenCallback callback)
    {
        foreach (Transform mapUnitTrans in GameDefaultManager._mapTrans)
        {
            MapUnit mapUnit = mapUnitTrans.GetComponent<MapUnit>();
            if (mapUnit._putOnObject == obj)
            {
                mapUnit._putOnObject = null;
                // Moving the object to the last sibling draws it above the other chess children
                // during its trip to the map root.
                obj.transform.SetAsLastSibling();
                // Timeline: 1.5 s move to _mapRoot while scaling to 2 (Insert at 0 runs the scale
                // in parallel), then a 1 s move to the same point, which holds it there, then a
                // 0.5 s fade, then the callback, about 3 s in all.
                Sequence takeAwaySeq = DOTween.Sequence();
                takeAwaySeq.Append(obj.transform.DOMove(_mapRoot.position, 1.5f));
                takeAwaySeq.Insert(0, (obj.transform.DOScale(2, 1.5f)));
                takeAwaySeq.Append(obj.transform.DOMove(_mapRoot.position, 1));
                takeAwaySeq.Append(obj.GetComponent<Image>().DOFade(0, 0.5f));
                takeAwaySeq.AppendCallback(callback);
                break;
            }
        }
    }

    /// <summary>
    /// GameMainLogic decides which kinds are cleared for the current expose flag. Each one still in
    /// the suspect list is removed and its board piece greyed. The same kinds are then sent to the
    /// room as a comma list with the expose flag.
    /// </summary>
    private void RemoveCardOnSuspectList()
    {
        bool jackExposeFlag = GameMainLogic.JackExposeFlag();
        Debug.Log("jackExposeFlag = " + jackExposeFlag);
        List<ChessUnitKind> chessUnitKindsList = GameMainLogic.ChessExposeStateList(jackExposeFlag);

        Transform suspectList = _left_bar.Find("Suspect/SuspectList");
        foreach (ChessUnitKind chessUnitKind in chessUnitKindsList)
        {
            if (suspectList.Find(chessUnitKind.ToString()) != null)
            {
                Debug.Log("需要清除的chessUnitKind = " + chessUnitKind);
                // DestroyImmediate removes the card at once, so a later Find for the same name
                // returns null and the card cannot be counted twice.
                DestroyImmediate(suspectList.Find(chessUnitKind.ToString()).gameObject);
                ChangeChessPic(chessUnitKind);
            }
        }
        // The string sent lists the kinds GameMainLogic returned, including any already gone from
        // the suspect list.
        SendSuspectListString(ReturnSuspectListString(chessUnitKindsList), jackExposeFlag);
    }

    /// <summary>
    /// Marks every matching piece as excluded and swaps in its grey sprite when one is set. The
    /// _isExclude check makes repeated calls for the same kind do nothing. Only the eight character
    /// kinds change their sprite.
    /// </summary>
    public void ChangeChessPic(ChessUnitKind chessUnitKind)
    {
        foreach (Transform chess in GameDefaultManager._chessTrans)
        {
            ChessUnit chessUnitScript = chess.GetComponent<ChessUnit>();
            if (chessUnitKind == chessUnitScript.chessUnitKind && !chessUnitScript._isExclude)
            {
                chessUnitScript._isExclude = true;
                switch (chessUnitKind)
                {
                    case ChessUnitKind.Sherlock_Holmes:
                    case ChessUnitKind.John_H_Watson:
                    case ChessUnitKind.Sergeant_Goodley:
                    case ChessUnitKind.John_Smith:
                    case ChessUnitKind.Inspector_Lestrade:
                    case ChessUnitKind.Miss_Stealthy:
                    case ChessUnitKind.Sir_William_Gull:
                    case ChessUnitKind.Jeremy_Bert:
                        if (chessUnitScript._grayIcon != null)
                        {
                            chess.GetComponent<Image>().sprite = chessUnitScript._grayIcon;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Builds a gameCtrl suspect_list message with jack_expose as 1 or 0 and sends it to the
    /// current room. Nothing is sent while the room id is still the defaultValue marker.
    /// </summary>
    private void SendSuspectListString(string str, bool jack_expose)
    {
        string room_id = GlobalListener.Roomid;
        if (room_id != "defaultValue")
        {
            JsonData msg = new JsonData();
            msg["action"] = "suspect_list";
            msg["msg_type"] = (int)GlobalListener.MsgType.gameCtrl;
            msg["suspect_list"] = str;
            if (jack_expose)
                msg["jack_expose"] = 1;
            else
                msg["jack_expose"] = 0;
            msg["room_id"] = room_id;
            msg["userid"] = GlobalListener.Instance.UserModel.userid;
            string jsonMsg = JsonMapper.ToJson(msg);
            Debug.Log("SendSuspectListString : " + jsonMsg);
            GameDefaultManager.room.sendMessage(jsonMsg);
        }
    }

    /// <summary>
    /// Joins the CardLongPressScaleTool kind numbers of the list's children in child order, with no
    /// trailing comma. Children 3 and 5 give "3,5", and an empty list gives "".
    /// </summary>
    private string ReturnSuspectListString(Transform list)
    {
        Debug.Log("list.childCount = " + list.childCount);
        string str = string.Empty;
        for (int i = 0; i < list.childCount; i++)
        {
            ChessUnitKind chessUnitKind = list.GetChild(i).GetComponent<CardLongPressScaleTool>().chessUnitKind;
            int chess = (int)(chessUnitKind);
            if (i == list.childCount - 1)
            {
                str += chess;
            }
            else
            {
                str = str + chess + ",";
            }
        }
        return str;
    }

    /// <summary>
    /// Same format for a list of kinds: [3, 5] becomes "3,5," and the last comma is cut, giving
    /// "3,5". An empty list returns an empty string.
    /// </summary>
    private string ReturnSuspectListString(List<ChessUnitKind> list)
    {
        Debug.Log("list.Count = " + list.Count);
        string str = string.Empty;
        foreach (ChessUnitKind item in list)
        {
            str = str + (int)item + ",";
        }
        if (str.Length > 0)
        {
            return str.Remove(str.Length - 1);
        }
        return string.Empty;
    }

    #endregion 特殊标志判断

    /// <summary>
    /// 玩家点击设置按钮
    /// </summary>
    public void SettingBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        PanelMainUIController.Instance.ShowGameOptionsPanel();
    }

    #region 网络状态回调

    //程序断线重连回调
    void Reconnecting(XMPPClient client)
    {
        Debug.Log("Reconnecting");
        // The handler removes itself, so it runs once per Map instance. A later reconnect attempt
        // will not show the loading panel again from here.
        GlobalListener._reConnecting -= new GlobalListener.ReConnecting(Reconnecting);
        PanelMainUIController.Instance.ShowUILoading();
    }

    /// <summary>
    /// Also removes itself after one call. With a room, it leaves and rejoins 1.5 s later through
    /// ReJoinRoom. Without one, it closes the loading panel and offers the way back to the hall.
    /// </summary>
    void Reconnected(XMPPClient client)
    {
        GlobalListener._reConnected -= new GlobalListener.ReConnected(Reconnected);
        if (GameDefaultManager.room != null)
        {
            Debug.Log("Reconnected");
            // Leaving before rejoining gives the room a fresh join. Invoke spaces the two calls by
            // 1.5 s on the main thread.
            GameDefaultManager.room.leave();
            Invoke("ReJoinRoom", 1.5f);
        }
        else
        {
            Debug.Log("Reconnected GameDefaultManager.room == null");
            PanelMainUIController.Instance.CloseUILoading();
            KickoutWindowController.Instance.ShowKickoutWindow("网络连接出问题了，您已经掉出房间~！");
            KickoutWindowController._confirmBtnOnClick += new KickoutWindowController.ConfirmBtnOnClick(LeaveRoom_KickoutWindowConfirmBtnOnClickCallBack);
        }
    }

    void ReJoinRoom()
    {
        if (GameDefaultManager.room != null)
        {
            Debug.Log("ReJoinRoom");
            // The join callbacks are set before join is called, so both the success and the
            // failure path close the loading panel.
            GameDefaultManager.room.joinCallback = new XMPPRoom.RoomJoinCallback(RoomReJoinCallback);
            GameDefaultManager.room.joinFailCallback = new XMPPRoom.RoomJoinFailCallback(RoomReJoinFailCallback);
            GameDefaultManager.room.join(GlobalListener.Instance.client);
        }
        else
        {
            Debug.Log("ReJoinRoom GameDefaultManager.room == null");
            PanelMainUIController.Instance.CloseUILoading();
            KickoutWindowController.Instance.ShowKickoutWindow("网络连接出问题了，您已经掉出房间~！");
            KickoutWindowController._confirmBtnOnClick += new KickoutWindowController.ConfirmBtnOnClick(LeaveRoom_KickoutWindowConfirmBtnOnClickCallBack);
        }
    }

    void RoomReJoinCallback(XMPPRoom room, XMPPRoom.Affiliation affiliation, XMPPRoom.Role role)
    {
        Debug.Log(room.config.nickname + " Map加入房间 " + room.config.roomname + " 成功");
        PanelMainUIController.Instance.CloseUILoading();
    }

    /// <summary>
    /// A failed rejoin shows the kickout window, whose confirm button clears the match's statics
    /// and loads the hall scene.
    /// </summary>
    void RoomReJoinFailCallback(XMPPRoom room, XMPPRoom.StanzaError error)
    {
        Debug.Log(room.config.nickname + " Map加入房间 " + room.config.roomname + "失败 原因" + error);
        PanelMainUIController.Instance.CloseUILoading();
        KickoutWindowController.Instance.ShowKickoutWindow("网络连接出问题了，您已经掉出房间~！");
        KickoutWindowController._confirmBtnOnClick += new KickoutWindowController.ConfirmBtnOnClick(LeaveRoom_KickoutWindowConfirmBtnOnClickCallBack);
    }

    #endregion 网络状态回调

    #region 服务器操作回调

    /// <summary>
    /// Removes itself from the room's kick event and shows the reason. Confirming uses the kick
    /// variant of the return-to-hall callback, which resets the same statics.
    /// </summary>
    void BeKickCallback(XMPPRoom room, string reason)
    {
        Debug.Log("BeKickCallback_map");
        room.beKickCallback -= new XMPPRoom.RoomBeKickCallback(BeKickCallback);
        KickoutWindowController.Instance.ShowKickoutWindow("你被踢出房间 " + reason);
        KickoutWindowController._confirmBtnOnClick += new KickoutWindowController.ConfirmBtnOnClick(BeKick_KickoutWindowConfirmBtnOnClickCallBack);
    }

    #endregion 服务器操作回调

    #region 逻辑界面跳转

    /// <summary>
    /// 离开房间回大厅回调
    /// </summary>
    void LeaveRoom_KickoutWindowConfirmBtnOnClickCallBack()
    {
        KickoutWindowController._confirmBtnOnClick -= new KickoutWindowController.ConfirmBtnOnClick(LeaveRoom_KickoutWindowConfirmBtnOnClickCallBack);
        // Each static match object is cleared before loading hall_scene, so a later game starts
        // from fresh GameDefaultManager and room state. The handler also removes itself from the
        // confirm event.
        GameDefaultManager.Instance = null;
        GameDefaultManager.room = null;
        GameDefaultManager.roomModel = null;
        GameDefaultManager._otherPlayerModel = null;
        GlobalListener.Instance.isInRobotRoom = false;
        SceneManager.LoadSceneAsync("hall_scene");
    }

    /// <summary>
    /// 被踢回大厅回调
    /// </summary>
    void BeKick_KickoutWindowConfirmBtnOnClickCallBack()
    {
        // Same reset as the leave-room callback. Only the confirm handler it removes from the
        // event differs.
        KickoutWindowController._confirmBtnOnClick -= new KickoutWindowController.ConfirmBtnOnClick(BeKick_KickoutWindowConfirmBtnOnClickCallBack);
        GameDefaultManager.Instance = null;
        GameDefaultManager.room = null;
        GameDefaultManager.roomModel = null;
        GameDefaultManager._otherPlayerModel = null;
        GlobalListener.Instance.isInRobotRoom = false;
        SceneManager.LoadSceneAsync("hall_scene");
    }

    #endregion 逻辑界面跳转

    #region 结束回合按钮控制

    /// <summary>
    /// The local end-round button advances the local day and round first, sends the new values, and
    /// then disables both buttons until they are enabled again.
    /// </summary>
    public void EndRound()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        Debug.Log("---EndRound");
        // This call changes CurrentDay and CurrentRound before the message is built. So end_round
        // carries the next round, for example day 2 round 4 is sent as day 3 round 1 with
        // isAddedDay 1.
        int isAddedDay = RoundControlReturnIsAddedDay();
        SendEndRoundMessage(isAddedDay);
        CancelBtnUnable();
        EndRoundBtnUnable();
    }

    /// <summary>
    /// Sends a gameCtrl end_round with day, round and isAddedDay, the same fields
    /// EndRound(JsonData) reads. Nothing is sent while the room id is the defaultValue marker.
    /// </summary>
    private static void SendEndRoundMessage(int isAddedDay)
    {
        string room_id = GlobalListener.Roomid;
        if (room_id != "defaultValue")
        {
            string endRoundMessage = JsonMapper.ToJson(new JsonData()
            {
                ["msg_type"] = (int)GlobalListener.MsgType.gameCtrl,
                ["action"] = "end_round",
                ["day"] = GameDefaultManager.Instance.CurrentDay,
                ["round"] = GameDefaultManager.Instance.CurrentRound,
                ["isAddedDay"] = isAddedDay,
                ["room_id"] = room_id,
                ["userid"] = GlobalListener.Instance.UserModel.userid
            });
            Debug.Log(endRoundMessage);
            GameDefaultManager.room.sendMessage(endRoundMessage);
        }
    }

    /// <summary>
    /// Disables the end-round button through the map script registered on GameDefaultManager, which
    /// Start sets to this instance.
    /// </summary>
    private void RoundEndCallBack()
    {
        Debug.Log("RoundEndCallBack success");
        GameDefaultManager.Instance._mapScript.EndRoundBtnUnable();
    }

    /// <summary>
    /// 结束回合后，控制CurrentDay,CurrentRound的值
    /// </summary>
    /// <returns></returns>
    private int RoundControlReturnIsAddedDay()
    {
        // After round 4 the round wraps to 1 and the day goes up by one, returning 1. Otherwise
        // the round goes up by one and 0 is returned. Day 3 round 2 becomes day 3 round 3 (0); day
        // 3 round 4 becomes day 4 round 1 (1).
        int curRound = GameDefaultManager.Instance.CurrentRound;
        switch (curRound)
        {
            case 4:
                GameDefaultManager.Instance.CurrentRound = 1;
                GameDefaultManager.Instance.CurrentDay += 1;
                return 1;
            default:
                GameDefaultManager.Instance.CurrentRound += 1;
                return 0;
        }
    }

    public void EndRoundBtnEnable()
    {
        Debug.Log("******EndRoundBtnEnable");
        _endRoundBtn.interactable = true;
    }

    public void EndRoundBtnUnable()
    {
        Debug.Log("******EndRoundBtnUnable");
        _endRoundBtn.interactable = false;
    }

    #endregion 结束回合按钮控制

    #region 撤回按钮控制

    /// <summary>
    /// The end-round button is disabled before undoing, because the undone move no longer allows
    /// the turn to be ended.
    /// </summary>
    private void CancelAction()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        EndRoundBtnUnable();
        _commandManager.Undo();
    }

    /// <summary>
    /// The cancel button is enabled only while the mask is down, so a user who is not allowed to
    /// act never gets an active undo button.
    /// </summary>
    public void CancelBtnEnable()
    {
        if (PanelMainUIController.Instance.PanelMask.activeSelf == false)
        {
            _cancelBtn.interactable = true;
        }
    }

    public void CancelBtnUnable()
    {
        Debug.Log("CancelBtnUnable");
        _cancelBtn.interactable = false;
    }

    /// <summary>
    /// Applies a cancel_move: the piece named by move_chess goes back to the start_num cell and the
    /// end_num cell is freed. The piece is selected and interactable again, the move is marked as
    /// not done, and each kind restores its own skill or route state.
    /// </summary>
    void SyncCancelMove(JsonData data)
    {
        ChessUnit._selectedChess = null;
        Transform _trans = null;
        foreach (Transform Unit in GameDefaultManager._chessTrans)
        {
            if ((int)Unit.GetComponent<ChessUnit>().chessUnitKind == (int)data["move_chess"])
            {
                _trans = Unit;
                break;
            }
        }
        ChessUnit chessUnit = _trans.GetComponent<ChessUnit>();
        MapUnit startMapUnit = GameDefaultManager._mapTrans.GetChild((int)data["start_num"]).GetComponent<MapUnit>();
        MapUnit endMapUnit = GameDefaultManager._mapTrans.GetChild((int)data["end_num"]).GetComponent<MapUnit>();
        // Position, cube coordinates, _standAtMapTransform and both cells' _standOnRole are all
        // updated together. Later moves and route searches read these links, not the drawn
        // position.
        chessUnit.transform.localPosition = startMapUnit.transform.localPosition;
        chessUnit.transform.Find("select_effect").gameObject.SetActive(true);
        chessUnit.chessUnitXYZ = startMapUnit.mapUnitXYZ;
        chessUnit._standAtMapTransform = startMapUnit.transform;
        startMapUnit._standOnRole = chessUnit.gameObject;
        endMapUnit._standOnRole = null;
        _trans.GetComponent<ChessUnit>()._interactable = true;
        GameDefaultManager.Instance._mapScript.CancelBtnUnable();
        GameDefaultManager.Instance.RoleChessAlreadyMoved = false;
        HexAStar.ClearHighlightImage(GameDefaultManager._routeTrans);
        switch (chessUnit.chessUnitKind)
        {
            case ChessUnitKind.Sergeant_Goodley:
            case ChessUnitKind.John_Smith:
            case ChessUnitKind.Inspector_Lestrade:
            case ChessUnitKind.Jeremy_Bert:
                if (chessUnit.chessUnitKind == ChessUnitKind.Sergeant_Goodley)
                {
                    GameDefaultManager.Instance.GoodlayCallRole = false;
                }
                // If the skill was not yet used first, every other piece is locked and stops
                // blinking, and the skill-first flag is set (once per other piece, same result).
                // Otherwise this piece is locked and, only on the client that sent the cancel, the
                // route is searched again and a search_route message is sent.
                if (!GameDefaultManager.Instance._usingSkillFirst)
                {
                    foreach (Transform trans in GameDefaultManager._chessTrans)
                    {
                        if (trans.name == chessUnit.name)
                        {
                            continue;
                        }
                        ChessUnit chessUnitScript = trans.GetComponent<ChessUnit>();
                        chessUnitScript._interactable = false;
                        chessUnitScript.ChessIconStopBlink();
                        GameDefaultManager.Instance._usingSkillFirst = true;
                    }
                }
                else
                {
                    chessUnit.GetComponent<ChessUnit>()._interactable = false;
                    if ((string)data["userid"] == GlobalListener.Instance.UserModel.userid)
                    {
                        chessUnit._hexAStar.SearchRoute();
                        Debug.Log("SendSearchRouteMessage 1");
                        chessUnit.SendSearchRouteMessage();
                    }
                }
                break;
            case ChessUnitKind.Miss_Stealthy:
                chessUnit._hexAStar.SearchRoute();
                Debug.Log("SendSearchRouteMessage 2");
                chessUnit.SendSearchRouteMessage();
                break;
            case ChessUnitKind.Sir_William_Gull:
                break;
            case ChessUnitKind.John_H_Watson:
                // Watson's rotate buttons are hidden and his transform moved back among the chess
                // children. Each cell in the expose list is re-tinted, and his route is searched
                // and sent again.
                GameDefaultManager._chessTrans.Find("John_H_Watson/RotateAngle").gameObject.SetActive(false);
                GameDefaultManager._chessTrans.Find("John_H_Watson").SetSiblingIndex(8);
                foreach (Transform exposedMapTrans in GameDefaultManager.Instance._John_H_WastonExposeList)
                {
                    MapUnit mapUnit = exposedMapTrans.GetComponent<MapUnit>();
                    exposedMapTrans.Find("highlight_img").GetComponent<Image>().color = new Color(255, 182, 182, 0.5F);
                    Debug.Log(mapUnit.mapUnitXYZ);
                }
                chessUnit._hexAStar.SearchRoute();
                Debug.Log("SendSearchRouteMessage 3");
                chessUnit.SendSearchRouteMessage();
                break;
            case ChessUnitKind.Sherlock_Holmes:
                break;
        }
        // While the mask is up, so the opponent made the cancel, a message box names the piece
        // whose move was withdrawn.
        if (PanelMainUIController.Instance.PanelMask.activeSelf)
        {

            string chess = GameMainLogic.ReturnChineseName(_trans.GetComponent<ChessUnit>().chessUnitKind);
            PanelMainUIController.Instance.ShowUIMsgBox("对手撤回了" + chess + "的移动", 1);
        }
    }

    /// <summary>
    /// Maps an angle to a rotate button as (angle - 30) / 60: 30 gives child 0, 150 gives child 2,
    /// 330 gives child 5. The button's click handler then runs. Any other angle does nothing.
    /// </summary>
    public void RedrawWatsonAngle(int angle)
    {
        Debug.Log("RedrawWatsonAngle");

        Debug.Log(GameDefaultManager.Instance._John_H_WastonAngle);
        Transform _angleBtn = GameDefaultManager._chessTrans.Find("John_H_Watson/RotateAngle");
        switch (angle)
        {
            case 30:
                _angleBtn.GetChild(0).GetComponent<JohnRotateAngle>().ReceiveBtnClickMessage();
                break;
            case 90:
                _angleBtn.GetChild(1).GetComponent<JohnRotateAngle>().ReceiveBtnClickMessage();
                break;
            case 150:
                _angleBtn.GetChild(2).GetComponent<JohnRotateAngle>().ReceiveBtnClickMessage();
                break;
            case 210:
                _angleBtn.GetChild(3).GetComponent<JohnRotateAngle>().ReceiveBtnClickMessage();
                break;
            case 270:
                _angleBtn.GetChild(4).GetComponent<JohnRotateAngle>().ReceiveBtnClickMessage();
                break;
            case 330:
                _angleBtn.GetChild(5).GetComponent<JohnRotateAngle>().ReceiveBtnClickMessage();
                break;
            default:
                break;
        }
    }

    #endregion 撤回按钮控制

    #region 回合结束添加卡牌

    /// <summary>
    /// The card object is named after cardName. FinishChoose compares child names with kind names,
    /// so cardName must be the kind's enum name for swaps to find it.
    /// </summary>
    public void AddCardToRightBar(string cardName, int rightBarCardNum)
    {
        GameObject obj = Instantiate(GameResourcesManager.GetRoundCardPrefab(cardName));
        obj.transform.SetParent(_roundCardRightBar, false);
        // Setting the world position after SetParent places the card exactly over the chosen
        // background slot, whatever the two containers' layouts are.
        obj.transform.position = _roundBg.GetChild(rightBarCardNum).position;
        obj.name = cardName;
        Debug.Log("AddCardToRightBar");
    }

    /// <summary>
    /// Clears the right-bar cards only at the start of a new pair of days, round 1 of an odd day,
    /// when a new set of eight cards follows. Destroy is deferred, so the count logged below still
    /// includes them.
    /// </summary>
    private void DestoryRightBarCard()
    {
        if (GameDefaultManager.Instance.CurrentRound == 1 && GameDefaultManager.Instance.CurrentDay % 2 == 1)
        {
            if (_roundCardRightBar.childCount != 0)
            {
                foreach (Transform t in _roundCardRightBar)
                {
                    Debug.Log("destroy the gameobject :" + t.name);
                    Destroy(t.gameObject);
                }
            }
        }
        Debug.Log("_roundCardRightBar : " + _roundCardRightBar.childCount);
    }

    /// <summary>
    /// Greys the card of the round before the current one. Odd days use child round-2, so day 3
    /// round 3 greys child 1. Even days use round + childCount/2 - 2; with eight cards, day 2 round
    /// 1 greys child 3, the last card of the odd day. Round 1 of an odd day greys nothing.
    /// </summary>
    private void ShadowRightBarCard()
    {
        if (!(GameDefaultManager.Instance.CurrentRound == 1 && GameDefaultManager.Instance.CurrentDay % 2 == 1))
        {
            Transform bar;
            //第一轮开始判断
            if (GameDefaultManager.Instance.CurrentDay % 2 == 1)
            {
                bar = _roundCardRightBar.GetChild(GameDefaultManager.Instance.CurrentRound - 1 - 1);
            }
            else
            {
                bar = _roundCardRightBar.GetChild(GameDefaultManager.Instance.CurrentRound + _roundCardRightBar.childCount / 2 - 1 - 1);
            }
            bar.GetComponent<Image>().color = new Color(0.5F, 0.5F, 0.5F);
            Debug.Log("already shadow " + bar.name);
        }
    }

    #endregion 回合结束添加卡牌

    /// <summary>
    /// Kills all running tweens, unsubscribes every handler Start added, and stops coroutines. This
    /// way no callback or delayed message reaches this destroyed Map after a scene change or the
    /// gameinfo reload. Screen sleep goes back to the system setting.
    /// </summary>
    void OnDestroy()
    {
        Debug.Log("map is destory");
        // DOTween.Clear stops tweens everywhere, not just this object's, including pending
        // OnComplete callbacks such as the one that sets FinishChooseEnd.
        DOTween.Clear();
        //特殊效果消息监听回调
        GlobalListener._receiveMessageInGame -= new GlobalListener.ReceiveMessageInGame(ReceiveMessageInGame);
        GlobalListener._reConnected -= new GlobalListener.ReConnected(Reconnected);
        GlobalListener._reConnecting -= new GlobalListener.ReConnecting(Reconnecting);
        if (GameDefaultManager.room != null)
        {
            GameDefaultManager.room.beKickCallback -= new XMPPRoom.RoomBeKickCallback(BeKickCallback);
        }
        RoleCard._finishChoose -= new RoleCard.PlayerFinishChoose(FinishChoose);
        StopAllCoroutines();
        //设置常亮时间
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        //声音管理
        if (SoundManager.instance)
        {
            SoundManager.instance.StopBackgroundMusic();
        }
    }

    //执行完函数后调用
    public void EndMessageExcute()
    {
        Debug.Log("消息执行完毕");
        // With a null queue, after a give-up, nothing runs and _messageExcuting is not reset.
        // Otherwise the next message starts after 0.5 s, or the flag is cleared so
        // ReceiveMessageInGame starts the next arrival directly.
        if (_messageQueue != null)
        {
            if (_messageQueue.Count != 0)
            {
                JsonData data = _messageQueue.Dequeue();
                string userid = (string)data["userid"];
                StartCoroutine(MessageExcuteIEnumerator(data, userid, 0.5f));
            }
            else
            {
                _messageExcuting = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole board from a gameinfo snapshot: roles and Jack card, round cards and
    /// their order, day titles, expose flag, suspects, every piece's cell, removed lights and
    /// Watson's angle. ResetGameStatus then reopens whatever step was in progress. The snapshot is
    /// cleared at the end.
    /// </summary>
    private void ResetGameWithData(JsonData data)
    {
        string jack_name = (string)data["jack_name"];
        if (data.Keys.Contains("canoperate"))
        {
            GameDefaultManager.Instance.Canoperate = (int)data["canoperate"];
        }
        // jack_name holds the Jack player's userid, so comparing it with the local userid decides
        // the local role. The bar badges follow as in ToastRole.
        if (jack_name == GlobalListener.Instance.UserModel.userid)
        {
            GameDefaultManager.Instance._roleKind = RoleKind.Jack;
            _left_bar.Find("UserInfoLeft/avatar/role").GetComponent<Image>().sprite = _iconPoliceGreen;
            _right_bar.Find("UserInfoRight/avatar/role").GetComponent<Image>().sprite = _iconJackGreen;

        }
        else
        {
            GameDefaultManager.Instance._roleKind = RoleKind.Detective;
            _left_bar.Find("UserInfoLeft/avatar/role").GetComponent<Image>().sprite = _iconJackGreen;
            _right_bar.Find("UserInfoRight/avatar/role").GetComponent<Image>().sprite = _iconPoliceGreen;
        }
        if (GameDefaultManager._otherPlayerModel != null)
        {
            _left_bar.Find("UserInfoLeft/nickname/RivalNameTxt").GetComponent<Text>().text = GameDefaultManager._otherPlayerModel.nickname;
        }
        // The Jack card is shown on the left bar face up only to Jack; the detective sees its
        // back. A non-integer jack_choose_card skips this and only logs.
        if (data["jack_choose_card"].GetJsonType() == JsonType.Int)
        {
            GameDefaultManager.Instance._jackChessUnitKind = (ChessUnitKind)(int)data["jack_choose_card"];
            GameObject backCard = Instantiate(GameResourcesManager.GetInnocentCardPrefab(GameDefaultManager.Instance._jackChessUnitKind.ToString()));
            backCard.name = "JackCard";
            backCard.transform.SetParent(_left_bar.Find("JackCard/JackRole"), false);
            backCard.transform.localPosition = new Vector3(0, 0, 0);
            backCard.transform.localScale = new Vector3(0.42F, 0.42F, 1);
            if (GameDefaultManager.Instance._roleKind != RoleKind.Jack)
            {
                backCard.transform.Find("back").gameObject.SetActive(true);
                backCard.transform.Find("front").gameObject.SetActive(false);
            }
            else
            {
                backCard.transform.Find("back").gameObject.SetActive(false);
                backCard.transform.Find("front").gameObject.SetActive(true);
            }
        }
        else
        {
            Debug.Log("jack_choose_card wrong");
        }

        GameDefaultManager.Instance._oddRoundCardList.Clear();
        GameDefaultManager.Instance._evenRoundCardList.Clear();
        // game_cards is split exactly as in system_allocation_card: the first four are odd-day
        // cards, the last four even-day ones. A non-empty list with another count throws.
        if (((string)data["game_cards"]).Length > 0)
        {
            string role_list = (string)data["game_cards"];
            string[] role_cards = role_list.Split(',');
            if (role_cards.Length == 8)
            {

                for (int i = 0; i < role_cards.Length; i++)
                {
                    ChessUnitKind temp = (ChessUnitKind)int.Parse(role_cards[i]);
                    if (i <= 3)
                    {
                        GameDefaultManager.Instance._oddRoundCardList.Add(temp);
                    }
                    else
                    {
                        GameDefaultManager.Instance._evenRoundCardList.Add(temp);
                    }
                }
                UICardListController.Instance.ResetRoleCardList((int)data["day"]);
            }
            else
            {
                Debug.Log("map/System_allocation_card error");
                throw new ArgumentOutOfRangeException();
            }
        }
        else
        {
            Debug.Log("game_cards wrong");
        }

        // choosed_cards is taken in order. The i-th chosen card is swapped into right-bar slot i,
        // by sibling index and position at once with no tween, and its role card is reset with its
        // isjack flag.
        if (data["choosed_cards"].GetJsonType() == JsonType.Array)
        {
            int count = data["choosed_cards"].Count;
            Transform roleCardList = UICardListController.Instance._roleCardList.transform.Find("CardList");
            for (int i = 0; i < count; i++)
            {
                Choosed_card choosed_card = JsonMapper.ToObject<Choosed_card>(data["choosed_cards"][i].ToJson());
                //排序
                for (int m = 0; m < _roundCardRightBar.childCount; m++)
                {
                    ChessUnitKind currentKind = _roundCardRightBar.GetChild(m).GetComponent<CardLongPressScaleTool>().chessUnitKind;
                    if ((int)currentKind == choosed_card.card)
                    {
                        Transform AA = _roundCardRightBar.GetChild(i);
                        Transform BB = _roundCardRightBar.GetChild(m);
                        int ASibling = AA.GetSiblingIndex();
                        int BSibling = BB.GetSiblingIndex();
                        AA.SetSiblingIndex(BSibling);
                        BB.SetSiblingIndex(ASibling);
                        Vector3 temp = AA.localPosition;
                        AA.localPosition = BB.localPosition;
                        BB.localPosition = temp;
                        temp = Vector3.zero;
                        break;
                    }
                }
                for (int m = 0; m < roleCardList.childCount; m++)
                {
                    ChessUnitKind currentKind = roleCardList.GetChild(m).GetComponent<RoleCard>().chessUnitKind;
                    if ((int)currentKind == choosed_card.card)
                    {
                        Transform trans = roleCardList.GetChild(m);
                        trans.GetComponent<RoleCard>().ResetRoleCard(choosed_card.isjack);
                        break;
                    }
                }
                _showRound.GetChild(0).GetComponent<Image>().sprite = _iconPoliceBlue;
                // Every chosen card except the last is greyed. The last is greyed only if fewer
                // cards are chosen than (1 - day%2)*4 + round. For day 2 round 3 that limit is 7:
                // six chosen greys the sixth, seven chosen leaves the seventh, the current one,
                // bright.
                if (i < count - 1 || i == count - 1 && count < (1 - (int)data["day"] % 2) * 4 + (int)data["round"])
                {
                    _roundCardRightBar.GetChild(i).GetComponent<Image>().color = new Color(0.5F, 0.5F, 0.5F);
                }
            }
            // The current round's icon turns green with the same turn pattern as EndRound: odd
            // days give rounds 1 and 4 to police and 2 and 3 to Jack, and even days, in slots 4 to
            // 7, the reverse.
            if ((int)data["day"] % 2 == 1)
            {
                //P左奇数，D左偶数 
                if ((int)data["round"] == 1 || (int)data["round"] == 4)
                {
                    _showRound.GetChild((int)data["round"] - 1).GetComponent<Image>().sprite = _iconPoliceGreen;
                }
                else
                {
                    _showRound.GetChild((int)data["round"] - 1).GetComponent<Image>().sprite = _iconJackGreen;
                }
            }
            else
            {
                if ((int)data["round"] == 1 || (int)data["round"] == 4)
                {
                    _showRound.GetChild(4 + (int)data["round"] - 1).GetComponent<Image>().sprite = _iconJackGreen;
                }
                else
                {
                    _showRound.GetChild(4 + (int)data["round"] - 1).GetComponent<Image>().sprite = _iconPoliceGreen;
                }
            }
        }
        else
        {
            Debug.Log("choosed_cards wrong");
        }

        GameDefaultManager.Instance.CurrentDay = (int)data["day"];
        GameDefaultManager.Instance.CurrentRound = (int)data["round"];
        GameMainLogic.ResetGameFlowLogicControl(GameDefaultManager.Instance.CurrentDay, GameDefaultManager.Instance.CurrentRound);

        GameMainLogic.RoundEndMaskControl();
        // (day - 1) / 2 groups days in pairs: days 1 and 2 give 0, days 7 and 8 give 3. Any day
        // outside 1 to 8 throws.
        switch ((GameDefaultManager.Instance.CurrentDay - 1) / 2)
        {
            case 0:
                _oddDayTitle.text = "第一天";
                _evenDayTitle.text = "第二天";
                break;
            case 1:
                _oddDayTitle.text = "第三天";
                _evenDayTitle.text = "第四天";
                break;
            case 2:
                _oddDayTitle.text = "第五天";
                _evenDayTitle.text = "第六天";
                break;
            case 3:
                _oddDayTitle.text = "第七天";
                _evenDayTitle.text = "第八天";
                break;
            default:
                {
                    Debug.Log("day error");
                    throw new ArgumentOutOfRangeException();
                }
        }


        if ((int)data["jack_expose"] == 0)
        {
            GameMainLogic.ChangeExposeFlag(false);
        }
        else
        {
            GameMainLogic.ChangeExposeFlag(true);
        }

        // RoleChessList is cleared and refilled from jack_cards before the innocent cards are
        // rebuilt, so restoring twice does not duplicate entries.
        if (((string)data["jack_cards"]).Length > 0)
        {
            string jack_list = (string)data["jack_cards"];
            GameDefaultManager.Instance.RoleChessList.Clear();

            string[] jack_card = jack_list.Split(',');
            foreach (string t in jack_card)
            {
                GameDefaultManager.Instance.RoleChessList.Add((ChessUnitKind)int.Parse(t));
            }
            UICardListController.Instance._innocentCardListScript.AddInnocentCard();
            Transform suspectList = _left_bar.Find("Suspect/SuspectList");
            string suspect_list = null;
            if (GameDefaultManager.Instance._roleKind == RoleKind.Jack)
            {
                suspect_list = (string)data["jack_suspect_list"];
            }
            else
            {
                suspect_list = (string)data["detective_suspect_list"];
            }
            string[] list = suspect_list.Split(',');
            Debug.Log("suspect_cards " + suspect_list);
            // The suspect string is the one for the local role. With fewer than eight entries,
            // every suspect card whose kind number is not listed is removed and its piece greyed.
            // An empty string splits into one empty entry, so then all suspect cards go.
            if (list.Length < 8)
            {
                // The loop counts down because DestroyImmediate removes the child at once.
                // Counting up would skip the card that moves into the freed index.
                for (int i = suspectList.childCount - 1; i >= 0; i--)
                {
                    ChessUnitKind chessUnitKind = suspectList.GetChild(i).GetComponent<CardLongPressScaleTool>().chessUnitKind;
                    string chessUnitKind_str = ((int)chessUnitKind).ToString();
                    Debug.Log("chessUnitKind_str " + chessUnitKind_str);
                    if (Array.IndexOf(list, chessUnitKind_str) == -1)
                    {
                        Debug.Log("需要清除的chessUnitKind = " + chessUnitKind);
                        DestroyImmediate(suspectList.Find(chessUnitKind.ToString()).gameObject);
                        ChangeChessPic(chessUnitKind);
                    }
                }
            }
        }
        else
        {
            Debug.Log("Jack_cards error");
        }


        // Police boards are reset to the empty kind and hidden. Every other piece is unlinked from
        // its current cell, so the locations below can place everything from scratch. The holders
        // keep their _putOnObject link to the board objects.
        foreach (Transform chess in GameDefaultManager._chessTrans)
        {
            ChessUnit chessUnit = chess.GetComponent<ChessUnit>();
            if (chessUnit.chessUnitKind == ChessUnitKind.PoliceBoardA || chessUnit.chessUnitKind == ChessUnitKind.PoliceBoardB || chessUnit.chessUnitKind == ChessUnitKind.PoliceBoardEmpty)
            {
                chessUnit.chessUnitKind = ChessUnitKind.PoliceBoardEmpty;//重置警戒标志
                chessUnit.gameObject.SetActive(false);
            }
            else
            {
                MapUnit mapUnit = chessUnit._standAtMapTransform.GetComponent<MapUnit>();
                mapUnit._standOnRole = null;
                mapUnit._putOnObject = null;
            }
        }

        foreach (JsonData location in data["locations"])
        {
            CardLocation cardLocation = JsonMapper.ToObject<CardLocation>(location.ToJson());
            MapUnit mapUnit = GameDefaultManager._mapTrans.GetChild(cardLocation.map_num).GetComponent<MapUnit>();
            ChessUnit chessUnit = null;
            // The loop has no break, so if several pieces share the kind number, the last one is
            // used.
            foreach (Transform chess in GameDefaultManager._chessTrans)
            {
                if ((int)chess.GetComponent<ChessUnit>().chessUnitKind == cardLocation.chess_num)
                {
                    chessUnit = chess.GetComponent<ChessUnit>();
                }
            }

            switch (mapUnit.mapUnitKind)
            {
                case MapUnitKind.defaultValue:
                case MapUnitKind.Well:
                case MapUnitKind.LightHolder:
                    {
                        switch (chessUnit.chessUnitKind)
                        {
                            case ChessUnitKind.light1:
                            case ChessUnitKind.light2:
                            case ChessUnitKind.light3:
                            case ChessUnitKind.light4:
                            case ChessUnitKind.light5:
                            case ChessUnitKind.light6:
                            case ChessUnitKind.cap0:
                            case ChessUnitKind.cap1:
                                mapUnit._putOnObject = chessUnit.gameObject;
                                break;
                            case ChessUnitKind.Sherlock_Holmes:
                            case ChessUnitKind.John_H_Watson:
                            case ChessUnitKind.Sergeant_Goodley:
                            case ChessUnitKind.John_Smith:
                            case ChessUnitKind.Inspector_Lestrade:
                            case ChessUnitKind.Miss_Stealthy:
                            case ChessUnitKind.Sir_William_Gull:
                            case ChessUnitKind.Jeremy_Bert:
                                mapUnit._standOnRole = chessUnit.gameObject;
                                break;
                        }
                        chessUnit.transform.localPosition = mapUnit.transform.localPosition;
                        chessUnit.chessUnitXYZ = mapUnit.mapUnitXYZ;
                        chessUnit._standAtMapTransform = mapUnit.transform;

                    }
                    break;
                // A board holder keeps its own board object. The location only sets that object's
                // kind; A and B make it opaque and visible, while Empty leaves it hidden.
                case MapUnitKind.PoliceBoardHolder:
                    {
                        switch (cardLocation.chess_num)
                        {
                            case (int)ChessUnitKind.PoliceBoardA:
                            case (int)ChessUnitKind.PoliceBoardB:
                                {
                                    mapUnit._putOnObject.GetComponent<ChessUnit>().chessUnitKind = (ChessUnitKind)cardLocation.chess_num;
                                    mapUnit._putOnObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                                    mapUnit._putOnObject.SetActive(true);
                                }
                                break;
                            case (int)ChessUnitKind.PoliceBoardEmpty:
                                {
                                    mapUnit._putOnObject.GetComponent<ChessUnit>().chessUnitKind = (ChessUnitKind)cardLocation.chess_num;
                                }
                                break;
                        }
                    }
                    break;
            }
        }

        // Lights removed so far follow TakeAwayLight's schedule: from day 2 on, one more each day
        // up to light4 on day 5. Day 1 removes none, and days 5 to 8 remove all four.
        switch (GameDefaultManager.Instance.CurrentDay)
        {
            case 2:
                Destroy(GameDefaultManager._chessTrans.Find("light1").gameObject);
                break;
            case 3:
                Destroy(GameDefaultManager._chessTrans.Find("light1").gameObject);
                Destroy(GameDefaultManager._chessTrans.Find("light2").gameObject);
                break;
            case 4:
                Destroy(GameDefaultManager._chessTrans.Find("light1").gameObject);
                Destroy(GameDefaultManager._chessTrans.Find("light2").gameObject);
                Destroy(GameDefaultManager._chessTrans.Find("light3").gameObject);
                break;
            case 5:
            case 6:
            case 7:
            case 8:
                Destroy(GameDefaultManager._chessTrans.Find("light1").gameObject);
                Destroy(GameDefaultManager._chessTrans.Find("light2").gameObject);
                Destroy(GameDefaultManager._chessTrans.Find("light3").gameObject);
                Destroy(GameDefaultManager._chessTrans.Find("light4").gameObject);
                break;

        }
        // The Watson angle index picks the rotate button whose restore handler sets his facing.
        // The buttons are activated first so that child is active.
        int _angle_index = (int)data["john_H_Waston_angle_index"];
        Transform _angleBtn = GameDefaultManager._chessTrans.Find("John_H_Watson/RotateAngle");
        _angleBtn.gameObject.SetActive(true);
        _angleBtn.GetChild(_angle_index).GetComponent<JohnRotateAngle>().ReceiveResetGameMessage();
        ResetGameStatus(data);
        // Cleared so that a later normal load of game_scene does not restore this snapshot again.
        _resetGameData = null;
    }

    /// <summary>
    /// Reopens the interaction that was in progress when the snapshot was taken, chosen by the
    /// integer status. A missing or non-integer status restores nothing further.
    /// </summary>
    void ResetGameStatus(JsonData data)
    {
        if (data["status"].GetJsonType() != JsonType.Int)
        {
            Debug.Log("status wrong");
            return;
        }
        switch ((ResetGame_Status)(int)data["status"])
        {
            case ResetGame_Status.ServerUnknown:
                Debug.Log("服务器未知情况");
                break;
            case ResetGame_Status.ChooseJackCard:
                GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_card;
                StartCoroutine(ShowInnocentCardList());
                break;
            case ResetGame_Status.ChoosePlayerCard:
                UICardListController.Instance.ShowRoleCardList();
                break;
            case ResetGame_Status.ChooseSkillOrMoveWindow:
                // Only five kinds have a skill-or-move choice to reopen. For them the piece is
                // made interactable and clicked as FinishChoose does; other kinds wait for the
                // player.
                ChessUnitKind _tempKind = (ChessUnitKind)(int)data["current_round_card"];
                if (_tempKind == ChessUnitKind.John_Smith || _tempKind == ChessUnitKind.Inspector_Lestrade || _tempKind == ChessUnitKind.Jeremy_Bert || _tempKind == ChessUnitKind.Sir_William_Gull || _tempKind == ChessUnitKind.Sergeant_Goodley)
                {
                    Transform _unit = GameDefaultManager._chessTrans.Find(_tempKind.ToString());
                    ChessUnit _chessUnit = _unit.GetComponent<ChessUnit>();
                    _unit.GetComponent<ChessUnit>()._interactable = true;
                    _chessUnit.ChessClick();
                }
                break;
            case ResetGame_Status.ChooseSkillThing:
                ChessUnitKind _chessKind = (ChessUnitKind)(int)data["current_round_card"];
                // move_status 1 means the piece has already moved, so the remaining action is the
                // skill. Otherwise the skill is being used first. Either way the skill is marked
                // as not yet used.
                int move_status = (int)data["move_status"];
                if (move_status == 1)
                {
                    GameDefaultManager.Instance._usingSkillFirst = false;
                    GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                }
                else
                {
                    GameDefaultManager.Instance._usingSkillFirst = true;
                    GameDefaultManager.Instance.RoleChessAlreadyMoved = false;
                }
                GameDefaultManager.Instance.RoleSkillAlreadyUsed = false;
                switch (_chessKind)
                {
                    case ChessUnitKind.John_Smith:
                        int chessCount = GameDefaultManager._chessTrans.childCount;

                        // The matching pieces are made tappable and start blinking. After a match,
                        // i-- revisits the same index, and chessCount limits the total passes to
                        // the starting child count so the loop ends. For caps, SetAsLastSibling
                        // moves the piece away, so the revisit sees the next child.
                        for (int i = 0; i < GameDefaultManager._chessTrans.childCount; i++)
                        {
                            if (chessCount == 0) { break; }

                            ChessUnit _unitSelected = GameDefaultManager._chessTrans.GetChild(i).GetComponent<ChessUnit>();
                            switch (_unitSelected.chessUnitKind)
                            {
                                case ChessUnitKind.light1:
                                case ChessUnitKind.light2:
                                case ChessUnitKind.light3:
                                case ChessUnitKind.light4:
                                case ChessUnitKind.light5:
                                case ChessUnitKind.light6:
                                    _unitSelected.GetComponent<ChessUnit>()._interactable = true;
                                    _unitSelected.GetComponent<ChessUnit>().ChessIconStartBlink();
                                    i--;
                                    break;
                            }
                            chessCount--;

                        }
                        break;
                    case ChessUnitKind.Inspector_Lestrade:
                        int chessCount1 = GameDefaultManager._chessTrans.childCount;

                        for (int i = 0; i < GameDefaultManager._chessTrans.childCount; i++)
                        {
                            if (chessCount1 == 0) { break; }

                            ChessUnit _unitSelected = GameDefaultManager._chessTrans.GetChild(i).GetComponent<ChessUnit>();
                            switch (_unitSelected.chessUnitKind)
                            {
                                case ChessUnitKind.PoliceBoardA:
                                case ChessUnitKind.PoliceBoardB:
                                    if (_unitSelected.gameObject.activeSelf)
                                    {
                                        _unitSelected.GetComponent<ChessUnit>()._interactable = true;
                                        _unitSelected.GetComponent<ChessUnit>().ChessIconStartBlink();
                                        i--;
                                    }
                                    break;
                            }
                            chessCount1--;

                        }
                        break;
                    case ChessUnitKind.Jeremy_Bert:
                        int chessCount2 = GameDefaultManager._chessTrans.childCount;

                        for (int i = 0; i < GameDefaultManager._chessTrans.childCount; i++)
                        {
                            if (chessCount2 == 0) { break; }
                            ChessUnit _unitSelected = GameDefaultManager._chessTrans.GetChild(i).GetComponent<ChessUnit>();
                            switch (_unitSelected.chessUnitKind)
                            {
                                case ChessUnitKind.cap0:
                                case ChessUnitKind.cap1:
                                    _unitSelected.GetComponent<ChessUnit>()._interactable = true;
                                    _unitSelected.GetComponent<ChessUnit>().ChessIconStartBlink();
                                    _unitSelected.transform.SetAsLastSibling();
                                    i--;
                                    break;
                            }
                            chessCount2--;
                        }
                        break;
                }
                break;
            // Restores a route search: the skill flags follow skill_status, the move is marked as
            // not done, and the current round card's piece is selected. Its route is redrawn with
            // chess kind "person".
            case ResetGame_Status.MoveSearchRoute:
                HideMessageBox();
                RouteForm _routeForm = (RouteForm)(int)data["route_form"];
                ChessUnitKind _kind = (ChessUnitKind)(int)data["current_round_card"];
                int skillStatus = (int)data["skill_status"];
                if (skillStatus == 1)
                {
                    GameDefaultManager.Instance._usingSkillFirst = true;
                    GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
                }
                else
                {
                    GameDefaultManager.Instance._usingSkillFirst = false;
                    GameDefaultManager.Instance.RoleSkillAlreadyUsed = false;
                }
                GameDefaultManager.Instance.RoleChessAlreadyMoved = false;
                Transform _chessTrans = null;
                foreach (Transform _chess in GameDefaultManager._chessTrans)
                {
                    if (_chess.GetComponent<ChessUnit>().chessUnitKind == _kind)
                    {
                        _chessTrans = _chess;
                        break;
                    }
                }
                _chessTrans.Find("select_effect").gameObject.SetActive(true);

                HexAStar.ClearHighlightImage(GameDefaultManager._routeTrans);
                // A Jack-form route is drawn with Jack's form only for the Jack player. The
                // detective gets the default form instead; other forms are drawn as received.
                string _chessKind1 = "person";
                if (_routeForm == RouteForm.jackForm)
                {
                    if (GameDefaultManager.Instance._roleKind == RoleKind.Jack)
                    {
                        _chessTrans.GetComponent<ChessUnit>().SyncRoute(_routeForm, _chessKind1);
                    }
                    else
                    {
                        _chessTrans.GetComponent<ChessUnit>().SyncRoute(RouteForm.defaultForm, _chessKind1);
                    }
                }
                else
                {
                    _chessTrans.GetComponent<ChessUnit>().SyncRoute(_routeForm, _chessKind1);
                }
                break;

            case ResetGame_Status.HolmesChooseInnocent:
                UICardListController.Instance.ShowInnocentCardList();
                GameDefaultManager.Instance.Player_CMD = CMD.holmes_choose_innocent;
                break;

            // The rotate buttons are shown and Watson is moved to a high sibling index, so he
            // draws above earlier chess children. He counts as moved, and
            // MapUnit.JohnEndChangeAngle is subscribed to the angle change.
            case ResetGame_Status.WatsonChooseSkill:
                Transform _watsonBtn = GameDefaultManager._chessTrans.Find("John_H_Watson/RotateAngle");
                _watsonBtn.gameObject.SetActive(true);
                GameDefaultManager._chessTrans.Find("John_H_Watson").SetSiblingIndex(100);
                GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                JohnRotateAngle._johnChangeAngle += new JohnRotateAngle.JohnChangeAngle(MapUnit.JohnEndChangeAngle);
                break;

            case ResetGame_Status.GoodleyChooseRole:
                if (data["movenum"].GetJsonType() == JsonType.Int)
                {
                    int movenum = (int)data["movenum"];
                    if (movenum == 0 || movenum == 1 || movenum == 2)
                    {
                        // movenum 0, 1 or 2 leaves 3 - movenum steps, so movenum 1 gives 2 steps.
                        // Every character except Goodley becomes a tappable, blinking call target.
                        // Any other movenum restores nothing.
                        GameDefaultManager.Instance._totalSteps = 3 - movenum;
                        int chessCount = GameDefaultManager._chessTrans.childCount;

                        for (int i = 0; i < GameDefaultManager._chessTrans.childCount; i++)
                        {
                            if (chessCount == 0) { break; }

                            ChessUnit _unitSelected = GameDefaultManager._chessTrans.GetChild(i).GetComponent<ChessUnit>();
                            switch (_unitSelected.chessUnitKind)
                            {
                                case ChessUnitKind.Sherlock_Holmes:
                                case ChessUnitKind.John_H_Watson:
                                case ChessUnitKind.John_Smith:
                                case ChessUnitKind.Inspector_Lestrade:
                                case ChessUnitKind.Miss_Stealthy:
                                case ChessUnitKind.Sir_William_Gull:
                                case ChessUnitKind.Jeremy_Bert:
                                    _unitSelected.GetComponent<ChessUnit>()._interactable = true;
                                    _unitSelected.GetComponent<ChessUnit>().ChessIconStartBlink();
                                    GameDefaultManager.Instance.GoodlayCallRole = true; i--;
                                    break;
                                default: break;
                            }
                            chessCount--;
                        }
                        GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                    }
                }
                break;
            case ResetGame_Status.WaitForEnd:
                break;
            default:
                break;
        }
    }
}
