/*
 * Turns a horizontal ScrollRect into a paged view. A drag snaps to the nearest stored page
 * position, and AddPage and SubPage each step one page. Update eases the scroll position to the
 * target, then raises the static _pagerEndMove event with a one-based page number. While that
 * event has a subscriber, children are reordered after each move so the shown page returns to
 * position 0.5; this uses child index 2 of _content.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PageViewController : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    private ScrollRect rect;
    private float targethorizontal = 0;
    private bool isDrag = false;

    private int currentPageIndex;
    public Transform _content;

    public float smooting = 4f;
    public float sensitivity;
    private float startTime;

    private float startDragHorizontal;

    /// <summary>
    /// Normalized scroll position of each page, from 0 to 1, filled once in Start.
    /// </summary>
    private List<float> posList = new List<float>();

    private bool stopMove = true;
    public delegate void PagerEndMove(int page);

    /// <summary>
    /// Static, so it is shared by every instance of this class.
    /// </summary>
    public static event PagerEndMove _pagerEndMove;

    #region 拖动

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDrag = true;
        startDragHorizontal = rect.horizontalNormalizedPosition;
        Debug.Log("OnBeginDrag : " + startDragHorizontal);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        float posX = rect.horizontalNormalizedPosition;
        // A position outside 0–1 means the view is pulled past an end, so only a message is shown.
        // isDrag stays true, so Update leaves the view alone until the next LerpMove.
        if (posX > 1)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("已经到达最后一页", 1f);
            return;
        }
        else if (posX < 0)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("已经到达第一页", 1f);
            return;
        }
        Debug.Log("OnEndDrag : " + posX);
        // The drag is amplified by sensitivity and then clamped to 0–1. Starting at 0.5 and
        // releasing at 0.6 with sensitivity 3 gives 0.9, which snaps to 1 in a [0, 0.5, 1] list.
        posX += (posX - startDragHorizontal) * sensitivity;
        posX = posX < 1 ? posX : 1;
        posX = posX > 0 ? posX : 0;
        Debug.Log(posX);
        int index = 0;
        float offset = Mathf.Abs(posList[index] - posX);
        for (int i = 1; i < posList.Count; i++)
        {
            float temp = Mathf.Abs(posList[i] - posX);
            // Strict less-than keeps the lower index on a tie.
            if (temp < offset)
            {
                index = i;
                offset = temp;
            }
        }
        SetPageIndex(index);

        Debug.Log("SetPageIndex : " + index);
        LerpMove();
    }

    private void LerpMove()
    {
        targethorizontal = posList[currentPageIndex];
        isDrag = false;
        // Resetting the timer restarts the ease, which Update finishes after 1/smooting seconds.
        startTime = 0;
        stopMove = false;
    }

    private void SetPageIndex(int index)
    {
        if (currentPageIndex != index)
        {
              currentPageIndex = index;
        }
    }
    #endregion

    #region 按钮添加和减少索引
    public void AddPage()
    {
        if (currentPageIndex < rect.content.childCount - 1)
        {
            // The ++ has already changed currentPageIndex, so SetPageIndex changes nothing;
            // LerpMove then targets the new page.
            SetPageIndex(++currentPageIndex);
            LerpMove();
        }
        else
        {
            PanelMainUIController.Instance.ShowUIMsgBox("已经到达最后一页", 1f);
        }
    }
    public void SubPage()
    {
        if (currentPageIndex > 0)
        {
            SetPageIndex(--currentPageIndex);
            LerpMove();
        }
        else
        {
            PanelMainUIController.Instance.ShowUIMsgBox("已经到达第一页", 1f);
        }
    }
    #endregion
    // Use this for initialization
    void Start()
    {
        rect = transform.GetComponent<ScrollRect>();
        // The divisor is the first child's width times one less than the child count. Each middle
        // page sits at this view's width times its index, divided by that divisor. Three 600-wide
        // children in a 600-wide view give 1200 and [0, 0.5, 1].
        float offset = rect.content.GetChild(0).GetComponent<RectTransform>().rect.width * (rect.content.childCount - 1);
        posList.Add(0);
        for (int i = 1; i < rect.content.transform.childCount - 1; i++)
        {
            float temp = GetComponent<RectTransform>().rect.width * i / offset;
            posList.Add(temp);
            Debug.Log(temp);
        }
        posList.Add(1);
        // Overrides any sensitivity set in the Inspector.
        sensitivity = 3;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isDrag && !stopMove)
        {
            startTime += Time.deltaTime;
            // Lerps from the current position each frame. With smooting 4, t reaches 1 after 0.25
            // s, and the position then lands exactly on the target.
            float t = startTime * smooting;
            rect.horizontalNormalizedPosition = Mathf.Lerp(rect.horizontalNormalizedPosition, targethorizontal, t);
            if (t >= 1)
            {
                stopMove = true;
                if(_pagerEndMove != null)
                {
                    _pagerEndMove(currentPageIndex+1);

                    // After landing right of 0.5, the first child moves to the end and the index
                    // drops by one, so the page just shown sits at 0.5. Landing left of 0.5 moves
                    // child 2 to the front instead. For example, children A,B,C showing C become
                    // B,C,A, still showing C.
                    if (targethorizontal > 0.5)
                    {
                        _content.GetChild(0).SetAsLastSibling();
                        targethorizontal = 0.5f;
                        currentPageIndex--;
                        rect.horizontalNormalizedPosition = targethorizontal;
                    }else if(targethorizontal < 0.5)
                    {
                        _content.GetChild(2).SetAsFirstSibling();
                        targethorizontal = 0.5f;
                        currentPageIndex++;
                        rect.horizontalNormalizedPosition = targethorizontal;
                    }

                }
                
            }
        }
    }
}
