/*
 * Pans and pinch-zooms a map with touch, and has matching keyboard controls. Panning moves this
 * object's own transform, while zooming changes map_root's scale, which is kept between 1 and 2.
 * The pan limit is derived from that scale, so the further the map is zoomed, the further it may
 * move. All touch input is ignored while PanelMainUIController's mask panel is active.
 */
using UnityEngine;

public class MapScaleControl : MonoBehaviour
{
    /// <summary>
    /// Finger distance from the previous pinch frame. Each frame's zoom is the change from this
    /// value.
    /// </summary>
    float lastDistance;
    float twoTouchDistance;
    Vector2 firstTouch = Vector3.zero;
    Vector2 secondTouch = Vector3.zero;
    public float speed = 1;
    public RectTransform map_root;
    /// <summary>
    /// Set when the second finger touches down and cleared when it lifts. Scaling runs only while
    /// it is set.
    /// </summary>
    private bool isTwoTouch;
    int[] inputDir;

    void Start()
    {
        Debug.Log("-MapScaleControl-");
        // Multi-touch must be on for the pinch branch to see a second touch.
        Input.multiTouchEnabled = true;
    }

    void Update()
    {
         if (Input.touchCount > 0)
        {
            MapControl();
        }
    }
    /// <summary>
    /// 地图缩放
    /// </summary>
    private void MapControl()
    {
        if(!PanelMainUIController.Instance.PanelMask.activeSelf)
        { 
            if (Input.touchCount == 1)
            {
                Vector2 delta = Input.GetTouch(0).deltaPosition;
                transform.Translate(delta.x * speed, delta.y * speed, 0);

                // Limits panning to ±447·|1−scale.x| horizontally and ±375·|1−scale.y| vertically.
                // At scale 1.5 that is ±223.5 and ±187.5; at scale 1 the map cannot move at all.
                transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, -447 * Mathf.Abs((1 - map_root.localScale.x)),
                                        447 * Mathf.Abs((1 - map_root.localScale.x))), Mathf.Clamp(transform.localPosition.y, -375 * Mathf.Abs((1 - map_root.localScale.y)),
                                        375 * Mathf.Abs((1 - map_root.localScale.y))), transform.localPosition.z);
            }
            else if (Input.touchCount > 1)
            {
                if (Input.GetTouch(1).phase == TouchPhase.Began)
                {
                    isTwoTouch = true;
                    firstTouch = Input.touches[0].position;
                    secondTouch = Input.touches[1].position;
                    lastDistance = Vector2.Distance(firstTouch, secondTouch);
                }
                if (isTwoTouch)
                {
                    firstTouch = Input.touches[0].position;
                    secondTouch = Input.touches[1].position;
                    twoTouchDistance = Vector2.Distance(firstTouch, secondTouch);
                    Vector3 lastScale = new Vector3(map_root.localScale.x, map_root.localScale.y, 1);
                    // A change of 100 px in finger distance is one unit of scale. Spreading from
                    // 200 to 250 px adds 0.5, so 1.2 becomes 1.7, and the clamp below keeps the
                    // result within 1–2.
                    float mult = (twoTouchDistance - lastDistance) / 100;
                    Vector3 scaleAdd = new Vector3(mult, mult, 0);
                    map_root.localScale = lastScale + scaleAdd;

                    map_root.localScale = new Vector3(Mathf.Clamp(map_root.localScale.x, 1, 2),
                        Mathf.Clamp(map_root.localScale.y, 1, 2), 1);
                    // Storing the distance means the next frame adds only the new change, not the
                    // total since the pinch began.
                    lastDistance = twoTouchDistance;
                }

                if (Input.GetTouch(1).phase == TouchPhase.Ended)
                {
                    isTwoTouch = false;
                    firstTouch = Vector3.zero;
                    secondTouch = Vector3.zero;
                }
            }
        }
       
    }

    /// <summary>
    /// Held arrow keys pan by speed each frame, with the same limits as the touch pan. W and S step
    /// the zoom by 0.2 per press, clamped to 1–2.
    /// </summary>
    private void UpdateEditorControl()
    {
        if (Input.GetKey(KeyCode.RightArrow))
        {
            transform.Translate(Vector3.right * speed);
            LimitToRectangle();
        }

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            transform.Translate(Vector3.right * -speed);
            LimitToRectangle();
        }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            transform.Translate(Vector3.up * speed);
            LimitToRectangle();
        }

        if (Input.GetKey(KeyCode.DownArrow))
        {
            transform.Translate(Vector3.up * -speed);
            LimitToRectangle();
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            Vector3 lastScale = new Vector3(map_root.localScale.x, map_root.localScale.y, 1);
            map_root.localScale = lastScale + new Vector3(0.2f, 0.2f, 1);
            map_root.localScale = new Vector3(Mathf.Clamp(map_root.localScale.x, 1, 2),
                Mathf.Clamp(map_root.localScale.y, 1, 2), 1);
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            Vector3 lastScale = new Vector3(map_root.localScale.x, map_root.localScale.y, 1);
            map_root.localScale = lastScale + new Vector3(-0.2f, -0.2f, 1);
            map_root.localScale = new Vector3(Mathf.Clamp(map_root.localScale.x, 1, 2),
                Mathf.Clamp(map_root.localScale.y, 1, 2), 1);
        }
    }

    /// <summary>
    /// 限制地图范围
    /// </summary>
    private void LimitToRectangle()
    {
        transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, -447 * Mathf.Abs((1-map_root.localScale.x)),
                                447 * Mathf.Abs((1 - map_root.localScale.x))), Mathf.Clamp(transform.localPosition.y, -375 * Mathf.Abs((1 - map_root.localScale.y)),
                                375 * Mathf.Abs((1 - map_root.localScale.y))), transform.localPosition.z);
    }
    /// <summary>
    /// 重置
    /// </summary>
    public void ResetMap()
    {
        // Returns map_root to scale 1 at its local origin.
        map_root.localScale = Vector3.one;
        map_root.localPosition = Vector3.zero;
    }
}
