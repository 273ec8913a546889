/*
 * Tests game_scene by driving it through GameBoard. Each test resets World and starts the player
 * in a room with the server peer, then usually draws Jack's card and deals. After that, the server
 * peer sends game messages (end_round, search_route, move_chess, game_end, gameinfo, roomtimer) or
 * the player clicks. The asserts check what the scene shows and what the player's client sent into
 * the room. The order matters: Start before Roles, and Roles before Deal. After a Send or a click,
 * Idle or wait before reading G.Sent. Resume replays a reconnect by sending a gameinfo built from
 * the pieces' current hexes.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using G = GameBoard;
using K = ChessUnitKind;

/// <summary>End of day, accuse, give up, game end, resume, turn timer.</summary>
public class GameFlowTests
{
    /// <summary>
    /// Toasts seen so far, shared by every test in the class through Watch; Play clears it, so
    /// toasts from an earlier test never satisfy a later Contains.
    /// </summary>
    static readonly List<string> Seen = new List<string>();

    /// <summary>Runs frames until <paramref name="done"/>, noting every toast shown meanwhile.</summary>
    static void Watch(System.Func<bool> done, string what) =>
        World.Until(() => { Seen.AddRange(World.Toasts().Except(Seen)); return done(); }, what);

    /// <summary>
    /// Leaves the game at day 1 round 1, where the detective picks a card, so the player is under
    /// the mask exactly when iAmJack is true.
    /// </summary>
    static void Play(bool iAmJack, K jack)
    {
        // Reset must come first; Start registers prefabs and loads game_scene on the fresh world.
        World.Reset();
        Seen.Clear();
        G.Start();
        // Roles waits until Jack's kind is set, so Deal below never runs before the draw.
        G.Roles(iAmJack, jack);
        G.Deal();
    }

    /// <summary>
    /// Reads the left bar's suspect list in sibling order as kind numbers, e.g. "1,2,5,6" once four
    /// characters have been struck.
    /// </summary>
    static string Suspects() => string.Join(",", G.LeftBar.Find("Suspect/SuspectList").Cast<Transform>().Select(t => (int)t.GetComponent<CardLongPressScaleTool>().chessUnitKind));
    /// <summary>
    /// True when the piece shows the grey icon that BuildScene gave each character, the way a
    /// struck suspect looks.
    /// </summary>
    static bool Grey(K k) => G.Chess(k).GetComponent<Image>().sprite == G.Chess(k)._grayIcon;
    /// <summary>
    /// Null while no confirm window sits in the popup layer; tests poll it with World.Until because
    /// the window opens a few frames after the click.
    /// </summary>
    static UIConfirmWindowController Confirm => PanelMainUIController.Instance.PanelPopupWindow.transform.Find("UIConfirmWindowPanel")?.GetComponent<UIConfirmWindowController>();
    /// <summary>
    /// Sent without waiting, unlike G.Send; the caller must Watch or Until for its effects. nextDay
    /// is the day that follows the one being ended.
    /// </summary>
    static void EndDay(int nextDay) => G.Server.Send(G.Msg("end_round", G.Opponent, ("day", nextDay), ("round", 1), ("isAddedDay", 1)));

    /// <summary>Another piece goes there: the route search, then the move, as the server sends them.</summary>
    static void Move(K kind, int c, int r)
    {
        // A route search first, so the move arrives in the same order as when the server relays a
        // player's move; G.Send waits for the echo and for Map to go idle.
        G.Send("search_route", G.Opponent, ("move_chess", (int)kind), ("route_form", 1), ("chess_kind", "person"));
        // The target is given as the hex's _mapNumber, not as (col,row).
        G.Send("move_chess", G.Opponent, ("move_chess", (int)kind), ("target_position", G.Hex(c, r)._mapNumber), ("chess_kind", "person"), ("IsGoodlayCall", 0));
    }

    [Fact]
    public void EndOfDayChecksWitnessesStrikesSuspectsTakesTheLightAndDealsTheNextDay()
    {
        // Jack is John Smith at (5,1), seen at the end of day 1, so the unseen suspects are
        // struck.
        Play(true, K.John_Smith);
        EndDay(2);

        // Waits for both the toast and light1's removal; the exposed toast may come and go
        // meanwhile, which is why Watch keeps a record of it.
        Watch(() => Seen.Contains("第 1 天结束") && G.Chess(K.light1) == null, "the end of day 1");
        G.Idle();
        Assert.Contains("杰克暴露中", Seen);
        // Exactly one suspect_list must go out for one ended day.
        var sent = Assert.Single(G.Sent("suspect_list"));
        Assert.Equal(1, (int)sent["jack_expose"]);
        // Exposed is the sprite BuildScene wired into Map as _img_exposeStatus0.
        Assert.Equal(G.Exposed, G.LeftBar.Find("ExposeFlag/ExposeStatus").GetComponent<Image>().sprite);
        Assert.Equal("1,2,5,6", Suspects());
        Assert.True(Grey(K.Sherlock_Holmes) && Grey(K.Jeremy_Bert) && !Grey(K.John_Smith) && !Grey(K.John_H_Watson));
        // light1 stood on (6,0); its holder must be empty now, not just the piece gone.
        Assert.Null(G.Hex(6, 0)._putOnObject);
        Assert.NotNull(G.Chess(K.light2));
        // The default deal "0,1,...,7" gives day 2 its last four cards, so these fronts are the
        // ones on offer.
        foreach (var k in new[] { K.Sergeant_Goodley, K.Miss_Stealthy, K.Sir_William_Gull, K.Jeremy_Bert })
            Assert.True(G.Cards._roleCardList.transform.Find("CardList/" + k + "/front").gameObject.activeSelf);
        // Register placed the list at y -950; back at zero means it is on screen.
        Assert.Equal(Vector3.zero, G.Cards._roleCardList.transform.localPosition);
        Assert.Equal((2, 1), (G.State.CurrentDay, G.State.CurrentRound));
        Assert.False(G.Masked);
    }

    /// <summary>Jack is seen next to a lit lamp, next to a character, in Watson's lantern; unseen alone in the dark
    /// and on a well whose only other character stands on another well. Seen: the unseen are struck; unseen: the seen.</summary>
    [Theory]
    [InlineData(K.John_Smith, -1, false, 1, "1,2,5,6")]
    [InlineData(K.Miss_Stealthy, -1, false, 1, "1,2,5,6")]
    [InlineData(K.Sherlock_Holmes, 5, false, 1, "0,1,2,5,6")]
    [InlineData(K.Jeremy_Bert, -1, false, 0, "0,3,4,7")]
    [InlineData(K.Inspector_Lestrade, -1, true, 0, "0,3,4,7")]
    public void WitnessCheck(K jack, int lantern, bool onWells, int exposed, string suspects)
    {
        // With lantern -1 no rotate is sent, and Watson keeps his starting 30-degree lantern.
        Play(true, jack);
        if (lantern >= 0) G.Send("john_H_Waston_rotate", G.Opponent, ("john_H_Waston_angle_index", lantern));
        if (onWells)
        {
            Move(K.Miss_Stealthy, 1, 2);
            Move(K.Inspector_Lestrade, 3, 6);
            // Checks that both moves landed, so a refused move cannot pass for an unseen Jack.
            Assert.Equal(((1, 2), (3, 6)), (G.At(K.Miss_Stealthy), G.At(K.Inspector_Lestrade)));
        }
        EndDay(2);

        // Polls for the client's suspect_list; its first entry carries the verdict.
        World.Until(() => G.Sent("suspect_list").Count > 0, "suspect_list");
        Assert.Equal(exposed, (int)G.Sent("suspect_list")[0]["jack_expose"]);
        // The seen rows keep "1,2,5,6" or "0,1,2,5,6"; the unseen rows keep the complement,
        // "0,3,4,7".
        Assert.Equal(suspects, Suspects());
    }

    [Fact]
    public void AnOddDayGetsItsTitlesItsLightRemovedAndTheServersNewCards()
    {
        // The player is the detective here, so Jack's identity plays no part in the titles, the
        // light or the new cards.
        Play(false, K.Jeremy_Bert);
        EndDay(2);
        Watch(() => Seen.Contains("第 1 天结束"), "the end of day 1");
        G.Idle();
        EndDay(3);
        Watch(() => Seen.Contains("第 2 天结束"), "the end of day 2");
        G.Idle();
        // A reversed deal, so the round track's order below shows that the bar follows the new
        // deal and not the old one.
        G.Deal("7,6,5,4,3,2,1,0");

        // One suspect_list per ended day.
        Assert.Equal(2, G.Sent("suspect_list").Count);
        // light1 went at the end of day 1 and light2 at the end of day 2.
        Assert.Null(G.Chess(K.light2));
        Assert.Equal("第三天", G.Map._oddDayTitle.text);
        Assert.Equal("第四天", G.Map._evenDayTitle.text);
        // The names follow the deal "7,6,5,4,3,2,1,0" card by card, so Jeremy_Bert is first and
        // Sherlock_Holmes last.
        Assert.Equal("Jeremy_Bert,Sir_William_Gull,Miss_Stealthy,Sergeant_Goodley,Inspector_Lestrade,John_Smith,John_H_Watson,Sherlock_Holmes",
            string.Join(",", G.Map._roundCardRightBar.Cast<Transform>().Select(t => t.name)));
        // Day 3 offers the first four dealt (7,6,5,4): Jeremy_Bert's front shows and Holmes's,
        // dealt last, does not.
        Assert.True(G.RoleCardFront(K.Jeremy_Bert).gameObject.activeSelf && !G.RoleCardFront(K.Sherlock_Holmes).gameObject.activeSelf);
        Assert.Equal(CMD.detective_choose_firstcard, G.State.Player_CMD);
        Assert.False(G.Masked);
    }

    /// <summary>The detective plays Holmes, whose route reaches John Smith three hexes away.</summary>
    static void HolmesRoute()
    {
        // The player is the detective, and Jack is John Smith at (5,1).
        Play(false, K.John_Smith);
        Assert.True(G.Click(G.RoleCardFront(K.Sherlock_Holmes)));
        G.Idle();
        // The search comes from the server under the player's id, as the echo of the card just
        // played; move_chess 0 is Holmes.
        G.Send("search_route", G.Me, ("move_chess", 0), ("route_form", 1), ("chess_kind", "person"));
        // (5,1) must be reachable so the next click can land Holmes on John Smith.
        Assert.Contains((5, 1), G.Highlighted());
    }

    [Fact]
    public void AccuseMovesOntoACharacterAndSendsCatchJack()
    {
        HolmesRoute();
        // A ChessUnit is clicked through its LongPressOrClickEventTrigger, not its Button, so this
        // clicks the piece itself.
        Assert.True(G.Click(G.Chess(K.John_Smith)));
        World.Until(() => Confirm != null, "the confirm window");
        Assert.Equal("你确定要检查修灯工乔治的身份吗？", Confirm._labelText.text);
        // Confirming must send both catch_jack and the move onto the accused hex.
        Assert.True(G.Click(Confirm._confirmBtn));

        World.Until(() => G.Sent("catch_jack").Count > 0, "catch_jack");
        Assert.Equal((int)K.John_Smith, (int)G.Sent("catch_jack")[0]["target_chess"]);
        // Only one move_chess, onto (5,1), where Holmes ends up.
        Assert.Equal(G.Hex(5, 1)._mapNumber, (int)Assert.Single(G.Sent("move_chess"))["target_position"]);
        Assert.Equal((5, 1), G.At(K.Sherlock_Holmes));
    }

    [Fact]
    public void AccuseCancelledThenAnEmptyHexIsAPlainMove()
    {
        HolmesRoute();
        G.Click(G.Chess(K.John_Smith));
        World.Until(() => Confirm != null, "the confirm window");
        G.Click(Confirm._cancelBtn);
        // Waits for the window to close before the extra frames, so a late move_chess would still
        // be caught by the next Assert.
        World.Until(() => Confirm == null, "the window closed");
        EngineHost.Frames(30);
        Assert.Empty(G.Sent("move_chess"));

        // An empty street hex: the click must move Holmes with no confirm window.
        Assert.True(G.Click(G.Hex(4, 2)));
        World.Until(() => G.At(K.Sherlock_Holmes) == (4, 2), "Holmes moved");
        G.Idle();
        Assert.Null(Confirm);
        Assert.Single(G.Sent("move_chess"));
        Assert.Empty(G.Sent("catch_jack"));
        // John Smith stays put; a plain move displaces no one.
        Assert.Equal((5, 1), G.At(K.John_Smith));
    }

    static GameOptionsPanelController Options()
    {
        // Click refuses anything under an active PanelMask, so Jack opens the options with Escape
        // instead.
        if (G.Masked)
            EngineHost.PressKey(KeyCode.Escape); // the settings button lies under the mask
        else
            Assert.True(G.Click(G.RightBar.Find("SettingBtn").GetComponent<Button>()));
        // One frame for the panel to be added to the popup layer before it is looked up.
        EngineHost.Frame();
        var options = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("GameOptionsPanel").GetComponent<GameOptionsPanelController>();
        EngineHost.Frames(2);
        // Register made give-up non-interactable and Click refuses such a button, so this passes
        // only once the panel has enabled it.
        Assert.True(G.Click(options._giveUpBtn));
        World.Until(() => Confirm != null, "the confirm window");
        Assert.Equal("确定要认输么？", Confirm._labelText.text);
        return options;
    }

    /// <summary>Either player gives up: the detective in his turn, or Jack waiting under the mask.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GiveUpSendsPlayerGiveUp(bool iAmJack)
    {
        Play(iAmJack, K.Jeremy_Bert);
        // Day 1 round 1 is the detective's turn, so only Jack is masked.
        Assert.Equal(iAmJack, G.Masked);
        var options = Options();
        Assert.True(G.Click(Confirm._confirmBtn));
        // options == null turns true once the panel is destroyed, by Unity's object equality.
        World.Until(() => G.Sent("player_give_up").Count == 1 && options == null, "player_give_up");
    }

    [Fact]
    public void GiveUpCancelledSendsNothing()
    {
        Play(false, K.Jeremy_Bert);
        var options = Options();
        Assert.True(G.Click(Confirm._cancelBtn));
        World.Until(() => options == null && Confirm == null, "the windows closed");
        // Thirty idle frames in which a delayed player_give_up would still show up.
        EngineHost.Frames(30);
        Assert.Empty(G.Sent("player_give_up"));
    }

    /// <summary>
    /// Null until the game_end message has opened the end panel.
    /// </summary>
    static Transform EndPanel => PanelMainUIController.Instance.PanelPopupWindow.transform.Find("UIEndGamePanel");

    /// <summary>The server's game_end (winner 0: Jack's side); 5 (give up) is carried out at once, even before Jack drew.</summary>
    [Theory]
    [InlineData(true, K.John_Smith, 0, 0, "bg_game_win", "JohnSmith_card", "img_jack_escape", "杰克成功逃走，杰克胜利！")]
    [InlineData(false, K.Miss_Stealthy, 0, 1, "bg_game_lose", "MissStealthy_card", "img_jack_hide", "未能抓到真正的杰克，杰克胜利！")]
    [InlineData(false, K.Sir_William_Gull, 1, 3, "bg_game_win", "SirWilliamGull_card", "img_jack_arrested", "杰克被成功逮捕，警探胜利！")]
    [InlineData(true, K.Jeremy_Bert, 1, 3, "bg_game_lose", "JeremyBert_card", "img_jack_arrested", "杰克被成功逮捕，警探胜利！")]
    [InlineData(true, K.Sherlock_Holmes, 0, 4, "bg_game_win", "SherlockHolmes_card", null, "")]
    [InlineData(false, K.Inspector_Lestrade, 1, 5, "bg_game_win", "InspectorLestrade_card", "img_jack_hide", "对手认输，游戏胜利！")]
    [InlineData(true, K.defaultKind, 1, 5, "bg_game_lose", "innocent_back", "img_jack_hide", "游戏失败！")]
    public void GameEndShowsTheRightPictureAndText(bool iAmJack, K jack, int winner, int overtype, string bg, string card, string logo, string text)
    {
        // Only Start: these rows need no deal, and the defaultKind row ends the game before any
        // card is drawn.
        World.Reset();
        G.Start();
        // The player is made Jack but never draws, so the end panel falls back to innocent_back.
        if (jack == K.defaultKind)
            G.Send("allocation_role", G.Me, ("role_kind", 0), ("jack_cards", "0,1,2,3,4,5,6,7"));
        else
            G.Roles(iAmJack, jack);
        // Not G.Send: the panel is awaited below, whether or not Map's queue ever drains.
        G.Server.Send(G.Msg("game_end", G.Opponent, ("winner", winner), ("overtype", overtype)));

        World.Until(() => EndPanel != null && EndPanel.localScale == Vector3.one, "the end panel");
        var picture = EndPanel.GetChild(0);
        // Instantiated prefabs carry a "(Clone)" suffix, which is stripped so names compare with
        // the registered ones.
        var parts = picture.Cast<Transform>().Select(t => t.name.Replace("(Clone)", "")).ToList();
        Assert.Equal(bg, picture.name.Replace("(Clone)", ""));
        // A null logo row, such as overtype 4, expects only the card and the text.
        Assert.Equal(new[] { card, logo, "EndText" }.Where(n => n != null), parts);
        // ?? "" lets a null text match the "" row.
        Assert.Equal(text, picture.Find("EndText(Clone)").GetComponent<Text>().text ?? "");
    }

    /// <summary>The game ends with Jack, the player, waiting under the mask; Confirm, or the back key, leads back.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GameEndConfirmRefreshesBothPlayersAndReturnsToTheRoom(bool backKey)
    {
        World.Reset();
        // The hall's panels must be registered, or the return to the room has nothing to open.
        HallPanels.Register();
        G.Start();
        G.Roles(true, K.John_Smith);
        G.Deal();
        // Jack waits under the mask, which the Confirm click or the back key must get past.
        Assert.True(G.Masked);
        G.EndGame();
        // The opponent's nickname changes on the web server, so the refresh after Confirm must
        // fetch "Bobby" rather than keep "Bob".
        using (var http = new System.Net.Http.HttpClient())
            http.Send(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, WebManager.ServerUrl + "user/update")
            { Content = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string> { ["userid"] = G.Opponent, ["nickname"] = "Bobby" }) });

        if (backKey)
            EngineHost.PressKey(KeyCode.Escape);
        else
            Assert.True(G.Click(EndPanel.Find("Confirmbtn").GetComponent<Button>()));
        World.Until(() => World.Scene == "hall_scene" && PanelMainUIController.Instance.PanelBottom.transform.Find("UIRoomPanel") != null, "the room");
        // Returning to the room asks the server for the player's info.
        Assert.Equal((string)G.Server.WaitFor("request_userinfo")["userid"], G.Me);
        Assert.Equal("Bobby", GameDefaultManager._otherPlayerModel.nickname);
        Assert.Equal("Alice", GlobalListener.Instance.UserModel.nickname);
        // The loading panel raised during the refresh must be gone once the room shows.
        Assert.Null(PanelMainUIController.Instance.PanelPopupTip.transform.Find("LoadingPanel"));
    }

    /// <summary>Both refreshes fail in the same frame (the web server out of reach): the panel closes once.</summary>
    [Fact]
    public void GameEndConfirmWithBothRefreshesFailedReturnsToTheRoomOnce()
    {
        World.Reset();
        HallPanels.Register();
        G.Start();
        G.Roles(true, K.John_Smith);
        // No deal: Jack waits for the draw's result when the game ends.
        var end = G.EndGame();
        int closed = 0;
        // _confirmBtnOnClick is a static event; counting its calls shows whether the two failed
        // refreshes close the panel twice.
        UIEndGamePanel._confirmBtnOnClick += () => closed++;
        string url = WebManager.ServerUrl;
        // Both web refreshes fail at once.
        WebManager.ServerUrl = "http://127.0.0.1:1/"; // nothing listens there
        Assert.True(G.Click(end.Find("Confirmbtn").GetComponent<Button>()));
        System.Threading.Thread.Sleep(500); // both answers are in before the next frame
        // Restored before the room loads, so what follows reaches the web server again.
        WebManager.ServerUrl = url;
        World.Until(() => World.Scene == "hall_scene" && PanelMainUIController.Instance.PanelBottom.transform.Find("UIRoomPanel") != null, "the room");
        Assert.Equal(1, closed);
    }

    /// <summary>The server's gameinfo after a reconnect: every piece where the server says, the rest as given.</summary>
    static void Resume(bool iAmJack, int day, int round, int status, params (string key, object value)[] fields)
    {
        // Every piece, including the hidden empty police-board holders, is listed with the hex it
        // stands on.
        var locations = new JsonData();
        locations.SetJsonType(JsonType.Array);
        foreach (Transform t in GameDefaultManager._chessTrans)
        {
            var piece = t.GetComponent<ChessUnit>();
            // Holmes alone is moved to (4,2), so the asserts can tell the server's locations from
            // the scene's old ones.
            var hex = piece.chessUnitKind == K.Sherlock_Holmes ? G.Hex(4, 2) : piece._standAtMapTransform.GetComponent<MapUnit>();
            locations.Add(new JsonData { ["map_num"] = hex._mapNumber, ["chess_num"] = (int)piece.chessUnitKind });
        }
        var m = G.Msg("gameinfo", G.Me, ("jack_name", iAmJack ? G.Me : G.Opponent), ("canoperate", 1), ("jack_choose_card", (int)K.John_Smith),
            ("game_cards", "0,1,2,3,4,5,6,7"), ("day", day), ("round", round), ("choosed_cards", ""), ("jack_expose", 0),
            ("jack_cards", "0,1,2,3,4,5,6,7"), ("jack_suspect_list", "0,1,2,3,4,5,6,7"), ("detective_suspect_list", "0,1,2,3,4,5,6,7"),
            ("locations", locations), ("john_H_Waston_angle_index", 0), ("status", status), ("current_round_card", 0),
            ("move_status", 0), ("route_form", 1), ("skill_status", 0), ("movenum", 0));
        // Overrides fields by key. Values must be int, string or JsonData, since anything else
        // reaches the (string) cast.
        foreach (var (k, v) in fields) m[k] = v is int i ? new JsonData(i) : v as JsonData ?? new JsonData((string)v);
        // msg_type 1 instead of Msg's 2 marks the whole-game snapshot.
        m["msg_type"] = 1;
        var before = G.Map;
        G.Server.Send(m);
        // A new Map instance shows that game_scene was reloaded, not merely updated.
        World.Until(() => G.Map != null && G.Map != before && G.Map._left_bar != null, "game_scene reloaded");
        EngineHost.Frames(130);
    }

    /// <summary>
    /// choosed_cards entries in play order; isjack 1 puts the Jack mark on the card, 0 the
    /// detective mark.
    /// </summary>
    static JsonData Chosen(params (K card, int isjack)[] cards)
    {
        var a = new JsonData();
        a.SetJsonType(JsonType.Array);
        foreach (var (c, j) in cards) a.Add(new JsonData { ["card"] = (int)c, ["isjack"] = j });
        return a;
    }

    [Fact]
    public void GameinfoRebuildsTheGame()
    {
        World.Reset();
        G.Start();
        // Day 4 round 2, as the detective; five cards are already played.
        Resume(false, 4, 2, (int)ResetGame_Status.WaitForEnd, ("jack_expose", 1), ("detective_suspect_list", "0,2,5"), ("john_H_Waston_angle_index", 5),
            ("choosed_cards", Chosen((K.Inspector_Lestrade, 0), (K.Sherlock_Holmes, 1), (K.John_H_Watson, 1), (K.John_Smith, 0), (K.Jeremy_Bert, 1))));

        var bar = G.Map._roundCardRightBar.Cast<Transform>().ToList();
        // The five played cards come first, in the order chosen, followed by the three unplayed
        // ones.
        Assert.Equal("3,0,1,2,7,5,6,4", string.Join(",", bar.Select(t => (int)t.GetComponent<CardLongPressScaleTool>().chessUnitKind)));
        // A red channel under 0.9 marks a darkened, played card: five T's, then three F's.
        Assert.Equal("TTTTTFFF", string.Concat(bar.Select(t => t.GetComponent<Image>().color.r < 0.9f ? "T" : "F")));
        Assert.Contains("杰克", G.RoleCardFront(K.Jeremy_Bert).transform.Find("Image/Text").GetComponent<Text>().text);
        Assert.Contains("警探", G.RoleCardFront(K.Inspector_Lestrade).transform.Find("Image/Text").GetComponent<Text>().text);
        // An unplayed card has no mark and can still be chosen.
        Assert.False(G.RoleCardFront(K.Miss_Stealthy).transform.Find("Image").gameObject.activeSelf);
        Assert.True(G.RoleCardFront(K.Miss_Stealthy).interactable);
        Assert.Equal(("第三天", "第四天"), (G.Map._oddDayTitle.text, G.Map._evenDayTitle.text));
        // light3 went at the end of day 3; light4 stays for day 4.
        Assert.True(G.Chess(K.light3) == null && G.Chess(K.light4) != null);
        Assert.Equal(G.JackGreen, G.LeftBar.Find("UserInfoLeft/avatar/role").GetComponent<Image>().sprite);
        Assert.Equal(G.PoliceGreen, G.RightBar.Find("UserInfoRight/avatar/role").GetComponent<Image>().sprite);
        var jackCard = G.LeftBar.Find("JackCard/JackRole/JackCard");
        // Jack's card shows its back to the detective.
        Assert.True(jackCard.Find("back").gameObject.activeSelf && !jackCard.Find("front").gameObject.activeSelf);
        Assert.Equal(G.Exposed, G.LeftBar.Find("ExposeFlag/ExposeStatus").GetComponent<Image>().sprite);
        Assert.Equal("0,2,5", Suspects());
        Assert.True(Grey(K.John_H_Watson) && !Grey(K.John_Smith));
        Assert.Equal((4, 2), G.At(K.Sherlock_Holmes));
        // Holmes is placed on the hex's position, not just linked to it.
        Assert.Equal(G.Hex(4, 2).transform.localPosition, G.Chess(K.Sherlock_Holmes).transform.localPosition);
        Assert.Equal(0.5f, G.Hex(6, 2).transform.Find("highlight_img").GetComponent<Image>().color.a, 3);
        // Day 4 round 2 is track index 5: (5 % 4 == 1) xor (5 >= 4) is false, a police round, so
        // it turns green.
        Assert.Equal(G.PoliceGreen, G.Map._showRound.GetChild(5).GetComponent<Image>().sprite);
        Assert.False(G.Masked);
    }

    /// <summary>What the resumed game shows: the alibi list (its title), the role card list, the power-or-move box,
    /// a route, Watson's lantern handle, the pieces marked for a click.</summary>
    static string Shown()
    {
        // Builds a space-separated summary. "alibis" gets the title's first two characters when
        // the title has any; "route" gets the count of clickable hexes. Selected pieces are added
        // by name, sorted.
        var s = new List<string>();
        var title = G.Cards._innocentCardList.transform.Find("Title/Text").GetComponent<Text>().text ?? "";
        // Substring takes at most two characters; Trim drops the trailing space when the title is
        // empty.
        if (G.Cards._innocentCardList.transform.localPosition == Vector3.zero) s.Add(("alibis " + title.Substring(0, System.Math.Min(2, title.Length))).Trim());
        if (G.Cards._roleCardList.transform.localPosition == Vector3.zero) s.Add("roles");
        if (PanelMainUIController.Instance.PanelPopupWindow.transform.Find("MessageBox") != null) s.Add("box");
        if (G.Highlighted().Count > 0) s.Add("route" + G.Highlighted().Count);
        if (G.Chess(K.John_H_Watson).transform.Find("RotateAngle").gameObject.activeSelf) s.Add("lantern");
        s.AddRange(GameDefaultManager._chessTrans.Cast<Transform>().Where(t => t.Find("select_effect").gameObject.activeSelf).Select(t => t.name).OrderBy(n => n));
        return string.Join(" ", s);
    }

    [Theory]
    [InlineData(ResetGame_Status.ChooseJackCard, true, K.Sherlock_Holmes, 0, "alibis")]
    [InlineData(ResetGame_Status.ChoosePlayerCard, false, K.Sherlock_Holmes, 0, "roles")]
    [InlineData(ResetGame_Status.ChooseSkillOrMoveWindow, false, K.John_Smith, 0, "box")]
    [InlineData(ResetGame_Status.ChooseSkillThing, false, K.John_Smith, 0, "light1 light2 light3 light4 light5 light6")]
    [InlineData(ResetGame_Status.ChooseSkillThing, false, K.Inspector_Lestrade, 0, "PoliceBoardA PoliceBoardB")]
    [InlineData(ResetGame_Status.ChooseSkillThing, false, K.Jeremy_Bert, 0, "cap0 cap1")]
    [InlineData(ResetGame_Status.MoveSearchRoute, false, K.Sherlock_Holmes, 1, "route22 Sherlock_Holmes")]
    [InlineData(ResetGame_Status.MoveSearchRoute, false, K.Sherlock_Holmes, 2, "route19 Sherlock_Holmes")]
    [InlineData(ResetGame_Status.HolmesChooseInnocent, false, K.Sherlock_Holmes, 0, "alibis 夏洛")]
    [InlineData(ResetGame_Status.WatsonChooseSkill, false, K.John_H_Watson, 0, "lantern")]
    [InlineData(ResetGame_Status.GoodleyChooseRole, false, K.Sergeant_Goodley, 0,
        "Inspector_Lestrade Jeremy_Bert John_H_Watson John_Smith Miss_Stealthy Sherlock_Holmes Sir_William_Gull")]
    public void GameinfoResumesEachStatus(ResetGame_Status status, bool iAmJack, K card, int routeForm, string shown)
    {
        // Each row resumes from a bare start: day 1 round 1, with only the status and the round
        // card changed.
        World.Reset();
        G.Start();
        if (status == ResetGame_Status.ChooseJackCard)
            Resume(iAmJack, 1, 1, (int)status, ("jack_choose_card", ""), ("game_cards", ""));
        else
            Resume(iAmJack, 1, 1, (int)status, ("current_round_card", (int)card), ("route_form", routeForm), ("movenum", 1));
        Assert.Equal(shown, Shown());
    }

    [Fact]
    public void GameinfoDuringJacksDrawTakesHisChoice()
    {
        World.Reset();
        G.Start();
        // The player resumes as Jack who has not drawn yet.
        Resume(true, 1, 1, (int)ResetGame_Status.ChooseJackCard, ("jack_choose_card", ""), ("game_cards", ""));
        G.Idle();
        // Click refuses a covered back, so this proves the alibi list is on offer after the
        // resume.
        Assert.True(G.Click(G.InnocentBack(K.Jeremy_Bert)));
        G.Idle();
        Assert.Equal(K.Jeremy_Bert, G.State._jackChessUnitKind);
        // The drawn card must be placed on the left bar.
        Assert.NotNull(G.LeftBar.Find("JackCard/JackRole/JackCard"));
        // After the deal the role card list is on screen.
        G.Deal();
        Assert.Equal(Vector3.zero, G.Cards._roleCardList.transform.localPosition);
    }

    [Fact]
    public void RoomTimerCountsDownOnScreenAndHidesAtZero()
    {
        Play(false, K.Jeremy_Bert);
        var timer = G.RightBar.Find("Timerbg/Timer").gameObject;
        var text = timer.transform.Find("Text").GetComponent<Text>();
        // Sent without waiting; the countdown is read frame by frame below.
        G.Server.Send(G.Msg("roomtimer", G.Me, ("timenum", 3)));
        var shown = new List<string>();
        World.Until(() => timer.activeSelf, "the timer");
        // Records each text change until the timer hides, so a skipped or repeated second shows in
        // the list.
        World.Until(() => { if (shown.LastOrDefault() != text.text) shown.Add(text.text); return !timer.activeSelf; }, "the timer hidden");
        // Every second from 3 down to 0 shows before the timer hides.
        Assert.Equal(new[] { "3", "2", "1", "0" }, shown);
    }
}
