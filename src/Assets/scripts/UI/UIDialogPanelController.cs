/*
 * Keeps a scrolling log of dialog lines on the popup-tip layer, in a panel that slides sideways
 * when its button is clicked. AddItem clones an item prefab under the scroll content, records the
 * clone in _itemList, and 0.1 seconds later calls AutoUpMove to scroll toward the newest entry.
 * _upItem and _downItem mark the first and last tracked entries. When scrolling, entries that pass
 * _upEdge or _downEdge are hidden and pushed onto _upStack or _downStack, and popped back when
 * scrolling the other way. The edges stay 0 until InitScrollViewVerticalRange sets them.
 */
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class UIDialogPanelController : UIControllerBase
{

    //面板实例
    private static UIDialogPanelController _instance = null;
    /// <summary>
    /// Guards the check-then-create in Instance so only one panel is built.
    /// </summary>
    private static readonly object _lockHelper = new object();
    private UIDialogPanelController() { }  //构造函数

    public static UIDialogPanelController Instance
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
                        GameObject UIGo = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupTip, "UIDialogPanel", 100);
                        _instance = UIGo.AddComponent<UIDialogPanelController>();
                    }
                }
            }
            return _instance;
        }
    }


    RectTransform _contentRect;
    RectTransform _viewPortRect;
    RectTransform _scrollViewRect;

    Button _movingPanelBtn;
    /// <summary>
    /// Starts false and is flipped only by ChangePanelIsShowing, which runs when a slide tween
    /// completes.
    /// </summary>
    bool _panelIsShowing;

    /// <summary>
    /// Tracked entries in top-to-bottom order. SetActiveForDown inserts at index 0, and new items
    /// are appended at the end.
    /// </summary>
    List<GameObject> _itemList;
    GameObject _upItem;
    GameObject _downItem;
    /// <summary>
    /// World-space y bounds that the item markers are compared against.
    /// </summary>
    float _upEdge;
    float _downEdge;

    /// <summary>
    /// Entries hidden past the top or bottom edge, kept so they can be shown again in reverse
    /// order.
    /// </summary>
    Stack<GameObject> _upStack;
    Stack<GameObject> _downStack;

    //item数据结构
    public struct _ItemDate
    {
        public string dialog;
    }

    private void Awake()
    {
        Init();
    }

    private void Start()
    {
        // Clicks are ignored while any tween targets this transform, so a slide can't be started
        // halfway through another. The flag is flipped only after the tween ends.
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

    private void Update()
    {
    }

    private void Init()
    {
        // Sets the singleton here because Awake runs during AddComponent, before the Instance
        // getter finishes.
        _instance = transform.GetComponent<UIDialogPanelController>();

        // These paths must match the prefab's hierarchy. A missing child makes GetComponent throw
        // on null.
        _contentRect = transform.Find("Scroll View/Viewport/Content").GetComponent<RectTransform>();
        _viewPortRect = transform.Find("Scroll View/Viewport").GetComponent<RectTransform>();
        _scrollViewRect = transform.Find("Scroll View").GetComponent<RectTransform>();

        _movingPanelBtn = transform.Find("BackgroundImage/MovingPanelBtn").GetComponent<Button>();

        _itemList = new List<GameObject>();

        _upStack = new Stack<GameObject>();
        _downStack = new Stack<GameObject>();
    }

    //为了不遮挡换人按钮，使面板的显示范围只在scrollview范围内
    private void InitScrollViewVerticalRange() {
        // Each edge is the viewport's world y plus or minus one full scroll-view height. For
        // example, a viewport at y 300 with a height of 200 gives edges at 500 and 100.
        _upEdge = _viewPortRect.position.y + _scrollViewRect.rect.height;
        _downEdge = _viewPortRect.position.y - _scrollViewRect.rect.height;

        Debug.Log(_upEdge);
        Debug.Log(_downEdge);
    }

    //在scrollview的content下添加item
    public void AddItem(string content) {
        GameObject go_item = GameResourcesManager.GetUIPrefab("UIScrollItemImage");

        go_item.transform.Find("ContentText").GetComponent<Text>().text = content;

        Instantiate(go_item, _contentRect);

        // Instantiate with a parent appends the clone as the last child, so the last child is the
        // new item.
        _itemList.Add(_contentRect.transform.GetChild(_contentRect.transform.childCount - 1).gameObject);

        // A single item is both the top and the bottom marker.
        if (_itemList.Count == 1)
        {
            _upItem = _itemList[0];
            _downItem = _itemList[0];
        }
        else
        {
            // A later item becomes the bottom marker only if it sits above _downEdge.
            if (_itemList[_itemList.Count - 1].transform.position.y > _downEdge)
            {
                _downItem = _itemList[_itemList.Count - 1];
            }

        }

        // Invoke looks the method up by name, so renaming AutoUpMove silently stops the
        // auto-scroll.
        Invoke("AutoUpMove", 0.1f);
    }



    private void AutoUpMove()
    {
        // Scrolls only when the content is taller than the viewport, and only when the content
        // height minus its anchored y falls between the two thresholds. For example, content 900,
        // viewport 500 and anchored y 0 gives 900, which is in range, so the content tweens its
        // local y to 400 over one second.
        if (_contentRect.rect.height > _viewPortRect.rect.height)
        {

            if (_contentRect.rect.height - _contentRect.anchoredPosition.y > 591.5)
            {
                if (_contentRect.rect.height - _contentRect.anchoredPosition.y < 1183d)
                {
                    _contentRect.transform.DOLocalMoveY(_contentRect.rect.height - _viewPortRect.rect.height, 1f);
                }
            }
        }

    }


    //面板的平滑移动
    private void PanelMoveBack()
    {
        // SetUpdate(true) makes the slide ignore Time.timeScale. This moves 450 units left, while
        // PanelMoveOut moves 450 right.
        transform.DOLocalMoveX(transform.localPosition.x - 450, 0.5f).SetUpdate(true).SetEase(Ease.Linear).OnComplete(ChangePanelIsShowing);

    }

    private void PanelMoveOut()
    {
        transform.DOLocalMoveX(transform.localPosition.x + 450, 0.5f).SetUpdate(true).SetEase(Ease.Linear).OnComplete(ChangePanelIsShowing);
    }


    
    /// <summary>
    /// Updates the button label to match the new state: "&gt;&gt;" when hidden, "&lt;&lt;" when
    /// shown.
    /// </summary>
    private void ChangePanelIsShowing()
    {
        if (_panelIsShowing)
        {
            _panelIsShowing = false;
            _movingPanelBtn.transform.Find("Text").GetComponent<Text>().text = ">>";
        }
        else
        {
            _panelIsShowing = true;
            _movingPanelBtn.transform.Find("Text").GetComponent<Text>().text = "<<";
        }
    }



    /// <summary>
    /// Only the sign of value.y matters. Zero does nothing.
    /// </summary>
    private void ScrollChange(Vector2 value)
    {

        if (value.y > 0)
        {
            SetActiveForUp();

            Debug.Log("ScrollChange : up");
            return;
        }
        if (value.y < 0)
        {
            SetActiveForDown();
            Debug.Log("ScrollChange : down");

            return;
        }

        
    }

    /// <summary>
    /// Hides a top entry once it rises above _upEdge and promotes the next entry. _itemList must
    /// still hold an item after the removal, because index 0 is read.
    /// </summary>
    private void SetActiveForUp()
    {
        if (_upItem.transform.position.y > _upEdge)
        {
            _upStack.Push(_upItem);
            _upItem.SetActive(false);
            _itemList.RemoveAt(0);
            _upItem = _itemList[0];
            Debug.Log("upStack.Push");
        }

        // Brings back the most recently hidden bottom entry while the current bottom is above
        // _downEdge. The current bottom is first appended back to _itemList.
        if (_downItem.transform.position.y > _downEdge && _downStack.Count != 0)
        {
            _itemList.Add(_downItem);
            _downItem = _downStack.Pop();
            _downItem.SetActive(true);
            Debug.Log("downStack.Pop");
        }

    }

    private void SetActiveForDown()
    {
        // Requires _upStack to be non-empty, since Pop on an empty stack throws.
        if (_upItem.transform.position.y < _upEdge)
        {
            _itemList.Insert(0, _upItem);
            _upItem = _upStack.Pop();
            _upItem.SetActive(true);
            Debug.Log("upStack.Pop()");
        }

        // Hides the bottom entry once it drops below _downEdge and makes the new last list entry
        // the bottom marker.
        if (_downItem.transform.position.y < _downEdge)
        {
                _downStack.Push(_downItem);
            _downItem.SetActive(false);

            _itemList.RemoveAt(_itemList.Count - 1);

            _downItem = _itemList[_itemList.Count - 1];
            Debug.Log("downStack.Push");
        }

    }
}
