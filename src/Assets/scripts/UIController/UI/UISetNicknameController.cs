/*
 * Shows a popup for choosing a nickname, pre-filled with a supplied value. It scales in and
 * reports the result through two static events. Confirm raises _confirmBtnOnClick with the text
 * only when the text is non-empty; otherwise it shows a prompt. Close shrinks and destroys the
 * window and then raises _cancelBtnOnClick. Instance creates the panel on the popup layer and
 * activates that layer. ShowSetNicknameWindow wires the buttons and returns this, so calls can be
 * chained.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UISetNicknameController : MonoBehaviour
{
    private static UISetNicknameController _instance = null;
    private static readonly object _lockHelper = new object();
    public Button _confirmBtn;
    public Button _closeBtn;
    public Text _labelText;
    public InputField _nicknameField;
    /// <summary>
    /// 取消按钮点击事件
    /// </summary>
    public delegate void CancelBtnOnClick();

    /// <summary>
    /// The event is static, so subscribers stay attached across panel instances and are not cleared
    /// when a window is destroyed.
    /// </summary>
    public static event CancelBtnOnClick _cancelBtnOnClick;

    /// <summary>
    /// 确定按钮点击事件
    /// </summary>
    public delegate void ConfirmBtnOnClick(string nickname);

    public static event ConfirmBtnOnClick _confirmBtnOnClick;

    /// <summary>
    /// 获取实例
    /// </summary>
    /// <value>The instance.</value>
    public static UISetNicknameController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        // Creating the panel also activates the popup layer, and Destoryself
                        // deactivates that layer again.
                        GameObject go = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UISetNicknamePanel", 101);
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        _instance = go.GetComponent<UISetNicknameController>();
                    }
                }
            }
            Debug.Log("_instance" + _instance);
            return _instance;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 显示设置昵称窗口
    /// </summary>
    /// <param name="thirdLogin_nickname">Initial nickname.</param>
    public UISetNicknameController ShowSetNicknameWindow(string thirdLogin_nickname)
    {
        Debug.Log("ShowSetNicknameWindow");
        // Listeners are added on every call. Calling this twice on the same instance makes one
        // click run each handler twice.
        _confirmBtn.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);

            string nickName = _nicknameField.text;
            if (nickName != null)
            {
                if (nickName.Length > 0)
                {
                    // Confirm does not close the window itself. It only raises the event when
                    // there is a non-empty name.
                    if (_confirmBtnOnClick != null)
                    {
                        _confirmBtnOnClick(nickName);
                    }
                }
                else
                {
                    PanelMainUIController.Instance.ShowUIMsgBox("请设置正确的昵称", 1);
                }
            }
            else
            {
                PanelMainUIController.Instance.ShowUIMsgBox("请设置正确的昵称", 1);
            }
        });
        _closeBtn.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);

            // Destoryself only starts a 0.3-second shrink tween. The cancel event is therefore
            // raised while the window still exists.
            Destoryself();
            if (_cancelBtnOnClick != null)
            {
                _cancelBtnOnClick();
            }
        });

        _nicknameField.text = thirdLogin_nickname;
        transform.localScale = Vector3.zero;
        // Any running scale tween is killed before the pop-in starts from zero. OutBack overshoots
        // slightly past 1, and SetUpdate(true) keeps the animation running while Time.timeScale is
        // 0.
        transform.DOKill();
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetUpdate(true);
        return this;
    }

    /// <summary>
    /// 销毁自己
    /// </summary>
    public void Destoryself()
    {
        // The GameObject is destroyed and the popup layer hidden only when the InBack shrink
        // completes.
        transform.DOScale(0f, 0.3f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            Destroy(this.gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        });
    }
}
