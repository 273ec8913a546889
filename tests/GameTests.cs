/*
 * Drives the game scene end to end: each test resets World, starts the board with G.Start, sets
 * the roles and the dealt cards, then clicks scene objects or injects opponent messages with
 * G.Send or G.Server.Send. It then checks both the scene and the messages recorded by G.Sent. The
 * helpers at the top set up the detective's first turn, press popup buttons, inject route searches
 * and click hexes, and every click is followed by G.Idle before anything is asserted. Hexes are
 * (column, row) pairs, and the integer codes of K used in messages can be read off the tests
 * themselves, e.g. Sherlock_Holmes is 0 and Inspector_Lestrade is 3.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using G = GameBoard;
using K = ChessUnitKind;

/// <summary>The game on game_scene: roles, rounds, moving a character, the characters' powers.</summary>
public class GameTests
{
    /// <summary>
    /// Top UI panel; the VS panel appears as its child once roles are allocated.
    /// </summary>
    static Transform Top => PanelMainUIController.Instance.PanelTop.transform;
    /// <summary>
    /// Prompt text of a card list, read from its Title/Text child; it tells whose pick the list is
    /// asking for.
    /// </summary>
    static string Title(GameObject list) => list.transform.Find("Title/Text").GetComponent<Text>().text;
    /// <summary>
    /// A hex counts as lit when its highlight image is more than 10% opaque, so a faded or cleared
    /// highlight reads as unlit.
    /// </summary>
    static bool Lit(int c, int r) => G.Hex(c, r).transform.Find("highlight_img").GetComponent<Image>().color.a > 0.1f;

    /// <summary>Detective on day 1 round 1 (the detective's turn), <paramref name="card"/> dealt first and picked.</summary>
    static void MyTurnWith(K card)
    {
        // Roles(false, ...) puts this side on the detective's team, with Jeremy_Bert as Jack's
        // card.
        World.Reset();
        G.Start();
        G.Roles(false, K.Jeremy_Bert);
        // Deals card first, then the other codes 0 to 7 in order; for Inspector_Lestrade (3) the
        // string is "3,0,1,2,4,5,6,7". Only the first four dealt cards are face up (see the
        // dealing test), so card has to come first to be clickable, and it must be one of the
        // codes 0 to 7.
        G.Deal(string.Join(",", new[] { (int)card }.Concat(Enumerable.Range(0, 8).Where(i => i != (int)card))));
        // The pick must succeed, which proves it is the detective's turn; Idle runs before the
        // caller goes on to the popup.
        Assert.True(G.Click(G.RoleCardFront(card)));
        G.Idle();
    }

    static void Press(string button)
    {
        // Popup buttons are found by name under MessageBox, e.g. MoveFirstBtn or SkillFirstBtn,
        // and the click must land for the test to go on.
        Assert.True(G.Click(PanelMainUIController.Instance.PanelPopupWindow.transform.Find("MessageBox/" + button).GetComponent<Button>()));
        G.Idle();
    }

    /// <summary>
    /// Injects the opponent's search_route for a person piece in the given route form; tests then
    /// read the hexes it highlights. Forms 0, 1 and 2 appear below, and form 2 is the one that
    /// opens exits for Jack after day one.
    /// </summary>
    static void Route(K chess, int form) =>
        G.Send("search_route", G.Opponent, ("move_chess", (int)chess), ("route_form", form), ("chess_kind", "person"));

    /// <summary>
    /// Clicks a hex and idles, failing the test at once if the hex refuses the click.
    /// </summary>
    static void ClickHex(int c, int r) { Assert.True(G.Click(G.Hex(c, r))); G.Idle(); }

    [Theory]
    [InlineData(true, 0, true)]
    [InlineData(false, 0, false)]
    [InlineData(false, 1, true)]
    public void AllocationRoleShowsTheRoleAndOnlyJackSeesHisDrawnCard(bool mine, int roleKind, bool iAmJack)
    {
        World.Reset();
        G.Start();
        // allocation_role carries the role and the eight card codes Jack draws from.
        G.Server.Send(G.Msg("allocation_role", mine ? G.Me : G.Opponent, ("role_kind", roleKind), ("jack_cards", "0,1,2,3,4,5,6,7")));
        World.Until(() => Top.Find("VSPanel") != null, "the VS panel");
        EngineHost.Frame();
        var vs = Top.Find("VSPanel").GetComponent<VSPanelController>();
        Assert.Equal(("Bob", "Alice"), (vs._leftNickName.text, vs._rightNickName.text));
        World.Until(() => PanelMainUIController.Instance.PanelPopupTip.transform.Find("ShowIdentityPanel") != null, "the identity toast");
        var identity = PanelMainUIController.Instance.PanelPopupTip.transform.Find("ShowIdentityPanel").GetComponent<ShowIdentityPanelController>();
        // The identity toast names Jack (杰克) or the detective (警探).
        Assert.Equal(iAmJack ? "本局你的身份是: 杰克" : "本局你的身份是: 警探", identity._identityTxt.text);
        Assert.Same(iAmJack ? G.JackGreen : G.PoliceGreen, G.RightBar.Find("UserInfoRight/avatar/role").GetComponent<Image>().sprite);
        G.Idle();
        var alibis = G.Cards._innocentCardList.transform.Find("CardList");
        Assert.Equal(8, alibis.childCount);
        // All eight alibi cards start face down on both sides.
        Assert.All(alibis.Cast<Transform>(), c => Assert.True(c.Find("back").gameObject.activeSelf && !c.Find("front").gameObject.activeSelf));
        // Only Jack can click a back to choose his card; for the detective the click fails, and
        // the choice comes in as the opponent's jack_choose_card message.
        Assert.Equal(iAmJack, G.Click(G.InnocentBack(K.Jeremy_Bert)));
        if (!iAmJack) G.Server.Send(G.Msg("jack_choose_card", G.Opponent, ("jack_choose_card", (int)K.Jeremy_Bert)));
        World.Until(() => G.LeftBar.Find("JackCard/JackRole/JackCard") != null, "Jack's card put in the left bar");
        G.Idle();
        var card = G.LeftBar.Find("JackCard/JackRole/JackCard");
        // Jack's card in the left bar shows its front only to Jack, yet both sides record
        // Jeremy_Bert as Jack's kind.
        Assert.Equal(iAmJack, card.Find("front").gameObject.activeSelf);
        Assert.Equal(!iAmJack, card.Find("back").gameObject.activeSelf);
        // jack_choose_card is sent exactly once by Jack and not at all by the detective.
        Assert.Equal(iAmJack ? 1 : 0, G.Sent("jack_choose_card").Count(m => (int)m["jack_choose_card"] == (int)K.Jeremy_Bert));
        Assert.Equal(K.Jeremy_Bert, G.State._jackChessUnitKind);
    }

    [Fact]
    public void DealtCardsArePickedInTurnAndEndRoundHandsThePlayOver()
    {
        World.Reset();
        G.Start();
        G.Roles(false, K.Jeremy_Bert);
        // The names asserted next follow this code order, which fixes the K codes used elsewhere:
        // 3 Lestrade, 5 Stealthy, 1 Watson, 2 Smith, 4 Goodley, 0 Holmes, 6 Gull, 7 Bert.
        G.Deal("3,5,1,2,4,0,6,7");
        var cards = G.Cards._roleCardList.transform.Find("CardList").Cast<Transform>().ToList();
        Assert.Equal(new[] { "Inspector_Lestrade", "Miss_Stealthy", "John_H_Watson", "John_Smith", "Sergeant_Goodley", "Sherlock_Holmes", "Sir_William_Gull", "Jeremy_Bert" }, cards.Select(c => c.name));
        // Only the first four dealt cards are face up.
        Assert.Equal(new[] { true, true, true, true, false, false, false, false }, cards.Select(c => c.Find("front").gameObject.activeSelf));
        var roundCards = G.RightBar.Find("RoundDetail/RoundCard");
        // One round-card slot for each of the eight cards.
        Assert.Equal(8, roundCards.childCount);
        Assert.Equal("警探方请选择一张要执行动作的角色", Title(G.Cards._roleCardList));
        Assert.False(G.Masked);
        var list = G.Cards._roleCardList.transform;
        // Position zero means the list is on screen; after a pick it sits at y -950.
        Assert.True(list.localPosition == Vector3.zero);

        Assert.True(G.Click(G.RoleCardFront(K.Miss_Stealthy)));
        G.Idle();
        Assert.True(list.localPosition == new Vector3(0, -950, 0), "the list slides away after the pick");
        // A single player_choosed_card message holds the picked code, 5 for Miss_Stealthy.
        Assert.Equal((int)K.Miss_Stealthy, (int)G.Sent("player_choosed_card").Single()["player_choosed_card"]);
        Assert.Contains("警探", G.RoleCardFront(K.Miss_Stealthy).transform.Find("Image/Text").GetComponent<Text>().text);
        // The picked card becomes the first round card.
        Assert.Equal("Miss_Stealthy", roundCards.GetChild(0).name);

        // After the route answer and a hex click, the piece stands on the new hex and the
        // end-round button is enabled.
        Route(K.Miss_Stealthy, 1);
        ClickHex(2, 2);
        Assert.Equal((2, 2), G.At(K.Miss_Stealthy));
        Assert.True(G.Map._endRoundBtn.interactable);
        Assert.True(G.Click(G.Map._endRoundBtn));
        G.Idle();
        var end = G.Sent("end_round").Single();
        // Ending day 1 round 1 reports day 1, round 2, isAddedDay 0.
        Assert.Equal((1, 2, 0), ((int)end["day"], (int)end["round"], (int)end["isAddedDay"]));
        // The played round's card is dimmed to red 0.5, while the next one stays at full 1.
        Assert.Equal(0.5f, roundCards.GetChild(0).GetComponent<Image>().color.r);
        Assert.Equal(1f, roundCards.GetChild(1).GetComponent<Image>().color.r);
        var round = G.RightBar.Find("RoundDetail/Round");
        // Round markers: the first is police blue, the second Jack green.
        Assert.Same(G.JackGreen, round.GetChild(1).GetComponent<Image>().sprite);
        Assert.Same(G.PoliceBlue, round.GetChild(0).GetComponent<Image>().sprite);
        Assert.Equal("杰克方请选择一张要执行动作的角色", Title(G.Cards._roleCardList));
        Assert.True(list.localPosition == Vector3.zero, "the list is shown again for the next pick");
        // With the pick now Jack's, the board is masked and a detective click on a face-up card is
        // refused.
        Assert.True(G.Masked);
        Assert.False(G.Click(G.RoleCardFront(K.John_Smith)));
    }

    [Fact]
    public void NewOddDayRetitlesTheDays()
    {
        World.Reset();
        G.Start();
        // Roles(true, ...) puts this side on Jack's team.
        G.Roles(true, K.Jeremy_Bert);
        G.Deal();
        Assert.Equal(("第一天", "第二天"), (G.Map._oddDayTitle.text, G.Map._evenDayTitle.text));
        // An opponent end_round for day 3 round 1 with isAddedDay 1 moves both titles on by two
        // days and updates the state's day and round, and the board ends up masked for this side.
        G.Send("end_round", G.Opponent, ("day", 3), ("round", 1), ("isAddedDay", 1));
        Assert.Equal(("第三天", "第四天"), (G.Map._oddDayTitle.text, G.Map._evenDayTitle.text));
        Assert.Equal((3, 1), (G.State.CurrentDay, G.State.CurrentRound));
        Assert.True(G.Masked);
    }

    [Fact]
    public void MoveFirstHighlightsTheRouteMovesAndUndoesTheMove()
    {
        MyTurnWith(K.Inspector_Lestrade);
        // Move-first sends the route search for Lestrade (code 3) in form 1 as a person piece.
        Press("MoveFirstBtn");
        var search = G.Sent("search_route").Single();
        Assert.Equal((3, 1, "person"), ((int)search["move_chess"], (int)search["route_form"], (string)search["chess_kind"]));
        Assert.Contains((4, 6), G.Highlighted());
        // One route marker object per highlighted hex.
        Assert.Equal(G.Highlighted().Count, GameDefaultManager._routeTrans.childCount);

        ClickHex(4, 6);
        // The move message carries the target hex's map number, not its column and row.
        Assert.Equal(G.Hex(4, 6)._mapNumber, (int)G.Sent("move_chess").Single()["target_position"]);
        Assert.Equal((4, 6), G.At(K.Inspector_Lestrade));
        // The target hex records the piece standing on it, and the highlights clear once the move
        // is made.
        Assert.Same(G.Chess(K.Inspector_Lestrade).gameObject, G.Hex(4, 6)._standOnRole);
        Assert.Empty(G.Highlighted());

        Assert.True(G.Click(G.Map._cancelBtn));
        G.Idle();
        var cancel = G.Sent("cancel_move").Single();
        // cancel_move carries the piece code and the map numbers of the start (2,4) and end (4,6);
        // the piece returns to (2,4), the end hex is emptied and cancel is disabled.
        Assert.Equal((3, G.Hex(2, 4)._mapNumber, G.Hex(4, 6)._mapNumber), ((int)cancel["move_chess"], (int)cancel["start_num"], (int)cancel["end_num"]));
        Assert.Equal((2, 4), G.At(K.Inspector_Lestrade));
        Assert.Null(G.Hex(4, 6)._standOnRole);
        Assert.False(G.Map._cancelBtn.interactable);
    }

    /// <summary>
    /// Each row gives a piece, a route form, a hex that must be reachable and one that must not be;
    /// the board is fresh for each row.
    /// </summary>
    [Theory]
    [InlineData(K.Inspector_Lestrade, 0, 4, 6, 5, 3)]
    [InlineData(K.Inspector_Lestrade, 0, 2, 2, 3, 2)]
    [InlineData(K.Sherlock_Holmes, 1, 0, 2, 1, 3)]
    [InlineData(K.Miss_Stealthy, 0, 2, 0, 1, 3)]
    [InlineData(K.John_H_Watson, 0, 5, 4, 8, 2)]
    [InlineData(K.John_H_Watson, 0, 1, 2, 2, 0)]
    public void RouteSearchFollowsEachCharactersWay(K chess, int form, int inC, int inR, int outC, int outR)
    {
        World.Reset();
        G.Start();
        G.Roles(true, K.Jeremy_Bert);
        G.Deal();
        Route(chess, form);
        Assert.Contains((inC, inR), G.Highlighted());
        Assert.DoesNotContain((outC, outR), G.Highlighted());
    }

    [Fact]
    public void EscapeRoutesOpenOnlyForJackInJackFormAfterDayOneAwayFromPoliceBoards()
    {
        World.Reset();
        G.Start();
        G.Roles(true, K.Jeremy_Bert);
        G.Deal();
        // On day 1 even Jack's form 2 keeps the exit at (8,0) closed.
        Route(K.Jeremy_Bert, 2);
        Assert.DoesNotContain((8, 0), G.Highlighted());
        // The opponent ends into day 2, and the pick passes to this Jack side unmasked.
        G.Send("end_round", G.Opponent, ("day", 2), ("round", 1), ("isAddedDay", 1));
        Assert.False(G.Masked);
        Assert.True(G.Click(G.RoleCardFront(K.Jeremy_Bert)));
        G.Idle();
        Press("MoveFirstBtn");
        // Move-first for Jack asks for form 2 on its own.
        Assert.Equal(2, (int)G.Sent("search_route").Last()["route_form"]);
        Assert.Contains((8, 0), G.Highlighted());
        // Form 0 closes (8,0) again, and Watson in form 2 reaches (0,1) but is kept off (0,0).
        Route(K.Jeremy_Bert, 0);
        Assert.DoesNotContain((8, 0), G.Highlighted());
        Route(K.John_H_Watson, 2);
        Assert.Contains((0, 1), G.Highlighted());
        Assert.DoesNotContain((0, 0), G.Highlighted());
    }

    [Fact]
    public void HolmesDrawsAnAlibiCardAndTheDetectiveStrikesThatSuspect()
    {
        MyTurnWith(K.Sherlock_Holmes);
        Route(K.Sherlock_Holmes, 1);
        ClickHex(4, 2);
        // The server's holmes_show_innocent_list message brings the alibi list on screen.
        G.Send("holmes_show_innocent_list", G.Me);
        var alibis = G.Cards._innocentCardList;
        Assert.Equal(Vector3.zero, alibis.transform.localPosition);
        Assert.Equal("夏洛克从不在场证明中随机抽取一张牌，排除掉一个嫌疑人", Title(alibis));
        // Jack's own card is left out of the draw.
        Assert.Null(alibis.transform.Find("CardList/Jeremy_Bert"));
        Assert.True(G.Click(G.InnocentBack(K.Miss_Stealthy)));
        G.Idle();
        // Striking Miss_Stealthy sends her code, cuts the suspects from eight to seven, swaps her
        // piece to the _gray sprite, removes her card and slides the list off to y -950.
        Assert.Equal((int)K.Miss_Stealthy, (int)G.Sent("holmes_choose_innocent").Single()["holmes_choose_innocent"]);
        Assert.Null(G.LeftBar.Find("Suspect/SuspectList/Miss_Stealthy"));
        Assert.Equal(7, G.LeftBar.Find("Suspect/SuspectList").childCount);
        Assert.Equal("Miss_Stealthy_gray", G.Chess(K.Miss_Stealthy).GetComponent<Image>().sprite.name);
        Assert.Null(alibis.transform.Find("CardList/Miss_Stealthy"));
        Assert.Equal(-950, alibis.transform.localPosition.y);
    }

    /// <summary>
    /// Each row gives a character, the thing it moves, the hex the thing is moved to and the one
    /// other hex offered; exactly those two are highlighted, compared in sorted order.
    /// </summary>
    [Theory]
    [InlineData(K.John_Smith, K.light1, 3, 0, 0, 4)]
    [InlineData(K.Inspector_Lestrade, K.PoliceBoardA, 7, 0, 7, 6)]
    [InlineData(K.Jeremy_Bert, K.cap0, 4, 4, 1, 2)]
    public void PowerFirstMovesTheCharactersThing(K character, K thing, int toC, int toR, int otherC, int otherR)
    {
        MyTurnWith(character);
        Press("SkillFirstBtn");
        // The starting hex is kept so the test can check that the thing no longer shows there.
        var from = G.At(thing);
        Assert.True(G.Click(G.Chess(thing)));
        G.Idle();
        // Moves of things search with chess_kind "thing" instead of "person".
        Assert.Equal("thing", (string)G.Sent("search_route").Single()["chess_kind"]);
        Assert.Equal(new[] { (toC, toR), (otherC, otherR) }.OrderBy(p => p), G.Highlighted());
        ClickHex(toC, toR);
        Assert.Equal((toC, toR), G.At(thing));
        Assert.True(G.Chess(thing).gameObject.activeSelf);
        var left = G.Hex(from.c, from.r)._putOnObject;
        // The old hex either holds no object or holds an inactive one.
        Assert.True(left == null || !left.activeSelf);
        Assert.True(G.State.RoleSkillAlreadyUsed);
    }

    [Fact]
    public void WatsonTurnsHisLanternAndLightsTheHexesAheadUpToABlock()
    {
        MyTurnWith(K.John_H_Watson);
        Route(K.John_H_Watson, 1);
        ClickHex(2, 2);
        var angles = G.Chess(K.John_H_Watson).transform.Find("RotateAngle");
        Assert.True(angles.gameObject.activeSelf);
        // The 330° button sends angle index 5 and hides the angle buttons.
        Assert.True(G.Click(angles.Find("Angle330").GetComponent<Button>()));
        G.Idle();
        Assert.Equal(5, (int)G.Sent("john_H_Waston_rotate").Single()["john_H_Waston_angle_index"]);
        // From (2,2), row 2 is lit on one side as far as (8,2), while (1,2) on the other side
        // stays unlit.
        Assert.Equal(new[] { true, true, true, true, true, false }, new[] { Lit(3, 2), Lit(4, 2), Lit(6, 2), Lit(7, 2), Lit(8, 2), Lit(1, 2) });
        Assert.False(angles.gameObject.activeSelf);
        Assert.Equal(330, G.State._John_H_WastonAngle);
    }

    [Fact]
    public void GoodleyCallsCharactersNearerWithinThreeStepsInAll()
    {
        MyTurnWith(K.Sergeant_Goodley);
        Press("SkillFirstBtn");
        // Clicking Holmes after the power offers four hexes.
        Assert.True(G.Click(G.Chess(K.Sherlock_Holmes)));
        G.Idle();
        Assert.Equal(new[] { (4, 2), (5, 2), (5, 3), (6, 2) }, G.Highlighted());
        ClickHex(5, 2);
        var move = G.Sent("move_chess").Single();
        // The move is flagged as a Goodley call and reports movenum 2.
        Assert.Equal((1, 2), ((int)move["IsGoodlayCall"], (int)move["movenum"]));
        Assert.Equal((5, 2), G.At(K.Sherlock_Holmes));
        Assert.True(G.Click(G.Chess(K.Jeremy_Bert)));
        G.Idle();
        // Jeremy_Bert is now offered only two hexes, in line with the steps left of the three.
        Assert.Equal(new[] { (7, 1), (8, 2) }, G.Highlighted());
    }

    [Fact]
    public void GullSwapsPlacesWithTheCharacterClicked()
    {
        MyTurnWith(K.Sir_William_Gull);
        Press("SkillFirstBtn");
        Assert.True(G.Click(G.Chess(K.Sherlock_Holmes)));
        G.Idle();
        // gull_exchange carries Holmes's code 0; the two pieces swap, Holmes to Gull's (5,5) and
        // Gull to Holmes's (3,2), and the hex records Gull on it.
        Assert.Equal(0, (int)G.Sent("gull_exchange").Single()["move_chess"]);
        Assert.Equal(((5, 5), (3, 2)), (G.At(K.Sherlock_Holmes), G.At(K.Sir_William_Gull)));
        Assert.Same(G.Chess(K.Sir_William_Gull).gameObject, G.Hex(3, 2)._standOnRole);
        // The swap alone lets the round be ended straight away.
        Assert.True(G.Map._endRoundBtn.interactable);
    }
}
