/*
 * Shows a kicked-out message in a popup with a single button, created on demand through Instance.
 * Pressing confirm plays a click, closes the window with a scale-out animation, and then raises
 * the static _confirmBtnOnClick event for outside listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class KickoutWindowController : MonoBehaviour
{
    public Button _confirmBtn;
    public Text _labelText;

    public delegate void ConfirmBtnOnClick();
    /// <summary>
    /// The event is static, so subscribers outlive the window and must remove themselves.
    /// </summary>
    public static event ConfirmBtnOnClick _confirmBtnOnClick;
    private static UnityEngine.Events.UnityAction di;
    /// <summary>
    /// Creates the window on first use on the popup window layer and shows that layer at the same
    /// time.
    /// </summary>
    public static KickoutWindowController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject window = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "KickoutWindowPanel", 101);
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        _instance = window.GetComponent<KickoutWindowController>();
                    }

                }
            }
            Debug.Log("_instance----" + _instance);
            return _instance;
        }
    }
    private static KickoutWindowController _instance = null;
    private static readonly object _lockHelper = new object();

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public KickoutWindowController ShowKickoutWindow(string msg)
    {
        Debug.Log("KickoutWindowController");
        _confirmBtn.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            Instance.Destoryself();
            if (_confirmBtnOnClick != null)
            {
                _confirmBtnOnClick();
            }
        });

        _labelText.text = msg;
        // Stops any running tweens and pops the window in from zero scale over 0.3 seconds on
        // unscaled time.
        this.transform.localScale = Vector3.zero;
        this.transform.DOKill();
        this.transform.DOScale(1, 0.3f).SetUpdate(true).SetEase(Ease.OutBack);
        // Returns the window so calls can be chained.
        return this;
    }

    public void Destoryself()
    {
        // After scaling out, destroys the window and hides the popup layer.
        this.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            Destroy(gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        });
    }
}
