/*
 * Runs the in-game options popup with its close, return, options and give-up buttons. Give up
 * hides this panel, opens a confirmation window and hooks that window's static confirm and cancel
 * events. Either choice unhooks both events. Confirm sends a give-up message to the current room
 * through the game's room connection, and cancel destroys this panel.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using LitJson;

public class GameOptionsPanelController : MonoBehaviour
{
    private static GameOptionsPanelController _instance;


    public Button _closeBtn;
    public Button _giveUpBtn;
    public Button _optionsBtn;
    public Button _returnBtn;
    /// <summary>
    /// Creates the panel on first use on the popup window layer. Unlike the other panels, it does
    /// not activate that layer itself.
    /// </summary>
    public static GameOptionsPanelController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject uIObj = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "GameOptionsPanel", 100);
                        _instance = uIObj.GetComponent<GameOptionsPanelController>();
                    }
                }
            }
            return _instance;
        }
    }
    private static readonly object _lockHelper = new object();

    private void Start()
    {
        _closeBtn.onClick.AddListener(CloseBtnClick);
        _giveUpBtn.onClick.AddListener(GiveUpBtnClick);
        _optionsBtn.onClick.AddListener(OptionsBtnClick);
        _returnBtn.onClick.AddListener(CloseBtnClick);
        // Give up is enabled only when the player has a role; otherwise the button keeps its
        // prefab state.
        if (GameDefaultManager.Instance._roleKind != RoleKind.Undefine)
        {
            _giveUpBtn.interactable = true;
        }
    }

    private void OptionsBtnClick()
    {
        // Destroy takes effect at the end of the frame, so the remaining lines still run on this
        // object.
        Destroy(gameObject);
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        GameObject _optionPanel = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupTip, "UIOptionsPanel", 10);
        // Hides the last child of the newly opened options panel.
        _optionPanel.transform.GetChild(_optionPanel.transform.childCount - 1).gameObject.SetActive(false);
    }

    private void GiveUpBtnClick()
    {
        gameObject.SetActive(false);
        // The panel is hidden rather than destroyed, and it is passed to the confirm window.
        PanelMainUIController.Instance.ShowUIConfirmWindow("确定要认输么？", gameObject);
        UIConfirmWindowController._confirmBtnOnClick += ConfirmGiveUp;
        UIConfirmWindowController._cancelBtnOnClick += CancelGiveUp;
    }
    private void CloseBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        this.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            Destroy(gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        });
    }

    private void ConfirmGiveUp()
    {
        UIConfirmWindowController._confirmBtnOnClick -= ConfirmGiveUp;
        UIConfirmWindowController._cancelBtnOnClick -= CancelGiveUp;
        SendGiveUpMessage();
    }
    private void CancelGiveUp()
    {
        UIConfirmWindowController._confirmBtnOnClick -= ConfirmGiveUp;
        UIConfirmWindowController._cancelBtnOnClick -= CancelGiveUp;
        Destroy(gameObject);
    }

    private void SendGiveUpMessage()
    {
        string roomID = GlobalListener.Roomid;
        // The value "defaultValue" means there is no room, so nothing is sent.
        if (roomID != "defaultValue")
        {
            // Builds the JSON with the gameCtrl message type, the room, the user and the
            // player_give_up action.
            string jsonstr = JsonMapper.ToJson(new JsonData()
            {
                ["msg_type"] = (int)GlobalListener.MsgType.gameCtrl,
                    ["room_id"] = roomID,
                    ["userid"] = GlobalListener.Instance.UserModel.userid,
                    ["action"] = "player_give_up"
            });
            Debug.Log(jsonstr);
            GameDefaultManager.room.sendMessage(jsonstr);
        }
    }

    private void Update()
    {

    }

    void OnDestroy()
    {

    }
}
