/*
 * Holds the game's shared state: one lazily created singleton, plus static scene references and
 * session data such as the map, chess and route transforms, the room and opponent models, and the
 * active XMPP room. Several property setters have side effects. Canoperate shows or hides an
 * operation-lock layer, GoodlayCallRole switches clicks on the cap0/cap1 pieces, and the two
 * per-round flags enable the end-round button once both are true while no mask is showing.
 * Player_CMD retitles card lists, and CurrentRound clears both flags. Setting Instance to null
 * throws away all instance state, but the static fields keep their values until they are cleared
 * one by one.
 */
using System.Collections.Generic;
using UnityEngine;
using XMPP;
using UnityEngine.UI;

public class GameDefaultManager
{

    /// <summary>
    /// Static, so it survives Instance being reset to null; GameMainLogic.QuitGameClearData clears
    /// it explicitly along with room and _otherPlayerModel.
    /// </summary>
    public static RoomModel roomModel;
    [HideInInspector]
    public static UserModel _otherPlayerModel;

    [HideInInspector]
    public bool _IsGameSceneBackToRoom;


    /// <summary>
    /// Backing field for Instance. The Instance getter creates the three lists only when it builds
    /// the object itself; an object assigned here or through the setter keeps whatever lists it
    /// already has.
    /// </summary>
    public static GameDefaultManager _instance;
    #region   基础数据
    /// <summary>
    /// Parent of every MapUnit. CheckChessIsExpose scans its children, and its parent carries the
    /// MapScaleControl that is reset at the end of each round.
    /// </summary>
    public static Transform _mapTrans;
    /// <summary>
    /// Parent of the piece objects. Each child carries a ChessUnit, and GoodlayCallRole matches
    /// children by name against ChessUnitKind values such as "cap0".
    /// </summary>
    public static Transform _chessTrans;
    public static Transform _routeTrans;
    public GameObject _UIGamePanel;
    [HideInInspector]
    public Map _mapScript;
    [HideInInspector]
    public int _John_H_WastonAngle = 30;//描边角度
    #endregion

    #region   服务器发来的数据
    //    0：Sherlock_Holmes:神探夏洛克
    //     1：John_H_Watson:守夜人华生
    //     2：John_Smith:修灯工乔治
    //     3：Inspector_Lestrade:警长雷洛
    //     4：Sergeant_Goodley:警官古德莉
    //     5：Miss_Stealthy:侠盗史黛西
    //     6：Sir_William_Gull:魔术师古德加
    //     7：Jeremy_Bert:井盖工吉米
    private List<ChessUnitKind> _roleChessList;
    /// <summary>
    /// Created empty by the Instance getter, not by a constructor, so a GameDefaultManager built
    /// with new directly has this list and the two lists below set to null.
    /// </summary>
    [HideInInspector]
    public List<ChessUnitKind> _oddRoundCardList;
    [HideInInspector]
    public List<ChessUnitKind> _evenRoundCardList;
    [HideInInspector]
    public ChessUnitKind _jackChessUnitKind = ChessUnitKind.defaultKind;
    [HideInInspector]
    public RoleKind _roleKind;
    [HideInInspector]
    public List<Transform> _John_H_WastonExposeList;//华森暴露列表
    [HideInInspector]
    public bool _gullExchangeRole;//是否有新的角色交换指令需要发送
    #endregion

    #region  玩家操作相关
    [HideInInspector]
    public int _totalSteps = 3;
    /// <summary>
    /// The value 1 means input is allowed and any other value shows the lock layer. The field
    /// initialiser does not run the setter, so the layer is untouched until the first assignment.
    /// </summary>
    private int _canoperate = 1;//能否操作-角色的能否操作数组赋值会在初始化地图时重新赋值
    [HideInInspector]
    public bool _usingSkillFirst = true; //是先移动棋子还是先使用技能
    private bool _goodlayCallRole; //是否切换角色
    private bool _roleChessAlreadyMoved;//角色棋子已经移动
    private bool _roleSkillAlreadyUsed;//角色技能已经使用

    /// <summary>
    /// Starts at -1 and is replaced through the CurrentRound setter, which also clears the
    /// per-round flags.
    /// </summary>
    private int _currentRound = -1;//当前回合
    /// <summary>
    /// GameMainLogic reads only its parity. With the starting value -1, -1 % 2 is -1 in C#, so
    /// neither the odd-day branch nor the even-day branch matches.
    /// </summary>
    private int _currentDay = -1;//实际天数 从第一天开始遍历实际天数决定先手是jack还是侦探

    #endregion


    private CMD _player_CMD;//当前命令

    public static XMPPRoom room = null;

    #region  属性
    /// <summary>
    /// Builds the singleton on first read, including after it has been set to null, so reading
    /// Instance never returns null.
    /// </summary>
    public static GameDefaultManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameDefaultManager();
                _instance._oddRoundCardList = new List<ChessUnitKind>();
                _instance._evenRoundCardList = new List<ChessUnitKind>();

                _instance._John_H_WastonExposeList = new List<Transform>();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    /// <summary>
    /// Created on first access, so callers can add items without a null check.
    /// </summary>
    public List<ChessUnitKind> RoleChessList
    {
        get
        {
            if (_roleChessList == null)
            {
                _roleChessList = new List<ChessUnitKind>();
            }
            return _roleChessList;
        }
    }

    /// <summary>
    /// Setting the value also updates the UI. For example, assigning 0 shows L_Canoperate, and
    /// assigning 1 hides it again.
    /// </summary>
    public int Canoperate
    {
        get
        {
            return _canoperate;
        }

        set
        {
            _canoperate = value;

            if (value == 1)
            {
                PanelMainUIController.Instance.HideLayer(PanelMainUIController.UILayer.L_Canoperate);

            }
            else
            {
                PanelMainUIController.Instance.ShowLayer(PanelMainUIController.UILayer.L_Canoperate);

            }

        }
    }

    /// <summary>
    /// True turns off raycastTarget on the Image of the cap0 and cap1 pieces so they ignore clicks,
    /// and false turns it back on. Other pieces are left alone, and _chessTrans must already be
    /// assigned.
    /// </summary>
    public bool GoodlayCallRole
    {
        get
        {
            return _goodlayCallRole;
        }

        set
        {
            _goodlayCallRole = value;
            if (value == true)
            {
                foreach (Transform Trchildren in _chessTrans)//jack禁用射线检测
                {
                    if (Trchildren.name == ChessUnitKind.cap0.ToString() || Trchildren.name == ChessUnitKind.cap1.ToString())
                    {
                        Trchildren.GetComponent<Image>().raycastTarget = false;
                    }
                }
            }
            else
            {
                foreach (Transform Trchildren in _chessTrans)
                {
                    if (Trchildren.name == ChessUnitKind.cap0.ToString() || Trchildren.name == ChessUnitKind.cap1.ToString())
                    {
                        Trchildren.GetComponent<Image>().raycastTarget = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Whichever of this flag and RoleSkillAlreadyUsed becomes true second enables the end-round
    /// button, provided PanelMask is inactive at that moment. Setting either flag to false never
    /// disables the button.
    /// </summary>
    public bool RoleChessAlreadyMoved
    {
        get
        {
            return _roleChessAlreadyMoved;
        }

        set
        {
            _roleChessAlreadyMoved = value;
            if (value == true)
            {
                Debug.Log("******RoleChessAlreadyMoved = true******");
            }
            // If the mask is active when the second flag is set, the button stays disabled and
            // this setter does not check again later.
            if (RoleSkillAlreadyUsed == true && value == true && PanelMainUIController.Instance.PanelMask.activeSelf == false)
            {
                _mapScript.EndRoundBtnEnable();
            }
        }
    }

    public bool RoleSkillAlreadyUsed
    {
        get
        {
            return _roleSkillAlreadyUsed;
        }

        set
        {
            _roleSkillAlreadyUsed = value;
            if (value == true)
            {
                Debug.Log("******_roleSkillAlreadyUsed = true******");
            }
            if (_roleChessAlreadyMoved == true && value == true && PanelMainUIController.Instance.PanelMask.activeSelf == false)
            {
                _mapScript.EndRoundBtnEnable();
            }
        }
    }

    /// <summary>
    /// Stores the command and then reacts to it. Only the four choose-card commands retitle the
    /// role card list, and holmes_choose_innocent retitles the innocent card list; the other cases
    /// only log or do nothing.
    /// </summary>
    public CMD Player_CMD
    {
        get
        {
            return _player_CMD;
        }

        set
        {
            _player_CMD = value;
            switch (_player_CMD)
            {
                case CMD.system_allocation_role:
                    {
                        break;
                    }
                case CMD.jack_choose_card:
                    {
                        Debug.Log("CMD.jack_choose_card");
                        break;
                    }
                case CMD.showJackCard:
                    {
                        Debug.Log("CMD.showJackCard");
                        break;
                    }
                case CMD.system_allocation_card:
                    {
                        Debug.Log("CMD.system_allocation_card");
                        break;
                    }
                case CMD.detective_choose_firstcard:
                    {
                        Debug.Log("CMD.detective_choose_firstcard");
                        UICardListController.Instance._roleCardListScript.ChangeTitleWithCMD(CMD.detective_choose_firstcard);
                        break;
                    }
                case CMD.detective_choose_secondcard:
                    {
                        UICardListController.Instance._roleCardListScript.ChangeTitleWithCMD(CMD.detective_choose_secondcard);
                        Debug.Log("CMD.detective_choose_secondcard");
                        break;
                    }
                case CMD.jack_choose_firstcard:
                    {
                        UICardListController.Instance._roleCardListScript.ChangeTitleWithCMD(CMD.jack_choose_firstcard);
                        Debug.Log("CMD.jack_choose_firstcard");
                        break;
                    }

                case CMD.jack_choose_secondcard:
                    {

                        UICardListController.Instance._roleCardListScript.ChangeTitleWithCMD(CMD.jack_choose_secondcard);
                        Debug.Log("CMD.jack_choose_secondcard");
                        break;
                    }
                case CMD.holmes_choose_innocent:
                    {
                        Debug.Log("CMD.holmes_choose_innocent");
                        UICardListController.Instance._innocentCardListScript.ChangeTitleWithCMD(CMD.holmes_choose_innocent);
                        break;

                    }

                default:
                    break;
            }
        }
    }



    /// <summary>
    /// Clears both per-round flags on every assignment, even when the value does not change. It
    /// goes through their setters on the singleton Instance, and only flags that are currently true
    /// are reset.
    /// </summary>
    public int CurrentRound
    {
        get
        {
            return _currentRound;
        }

        set
        {
            _currentRound = value;
            //每到一个新回合重置这两个flag为false
            if (GameDefaultManager.Instance.RoleChessAlreadyMoved)
            {
                GameDefaultManager.Instance.RoleChessAlreadyMoved = false;
            }
            if (GameDefaultManager.Instance.RoleSkillAlreadyUsed)
            {
                GameDefaultManager.Instance.RoleSkillAlreadyUsed = false;
            }
                      
        }
    }



    /// <summary>
    /// Plain storage; the turn-order logic in GameMainLogic reads only whether the value is odd or
    /// even.
    /// </summary>
    public int CurrentDay
    {
        get
        {
            return _currentDay;
        }

        set
        {
            _currentDay = value;
        }
    }




    #endregion



}
