using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XMPP;

/// <summary>
/// game_scene as Unity would load it, on a small Mr. Jack board, and a player in a game.
/// <code>
/// World.Reset();
/// GameBoard.Start();                 // alice logged in, in room GameBoard.RoomId with bob (GameDefaultManager._otherPlayerModel)
///                                    // and GameBoard.Server (a Peer playing the game's server); game_scene loaded
/// GameBoard.Roles(iAmJack: true, ChessUnitKind.Jeremy_Bert);   // allocation_role, Jack's card drawn (by alice or bob)
/// GameBoard.Deal("0,1,2,3,4,5,6,7"); // system_allocation_card (day 1 round 1: the detective picks)
/// GameBoard.Server.Send(GameBoard.Msg("cancel_move", GameBoard.Me, ("move_chess", 7), ...)); GameBoard.Idle();
/// GameBoard.Click(GameBoard.Hex(8, 0));  // a click as the player makes it: refused (false) when masked or not clickable
/// GameBoard.Idle(); GameBoard.Sent("move_chess");  // after a click, Idle before reading what the player sent
/// </code>
/// The board (odd rows shifted right half a hex; Hex(col,row); cube x = col - (row - (row&1))/2, z = row, y = -x-z;
/// map units are ordered by x then y, as Watson's lantern reads them):
/// <code>
///        col 0 1 2 3 4 5 6 7 8
///   row 0:   E P . L . . L P E      E escape route, P police board holder, . street (MapUnitKind.defaultValue),
///   row 1:    . L B . . . B . .     B building, W well, L light holder
///   row 2:   . W . . . . . W .
///   row 3:    . B . . L . . B .
///   row 4:   L . . . W . . . L
///   row 5:    . . B . . . B L .
///   row 6:   E P . W . L . P E
/// </code>
/// Characters: Holmes (3,2), Watson (0,2) (lantern 30 degrees), John Smith (5,1), Lestrade (2,4), Goodley (6,3),
/// Miss Stealthy (0,3), Gull (5,5), Jeremy Bert (8,1). Lights: light1 (6,0), light2 (5,6), light3 (1,1), light4 (4,3),
/// light5 (8,4), light6 (7,5); empty holders (3,0), (0,4). Caps: cap0 (7,2), cap1 (3,6); open wells (1,2), (4,4).
/// Police boards: A (1,0), B (1,6); empty (hidden) holders (7,0), (7,6): the left exits are closed, the right ones open.
/// </summary>
public static class GameBoard
{
    public static readonly string[] Rows =
    {
        "EP.L..LPE",
        ".LB...B..",
        ".W.....W.",
        ".B..L..B.",
        "L...W...L",
        "..B...BL.",
        "EP.W.L.PE",
    };
    static readonly (ChessUnitKind kind, int c, int r)[] Pieces =
    {
        (ChessUnitKind.Sherlock_Holmes, 3, 2), (ChessUnitKind.John_H_Watson, 0, 2), (ChessUnitKind.John_Smith, 5, 1),
        (ChessUnitKind.Inspector_Lestrade, 2, 4), (ChessUnitKind.Sergeant_Goodley, 6, 3), (ChessUnitKind.Miss_Stealthy, 0, 3),
        (ChessUnitKind.Sir_William_Gull, 5, 5), (ChessUnitKind.Jeremy_Bert, 8, 1),
        (ChessUnitKind.light1, 6, 0), (ChessUnitKind.light2, 5, 6), (ChessUnitKind.light3, 1, 1), (ChessUnitKind.light4, 4, 3),
        (ChessUnitKind.light5, 8, 4), (ChessUnitKind.light6, 7, 5), (ChessUnitKind.cap0, 7, 2), (ChessUnitKind.cap1, 3, 6),
        (ChessUnitKind.PoliceBoardA, 1, 0), (ChessUnitKind.PoliceBoardB, 1, 6),
        (ChessUnitKind.PoliceBoardEmpty, 7, 0), (ChessUnitKind.PoliceBoardEmpty, 7, 6),
    };
    /// <summary>
    /// Kinds 0 to 7 are the eight characters. Pieces lists them first, and BuildScene's `(int)kind
    /// &lt; 8` test relies on the same range.
    /// </summary>
    public static readonly ChessUnitKind[] Characters = Enumerable.Range(0, 8).Select(i => (ChessUnitKind)i).ToArray();

    public static Peer Server;
    static int _received;
    public static string Me, Opponent;
    public static int RoomId;
    /// <summary>The sprites wired into Map (the round track icons, the expose flag) and each character's grey icon.</summary>
    public static Sprite JackBlue, JackGreen, PoliceBlue, PoliceGreen, Exposed, Hidden;

    /// <summary>
    /// Odd rows are shifted right, so x subtracts half the even part of the row. For example, (3,5)
    /// gives x = 3 - 2 = 1, y = -6, z = 5, and (8,0) gives (8, -8, 0).
    /// </summary>
    public static Vector3 Cube(int c, int r) { int x = c - (r - (r & 1)) / 2; return new Vector3(x, -x - r, r); }

    static Sprite Icon(string name) { var s = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero); s.name = name; return s; }

    /// <summary>Registers game_scene and the prefabs the game opens (call after Scenes.Register, e.g. after World.LoggedIn).</summary>
    public static void Register()
    {
        JackBlue = Icon("icon_jack_blue"); JackGreen = Icon("icon_jack_green");
        PoliceBlue = Icon("icon_police_blue"); PoliceGreen = Icon("icon_police_green");
        Exposed = Icon("img_expose_0"); Hidden = Icon("img_expose_1");
        var C = (Func<GameObject, string, Text>)Scenes.Child<Text>;
        Scenes.UIPrefab("Left_bar", go =>
        {
            Path<Text>(go, "UserInfoLeft/nickname/RivalNameTxt");
            Path<Image>(go, "UserInfoLeft/avatar/image");
            Path<Image>(go, "UserInfoLeft/avatar/role");
            Path<RectTransform>(go, "JackCard/JackRole");
            var list = Path<RectTransform>(go, "Suspect/SuspectList").gameObject;
            foreach (var k in Characters)
            {
                Scenes.Child<Image>(list, k.ToString());
                list.transform.Find(k.ToString()).gameObject.AddComponent<CardLongPressScaleTool>().chessUnitKind = k;
            }
            Path<Image>(go, "ExposeFlag/ExposeStatus").sprite = Hidden;
        });
        Scenes.UIPrefab("Right_bar", go =>
        {
            Path<Text>(go, "UserInfoRight/nickname/RivalNameTxt");
            Path<Image>(go, "UserInfoRight/avatar/image");
            Path<Image>(go, "UserInfoRight/avatar/role");
            var timer = Path<Image>(go, "Timerbg/Timer").gameObject;
            C(timer, "Text");
            timer.SetActive(false);
            // Only the settings button starts interactable.
            foreach (var b in new[] { "EndRoundBtn", "CancelBtn", "SettingBtn" }) Scenes.Child<Button>(go, b).interactable = b == "SettingBtn";
            Path<Text>(go, "RoundDetail/OddRoundTitle/Text").text = "第一天";
            Path<Text>(go, "RoundDetail/EvenRoundTitle/Text").text = "第二天";
            var round = Path<RectTransform>(go, "RoundDetail/Round").gameObject;
            var bg = Path<RectTransform>(go, "RoundDetail/RoundCard_bg").gameObject;
            for (int i = 0; i < 8; i++)
            {
                // Icons alternate in pairs, with the pattern inverted for i >= 4. For i = 0..7
                // this gives police, Jack, Jack, police, Jack, police, police, Jack.
                bool jack = (i % 4 == 1 || i % 4 == 2) ^ i >= 4;
                Scenes.Child<Image>(round, "Round" + i).sprite = jack ? JackBlue : PoliceBlue;
                Scenes.Child<Image>(bg, "bg" + i).transform.localPosition = new Vector3(i * 60, 0, 0);
            }
            // Round 0 gets the green police icon instead of blue, marking it as the round in play.
            round.transform.GetChild(0).GetComponent<Image>().sprite = PoliceGreen;
            Path<RectTransform>(go, "RoundDetail/RoundCard");
        });
        Scenes.UIPrefab("UICardListPanel", go =>
        {
            var ctl = go.AddComponent<UICardListController>();
            var role = Scenes.Child<RoleCardList>(go, "RoleCardList");
            var innocent = Scenes.Child<InnocentCardList>(go, "InnocentCardList");
            foreach (var list in new Component[] { role, innocent })
            {
                C(Scenes.Child<RectTransform>(list.gameObject, "Title").gameObject, "Text");
                Scenes.Child<CanvasGroup>(list.gameObject, "CardList");
                list.transform.localPosition = new Vector3(0, -950, 0);
            }
            (ctl._roleCardList, ctl._roleCardListScript) = (role.gameObject, role);
            (ctl._innocentCardList, ctl._innocentCardListScript) = (innocent.gameObject, innocent);
            ctl._hideRoleCardListBtn = Scenes.Child<Button>(go, "HideRoleCardListBtn");
            ctl._showRoleCardListBtn = Scenes.Child<Button>(go, "ShowRoleCardListBtn");
            ctl._hideRoleCardListBtn.gameObject.SetActive(false);
            ctl._showRoleCardListBtn.gameObject.SetActive(false);
        });
        foreach (var k in Characters)
        {
            var kind = k;
            Scenes.Prefab(GameResourcesManager.innocentCardPrefabPath + k, k.ToString(), go =>
            {
                go.AddComponent<InnocentRoleCard>().chessUnitKind = kind;
                Scenes.Child<Button>(go, "front").gameObject.AddComponent<InnocentCardFront>();
                Scenes.Child<Button>(go, "back").gameObject.AddComponent<InnocentCardBack>();
                go.transform.Find("front").gameObject.AddComponent<Image>();
                go.transform.Find("back").gameObject.AddComponent<Image>();
            });
            Scenes.Prefab(GameResourcesManager.roundCardPrefabPath + k, k.ToString(), go =>
            {
                go.AddComponent<Image>();
                go.AddComponent<CardLongPressScaleTool>().chessUnitKind = kind;
            });
            Scenes.Prefab(GameResourcesManager.roleCardListPrefabPath + k, k.ToString(), go =>
            {
                var card = go.AddComponent<RoleCard>();
                card.chessUnitKind = kind;
                var front = Scenes.Child<Button>(go, "front");
                front.onClick.AddListener(card.FrontCardChoosed);
                var mark = Scenes.Child<Image>(front.gameObject, "Image").gameObject;
                C(mark, "Text");
                mark.SetActive(false);
                Scenes.Child<Button>(go, "back").onClick.AddListener(card.LeftCardChoosed);
            });
            Scenes.UIPrefab("LargeCard/" + k, go => go.AddComponent<Image>());
        }
        Scenes.Prefab(GameResourcesManager.prefabPath + "ShowJackObj", "ShowJackObj", go => C(Scenes.Child<RectTransform>(go, "Title").gameObject, "Text"));
        Scenes.UIPrefab("HighLightImage", go => go.AddComponent<Image>());
        Scenes.UIPrefab("VSPanel", go =>
        {
            var vs = go.AddComponent<VSPanelController>();
            ((RectTransform)go.transform).sizeDelta = new Vector2(1334, 750);
            vs._leftPlayerPanel = Scenes.Child<Image>(go, "LeftPlayerPanel").transform;
            vs._rightPlayerPanel = Scenes.Child<Image>(go, "RightPlayerPanel").transform;
            vs._vsPanel = Scenes.Child<Image>(go, "VS").transform;
            vs._leftAvatarImage = Scenes.Child<Image>(vs._leftPlayerPanel.gameObject, "Avatar");
            vs._rightAvatarImage = Scenes.Child<Image>(vs._rightPlayerPanel.gameObject, "Avatar");
            vs._leftNickName = C(vs._leftPlayerPanel.gameObject, "NickName");
            vs._rightNickName = C(vs._rightPlayerPanel.gameObject, "NickName");
        });
        Scenes.UIPrefab("ShowIdentityPanel", go =>
        {
            go.AddComponent<Image>();
            go.AddComponent<ShowIdentityPanelController>()._identityTxt = C(go, "IdentityTxt");
        });
        Scenes.UIPrefab("MessageBox", go =>
        {
            go.AddComponent<MessageBox>();
            Scenes.Child<Button>(go, "SkillFirstBtn");
            Scenes.Child<Button>(go, "MoveFirstBtn");
        });
        Scenes.UIPrefab("GameOptionsPanel", go =>
        {
            var p = go.AddComponent<GameOptionsPanelController>();
            p._closeBtn = Scenes.Child<Button>(go, "CloseBtn");
            p._giveUpBtn = Scenes.Child<Button>(go, "GiveUpBtn");
            p._giveUpBtn.interactable = false;
            p._optionsBtn = Scenes.Child<Button>(go, "OptionsBtn");
            p._returnBtn = Scenes.Child<Button>(go, "ReturnBtn");
        });
        Scenes.UIPrefab("UIEndGamePanel", go => { go.AddComponent<UIEndGamePanel>(); Scenes.Child<Button>(go, "Confirmbtn"); });
        foreach (var n in new[] { "bg_game_win", "bg_game_lose", "JohnHWaison_card", "SherlockHolmes_card", "MissStealthy_card",
            "JohnSmith_card", "JeremyBert_card", "SergeantGoodley_card", "SirWilliamGull_card", "InspectorLestrade_card",
            "innocent_back", "img_jack_escape", "img_jack_hide", "img_jack_arrested" })
            Scenes.Prefab(GameResourcesManager.endGamePrefabPath + n, n, go => go.AddComponent<Image>());
        Scenes.Prefab(GameResourcesManager.endGamePrefabPath + "EndText", "EndText", go => go.AddComponent<Text>());
        EngineHost.OnSceneLoad("game_scene", BuildScene);
    }

    static T Path<T>(GameObject root, string path) where T : Component
    {
        var parent = root;
        var names = path.Split('/');
        for (int i = 0; i < names.Length - 1; i++)
            parent = (parent.transform.Find(names[i]) ?? Scenes.Child<RectTransform>(parent, names[i]).transform).gameObject;
        return Scenes.Child<T>(parent, names[^1]);
    }

    static void BuildScene()
    {
        var canvas = Scenes.Canvas();
        canvas.PanelCanoperate.SetActive(false);
        var mapGo = Scenes.Child<Image>(canvas.PanelBottom, "Map").gameObject;
        var map = mapGo.AddComponent<Map>();
        map._iconJackBlue = JackBlue; map._iconJackGreen = JackGreen;
        map._iconPoliceBlue = PoliceBlue; map._iconPoliceGreen = PoliceGreen;
        map._img_exposeStatus0 = Exposed; map._img_exposeStatus1 = Hidden;
        var mask = Scenes.Child<RectTransform>(mapGo, "map_root_mask").gameObject;
        var root = Scenes.Child<MapScaleControl>(mask, "map_root");
        root.map_root = (RectTransform)root.transform;
        map._mapRoot = root.transform;
        var units = Scenes.Child<RectTransform>(root.gameObject, "map").gameObject;
        var chess = Scenes.Child<RectTransform>(root.gameObject, "chess").gameObject;
        Scenes.Child<RectTransform>(root.gameObject, "route");
        foreach (var n in new[] { "RoomDetail", "RoomId", "RoomTitle" }) Path<Text>(mapGo, "bg_border/RoomInfo/" + n);
        var hexes = new List<(int c, int r)>();
        for (int r = 0; r < Rows.Length; r++) for (int c = 0; c < Rows[r].Length; c++) hexes.Add((c, r));
        // Units are created in cube x-then-y order, the order the summary says Watson's lantern
        // reads them. Reordering Rows alone does not change this ordering.
        foreach (var (c, r) in hexes.OrderBy(h => Cube(h.c, h.r).x).ThenBy(h => Cube(h.c, h.r).y))
        {
            var unit = Scenes.Child<MapUnit>(units, $"hex_{c}_{r}");
            unit.mapUnitKind = Rows[r][c] switch
            {
                'E' => MapUnitKind.EscapeRoute, 'P' => MapUnitKind.PoliceBoardHolder, 'B' => MapUnitKind.Architecture,
                'W' => MapUnitKind.Well, 'L' => MapUnitKind.LightHolder, _ => MapUnitKind.defaultValue,
            };
            unit.mapUnitXYZ = Cube(c, r);
            // Columns are 80 apart, odd rows are pushed 40 to the right, and rows are 70 apart
            // downward. For example, hex (1,1) sits at (120, -70).
            unit.transform.localPosition = new Vector3(c * 80 + (r & 1) * 40, -r * 70, 0);
            // The hex image takes no raycasts, so it never catches a pointer on its own.
            unit.gameObject.AddComponent<Image>().raycastTarget = false;
            // Every hex starts unclickable. Highlighted() treats an interactable Button as
            // "clickable now", so only a route search should turn these on.
            unit.gameObject.AddComponent<Button>().interactable = false;
            Scenes.Child<Image>(unit.gameObject, "highlight_img").color = new Color(255, 182, 182, 0);
        }
        foreach (var (kind, c, r) in Pieces)
        {
            var piece = Scenes.Child<ChessUnit>(chess, kind.ToString());
            piece.chessUnitKind = kind;
            piece.chessUnitXYZ = Cube(c, r);
            piece.gameObject.AddComponent<Image>();
            piece.gameObject.AddComponent<LongPressOrClickEventTrigger>();
            Scenes.Child<Image>(piece.gameObject, "select_effect").gameObject.SetActive(false);
            // Only characters (kinds below 8) get a grey icon.
            if ((int)kind < 8) piece._grayIcon = Icon(kind + "_gray");
            // The two empty police board holders start hidden. This is what closes the left exits
            // and leaves the right ones open.
            if (kind == ChessUnitKind.PoliceBoardEmpty) piece.gameObject.SetActive(false);
            if (kind != ChessUnitKind.John_H_Watson) continue;
            var arrow = Scenes.Child<Image>(piece.gameObject, "Arrow");
            var angles = Scenes.Child<RectTransform>(piece.gameObject, "RotateAngle").gameObject;
            foreach (var a in new[] { 30, 90, 150, 210, 270, 330 })
            {
                var btn = Scenes.Child<JohnRotateAngle>(angles, "Angle" + a);
                btn.angle = a;
                btn.John_H_WastonArrow = arrow.gameObject;
                btn.gameObject.AddComponent<Button>();
            }
            angles.SetActive(false);
        }
    }

    /// <summary>A logged-in player (World.LoggedIn) in a joined room, with GameDefaultManager.room/roomModel set as
    /// RoomCell sets them and the opponent's model as the room panel fetches it, the game's server (a Peer) in the
    /// room, and game_scene loaded and started.</summary>
    public static void Start(string user = "alice", string opponent = "bob")
    {
        var web = World.LoggedIn(user, "secret", char.ToUpper(user[0]) + user.Substring(1));
        Register();
        Me = GlobalListener.Instance.UserModel.userid;
        Opponent = web.AddUser(opponent, "secret", char.ToUpper(opponent[0]) + opponent.Substring(1));
        RoomId = 4242;
        GameDefaultManager.roomModel = new RoomModel { roomid = RoomId, roomtitle = "Whitechapel", roomtime = 60 };
        GameDefaultManager._otherPlayerModel = new UserModel { userid = Opponent, nickname = "Bob", avatarurl = "" };
        var room = new XMPPRoom(new XMPPRoom.Config(RoomId.ToString()) { nickname = Me });
        bool joined = false;
        room.joinCallback = (r, a, role) => joined = true;
        room.receivedMessageCallback = GlobalListener.ReceivedRoomMessageCallback;
        GameDefaultManager.room = room;
        room.join(GlobalListener.Instance.client);
        World.Until(() => joined, "the player in the room");
        // The counter is reset before the new game's messages arrive, so Idle compares against
        // this Server's Heard list only.
        _received = 0;
        GlobalListener._receiveMessageInGame += (r, n, m) => _received++;
        Server = new Peer("gameserver").Join(RoomId.ToString(), "gameserver");
        SceneManager.LoadScene("game_scene");
        // Start waits for Map and its left bar to exist, and for the card list panel to be placed
        // under PanelTop, then runs two more frames.
        World.Until(() => World.Scene == "game_scene" && Map != null && Map._left_bar != null
            && PanelMainUIController.Instance.PanelTop.transform.Find("UICardListPanel") != null, "game_scene started");
        EngineHost.Frames(2);
    }

    /// <summary>
    /// This is null until game_scene has created GameDefaultManager and its Map.
    /// </summary>
    public static Map Map => GameDefaultManager._instance?._mapScript;
    public static GameDefaultManager State => GameDefaultManager.Instance;
    public static MapUnit Hex(int c, int r) => GameDefaultManager._mapTrans.Find($"hex_{c}_{r}").GetComponent<MapUnit>();
    public static MapUnit Unit(int x, int y, int z) =>
        GameDefaultManager._mapTrans.Cast<Transform>().Select(t => t.GetComponent<MapUnit>()).First(u => u.mapUnitXYZ == new Vector3(x, y, z));
    /// <summary>The piece of that kind (the shown one first: police board objects swap kinds when moved).</summary>
    public static ChessUnit Chess(ChessUnitKind kind) => GameDefaultManager._chessTrans.Cast<Transform>()
        .Select(t => t.GetComponent<ChessUnit>()).Where(u => u.chessUnitKind == kind).OrderBy(u => u.gameObject.activeSelf ? 0 : 1).FirstOrDefault();
    /// <summary>(col,row) of the hex a piece stands on.</summary>
    public static (int c, int r) At(ChessUnitKind kind) => Pos(Chess(kind)._standAtMapTransform.GetComponent<MapUnit>());
    /// <summary>
    /// This parses the "hex_{c}_{r}" names given in BuildScene. Renaming hexes, or a name with
    /// another underscore, breaks this and Hex().
    /// </summary>
    public static (int c, int r) Pos(MapUnit u) { var p = u.name.Split('_'); return (int.Parse(p[1]), int.Parse(p[2])); }
    /// <summary>The hexes the player can click now (highlighted by a route search), as (col,row).</summary>
    public static List<(int c, int r)> Highlighted() => GameDefaultManager._mapTrans.Cast<Transform>()
        .Where(t => t.GetComponent<Button>().interactable).Select(t => Pos(t.GetComponent<MapUnit>())).OrderBy(p => p).ToList();
    public static UICardListController Cards => UICardListController.Instance;
    public static Transform LeftBar => Map._left_bar;
    public static Transform RightBar => Map._right_bar;
    public static bool Masked => PanelMainUIController.Instance.PanelMask.activeSelf;

    /// <summary>The game's server ends the game (Jack escaped); returns the end panel once it is shown.</summary>
    public static Transform EndGame()
    {
        Server.Send(Msg("game_end", Opponent, ("winner", 0), ("overtype", 0)));
        var popups = PanelMainUIController.Instance.PanelPopupWindow.transform;
        // This waits for the panel to reach full scale, not merely to exist.
        World.Until(() => popups.Find("UIEndGamePanel")?.localScale == Vector3.one, "the end panel");
        return popups.Find("UIEndGamePanel");
    }

    /// <summary>A room message of the game (msg_type 2) from <paramref name="userid"/>, as the server or a client sends it.</summary>
    public static JsonData Msg(string action, string userid, params (string key, object value)[] fields)
    {
        // room_id is sent as a string even though RoomId is an int.
        var m = new JsonData { ["msg_type"] = 2, ["action"] = action, ["room_id"] = RoomId.ToString(), ["userid"] = userid };
        foreach (var (k, v) in fields)
            m[k] = v switch { null => null, int i => i, string s => s, bool b => b, JsonData j => j, _ => v.ToString() };
        return m;
    }

    /// <summary>The game's server sends a message; returns when Map has carried out everything queued.</summary>
    public static void Send(string action, string userid, params (string key, object value)[] fields)
    {
        int heard = Server.Heard.Count;
        Server.Send(Msg(action, userid, fields));
        // This waits for the server to hear its own message before calling Idle. Otherwise Idle
        // could count `all` before the message is in Heard, see `_received == all` and return
        // before the player has handled it.
        World.Until(() => Server.Heard.Count > heard, action + " in the room");
        Idle();
    }

    /// <summary>Runs frames until the player has received every game message in the room and Map's queue is empty
    /// with nothing being carried out.</summary>
    public static void Idle(string what = "the game's messages carried out")
    {
        // These are private members read by reflection. The field names must match Map's exactly,
        // or GetValue fails on a null FieldInfo.
        var f = typeof(Map).GetField("_messageExcuting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var q = typeof(Map).GetField("_messageQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        int quiet = 0;
        var since = System.Diagnostics.Stopwatch.StartNew();
        World.Until(() =>
        {
            var queue = q.GetValue(Map) as System.Collections.ICollection;
            // Only msg_type 2 messages are counted, because `_received` counts game messages.
            // Messages of other types in the room would otherwise keep `all` ahead of `_received`
            // forever.
            int all = Server.Heard.Count(m => m.Keys.Contains("msg_type") && (int)m["msg_type"] == 2);
            // A frame counts as quiet only when the player has received at least as many game
            // messages as the server heard, Map is not executing, and its queue is empty or null.
            // Any busy frame resets the count to 0.
            quiet = _received >= all && !(bool)f.GetValue(Map) && (queue == null || queue.Count == 0) ? quiet + 1 : 0;
            if (quiet == 1) since.Restart();
            // Both conditions must hold: more than 15 quiet frames in a row, and more than 200 ms
            // since the first of them. Sixteen fast frames in 50 ms are not enough, and one busy
            // frame at 300 ms starts both over.
            return quiet > 15 && since.ElapsedMilliseconds > 200;
        }, what);
    }

    /// <summary>Messages the player's client sent into the room (as the server hears them) with that action.</summary>
    public static List<JsonData> Sent(string action) => Server.Heard.Where(m => m.Keys.Contains("action") && (string)m["action"] == action
        && m.Keys.Contains("userid") && (string)m["userid"] == Me).ToList();

    /// <summary>A player's click: a Button (if interactable) or a piece (pointer down and up on its trigger). Refused
    /// (false) when the target is hidden, under a CanvasGroup that blocks no raycasts, or under an active cover above
    /// its own layer (PanelMask, an open popup window, PanelCanoperate), as the screen would refuse it.</summary>
    public static bool Click(Component target)
    {
        if (!target.gameObject.activeInHierarchy) return false;
        for (var t = target.transform; t != null; t = t.parent)
            if (t.GetComponent<CanvasGroup>() is CanvasGroup g && !g.blocksRaycasts) return false;
        var canvas = PanelMainUIController.Instance;
        var layers = new[] { canvas.PanelBottom, canvas.PanelTop, canvas.PanelMask, canvas.PanelPopupWindow, canvas.PanelCanoperate }
            .OrderBy(l => l.transform.GetSiblingIndex()).ToArray(); // as the canvas stacks them
        // This is the index of the layer holding the target in canvas stacking order. If the
        // target is under no layer the index is -1, so every active layer counts as a cover above
        // it.
        int own = Array.FindIndex(layers, l => Under(target.transform, l.transform));
        foreach (var cover in layers.Skip(own + 1))
            if (cover.activeSelf && cover != canvas.PanelTop && (cover != canvas.PanelPopupWindow || cover.transform.childCount > 0)) return false;
        // A ChessUnit that also carries a Button still goes through its pointer trigger, as a
        // piece is clicked on screen.
        if (target.GetComponent<Button>() is Button b && !(target is ChessUnit))
        {
            if (!b.IsInteractable()) return false;
            b.OnPointerClick(new PointerEventData(null));
            return true;
        }
        var trigger = target.GetComponent<LongPressOrClickEventTrigger>();
        // Down and up are sent in the same frame, so the trigger sees a click and not a long
        // press.
        trigger.OnPointerDown(new PointerEventData(null));
        trigger.OnPointerUp(new PointerEventData(null));
        return true;
    }

    static bool Under(Transform t, Transform parent) { for (; t != null; t = t.parent) if (t == parent) return true; return false; }

    /// <summary>allocation_role from the server (Jack is the player or the opponent), the VS panel and identity toast
    /// played out, then Jack draws <paramref name="jackCard"/> (the player clicks its back, or the opponent's
    /// jack_choose_card comes in) and the card is shown and put away.</summary>
    public static void Roles(bool iAmJack, ChessUnitKind jackCard, string jackCards = "0,1,2,3,4,5,6,7")
    {
        // role_kind 0 makes the player Jack and 1 makes the player the detective. The message is
        // addressed with the player's own userid.
        Send("allocation_role", Me, ("role_kind", iAmJack ? 0 : 1), ("jack_cards", jackCards));
        if (iAmJack)
            Click(InnocentBack(jackCard));
        else
            Server.Send(Msg("jack_choose_card", Opponent, ("jack_choose_card", (int)jackCard)));
        // The wait is on the game state, not on the click or message. The card counts as drawn
        // only once `_jackChessUnitKind` matches.
        World.Until(() => State._jackChessUnitKind == jackCard, "Jack's card drawn");
        Idle();
    }

    public static Button InnocentBack(ChessUnitKind kind) =>
        Cards._innocentCardList.transform.Find("CardList/" + kind + "/back").GetComponent<Button>();

    /// <summary>system_allocation_card: the first four are the odd day's cards, the last four the even day's.</summary>
    public static void Deal(string cards = "0,1,2,3,4,5,6,7") => Send("system_allocation_card", Me, ("game_cards", cards));

    public static Button RoleCardFront(ChessUnitKind kind) =>
        Cards._roleCardList.transform.Find("CardList/" + kind + "/front").GetComponent<Button>();
}
