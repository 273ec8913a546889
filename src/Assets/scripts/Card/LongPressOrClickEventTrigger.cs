/*
 * Turns pointer events on a UI object into either a click or a long press. OnPointerDown records
 * the start time, and Update fires onLongPress once when the press lasts longer than
 * durationThreshold. OnPointerUp or OnPointerExit ends the press. _isPointerDown stops the up and
 * exit handlers from both acting on the same press.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// 区分点击和长按的触发器
/// 按下超过 durationThreshold 秒触发一次 onLongPress，松开（或移出）时触发 onLongPressEnd；
/// 不到 durationThreshold 秒就松开触发 onClick
/// </summary>
public class LongPressOrClickEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [Tooltip("长按需要的秒数")]
    public float durationThreshold = 1.0f;

    public UnityEvent onClick = new UnityEvent();
    public UnityEvent onLongPress = new UnityEvent();
    public UnityEvent onLongPressEnd = new UnityEvent();

    private bool _isPointerDown = false;
    private bool _longPressTriggered = false;
    private float _timePressStarted;

    void Update()
    {
        if (_isPointerDown && !_longPressTriggered)
        {
            // The test is strictly greater than, so with the default of 1.0 a press released at
            // exactly 1 second still counts as a click.
            if (Time.time - _timePressStarted > durationThreshold)
            {
                _longPressTriggered = true;
                onLongPress.Invoke();
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _timePressStarted = Time.time;
        _isPointerDown = true;
        _longPressTriggered = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // If an exit has already ended the press, the later pointer-up does nothing, so no click
        // follows.
        if (!_isPointerDown)
        {
            return;
        }
        _isPointerDown = false;
        if (_longPressTriggered)
        {
            onLongPressEnd.Invoke();
        }
        else
        {
            onClick.Invoke();
        }
    }

    /// <summary>
    /// 按住时移出：不算点击，已长按的结束长按
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!_isPointerDown)
        {
            return;
        }
        _isPointerDown = false;
        if (_longPressTriggered)
        {
            onLongPressEnd.Invoke();
        }
    }
}
