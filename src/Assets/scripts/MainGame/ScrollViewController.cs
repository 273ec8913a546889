/*
 * Exposes the ScrollRect on the same object and raises a static event when a drag ends. Because
 * the event is static, every instance fires the same subscribers, so a listener cannot tell which
 * list was dragged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 列表的滑动控制（与 ScrollRect 挂在同一物体上）：转发滑动位置变化，拖拽结束时通知（大厅据此刷新或加载更多）
/// </summary>
public class ScrollViewController : MonoBehaviour, IEndDragHandler
{
    public delegate void ScrollViewDragCallBack();
    public static event ScrollViewDragCallBack _scrollViewDragCallBack;

    public ScrollRect scrollRect
    {
        get { return GetComponent<ScrollRect>(); }
    }

    /// <summary>
    /// 滑动时位置变化
    /// </summary>
    public UnityEvent<Vector2> OnValueChanged
    {
        get { return scrollRect.onValueChanged; }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (_scrollViewDragCallBack != null)
        {
            _scrollViewDragCallBack();
        }
    }
}
