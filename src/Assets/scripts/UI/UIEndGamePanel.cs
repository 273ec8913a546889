/*
 * Shows the end-of-game popup and, after confirmation, refreshes both players' data before
 * closing. ShowEndGamePanel builds the result screen. It layers a win or lose background, a card
 * for Jack's unit kind, an outcome logo and text, then scales the panel in. ConfirmBtnClick shows
 * a loading overlay, clears two static flags and starts two user-info requests.
 * ReseiveUserInfoSuccess sets one flag per matching response and closes the panel only once both
 * flags are set. ReseiveUserInfoFail closes it at once. Both close paths destroy the panel, hide
 * the popup-window layer and then raise _confirmBtnOnClick.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using LitJson;

public class UIEndGamePanel : MonoBehaviour
{
    /// <summary>
    /// Static, so subscribers outlive any one panel instance. It is raised only after the panel has
    /// been destroyed.
    /// </summary>
    public static event ConfirmBtnOnClick _confirmBtnOnClick;
    public delegate void ConfirmBtnOnClick();
    Button _confirmBtn;
    //面板实例
    private static readonly object _lockHelper = new object();
    private static UIEndGamePanel _instance = null;

    /// <summary>
    /// Activates the popup-window layer before adding the panel. Uses GetComponent, so the prefab
    /// must already carry this component.
    /// </summary>
    public static UIEndGamePanel Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        //新建UI   置于popupWindow根节点下
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        GameObject UIGo = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UIEndGamePanel", 2);
                        _instance = UIGo.GetComponent<UIEndGamePanel>();
                    }
                }
            }
            Debug.Log("_instance" + _instance);
            return _instance;
        }
    }


    /// <summary>
    /// A tracks the local user's info and B tracks the other player's. Both are reset on each
    /// confirm click.
    /// </summary>
    private static bool _playerAInfoUpdated;
    private static bool _playerBInfoUpdated;
    /// <summary>
    /// 展示结束时界面   
    /// </summary>
    /// <param name="win_flag">为true时展示胜利界面  为false时展示失败界面</param>
    /// <param name="endmode">结束原因</param>
    public void ShowEndGamePanel(bool win_flag, EndMode endmode)
    {
        Debug.Log("ShowEndGamePanel");
        // Each call adds another listener to the same button.
        _confirmBtn = transform.Find("Confirmbtn").GetComponent<Button>();
        _confirmBtn.onClick.AddListener(ConfirmBtnClick);

        // Starts at zero scale so the DOScale at the end grows the panel in.
        this.transform.localScale = Vector3.zero;
        GameObject bg = null;
        if (win_flag)
        {
            SoundManager.instance.PlayExfSound(SoundType.game_win);
            bg = Instantiate(GameResourcesManager.GetEndGamePrefab("bg_game_win"));
        }
        else
        {
            SoundManager.instance.PlayExfSound(SoundType.game_lose);
            bg = Instantiate(GameResourcesManager.GetEndGamePrefab("bg_game_lose"));
        }
        // worldPositionStays false keeps the prefab's local layout. SetAsFirstSibling draws the
        // background behind the confirm button and other existing children.
        bg.transform.SetParent(transform, false);
        bg.transform.localScale = Vector3.one;
        bg.transform.SetAsFirstSibling();
        //设置杰克的样子
        GameObject chess = null;
        // Any unit kind not listed falls back to the innocent_back card.
        switch (GameDefaultManager.Instance._jackChessUnitKind)
        {
            case ChessUnitKind.John_H_Watson:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("JohnHWaison_card"));
                break;
            case ChessUnitKind.Sherlock_Holmes:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("SherlockHolmes_card"));
                break;
            case ChessUnitKind.Miss_Stealthy:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("MissStealthy_card"));
                break;
            case ChessUnitKind.John_Smith:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("JohnSmith_card"));
                break;
            case ChessUnitKind.Jeremy_Bert:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("JeremyBert_card"));
                break;
            case ChessUnitKind.Sergeant_Goodley:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("SergeantGoodley_card"));
                break;
            case ChessUnitKind.Sir_William_Gull:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("SirWilliamGull_card"));
                break;
            case ChessUnitKind.Inspector_Lestrade:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("InspectorLestrade_card"));
                break;
            default:
                chess = Instantiate(GameResourcesManager.GetEndGamePrefab("innocent_back"));
                break;
        }
        chess.transform.SetParent(bg.transform, false);
        chess.transform.localScale = Vector3.one;

        GameObject logo = null;
        string endText = null;
        // CatchJackWrong and TimeOut share a logo and text. OffLine and unlisted modes leave both
        // logo and endText null, so the EndText object gets null text.
        switch (endmode)
        {
            case EndMode.JackEscape:
                logo = Instantiate(GameResourcesManager.GetEndGamePrefab("img_jack_escape"));
                endText = "杰克成功逃走，杰克胜利！";
                break;
            case EndMode.CatchJackWrong:
            case EndMode.TimeOut:
                logo = Instantiate(GameResourcesManager.GetEndGamePrefab("img_jack_hide"));
                endText = "未能抓到真正的杰克，杰克胜利！";
                break;
            case EndMode.CatchJackCorrect:
                logo = Instantiate(GameResourcesManager.GetEndGamePrefab("img_jack_arrested"));
                endText = "杰克被成功逮捕，警探胜利！";
                break;
            case EndMode.OffLine:

                break;
            case EndMode.GiveUp:
                logo = Instantiate(GameResourcesManager.GetEndGamePrefab("img_jack_hide"));
                // GiveUp uses the same logo either way. Only the text depends on win_flag.
                if (win_flag)
                {
                    endText = "对手认输，游戏胜利！";
                }
                else
                {
                    endText = "游戏失败！";
                }
                break;
            default:
                break;
        }
        if (logo != null)
        {
            logo.transform.SetParent(bg.transform, false);
            logo.transform.localScale = Vector3.one;
        }

        GameObject endTextObj = Instantiate(GameResourcesManager.GetEndGamePrefab("EndText"));
        endTextObj.transform.SetParent(bg.transform, false);
        endTextObj.transform.localScale = Vector3.one;
        endTextObj.GetComponent<Text>().text = endText;


        // Stops any running tween on the panel before scaling it in. OnStart re-enables the
        // popup-window layer in case it was hidden meanwhile.
        transform.DOKill();
        transform.DOScale(1, 0.3f).SetUpdate(true).SetEase(Ease.OutBack).OnStart(
            delegate
            {
                if (!PanelMainUIController.Instance.PanelPopupWindow.activeSelf)
                {
                    PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                }
            }
            );
    }

    //“确认”按钮
    public void ConfirmBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        PanelMainUIController.Instance.ShowUILoading();
        // Flags are cleared before sending, so responses from an earlier click don't count toward
        // this one.
        _playerAInfoUpdated = false;
        _playerBInfoUpdated = false;
        WWWForm otherPlayerInfoForm = new WWWForm();
        otherPlayerInfoForm.AddField("userid", GameDefaultManager._otherPlayerModel.userid);
        otherPlayerInfoForm.AddField("currentuserid", GlobalListener.Instance.UserModel.userid);
        StartCoroutine(WebManager.Instance.GetUserInfoServiceRequest(otherPlayerInfoForm));
        Debug.Log("++++++++"+GameDefaultManager._otherPlayerModel.userid);
        WWWForm selfInfoForm = new WWWForm();
        selfInfoForm.AddField("userid", GlobalListener.Instance.UserModel.userid);
        StartCoroutine(WebManager.Instance.GetUserInfoServiceRequest(selfInfoForm));
    }

    internal static void ReseiveUserInfoSuccess(JsonData jsonData)
    {

        // Reads the "data" object as a UserModel. The userid decides which stored model it
        // replaces and which flag it sets.
        UserModel model = JsonMapper.ToObject<UserModel>(jsonData["data"].ToJson());
        if (model.userid == GlobalListener.Instance.UserModel.userid)
        {
            GlobalListener.Instance.UserModel = model;
            _playerAInfoUpdated = true;
        }
        else
        {
            GameDefaultManager._otherPlayerModel = model;
            _playerBInfoUpdated = true;
        }

        // Closes only after both sides have reported. Two responses for the same player keep
        // waiting.
        if (_playerAInfoUpdated && _playerBInfoUpdated)
        {
            _playerAInfoUpdated = false;
            _playerBInfoUpdated = false;
            PanelMainUIController.Instance.CloseUILoading();
            // Scales out, then destroys the panel, hides the layer and notifies subscribers, in
            // that order.
            Instance.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(
                () =>
                {
                    Destroy(Instance.gameObject);
                    PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
                    if (_confirmBtnOnClick != null)
                    {
                        _confirmBtnOnClick();
                    }
                }
            );
        }
    }

    /// <summary>
    /// Closes right away without waiting for the other response. The flags are left as they are and
    /// are cleared on the next confirm click.
    /// </summary>
    internal static void ReseiveUserInfoFail(JsonData jsonData)
    {
        PanelMainUIController.Instance.CloseUILoading();
        Instance.transform.DOKill();
        Instance.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(
            () =>
            {
                Destroy(Instance.gameObject);
                PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
                if (_confirmBtnOnClick != null)
                {
                    _confirmBtnOnClick();
                }
            }
        );
    }






    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
