/*
 * Shows the app-update prompt from GlobalListener's system config. Instance creates the
 * UpdatePanel popup on first use and turns on the popup layer. ShowUpdatePanel fills in the
 * message. When forceupdate is 1, it hides and unwires both dismiss buttons, so only "update now"
 * is left. Dismissing shrinks the panel, destroys it, hides the popup layer and then raises
 * _cancelBtnOnClick.
 */
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class UpdatePanelController : MonoBehaviour {

    private static UpdatePanelController _instance;

    public delegate void CancelBtnOnClick();
    /// <summary>
    /// The event is static, so its subscribers stay attached across panel instances until they
    /// remove themselves.
    /// </summary>
    public static event CancelBtnOnClick _cancelBtnOnClick;

    public GameObject _closeBtn;
    public GameObject _updateLaterBtn;
    public Button _updateNowBtn;
    public Text _message;
    private static readonly object _lockHelper = new object();
    public static UpdatePanelController Instance
    {
        get
        {
            // Unity's overloaded equality makes a destroyed panel compare as null, so the first
            // read after a close builds a new panel.
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject popupWindow = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UpdatePanel", 10);
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        _instance = popupWindow.GetComponent<UpdatePanelController>();
                    }
                }
            }
            return _instance;
        }
    }
    void Start () {
        _closeBtn.GetComponent<Button>().onClick.AddListener(CloseBtnClick);
        _updateLaterBtn.GetComponent<Button>().onClick.AddListener(CloseBtnClick);
        _updateNowBtn.onClick.AddListener(UpdateNowBtn);
    }

    /// <summary>
    /// 立即更新
    /// </summary>
    void UpdateNowBtn() {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        // If no download URL is configured, a 2.5-second message box is shown instead of opening a
        // browser.
        if(!string.IsNullOrEmpty(GlobalListener.Instance._systemConfig.updateurl))
        {
            Application.OpenURL(GlobalListener.Instance._systemConfig.updateurl);
        }else
        {
            PanelMainUIController.Instance.ShowUIMsgBox("未获取到应用下载地址，请前往应用市场下载", 2.5f);
        }
    }

    /// <summary>
    /// 关闭窗口
    /// </summary>
    void CloseBtnClick() {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        // Listeners run only after the 0.3-second shrink ends. The destroy takes effect at the end
        // of that frame.
        this.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(()=> {
            Destroy(gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
            if (_cancelBtnOnClick != null)
            {
                _cancelBtnOnClick();
            }
        });
    }

    public void ShowUpdatePanel()
    {
        this._message.text = GlobalListener.Instance._systemConfig.updatemessage;
        // Only the value 1 forces the update; any other value keeps both ways of closing the
        // panel.
        if (GlobalListener.Instance._systemConfig.forceupdate == 1)
        {
            this._closeBtn.SetActive(false);
            _closeBtn.GetComponent<Button>().onClick.RemoveAllListeners();
            this._updateLaterBtn.SetActive(false);
            _updateLaterBtn.GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }
	
	void Update () {
		
	}
}
