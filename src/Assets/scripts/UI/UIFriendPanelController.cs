/*
 * Slides a friend panel on the popup-tip layer in and out when its button is clicked. Each slide
 * moves the panel by its own width. Clicks are ignored while a slide is running, and the shown
 * flag and arrow label change only when the slide completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIFriendPanelController : MonoBehaviour {
    
    //面板实例
    private static UIFriendPanelController _instance = null;
    private static readonly object _lockHelper = new object();
    private UIFriendPanelController() { }   //构造函数
    /// <summary>
    /// Built on first access through AddUI. The prefab must already carry this component, since
    /// GetComponent is used.
    /// </summary>
    public static UIFriendPanelController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        //新建UI   置于popupTip根节点下
                        GameObject UIGo = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupTip, "UIFriendPanel", 100);
                        _instance = UIGo.GetComponent<UIFriendPanelController>();
                    }
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Public, so it must be assigned in the Inspector, or Start throws.
    /// </summary>
    public Button _movingPanelBtn;  //呼出面板按钮
    bool _panelIsShowing;           //面板是否在显示（没有完全回到起始位置）

    private void Start()
    {
        _movingPanelBtn.onClick.AddListener(delegate ()
        {
            if (DOTween.IsTweening(transform))
            {
                return;
            }
            if (_panelIsShowing)
            {
                PanelMoveBack();
            }
            else
            {
                PanelMoveOut();
            }
        });
    }

    private void PanelMoveOut()
    {
        // Moves left by the panel's width. For example, at x 0 with a width of 400 it ends at x
        // -400. PanelMoveBack adds the same amount.
        this.transform.DOLocalMoveX(this.transform.localPosition.x - GetComponent<RectTransform>().sizeDelta.x, 0.5f).SetUpdate(true).SetEase(Ease.Linear).OnComplete(ChangePanelIsShowing);
    }

    private void PanelMoveBack()
    {
        this.transform.DOLocalMoveX(this.transform.localPosition.x + GetComponent<RectTransform>().sizeDelta.x, 0.5f).SetUpdate(true).SetEase(Ease.Linear).OnComplete(ChangePanelIsShowing);
    }

    /// <summary>
    /// The label shows "&lt;&lt;" when the panel is hidden and "&gt;&gt;" when shown.
    /// </summary>
    private void ChangePanelIsShowing()
    {
        if(_panelIsShowing)
        {
            _panelIsShowing = false;
            _movingPanelBtn.transform.Find("Text").GetComponent<Text>().text = "<<";
        }else {
            _panelIsShowing = true;
            _movingPanelBtn.transform.Find("Text").GetComponent<Text>().text = ">>";
        }
    }

    private void Update()
    {
    }
}
