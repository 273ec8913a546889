/*
 * Shows a popup confirm dialog with confirm, cancel and close buttons. Instance creates the dialog
 * in the popup layer on first use and turns that layer on; ShowConfirmWindow then wires the
 * buttons, sets the text and scales the dialog in. Every button plays the click sound, starts
 * Destoryself's scale-out and raises the static confirm or cancel event. The events fire right
 * away, before the dialog has finished closing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class UIConfirmWindowController : UIControllerBase
{
    #region PublicDataStructure  --  公共数据结构
    public delegate void ConfirmBtnOnClick();
    public delegate void CancelBtnOnClick();
    #endregion

    #region PrivateDataStructure  --   私有数据结构

    #endregion

    #region PublicData  --  公共数据
    /// <summary>
    /// Static, so subscriptions outlive any single dialog and run for every dialog that raises
    /// them.
    /// </summary>
    public static event ConfirmBtnOnClick _confirmBtnOnClick;
    public static event CancelBtnOnClick _cancelBtnOnClick;




    /// <summary>
    /// 自身单例
    /// </summary>
    public static UIConfirmWindowController Instance // Es necesario usar propiedades para acceder a variables privadas desde otros scripts
    {
        // Every access, not just the first, writes the instance to the log.
        get
        {
            // Si la instancia (que es la variable _instance) no se encuentra
            if (_instance == null)
            {
                // Evitamos que en cualquier lugar se requiera de este script. 
                lock (_lockHelper)
                {
                    // Volvemos a comprobar si la instancia es diferente de null
                    if (_instance == null)
                    {
                        // Le asignamos dentro al Panel de UI
                        var temp = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UIConfirmWindowPanel", 101);
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        _instance = temp.GetComponent<UIConfirmWindowController>();

                    }
                }
            }
            Debug.Log("_instance" + _instance);
            return _instance;
        }
    }


    #endregion

    #region PrivateData  --  私有数据
    public Button _confirmBtn;
    public Button _cancelBtn;

    public Button _closeBtn;
    public Text _labelText;

    /// <summary>
    /// 单例的实现  
    /// </summary>
    private static UIConfirmWindowController _instance = null;
    private static readonly object _lockHelper = new object();
    #endregion

    #region PublicMethod  --  公共方法

    // Use this for initialization
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Shows the confirm window.
    /// </summary>
    /// <param name="Label">Label.确认窗口上要显示的文字</param>
    /// <param name="panel">Menu.点击跳转后需要关闭的界面</param>
    public UIConfirmWindowController ShowConfirmWindow(string Label, GameObject panel)
    {
        Debug.Log("ShowConfirmWindow");

        // Listeners are added on each call and not removed here, so calling this twice on the same
        // dialog makes each button run its handler twice.
        _confirmBtn.onClick.AddListener(() =>
        {
            ConfirmBtnClick(panel);
        });
        _cancelBtn.onClick.AddListener(() =>
        {
            CancelBtnClick();
        });
        // Close behaves like cancel: the click sound, a scale-out with no panel, then the cancel
        // event.
        _closeBtn.onClick.AddListener(() =>
        {

            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            Destoryself(null);
            if (_cancelBtnOnClick != null)
            {
                _cancelBtnOnClick();// 触发挂起的函数
            }

        });

        // Starting from zero scale and killing earlier tweens on this transform lets the OutBack
        // pop-in start cleanly. SetUpdate(true) makes it run even when Time.timeScale is 0.
        transform.localScale = Vector3.zero;
        _labelText.text = Label;
        //结束之前所有未完成的Tween
        transform.DOKill();

        transform.DOScale(1, .3f).SetEase(Ease.OutBack).SetUpdate(true);
        // Returns this so a caller can chain further calls.
        return this;

    }

    public void CancelBtnClick()
    {

        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        Destoryself(null);
        {
            if (_cancelBtnOnClick != null)
            {
                _cancelBtnOnClick();// 触发挂起的函数
            }
        }
    }

    private void ConfirmBtnClick(GameObject panel)
    {

        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        Destoryself(panel);
        if (_confirmBtnOnClick != null)
        {
            _confirmBtnOnClick(); // 触发挂起的函数
        }
    }
    private void Destoryself(GameObject panel)
    {
        // After the 0.3-second scale-out, DestroyImmediate removes the dialog at once, so the
        // childCount check that follows already excludes it and the popup layer is switched off
        // once it is empty. If a panel is given, that panel scales out for another 0.3 seconds
        // before both are destroyed, about 0.6 seconds in all.
        transform.DOScale(0, .3f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            if (panel == null)
            {
                DestroyImmediate(gameObject);
                if (PanelMainUIController.Instance.PanelPopupWindow.transform.childCount == 0)
                {
                    PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
                }
            }
            else
            {
                panel.transform.DOScale(0, .3f).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() =>
                {
                    DestroyImmediate(gameObject);
                    DestroyImmediate(panel);
                    if (PanelMainUIController.Instance.PanelPopupWindow.transform.childCount == 0)
                    {
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
                    }
                });

            }
        });

    }
    #endregion

    #region PrivateMethod  --  私有方法


    #endregion


}
