/*
 * Opens a popup that asks whether the selected character uses its skill first or moves first, and
 * records the choice in GameDefaultManager. Instance builds the popup through
 * PanelMainUIController.AddUI on first use. The handlers read _chessUnit and _sender, so both must
 * be set before a button is pressed. Moving first starts the unit's route search. Using the skill
 * first marks and blinks the pieces the skill can target, and sets extra flags for Goodley and
 * Gull. Both paths destroy the popup and hide the popup-window layer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 技能可先用的角色被选中后的弹窗：玩家选“先使用技能”或“先移动”
/// 预制体 Prefabs/UIPrefab/MessageBox（弹出层，名字 "MessageBox"，Map.HideMessageBox 按此名销毁），
/// 子物体 "SkillFirstBtn"（先使用技能）和 "MoveFirstBtn"（先移动）各带一个 Button
/// </summary>
public class MessageBox : MonoBehaviour
{
    public ChessUnit _chessUnit;//选中的角色棋子
    public GameObject _sender;//选中的角色棋子物体
    public HexAStar _hexAStar;//角色棋子的寻路
    private Button _skillFirstBtn;
    private Button _moveFirstBtn;

    /// <summary>
    /// Unity's overloaded null check treats a destroyed popup as null, so after CloseMessageBox the
    /// next Instance access builds a new one.
    /// </summary>
    private static MessageBox _instance = null;
    private static readonly object _lockHelper = new object();
    public static MessageBox Instance
    {
        get
        {
            if (_instance == null)
            {
                // The second null test stops two callers that both passed the first test from
                // creating two popups.
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject box = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "MessageBox", 10);
                        _instance = box.GetComponent<MessageBox>();
                    }
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        // Looks up both buttons by child name; a prefab without them throws here.
        _skillFirstBtn = transform.Find("SkillFirstBtn").GetComponent<Button>();
        _skillFirstBtn.onClick.AddListener(SkillFirstBtnClick);
        _moveFirstBtn = transform.Find("MoveFirstBtn").GetComponent<Button>();
        _moveFirstBtn.onClick.AddListener(MoveFirstBtnClick);
    }

    /// <summary>
    /// 先移动：向服务端请求寻路，移动完后再用技能
    /// </summary>
    public void MoveFirstBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        GameDefaultManager.Instance._usingSkillFirst = false;
        // The choice flag is set before the route request is sent.
        _chessUnit.SendSearchRouteMessage();
        CloseMessageBox();
    }

    /// <summary>
    /// 先使用技能：技能的对象可以点击并闪烁
    /// 乔治-灯，雷洛-警察公告板，吉米-井盖，古德列-其余人物（喊人），古尔-其余人物（交换位置）
    /// </summary>
    public void SkillFirstBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        GameDefaultManager.Instance._usingSkillFirst = true;
        //ChessIconStartBlink 会改变棋子的序号，先找全再闪烁
        List<ChessUnit> targets = new List<ChessUnit>();
        foreach (Transform chess in GameDefaultManager._chessTrans)
        {
            ChessUnit chessUnit = chess.GetComponent<ChessUnit>();
            if (IsSkillTarget(chessUnit))
            {
                targets.Add(chessUnit);
            }
        }
        foreach (ChessUnit target in targets)
        {
            target._interactable = true;
            target.ChessIconStartBlink();
        }
        // Goodley gets _totalSteps 3 and the call-role flag, and Gull gets the exchange flag.
        // Other characters need no extra state.
        if (_chessUnit.chessUnitKind == ChessUnitKind.Sergeant_Goodley)
        {
            GameDefaultManager.Instance._totalSteps = 3;
            GameDefaultManager.Instance.GoodlayCallRole = true;
        }
        else if (_chessUnit.chessUnitKind == ChessUnitKind.Sir_William_Gull)
        {
            GameDefaultManager.Instance._gullExchangeRole = true;
        }
        CloseMessageBox();
    }

    bool IsSkillTarget(ChessUnit chessUnit)
    {
        ChessUnitKind kind = chessUnit.chessUnitKind;
        // Chooses targets by the selected character. John_Smith targets light1 to light6 (values 8
        // to 13), Lestrade only the active police boards, and Jeremy_Bert the two caps. Goodley
        // and Gull target any character (values 0 to 7) except the selected piece. Any other
        // character has no targets.
        switch (_chessUnit.chessUnitKind)
        {
            case ChessUnitKind.John_Smith:
                return kind >= ChessUnitKind.light1 && kind <= ChessUnitKind.light6;
            case ChessUnitKind.Inspector_Lestrade:
                return (kind == ChessUnitKind.PoliceBoardA || kind == ChessUnitKind.PoliceBoardB) && chessUnit.gameObject.activeSelf;
            case ChessUnitKind.Jeremy_Bert:
                return kind == ChessUnitKind.cap0 || kind == ChessUnitKind.cap1;
            case ChessUnitKind.Sergeant_Goodley:
            case ChessUnitKind.Sir_William_Gull:
                return chessUnit.gameObject != _sender && kind <= ChessUnitKind.Jeremy_Bert;//0-7 是人物
        }
        return false;
    }

    /// <summary>
    /// 关闭弹窗，同 Map.HideMessageBox
    /// </summary>
    void CloseMessageBox()
    {
        Destroy(gameObject);
        PanelMainUIController.Instance.HideLayer(PanelMainUIController.UILayer.L_PopupWindow);
    }
}
