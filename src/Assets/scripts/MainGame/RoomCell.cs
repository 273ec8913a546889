/*
 * Displays one room and joins it in two steps. A click stores this cell's name and its parent
 * row's name on WebManager and starts CanJoinRequest. JoinRoomSuccess is called once joining is
 * allowed. It sets GameDefaultManager.roomModel, then creates and joins an XMPPRoom named after
 * the room id. The join callbacks either replace the hall panel or an older room panel with a new
 * UIRoomPanel, or clear the room state and show a failure message. Either callback closes the
 * loading indicator opened on click.
 */
using UnityEngine;
using UnityEngine.UI;
using XMPP;

/// <summary>
/// 房间格子：显示房间信息，点击时向服务器询问能否加入，能加入则进入房间的聊天室并打开房间界面
/// </summary>
public class RoomCell : MonoBehaviour
{
    public Text _roomIdTxt;
    public Text _roomTitleTxt;
    public Text _roomTimeTxt;

    private RoomModel _roomModel;
    public RoomModel RoomModel
    {
        get { return _roomModel; }
        set
        {
            // Setting RoomModel refreshes all three labels at once; a null value throws on the
            // first label. For example, roomtime 30 shows 30 followed by the seconds unit.
            _roomModel = value;
            _roomIdTxt.text = "房间号：" + _roomModel.roomid;
            _roomTitleTxt.text = _roomModel.roomtitle;
            _roomTimeTxt.text = _roomModel.roomtime + "秒";
        }
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(RoomCellClick);
    }

    /// <summary>
    /// 点击房间：记下行和格子的名字（收到答复时按名字找回本格子），询问能否加入
    /// </summary>
    void RoomCellClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        PanelMainUIController.Instance.ShowUILoading();
        WebManager.Instance.cellName = transform.parent.name;
        WebManager.Instance.roomName = name;
        WWWForm wwwForm = new WWWForm();
        // The form carries the room id and the logged-in user's id.
        wwwForm.AddField("roomid", _roomModel.roomid);
        wwwForm.AddField("userid", GlobalListener.Instance.UserModel.userid);
        StartCoroutine(WebManager.Instance.CanJoinRequest(wwwForm));
    }

    /// <summary>
    /// 可以加入：以房间号为名、用户id为昵称加入房间的聊天室
    /// </summary>
    public void JoinRoomSuccess()
    {
        GameDefaultManager.roomModel = _roomModel;
        // A pending robot-room flag is used up here: it is cleared on WebManager and moved to
        // GlobalListener.isInRobotRoom, which the failure callback resets.
        if (WebManager.Instance.isCreateRobotRoom)
        {
            WebManager.Instance.isCreateRobotRoom = false;
            GlobalListener.Instance.isInRobotRoom = true;
        }
        XMPPRoom.Config config = new XMPPRoom.Config(_roomModel.roomid.ToString());
        config.nickname = GlobalListener.Instance.UserModel.userid;
        GameDefaultManager.room = new XMPPRoom(config);
        // All three callbacks are set before join is called, so a reply always finds a handler.
        GameDefaultManager.room.joinCallback = RoomJoinCallback;
        GameDefaultManager.room.joinFailCallback = RoomJoinFailCallback;
        GameDefaultManager.room.receivedMessageCallback = GlobalListener.ReceivedRoomMessageCallback;
        GameDefaultManager.room.join(GlobalListener.Instance.client);
    }

    /// <summary>
    /// 加入成功：关掉大厅（换桌时还有旧的房间界面），打开房间界面
    /// </summary>
    void RoomJoinCallback(XMPPRoom room, XMPPRoom.Affiliation affiliation, XMPPRoom.Role role)
    {
        Debug.Log(room.config.nickname + " 加入房间 " + room.config.roomname + " 成功");
        PanelMainUIController.Instance.CloseUILoading();
        Transform panelBottom = PanelMainUIController.Instance.PanelBottom.transform;
        // Removing an existing UIRoomPanel first keeps only one room panel when changing tables.
        Transform oldRoomPanel = panelBottom.Find("UIRoomPanel");
        if (oldRoomPanel != null)
        {
            Destroy(oldRoomPanel.gameObject);
        }
        Transform hallPanel = panelBottom.Find("HallPanel1");
        if (hallPanel != null)
        {
            Destroy(hallPanel.gameObject);
        }
        PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Bottom, "UIRoomPanel", 3);
    }

    void RoomJoinFailCallback(XMPPRoom room, XMPPRoom.StanzaError error)
    {
        Debug.Log(room.config.nickname + " 加入房间 " + room.config.roomname + " 失败 原因" + error);
        // Undoes what JoinRoomSuccess set, so a retry starts from no room.
        GlobalListener.Instance.isInRobotRoom = false;
        GameDefaultManager.room = null;
        GameDefaultManager.roomModel = null;
        PanelMainUIController.Instance.CloseUILoading();
        PanelMainUIController.Instance.ShowUIMsgBox("加入房间失败，请重试", 1.5f);
    }
}
