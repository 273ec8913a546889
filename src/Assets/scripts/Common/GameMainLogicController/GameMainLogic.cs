/*
 * Drives turn flow and Jack's exposure check on top of GameDefaultManager's shared state. When a
 * round ends, RoundEndGameFlowLogicControl resets the map view and picks the next command from the
 * day's parity and the round number; the Player_CMD setter then retitles the card lists.
 * RoundEndMaskControl reads that command to show or hide the input mask for the local side, so it
 * must run after the command is set. CheckChessIsExpose decides whether a piece is exposed, and
 * ChessExposeStateList and JackExposeFlag build on it. The file also shows the end-game window and
 * handles leaving a finished game or quitting to the login scene.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using XMPP;
using UnityEngine.UI;
using LitJson;


/// <summary>
/// 章程控制：包括章程类型，章程控制，章程判定和章程处理
/// </summary>
public class GameMainLogic
{


    #region   章程控制逻辑


    /// <summary>
    /// 回合结束后流程展开思考逻辑后
    /// </summary>
    public static void RoundEndGameFlowLogicControl()
    {
        //恢复地图初始状态（缩放与位移）
        GameDefaultManager._mapTrans.parent.GetComponent<MapScaleControl>().ResetMap();

        // Rounds 1–4 are handled; any other round value leaves Player_CMD unchanged.
        int round = GameDefaultManager.Instance.CurrentRound;
        int day = GameDefaultManager.Instance.CurrentDay;
        // Odd days run detective, Jack, Jack, detective, and even days reverse that order. For
        // example, day 3 round 2 gives jack_choose_firstcard, and day 2 round 2 gives
        // detective_choose_firstcard. Round 1 only sets the command, while rounds 2–4 also open
        // the role card list.
        if (day % 2 == 1)
        {
            switch (round)
            {
                case 1:
                    GameDefaultManager.Instance.Player_CMD = CMD.detective_choose_firstcard;
                    break;
                case 2:
                    GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_firstcard;
                    UICardListController.Instance.ShowRoleCardList();
                    break;
                case 3:
                    GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_secondcard;
                    UICardListController.Instance.ShowRoleCardList();
                    break;
                case 4:
                    GameDefaultManager.Instance.Player_CMD = CMD.detective_choose_secondcard;
                    UICardListController.Instance.ShowRoleCardList();
                    break;
            }
        }
        else if (day % 2 == 0)
        {
            switch (round)
            {
                case 1:
                    GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_firstcard;
                    break;
                case 2:
                    GameDefaultManager.Instance.Player_CMD = CMD.detective_choose_firstcard;
                    UICardListController.Instance.ShowRoleCardList();
                    break;
                case 3:
                    GameDefaultManager.Instance.Player_CMD = CMD.detective_choose_secondcard;
                    UICardListController.Instance.ShowRoleCardList();
                    break;
                case 4:
                    GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_secondcard;
                    UICardListController.Instance.ShowRoleCardList();
                    break;
            }
        }




    }

    /// <summary>
    /// 回合结束后涉及到的各个遮罩的操作
    /// </summary>
    public static void RoundEndMaskControl()
    {
        // The mask is chosen from the command just set. A detective command masks a Jack player
        // and unmasks a detective, and a Jack command does the reverse. The side that is unmasked
        // also hears the your_round sound, and any other command leaves the mask as it is.
        if (GameDefaultManager.Instance.Player_CMD == CMD.detective_choose_firstcard || GameDefaultManager.Instance.Player_CMD == CMD.detective_choose_secondcard)//当轮结束调查型操作
        {
            if (GameDefaultManager.Instance._roleKind == RoleKind.Jack)
            {
                PanelMainUIController.Instance.ShowLayer(PanelMainUIController.UILayer.L_Mask);
            }
            else
            {
                Debug.Log("detective RoundEndMaskControl");
                SoundManager.instance.PlayExfSound(SoundType.your_round);
                PanelMainUIController.Instance.HideLayer(PanelMainUIController.UILayer.L_Mask);
            }
        }
        else if (GameDefaultManager.Instance.Player_CMD == CMD.jack_choose_firstcard || GameDefaultManager.Instance.Player_CMD == CMD.jack_choose_secondcard)//当轮结束jack型操作
        {
            if (GameDefaultManager.Instance._roleKind == RoleKind.Jack)
            {
                Debug.Log("Jack RoundEndMaskControl");
                SoundManager.instance.PlayExfSound(SoundType.your_round);
                PanelMainUIController.Instance.HideLayer(PanelMainUIController.UILayer.L_Mask);
            }
            else
            {
                PanelMainUIController.Instance.ShowLayer(PanelMainUIController.UILayer.L_Mask);
            }
        }
    }
    #endregion



    #region  章程判定_jack是否暴露

    /// <summary>
    /// 比较暴露的章程棋子与未暴露的章程棋子 true 表示jack暴露状态
    /// </summary>
    public static List<ChessUnitKind> ChessExposeStateList(bool isJackExpose)
    {
        // Sorts every non-Jack role piece into exposed or unexposed and returns the group that
        // should be cleared. With isJackExpose true, the unexposed pieces are returned; with
        // false, the exposed ones are.
        List<ChessUnitKind> exposeChessList = new List<ChessUnitKind>();// 暴露章程棋子
        List<ChessUnitKind> unexposeChessList = new List<ChessUnitKind>();//未暴露章程棋子
        Debug.Log("childCount" + GameDefaultManager._chessTrans.childCount);
        foreach (Transform chessTrans in GameDefaultManager._chessTrans)
        {
            //遍历_chessTrans下所有棋子（jack不算）--获取jack的章程角色切换之前更换在当轮结束的操作之前 
            ChessUnitKind chessKind = chessTrans.GetComponent<ChessUnit>().chessUnitKind;
            // Only the eight role kinds are considered, so lights, caps and any other children of
            // _chessTrans are skipped.
            if (chessKind == ChessUnitKind.Inspector_Lestrade || chessKind == ChessUnitKind.John_Smith
                || chessKind == ChessUnitKind.John_H_Watson || chessKind == ChessUnitKind.Jeremy_Bert
             || chessKind == ChessUnitKind.Sherlock_Holmes || chessKind == ChessUnitKind.Sergeant_Goodley
                || chessKind == ChessUnitKind.Miss_Stealthy || chessKind == ChessUnitKind.Sir_William_Gull)
            {
                Debug.Log("循环_chessTrans，查棋子 " + chessKind + "的状态");
                // Jack's own piece is kept out of both lists.
                if (chessKind == GameDefaultManager.Instance._jackChessUnitKind)//是jack撤出循环
                {
                    Debug.Log("棋子是jack，跳出继续下次循环");
                    continue;
                }
                if (CheckChessIsExpose(chessKind))//棋子暴露
                {
                    Debug.Log(chessKind + "是暴露棋子 ");
                    exposeChessList.Add(chessKind);
                }
                else
                {
                    Debug.Log(chessKind + "是未暴露棋子 ");
                    unexposeChessList.Add(chessKind);
                }
            }
        }
        if (isJackExpose == true)
        {
            Debug.Log("jack暴露状态，需要清除的是未暴露的棋子列表");
            return unexposeChessList;
        }
        else
        {
            Debug.Log("jack未暴露状态，需要清除的是暴露的棋子列表");
            return exposeChessList;
        }
    }



    /// <summary>
    /// 目标章程棋子是否暴露
    /// </summary>
    /// <returns></returns>
    public static bool CheckChessIsExpose(ChessUnitKind chessUnitKind)
    {
        //判断目标章程棋子是否在华生的暴露棋子表中
        foreach (Transform exposeMapUnitTrans in GameDefaultManager.Instance._John_H_WastonExposeList)
        {
            // First pass: a piece standing on any unit in the watchman's expose list counts as
            // exposed straight away. Each entry must carry a MapUnit component.
            MapUnit mapUnit = exposeMapUnitTrans.GetComponent<MapUnit>();
            Debug.Log("exposeMapUnitTrans.name = " + mapUnit.mapUnitKind);
            if (mapUnit._standOnRole != null && mapUnit._standOnRole.GetComponent<ChessUnit>().chessUnitKind == chessUnitKind)
            {
                Debug.Log(chessUnitKind + "在华生的暴露列表");
                return true;
            }
        }
        //遍历_mapTrans下所有地图单元，判断目标章程棋子是否直接暴露
        foreach (Transform mapUnitTrans in GameDefaultManager._mapTrans)
        {
            // Second pass: this finds the unit holding the piece and returns true if any neighbour
            // unit holds one of the eight roles or has one of light1–light6 placed on it. The scan
            // carries on over the remaining units when no neighbour qualifies.
            MapUnit mapUnit = mapUnitTrans.GetComponent<MapUnit>();
            //关键遍历两个信息1.地图单元棋子对象_standOnRole.chessUnitKind 2.neiborChessUnitKind
            if (mapUnit._standOnRole != null && mapUnit._standOnRole.GetComponent<ChessUnit>().chessUnitKind == chessUnitKind)//找到目标章程棋子
            {
                Debug.Log("开始查chessUnitKind为 " + chessUnitKind + " 的邻居");
                foreach (Transform nTransform in mapUnit.neighborsList)//遍历该目标章程棋子的邻居
                {

                    MapUnit neighborMapUnit = nTransform.GetComponent<MapUnit>();
                    // A neighbour pair where both units are wells is ignored entirely, so neither
                    // the role check nor the light check runs for that neighbour.
                    if (mapUnit.mapUnitKind == MapUnitKind.Well && neighborMapUnit.mapUnitKind == MapUnitKind.Well)//Well不能和Well相邻
                    {
                        continue;
                    }
                    if (neighborMapUnit._standOnRole != null)//查棋子是否暴露
                    {
                        ChessUnitKind neiborChessUnitKind = neighborMapUnit._standOnRole.GetComponent<ChessUnit>().chessUnitKind;//章程棋子的邻居地图单元放置的章程棋子
                        Debug.Log("chessUnitKind " + chessUnitKind + " 的人物邻居neiborChessUnitKind是 " + neiborChessUnitKind);
                        if (neiborChessUnitKind == ChessUnitKind.Inspector_Lestrade || neiborChessUnitKind == ChessUnitKind.John_Smith
                            || neiborChessUnitKind == ChessUnitKind.John_H_Watson || neiborChessUnitKind == ChessUnitKind.Jeremy_Bert
                            || neiborChessUnitKind == ChessUnitKind.Sherlock_Holmes || neiborChessUnitKind == ChessUnitKind.Sergeant_Goodley
                            || neiborChessUnitKind == ChessUnitKind.Miss_Stealthy || neiborChessUnitKind == ChessUnitKind.Sir_William_Gull)
                        {
                            return true;
                        }
                    }
                    // The same neighbour is also checked for a light, so a unit with no role on it
                    // can still expose through its light.
                    if (neighborMapUnit._putOnObject != null)//查灯是否暴露
                    {
                        ChessUnitKind neiborChessUnitKind = neighborMapUnit._putOnObject.GetComponent<ChessUnit>().chessUnitKind;//章程棋子的邻居地图单元放置的章程棋子
                        Debug.Log("chessUnitKind " + chessUnitKind + " 的灯邻居neiborChessUnitKind是 " + neiborChessUnitKind);
                        if (neiborChessUnitKind == ChessUnitKind.light1 || neiborChessUnitKind == ChessUnitKind.light2
                            || neiborChessUnitKind == ChessUnitKind.light3 || neiborChessUnitKind == ChessUnitKind.light4
                            || neiborChessUnitKind == ChessUnitKind.light5 || neiborChessUnitKind == ChessUnitKind.light6)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        //邻居都不是章程棋子就错着过去,false也表示jack处于未暴露
        Debug.Log("false---");
        // Also reached when the piece is not standing on any map unit.
        return false;
    }


    /// <summary>
    /// 根据jack暴露状态切换暴露标志图片
    /// </summary>
    public static void ChangeExposeFlag(bool jackExposeFlag)
    {
        // Found by path under the left bar. Sprite 0 is shown when Jack is exposed and sprite 1
        // when he is not.
        Image exposeImg = GameDefaultManager.Instance._mapScript._left_bar.Find("ExposeFlag/ExposeStatus").GetComponent<Image>();
        if (jackExposeFlag)
        {
            exposeImg.sprite = GameDefaultManager.Instance._mapScript._img_exposeStatus0;
        }
        else
        {
            exposeImg.sprite = GameDefaultManager.Instance._mapScript._img_exposeStatus1;
        }

    }

    /// <summary>
    /// Returns the same result as CheckChessIsExpose for Jack's current kind.
    /// </summary>
    public static bool JackExposeFlag()
    {
        //判断jack棋子是否暴露
        if (CheckChessIsExpose(GameDefaultManager.Instance._jackChessUnitKind))
        {
            return true;
        }
        return false;

    }
    #endregion

    #region  结束游戏章程展示控制
    /// <summary>
    /// 展示游戏结束窗口
    /// </summary>
    public static void ShowGameEndWindow(bool win_flag, EndMode endmode)
    {
        // Subscribes ConfirmBtnClick each time the window is shown; the handler removes one
        // subscription when it runs.
        UIEndGamePanel.Instance.ShowEndGamePanel(win_flag, endmode);
        UIEndGamePanel._confirmBtnOnClick += ConfirmBtnClick;
    }

    static UIEndGamePanel.ConfirmBtnOnClick bm;
    static UIConfirmWindowController.ConfirmBtnOnClick bn;

    /// <summary>
    /// 游戏结束窗口展示返回按钮为监听网络模式的时候自动加载到未注销（非映射为登录）--大厅模式
    /// </summary>
    static void ConfirmBtnClick()
    {
        // Unsubscribes first, so the confirm button reaches this handler only once for each time
        // the window is shown.
        UIEndGamePanel._confirmBtnOnClick -= ConfirmBtnClick;
        // With no room, the click does nothing beyond unsubscribing.
        if (GameDefaultManager.room!=null)
        {
            // Setting the singleton to null makes the next line's read of Instance build a fresh
            // manager, so the back-to-room flag lands on the new object. Static fields such as
            // room and roomModel are kept.
            GameDefaultManager.Instance = null;
            GameDefaultManager.Instance._IsGameSceneBackToRoom = true;
            SceneManager.LoadScene("hall_scene");
            Debug.Log("ConfirmBtnClick : load hall");

        }

    }



    #endregion

    /// <summary>
    /// 退出游戏清除数据
    /// </summary>
    public static bool IsQuitBySelf = false;
    /// <summary>
    /// Sets IsQuitBySelf before tearing down, then clears the static session fields and the
    /// singleton, disconnects the client, stops the music, deletes the saved login keys and finally
    /// loads the login scene.
    /// </summary>
    public static void QuitGameClearData()
    {
        IsQuitBySelf = true;
        //断开连接只针对实时1v1和大厅两种模式
        GameDefaultManager.room = null;
        GameDefaultManager.roomModel = null;
        GameDefaultManager._otherPlayerModel = null;
        GameDefaultManager.Instance = null;
        GlobalListener.Instance.isInRobotRoom = false;
        // Disconnects only when a client exists and reports itself connected.
        if (GlobalListener.Instance.client != null && GlobalListener.Instance.client.isconnected)
        {

            GlobalListener.Instance.client.disConnect();
        }

        // The check uses Unity's object truthiness, so a destroyed SoundManager is skipped as well
        // as a null one.
        if (SoundManager.instance)
        {
            SoundManager.instance.StopBackgroundMusic();
        }


        //清除本地临时存储的账号密码
        PlayerPrefs.DeleteKey("logintype");
        // DeleteKey does nothing for keys that are not present, so this runs safely even after a
        // login that stored nothing.
        PlayerPrefs.DeleteKey("login_password");
        PlayerPrefs.DeleteKey("login_user_name");
        SceneManager.LoadScene("login_scene");

    }


    /// <summary>
    /// 重置游戏流程
    /// </summary>
    public static void ResetGameFlowLogicControl(int day, int round)
    {
        // Uses the same day-parity order table as RoundEndGameFlowLogicControl, but takes day and
        // round as arguments and neither resets the map nor opens the role card list.
        if (day % 2 == 1)
        {
            switch (round)
            {
                case 1:
                    GameDefaultManager.Instance.Player_CMD = CMD.detective_choose_firstcard;
                    break;
                case 2:
                    GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_firstcard;
                    break;
                case 3:
                    GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_secondcard;
                    break;
                case 4:
                    GameDefaultManager.Instance.Player_CMD = CMD.detective_choose_secondcard;
                    break;
            }
        }
        else if (day % 2 == 0)
        {
            switch (round)
            {
                case 1:
                    GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_firstcard;
                    break;
                case 2:
                    GameDefaultManager.Instance.Player_CMD = CMD.detective_choose_firstcard;
                    break;
                case 3:
                    GameDefaultManager.Instance.Player_CMD = CMD.detective_choose_secondcard;
                    break;
                case 4:
                    GameDefaultManager.Instance.Player_CMD = CMD.jack_choose_secondcard;
                    break;
            }
        }
    }

    /// <summary>
    /// 通过枚举获得棋子枚举的中文名
    /// </summary>
    /// <param name="chessUnitKind"></param>
    /// <returns></returns>
    public static string ReturnChineseName(ChessUnitKind chessUnitKind)
    {
        // Kinds outside the eight roles fall through the switch and get an empty string.
        string name = string.Empty;
        switch (chessUnitKind)
        {
            case ChessUnitKind.Sherlock_Holmes:
                name = "神探夏洛克";
                break;
            case ChessUnitKind.John_H_Watson:
                name = "守夜人华森";
                break;
            case ChessUnitKind.John_Smith:
                name = "修灯工乔治";
                break;
            case ChessUnitKind.Inspector_Lestrade:
                name = "警长雷洛";
                break;
            case ChessUnitKind.Sergeant_Goodley:
                name = "警官古德列";
                break;
            case ChessUnitKind.Miss_Stealthy:
                name = "侠盗史黛西";
                break;
            case ChessUnitKind.Sir_William_Gull:
                name = "魔术师古尔";
                break;
            case ChessUnitKind.Jeremy_Bert:
                name = "井盖工吉米";
                break;
        }
        return name;
    }
}
