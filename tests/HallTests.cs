using System.Collections.Generic;
using System.Net.Http;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Home, quick start, robot room, game hall, create and join a room, the room panel.</summary>
public class HallTests
{
    /// <summary>
    /// The properties below search the live hierarchy on each read; RoomPanel and Hall are null
    /// while their panel is closed, and Txt, Obj and Click throw if the room panel is gone.
    /// </summary>
    static string MyId => GlobalListener.Instance.UserModel.userid;
    static Transform Bottom => PanelMainUIController.Instance.PanelBottom.transform;
    static UIHomePanelController Home => Bottom.Find("UIHomePanel").GetComponent<UIHomePanelController>();
    static Transform RoomPanel => Bottom.Find("UIRoomPanel");
    static Transform Hall => Bottom.Find("HallPanel1");
    static Text Txt(string path) => RoomPanel.Find(path).GetComponent<Text>();
    static GameObject Obj(string path) => RoomPanel.Find(path).gameObject;
    static void Click(string path) => RoomPanel.Find(path).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// True while a LoadingPanel exists under the popup tip layer, the spinner shown during web
    /// requests.
    /// </summary>
    static bool Loading => PanelMainUIController.Instance.PanelPopupTip.transform.Find("LoadingPanel") != null;

    /// <summary>
    /// Clears the previous test's world, registers the hall panels before login loads hall_scene,
    /// and logs in the default user; the returned server is used to add more users.
    /// </summary>
    static GameWebServer LoggedIn()
    {
        World.Reset();
        HallPanels.Register();
        return World.LoggedIn();
    }

    /// <summary>Another client's request to the web server.</summary>
    static JsonData Post(string path, params string[] fields)
    {
        // Fields come as alternating name and value, e.g. ("userid", "u1", "roomtitle", "T1")
        // gives {userid: u1, roomtitle: T1}; an odd count throws on fields[i + 1], and a repeated
        // name keeps its last value.
        var form = new Dictionary<string, string>();
        for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
        using var http = new HttpClient();
        // Blocks the test thread on the answer without running engine frames, then parses the body
        // as JSON, so a non-JSON answer throws here.
        return JsonMapper.ToObject(http.PostAsync(WebManager.ServerUrl + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
    }

    /// <summary>The user quick-joins from another client and waits alone at a new table; returns its room id.</summary>
    static string WaitingRoom(string userId) => Post("room/quickjoin", "userid", userId)["data"]["roomid"].ToString();

    /// <summary>
    /// Two frames after the spinner closes let the panel fill in its texts before the room id label
    /// is compared.
    /// </summary>
    static void WaitForRoom(string roomid)
    {
        World.Until(() => RoomPanel != null && !Loading, "the room panel");
        EngineHost.Frames(2);
        Assert.Equal("房间号：" + roomid, Txt("UpBorderImage/RoomInfo/RoomId").text);
    }

    /// <summary>Alice quick-starts into Bob's waiting room; Bob and the game's server join its XMPP room.</summary>
    static (Peer server, string room, string bobId) InRoom()
    {
        // Bob quick-joins first so he sits alone at a table; Alice's quick start then has to land
        // in that room, which WaitForRoom checks.
        var web = LoggedIn();
        string bobId = web.AddUser("bob", "pw", "Bob"), room = WaitingRoom(bobId);
        Home._quickStartBtn.onClick.Invoke();
        WaitForRoom(room);
        // Bob joins the XMPP room under the "Jack_" + userid username that the game gives its own
        // client, as the login test checks; only the server peer is returned, for sending and
        // hearing room messages.
        new Peer("Jack_" + bobId).Join(room, bobId);
        return (new Peer("server").Join(room, "server"), room, bobId);
    }

    /// <summary>
    /// A user model in the shape carried inside readystatus messages, with an empty avatar url.
    /// </summary>
    static JsonData User(string id, string nickname, int level) =>
        new JsonData { ["userid"] = id, ["nickname"] = nickname, ["level"] = level, ["avatarurl"] = "" };

    static JsonData Me => User(MyId, "Alice", 1);

    static JsonData Message(string action) => new JsonData { ["msg_type"] = 1, ["action"] = action };

    /// <summary>
    /// user1 and user2 are the seat states; in these tests 0 is an empty seat, 1 seated and 2
    /// ready. A missing model is sent as an empty string, and userid1 is the seat-one user's id or
    /// empty.
    /// </summary>
    static JsonData Status(int user1, int user2, JsonData model1, JsonData model2)
    {
        var m = Message("readystatus");
        m["user1"] = user1; m["user2"] = user2;
        m["userid1"] = model1 == null ? "" : (string)model1["userid"];
        m["usermodel1"] = model1 ?? ""; m["usermodel2"] = model2 ?? "";
        return m;
    }

    /// <summary>
    /// One event with vertical delta dy goes through the ScrollRect's begin, drag and end, then
    /// through ScrollViewController.OnEndDrag, which the list test uses to load the next page
    /// (positive dy) or reload the first (negative dy).
    /// </summary>
    static void Drag(float dy)
    {
        var table = Hall.Find("TableView").gameObject;
        var e = new PointerEventData(null) { delta = new Vector2(0, dy) };
        var scroll = table.GetComponent<ScrollRect>();
        scroll.OnBeginDrag(e);
        scroll.OnDrag(e);
        scroll.OnEndDrag(e);
        table.GetComponent<ScrollViewController>().OnEndDrag(e);
    }

    /// <summary>
    /// Only active rows count; they are returned in sibling order, which is their order on screen.
    /// </summary>
    static List<Transform> Rows()
    {
        var rows = new List<Transform>();
        foreach (Transform row in Hall.Find("TableView/TableViewContent"))
            if (row.gameObject.activeSelf) rows.Add(row);
        rows.Sort((a, b) => a.GetSiblingIndex().CompareTo(b.GetSiblingIndex()));
        return rows;
    }

    /// <summary>
    /// Each row has three cell children named "0", "1" and "2", so the result is 0 to 3.
    /// </summary>
    static int Cells(Transform row) => (row.Find("0").gameObject.activeSelf ? 1 : 0) + (row.Find("1").gameObject.activeSelf ? 1 : 0) + (row.Find("2").gameObject.activeSelf ? 1 : 0);

    /// <summary>
    /// Waits for the hall list request to finish, then two frames so the rows are laid out.
    /// </summary>
    static void OpenHall()
    {
        Home._gameHallBtn.onClick.Invoke();
        EngineHost.Frames(2);
        World.Until(() => !Loading, "the hall list");
        EngineHost.Frames(2);
    }

    [Fact]
    public void HomeShowsTheUserAndQuickStartJoinsTheWaitingRoom()
    {
        var (server, room, bobId) = InRoom();

        // The home panel stays under the bottom layer while the room panel is open, so its texts
        // can still be read.
        Assert.Equal("Alice", Home._userNameTxt.text);
        Assert.Equal("LV.1", Home._userLevelTxt.text);
        // The player's own seat is the lower one, PlayerBInfo.
        Assert.Equal("Alice", Txt("DownBorderImage/PlayerBInfo/UserNameTxt").text);
        // The game joins the XMPP room with the user id as nickname, which the server peer sees as
        // a member.
        Assert.Contains(server.Room.getMembers(), m => m.nickname == MyId);
        Assert.True(Obj("CenterObj/ChangeRoomBtn").activeSelf);
    }

    [Fact]
    public void RobotRoomOpensWithoutInviteAndChangeTable()
    {
        // Robot room: no change-table or invite button, but the start button stays.
        LoggedIn();
        Home._vSRobotBtn.onClick.Invoke();
        World.Until(() => RoomPanel != null && !Loading, "the robot room");
        EngineHost.Frames(2);

        Assert.Equal("房间名称：机器房", Txt("UpBorderImage/RoomInfo/RoomTitle").text);
        Assert.False(Obj("CenterObj/ChangeRoomBtn").activeSelf);
        Assert.False(Obj("CenterObj/InviteBtn").activeSelf);
        Assert.True(Obj("CenterObj/StartGameBtn").activeSelf);
    }

    [Fact]
    public void AFailedRobotRoomLeavesTheNextQuickStartOrdinary()
    {
        LoggedIn();
        string url = WebManager.ServerUrl;
        // Port 1 refuses the connection, so the robot room request fails.
        WebManager.ServerUrl = "http://127.0.0.1:1/"; // nothing listens there
        Home._vSRobotBtn.onClick.Invoke();
        // One frame lets the request start and the spinner appear before waiting for it to close.
        EngineHost.Frame();
        World.Until(() => !Loading, "the failed request");
        Assert.Null(RoomPanel);

        WebManager.ServerUrl = url;
        Home._quickStartBtn.onClick.Invoke();
        World.Until(() => RoomPanel != null && !Loading, "the room");
        EngineHost.Frames(2);
        // After the failed robot request, the ordinary room shows both buttons and the robot-room
        // flag stays false.
        Assert.True(Obj("CenterObj/ChangeRoomBtn").activeSelf);
        Assert.True(Obj("CenterObj/InviteBtn").activeSelf);
        Assert.False(GlobalListener.Instance.isInRobotRoom);
    }

    [Fact]
    public void HallListsRoomsInRowsOfThreePageByPage()
    {
        var web = LoggedIn();
        var users = new List<string>();
        // 14 rooms are one full first page of 12 (4 rows of 3) plus 2 on page two.
        for (int i = 0; i < 14; i++)
        {
            users.Add(web.AddUser("u" + i, "pw", "U" + i));
            Post("room/create", "userid", users[i], "roomtitle", "T" + i, "roomtime", "45", "isbot", "0");
        }
        OpenHall();

        var rows = Rows();
        Assert.Equal(4, rows.Count);
        Assert.All(rows, r => Assert.Equal(3, Cells(r)));
        // Rooms are listed in creation order: row 1, cell 1 is the fifth room, index 4, hence
        // "T4"; its time of 45 is shown with a unit suffix.
        Assert.Equal("T4", rows[1].Find("1/RoomTitleTxt").GetComponent<Text>().text);
        Assert.Equal("45秒", rows[1].Find("1/RoomTimeTxt").GetComponent<Text>().text);

        Drag(1000);
        World.Until(() => Rows().Count == 5, "page 2");
        // Page two adds a fifth row holding rooms 12 and 13, so cell 1 is "T13" and cell 2 is
        // hidden.
        Assert.Equal(2, Cells(Rows()[4]));
        Assert.Equal("T13", Rows()[4].Find("1/RoomTitleTxt").GetComponent<Text>().text);

        Drag(1000);
        // A third drag finds no page three, shows a toast and keeps the five rows.
        World.Until(() => World.Toasts().Contains("没有更多房间了"), "no more rooms");
        Assert.Equal(5, Rows().Count);

        // Dragging the other way reloads from page one, dropping back to 4 rows.
        Drag(-2000);
        World.Until(() => Rows().Count == 4, "page 1 reloaded");

        foreach (string user in users) // each leaves his table for a robot one: no table is listed
            Post("room/create", "userid", user, "roomtitle", "Bot", "roomtime", "45", "isbot", "1");
        // With every creator moved to a robot room, reloading page one leaves no rows at all.
        Drag(-2000);
        World.Until(() => Rows().Count == 0, "the emptied list");
    }

    [Fact]
    public void CreatedRoomIsJoinedAndOpened()
    {
        LoggedIn();
        OpenHall();
        Hall.GetComponent<HallControl>()._createRoomBtn.onClick.Invoke();
        EngineHost.Frames(2);
        var panel = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("UICreatRoomPanel").GetComponent<UICreatRoomPanelController>();
        panel._roomNameInput.text = "Baker St 1";
        // Toggle2 of the round group selects a 120-second room time, checked at the end.
        panel._roundToggleGruop.transform.Find("Toggle2").GetComponent<Toggle>().isOn = true;
        string url = WebManager.ServerUrl;
        WebManager.ServerUrl = "http://127.0.0.1:1/"; // nothing listens there: the first try fails
        panel._creatBtn.onClick.Invoke();
        EngineHost.Frame();
        World.Until(() => !Loading, "the failed request");
        // Ten frames give the panel time to close if it were going to; it must stay open at full
        // scale with its button usable for a retry.
        EngineHost.Frames(10);
        Assert.Equal(Vector3.one, panel.transform.localScale);
        Assert.True(panel._creatBtn.interactable);

        WebManager.ServerUrl = url;
        panel._creatBtn.onClick.Invoke();
        World.Until(() => RoomPanel != null && !Loading, "the new room");
        EngineHost.Frames(2);
        // The room title shows the name with its spaces removed.
        Assert.Equal("房间名称：BakerSt1", Txt("UpBorderImage/RoomInfo/RoomTitle").text);
        Assert.Null(Hall);
        Assert.Contains(GameDefaultManager.room.getMembers(), m => m.nickname == MyId);
        Assert.Equal(120, GameDefaultManager.roomModel.roomtime);
    }

    [Theory]
    [InlineData("Baker", 1, "纽约版敬请期待！")]
    [InlineData("   ", 0, "请输入房间名称")]
    [InlineData("0123456789", 0, "房间名称不能大于9个字哦")]
    public void CreateRoomRefusesWithAToast(string name, int module, string toast)
    {
        LoggedIn();
        OpenHall();
        Hall.GetComponent<HallControl>()._createRoomBtn.onClick.Invoke();
        EngineHost.Frames(2);
        var panel = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("UICreatRoomPanel").GetComponent<UICreatRoomPanelController>();
        panel._roomNameInput.text = name;
        panel._moduleToggleGruop.transform.Find("Toggle" + module).GetComponent<Toggle>().isOn = true;
        panel._creatBtn.onClick.Invoke();
        EngineHost.Frames(5);

        Assert.Contains(toast, World.Toasts());
        Assert.True(panel._creatBtn.interactable);
        Assert.False(Loading);
        // The refused panel created nothing: the server's first page is empty.
        Assert.Equal(0, Post("hall/list", "page", "1", "size", "12")["data"].Count);
    }

    [Fact]
    public void RoomClickedInTheListIsJoined()
    {
        var web = LoggedIn();
        string room = WaitingRoom(web.AddUser("bob", "pw", "Bob"));
        OpenHall();
        // Cell "0" of the first row is Bob's waiting room, the only room listed.
        Rows()[0].Find("0").GetComponent<Button>().onClick.Invoke();

        WaitForRoom(room);
        Assert.Null(Hall);
        Assert.Contains(GameDefaultManager.room.getMembers(), m => m.nickname == MyId);
    }

    [Fact]
    public void FullRoomIsRefused()
    {
        var web = LoggedIn();
        string room = WaitingRoom(web.AddUser("bob", "pw", "Bob"));
        OpenHall();
        // Carol takes the room's free seat after the list was loaded, so the listed room is full
        // when Alice clicks it.
        Post("room/canjoin", "roomid", room, "userid", web.AddUser("carol", "pw", "Carol"));
        Rows()[0].Find("0").GetComponent<Button>().onClick.Invoke();
        EngineHost.Frames(1);
        // The spinner is up one frame after the click, so a request was sent before the refusal.
        Assert.True(Loading);

        World.Until(() => !Loading, "the answer");
        EngineHost.Frames(10);
        Assert.Null(RoomPanel);
        Assert.NotNull(Hall);
        Assert.Null(GameDefaultManager.room);
    }

    [Fact]
    public void RoomShowsBothPlayersReadiesFetchesTheOpponentAndStartsTheGame()
    {
        var (server, room, bobId) = InRoom();
        // Both seated, neither ready: Bob, not the player, is drawn on the top seat with his
        // level.
        server.Send(Status(1, 1, Me, User(bobId, "Bob", 3)));
        World.Until(() => Txt("UpBorderImage/PlayerAInfo/UserNameTxt").text == "Bob", "Bob on top");
        Assert.Equal("LV.3", Txt("UpBorderImage/PlayerAInfo/UserLevelTxt").text);

        // The room fetches the opponent's details; once they arrive, tapping his avatar opens the
        // user info panel with his name and id.
        World.Until(() => GameDefaultManager._otherPlayerModel != null, "Bob's info");
        RoomPanel.Find("UpBorderImage/PlayerAInfo/BoderImage/UserHeadIconImage").GetComponent<Button>().onClick.Invoke();
        EngineHost.Frames(2);
        var info = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("UserInfoPanel").GetComponent<UserInfoPanelController>();
        Assert.Equal("Bob", info._userNameTxt.text);
        Assert.Equal(bobId, info._accountTxt.text);

        // The start button sends player_ready with ready true and the user id; the mark and
        // Readied sprite only appear once the server answers with seat state 2.
        Click("CenterObj/StartGameBtn");
        var ready = server.WaitFor("player_ready");
        Assert.True((bool)ready["ready"]);
        Assert.Equal(MyId, (string)ready["userid"]);
        server.Send(Status(2, 1, Me, User(bobId, "Bob", 3)));
        World.Until(() => Obj("DownBorderImage/PlayerBInfo/BoderImage/ReadyStatus").activeSelf, "my ready mark");
        Assert.Same(HallPanels.Readied, RoomPanel.Find("CenterObj/StartGameBtn").GetComponent<Image>().sprite);

        Click("CenterObj/StartGameBtn");
        // Heard also holds the readystatus messages this peer sent, so player_ready is counted by
        // action; a second click sends ready false.
        World.Until(() => server.Heard.FindAll(m => (string)m["action"] == "player_ready").Count == 2, "unready");
        Assert.False((bool)server.Heard.FindLast(m => (string)m["action"] == "player_ready")["ready"]);

        // With both ready, the startgame message moves the game to game_scene.
        server.Send(Status(2, 2, Me, User(bobId, "Bob", 3)));
        server.Send(Message("startgame"));
        World.Until(() => World.Scene == "game_scene", "game_scene");
    }

    [Fact]
    public void ReadyIsSentOnceUntilTheAnswerOrThreeSeconds()
    {
        var (server, room, bobId) = InRoom();
        Click("CenterObj/StartGameBtn");
        // The second click comes before any answer and must not send again.
        Click("CenterObj/StartGameBtn");
        server.WaitFor("player_ready");
        // Half a second with nothing new; the single heard message is the one ready, since the
        // server peer sent nothing in this test.
        EngineHost.RunUntil(() => server.Heard.Count > 1, 0.5f);
        Assert.Single(server.Heard);

        // After 100 frames without an answer the button sends ready again.
        EngineHost.Frames(100);
        Click("CenterObj/StartGameBtn");
        World.Until(() => server.Heard.Count == 2, "ready again after 3 s");
    }

    [Theory]
    [InlineData(1, 2, 1)]
    [InlineData(1, 1, 2)]
    [InlineData(2, 2, 1)]
    [InlineData(2, 1, 2)]
    public void ReadyStatusShowsTheOpponentOnTopAndMeBelowInEitherSeat(int mySeat, int mine, int his)
    {
        var (server, room, bobId) = InRoom();
        var bob = User(bobId, "Bob", 3);
        server.Send(mySeat == 1 ? Status(mine, his, Me, bob) : Status(his, mine, bob, Me));
        World.Until(() => Txt("UpBorderImage/PlayerAInfo/UserNameTxt").text == "Bob", "Bob on top");

        Assert.Equal(his == 2, Obj("UpBorderImage/PlayerAInfo/BoderImage/ReadyStatus").activeSelf);
        Assert.Equal(mine == 2, Obj("DownBorderImage/PlayerBInfo/BoderImage/ReadyStatus").activeSelf);
        Assert.Same(mine == 2 ? HallPanels.Readied : HallPanels.Ready, RoomPanel.Find("CenterObj/StartGameBtn").GetComponent<Image>().sprite);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void OpponentLeavingEmptiesTheTopSeat(int mySeat)
    {
        var (server, room, bobId) = InRoom();
        var bob = User(bobId, "Bob", 3);
        server.Send(mySeat == 1 ? Status(1, 2, Me, bob) : Status(2, 1, bob, Me));
        World.Until(() => Obj("UpBorderImage/PlayerAInfo/BoderImage/ReadyStatus").activeSelf, "Bob ready on top");

        // The opponent's seat goes to state 0 with no model, as when he leaves the room.
        server.Send(mySeat == 1 ? Status(1, 0, Me, null) : Status(0, 1, null, Me));
        // An empty top seat shows a placeholder name, level 0 and no ready mark.
        World.Until(() => Txt("UpBorderImage/PlayerAInfo/UserNameTxt").text == "空位置", "the empty seat");
        Assert.Equal("LV.0", Txt("UpBorderImage/PlayerAInfo/UserLevelTxt").text);
        Assert.False(Obj("UpBorderImage/PlayerAInfo/BoderImage/ReadyStatus").activeSelf);
    }

    [Fact]
    public void GameInfoResumesTheRunningGame()
    {
        var (server, room, bobId) = InRoom();
        var info = Message("gameinfo");
        // A game info with status 3 switches to game_scene and leaves the message in
        // Map._resetGameData, which is cleared here after it is read.
        info["status"] = 3;
        server.Send(info);
        World.Until(() => World.Scene == "game_scene", "game_scene");
        var resumed = Map._resetGameData;
        Map._resetGameData = null;
        Assert.Equal(3, (int)resumed["status"]);
    }

    [Fact]
    public void LeaveClosesTheRoom()
    {
        var (server, room, bobId) = InRoom();
        var left = new List<string>();
        // The server peer records who leaves, to check the game also left the XMPP room and not
        // just the panel.
        server.Room.memberLeaveCallback = (r, nick) => left.Add(nick);
        Click("UpBorderImage/LeaveRoomBtn");

        World.Until(() => RoomPanel == null, "the room panel closed");
        World.Until(() => left.Contains(MyId), "the server told that I left");
        Assert.NotNull(Bottom.Find("UIHomePanel"));
    }

    [Fact]
    public void ChangeTableLeavesAndQuickJoinsAnotherRoom()
    {
        var web = LoggedIn();
        // No one is waiting, so Alice's quick start puts her alone at a new table; the server peer
        // then joins that room by its XMPP room name.
        Home._quickStartBtn.onClick.Invoke();
        World.Until(() => RoomPanel != null && !Loading, "my room");
        EngineHost.Frames(2);
        var first = new Peer("server").Join(GameDefaultManager.room.config.roomname, "server");
        var left = new List<string>();
        first.Room.memberLeaveCallback = (r, nick) => left.Add(nick);
        // Dave's waiting room is made only after Alice is seated, so the change of table has
        // somewhere else to go.
        string other = WaitingRoom(web.AddUser("dave", "pw", "Dave"));

        Click("CenterObj/ChangeRoomBtn");
        World.Until(() => GameDefaultManager.room != null && GameDefaultManager.room.config.roomname == other, "the other room");
        WaitForRoom(other);
        int panels = 0;
        // Changing table must replace the room panel, not stack a second one.
        foreach (Transform t in Bottom) panels += t.name == "UIRoomPanel" ? 1 : 0;
        Assert.Equal(1, panels);
        World.Until(() => left.Contains(MyId), "the server told that I left");
    }

    /// <summary>Kicked from the room, then from the next room the player enters.</summary>
    [Fact]
    public void KickFromTheRoomShowsTheKickoutWindow()
    {
        var (server, room, bobId) = InRoom();
        var popup = PanelMainUIController.Instance.PanelPopupWindow.transform;
        void KickedAndConfirmed()
        {
            World.xmppTestKick(GameDefaultManager.room.config.roomname, "conference", MyId, "违规");
            World.Until(() => popup.Find("KickoutWindowPanel") != null, "the kickout window");
            var window = popup.Find("KickoutWindowPanel").GetComponent<KickoutWindowController>();
            Assert.Equal("你被踢出房间 违规", window._labelText.text);
            window._confirmBtn.onClick.Invoke();
            World.Until(() => RoomPanel == null && popup.Find("KickoutWindowPanel") == null, "the room panel closed");
            Assert.Null(GameDefaultManager.room);
        }

        KickedAndConfirmed();
        // A second kick in the next room must work the same way after the first one.
        Home._quickStartBtn.onClick.Invoke();
        World.Until(() => RoomPanel != null && !Loading, "the next room");
        EngineHost.Frames(2);
        KickedAndConfirmed();
    }
}
