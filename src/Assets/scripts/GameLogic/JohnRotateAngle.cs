/*
 * Lets a player choose one of six facing angles for a board piece's arrow and works out which map
 * tiles that facing exposes. A click on an angle button does not turn the arrow itself; it only
 * sends a rotate request to the room server, tagged with the button's sibling index.
 * ReceiveBtnClickMessage and ReceiveResetGameMessage apply an angle locally. Each clears the old
 * tile highlights, rotates the arrow, hides the button group, records the angle in
 * GameDefaultManager, rebuilds the shared exposure list from the map and highlights that list
 * again. Only the click path raises the static _johnChangeAngle event afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;

public class JohnRotateAngle : MonoBehaviour
{
    /// <summary>
    /// Facing in degrees. The exposure scan recognises only 30, 90, 150, 210, 270 and 330, and any
    /// other value adds no tiles.
    /// </summary>
    public int angle;
    /// <summary>
    /// Arrow that is rotated about the Z axis to this angle; its parent is reordered among its
    /// siblings whenever an angle is applied.
    /// </summary>
    public GameObject John_H_WastonArrow;

    public delegate void JohnChangeAngle();
    /// <summary>
    /// Static, so subscribers hear a rotation applied by any instance; it is raised only from
    /// ReceiveBtnClickMessage.
    /// </summary>
    public static event JohnChangeAngle _johnChangeAngle;
    
    // Start is called before the first frame update
    void Start()
    {
        // Needs a Button on the same object; each angle button wires its own click here.
        Button btn = GetComponent<Button>();
        btn.onClick.AddListener(AngleBtnClick);
    }

    public void AngleBtnClick()
    {
        // While the main mask panel is shown the click does nothing, not even the cancel-button
        // update at the end.
        if (PanelMainUIController.Instance.PanelMask.activeSelf==true)
        {
            return;
        }
        //非角色信息界面无点击事件
        //否则发起事件同步
        if (PanelMainUIController.Instance.PanelMask.activeSelf==false && GameDefaultManager.Instance._gullExchangeRole==false && GameDefaultManager.Instance.GoodlayCallRole==false)
        {
            //自己走
            string roomid=GlobalListener.Roomid;
            // No request goes out while the room id still equals "defaultValue".
            if (roomid!="defaultValue")
            {
                //构造Json数据
                JsonData sendData = new JsonData();
                sendData["msg_type"] = (int)GlobalListener.MsgType.gameCtrl;
                sendData["action"] = "john_H_Waston_rotate";
                sendData["room_id"] = roomid;
                sendData["userid"] = GlobalListener.Instance.UserModel.userid;
                // The angle goes out as this button's position among its siblings, so reordering
                // the buttons changes the index each angle sends.
                sendData["john_H_Waston_angle_index"] =this.transform.GetSiblingIndex();
                string jsonStr = JsonMapper.ToJson(sendData);
                Debug.Log("John_H_Waston_rotate jsonStr" + jsonStr);
                GameDefaultManager.room.sendMessage(jsonStr);
            }
        }
        // Runs whenever the mask is hidden, even when the role flags or the room id stopped the
        // send above.
        GameDefaultManager.Instance._mapScript.CancelBtnUnable();
    }
    public void ReceiveBtnClickMessage()
    {
        Debug.Log("ReceiveBtnClickMessage");
        //清除上一次高亮显示的格子数组
        foreach (var item in GameDefaultManager.Instance._John_H_WastonExposeList)
        {
            MapUnit tempMapUnit = item.GetComponent<MapUnit>();
            // Alpha 0 hides the highlight image of each tile that was exposed before.
            item.Find("highlight_img").GetComponent<Image>().color = new Color(255, 182, 182, 0);
            Debug.Log(tempMapUnit.mapUnitXYZ);
        }
        // Emptied before rescanning because GetJohn_H_WastonExposeList only ever appends.
        GameDefaultManager.Instance._John_H_WastonExposeList.Clear();
        John_H_WastonArrow.transform.localRotation= Quaternion.AngleAxis(angle, Vector3.forward);
        transform.parent.gameObject.SetActive(false);
        // Moves the arrow's parent to sibling slot 8, which sets its place in the UI draw order.
        John_H_WastonArrow.transform.parent.SetSiblingIndex(8);
        //更新记录
        GameDefaultManager.Instance._John_H_WastonAngle = angle;

        //高亮显示新的格子数组
        GetJohn_H_WastonExposeList();
        Debug.Log("GameDefaultManager.Instance._John_H_WastonExposeList count = "+GameDefaultManager.Instance._John_H_WastonExposeList.Count);
        foreach (var item in GameDefaultManager.Instance._John_H_WastonExposeList)
        {
            MapUnit tempMapUnit = item.GetComponent<MapUnit>();
            item.Find("highlight_img").GetComponent<Image>().color = new Color(255, 182, 182, 0.5f);
            Debug.Log(tempMapUnit.mapUnitXYZ);
        }
        Debug.Log("_johnChangeAngle");
        // Raised only after the new list is built and highlighted, so handlers see the updated
        // angle and tiles.
        if (_johnChangeAngle!=null)
        {
            _johnChangeAngle();
        }
    }

    /// <summary>
    /// Applies the angle the same way as ReceiveBtnClickMessage but raises no _johnChangeAngle
    /// event.
    /// </summary>
    public void ReceiveResetGameMessage()
    {
        //清除上一次高亮显示的格子数组
        foreach (var item in GameDefaultManager.Instance._John_H_WastonExposeList)
        {
            MapUnit tempMapUnit = item.GetComponent<MapUnit>();
            item.Find("highlight_img").GetComponent<Image>().color = new Color(255, 182, 182, 0);
            Debug.Log(tempMapUnit.mapUnitXYZ);
        }
        GameDefaultManager.Instance._John_H_WastonExposeList.Clear();
        John_H_WastonArrow.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        transform.parent.gameObject.SetActive(false);
        John_H_WastonArrow.transform.parent.SetSiblingIndex(8);
        //更新记录
        GameDefaultManager.Instance._John_H_WastonAngle = angle;

        //高亮显示新的格子数组
        GetJohn_H_WastonExposeList();
        Debug.Log("GameDefaultManager.Instance._John_H_WastonExposeList count = " + GameDefaultManager.Instance._John_H_WastonExposeList.Count);
        foreach (var item in GameDefaultManager.Instance._John_H_WastonExposeList)
        {
            MapUnit tempMapUnit = item.GetComponent<MapUnit>();
            item.Find("highlight_img").GetComponent<Image>().color = new Color(255, 182, 182, 0.5f);
            Debug.Log(tempMapUnit.mapUnitXYZ);
        }
    }

    private void GetJohn_H_WastonExposeList()
    {
        // The piece is the grandparent: this button's parent is the group that gets hidden, and
        // that group's parent carries the ChessUnit.
        ChessUnit tempChess = transform.parent.parent.GetComponent<ChessUnit>();
        // Coordinates are truncated to int, so the comparisons below work on whole-number
        // positions.
        int chessX = (int)(tempChess.chessUnitXYZ.x);
        int chessY = (int)(tempChess.chessUnitXYZ.y);
        int chessZ = (int)(tempChess.chessUnitXYZ.z);

        // Tiles are visited in _mapTrans child order, and that order decides which tiles survive a
        // blocker.
        foreach(Transform t in GameDefaultManager._mapTrans)
        {
            MapUnit m = t.GetComponent<MapUnit>();
            
            int mX = (int)(m.mapUnitXYZ.x);
            int mY = (int)(m.mapUnitXYZ.y);
            int mZ = (int)(m.mapUnitXYZ.z);
            if (angle==330)
            {
                // Direction 330 takes tiles with larger x, smaller y and the same z as the piece.
                if (mX > chessX && mY < chessY && mZ == chessZ)
                {
                    // Police board tiles are skipped but do not block the line.
                    if (m.mapUnitKind == MapUnitKind.PoliceBoardHolder)
                    {
                        continue;
                    }
                    else if (m.mapUnitKind == MapUnitKind.LightHolder || m.mapUnitKind == MapUnitKind.Architecture || m.mapUnitKind == MapUnitKind.EscapeRoute)
                    {
                        // For 330, 30 and 90 a light, building or escape route ends the whole
                        // scan, keeping only the tiles added before it in visiting order.
                        break;
                    }
                    GameDefaultManager.Instance._John_H_WastonExposeList.Add(t);
                }
            }
            else if (angle == 30)
            {
                // Direction 30: larger x, same y, smaller z.
                if (mX > chessX && mY ==chessY && mZ <chessZ)
                {
                    if (m.mapUnitKind == MapUnitKind.PoliceBoardHolder)
                    {
                        continue;
                    }
                    else if (m.mapUnitKind == MapUnitKind.LightHolder || m.mapUnitKind == MapUnitKind.Architecture || m.mapUnitKind == MapUnitKind.EscapeRoute)
                    {
                        break;
                    }
                    GameDefaultManager.Instance._John_H_WastonExposeList.Add(t);
                }

            }
            else if (angle == 90)
            {
                // Direction 90: same x, larger y, smaller z.
                if (mX == chessX && mY > chessY && mZ < chessZ)
                {
                    if (m.mapUnitKind == MapUnitKind.PoliceBoardHolder)
                    {
                        continue;
                    }
                    else if (m.mapUnitKind == MapUnitKind.LightHolder || m.mapUnitKind == MapUnitKind.Architecture || m.mapUnitKind == MapUnitKind.EscapeRoute)
                    {
                        break;
                    }
                    GameDefaultManager.Instance._John_H_WastonExposeList.Add(t);
                }

            }
            else if (angle == 150)
            {
                // Direction 150: smaller x, larger y, same z. Unlike the first three directions, a
                // blocker here wipes the list and the scan goes on. If tile A, blocker B and tile
                // C are visited in that order, the list ends as [C], where 330 would end as [A].
                if (mX < chessX && mY >chessY && mZ == chessZ)
                {
                    if (m.mapUnitKind == MapUnitKind.PoliceBoardHolder)
                    {
                        continue;//跳过
                    }
                    else if (m.mapUnitKind == MapUnitKind.LightHolder || m.mapUnitKind == MapUnitKind.Architecture || m.mapUnitKind == MapUnitKind.EscapeRoute)
                    {
                        //清空
                        GameDefaultManager.Instance._John_H_WastonExposeList.Clear();
                        continue;
                    }
                    GameDefaultManager.Instance._John_H_WastonExposeList.Add(t);
                }

            }
            else if (angle == 210)
            {
                // Direction 210: smaller x, same y, larger z; a blocker clears the list, as for
                // 150.
                if (mX < chessX && mY == chessY && mZ >chessZ)
                {
                    if (m.mapUnitKind == MapUnitKind.PoliceBoardHolder)
                    {
                        continue;//跳过
                    }
                    else if (m.mapUnitKind == MapUnitKind.LightHolder || m.mapUnitKind == MapUnitKind.Architecture || m.mapUnitKind == MapUnitKind.EscapeRoute)
                    {
                        //清空
                        GameDefaultManager.Instance._John_H_WastonExposeList.Clear();
                        continue;
                    }
                    GameDefaultManager.Instance._John_H_WastonExposeList.Add(t);
                }
            }
            else if (angle == 270)
            {
                // Direction 270: same x, smaller y, larger z; a blocker clears the list, as for
                // 150.
                if (mX == chessX && mY < chessY && mZ > chessZ)
                {
                    if (m.mapUnitKind == MapUnitKind.PoliceBoardHolder)
                    {
                        continue;//跳过
                    }
                    else if (m.mapUnitKind == MapUnitKind.LightHolder || m.mapUnitKind == MapUnitKind.Architecture || m.mapUnitKind == MapUnitKind.EscapeRoute)
                    {
                        //清空
                        GameDefaultManager.Instance._John_H_WastonExposeList.Clear();
                        continue;
                    }
                    GameDefaultManager.Instance._John_H_WastonExposeList.Add(t);
                }
            }
        }
    }
    

    //快速排序数组，之后可使用二分法查找数组
    private void QuickSortArray(int[] array, int start, int end)
    {
         
        // Sorts array[start..end] in ascending order, in place, by hole-filling around the pivot
        // array[start]. Example [3,1,2] over 0..2: the pivot is 3, the 2 fills slot 0, m walks to
        // 2 and 3 lands in slot 2, giving [2,1,3]. The left call on 0..1 then gives [1,2,3].
        if (start >= end)//当数组只有1个数，则不用排序
        {
            return;
        }
        int i = array[start];
        int m = start;//设置头指针为m
        int n = end;//设置尾指针n

        while (m < n)
        {
            while (m < n && array[n] >= i)
            {
                n--;//无效数据，向左移动尾指针
            }
            // A value below the pivot found from the right fills the hole at m, which leaves the
            // hole at n.
            array[m] = array[n];

            while (m < n && array[m] <= i)
            {
                m++;
            }
            // A value above the pivot found from the left fills the hole at n. When m meets n, the
            // hole is where the pivot belongs.
            array[n] = array[m];

        }

        array[m] = i;//将基准数填入m等于n的位置

        //基准数左侧排序
        QuickSortArray(array, start, m - 1);
        //基准数右侧排序
        QuickSortArray(array, m + 1, end);
    }
}
