/*
 * Tests an XMPP client and its chat rooms against a simulated server that every test resets first.
 * Asynchronous results are awaited by polling World.Until until a condition holds. The helpers
 * connect clients, build rooms whose callbacks append readable strings such as "1 sees 2 join" to
 * a shared list, and join rooms. Tests then assert on that list and on room member lists. The
 * cases cover message delivery, three kinds of join failure, members joining and leaving, kicks,
 * and a disconnect started by the user.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using XMPP;
using Xunit;

/// <summary>The XMPP client library (XMPPClient, XMPPRoom, XMPPBridge) on the XMPP stand-in.</summary>
public class XmppClientTests
{
    /// <summary>
    /// Returns only after connectCallback has fired, so callers can join rooms on the client at
    /// once.
    /// </summary>
    static XMPPClient Connect(string username)
    {
        var client = new XMPPClient(new XMPPClient.Config { host = "openfire.chat-server.example", port = 5004, username = username, password = "x", resource = "unity" });
        bool connected = false;
        client.connectCallback = c => connected = true;
        client.connect();
        World.Until(() => connected, username + " connected");
        return client;
    }

    /// <summary>A room joined by <paramref name="client"/>; <paramref name="events"/> gets what its callbacks report.</summary>
    static XMPPRoom Join(XMPPClient client, string roomname, string nickname, List<string> events)
    {
        var room = Room(roomname, nickname, events);
        // Earlier "joined" entries for this nickname are counted so that a rejoin waits for a new
        // one. For example, after one join the count is 1, and the wait ends only when it reaches
        // 2.
        int joins = events.FindAll(e => e == nickname + " joined").Count;
        room.join(client);
        World.Until(() => events.FindAll(e => e == nickname + " joined").Count > joins, nickname + " joined");
        return room;
    }

    /// <summary>
    /// Builds the room without joining it. Each entry starts with this room's own nickname, so
    /// rooms that share one list still write entries that can be told apart.
    /// </summary>
    static XMPPRoom Room(string roomname, string nickname, List<string> events)
    {
        var room = new XMPPRoom(new XMPPRoom.Config(roomname) { nickname = nickname });
        room.joinCallback = (r, a, role) => events.Add(nickname + " joined");
        room.joinFailCallback = (r, error) => events.Add(nickname + " failed " + error);
        room.memberJoinCallback = (r, nick, a, role) => events.Add(nickname + " sees " + nick + " join");
        room.memberLeaveCallback = (r, nick) => events.Add(nickname + " sees " + nick + " leave");
        room.leaveCallback = r => events.Add(nickname + " left");
        room.beKickCallback = (r, reason) => events.Add(nickname + " kicked: " + reason);
        room.memberBeKickCallback = (r, reason, nick) => events.Add(nickname + " sees " + nick + " kicked: " + reason);
        room.receivedMessageCallback = (r, nick, msg) => events.Add(nickname + " hears " + nick + ": " + msg);
        return room;
    }

    /// <summary>
    /// After a leave, a kick or a failed join, getMembers gives null; mapping that to an empty list
    /// lets the tests compare plain lists.
    /// </summary>
    static List<string> Nicknames(XMPPRoom room) => room.getMembers()?.ConvertAll(m => m.nickname) ?? new List<string>();

    [Fact]
    public void RoomMessageReachesEveryOccupantAndMembersAreListed()
    {
        World.Reset();
        XMPPClient jack = Connect("Jack_1"), other = Connect("Jack_2");
        var heard = new List<string>();
        // Both rooms use the same name with different nicknames, and both joins are started before
        // the single wait.
        var room = new XMPPRoom(new XMPPRoom.Config("101") { nickname = "1" });
        var otherRoom = new XMPPRoom(new XMPPRoom.Config("101") { nickname = "2" });
        bool joined = false, otherJoined = false;
        room.joinCallback = (r, a, role) => joined = true;
        otherRoom.joinCallback = (r, a, role) => otherJoined = true;
        room.receivedMessageCallback = (r, nick, msg) => heard.Add("1 hears " + nick + ": " + msg);
        otherRoom.receivedMessageCallback = (r, nick, msg) => heard.Add("2 hears " + nick + ": " + msg);
        room.join(jack);
        otherRoom.join(other);
        World.Until(() => joined && otherJoined, "both joined");

        // The sender hears its own message too, so two entries mean one for each occupant.
        room.sendMessage("{\"msg_type\":1}");
        World.Until(() => heard.Count == 2, "the message on both sides");

        Assert.Contains("1 hears 1: {\"msg_type\":1}", heard);
        Assert.Contains("2 hears 1: {\"msg_type\":1}", heard);
        // The member list can lag behind the message, so it is awaited instead of read once.
        World.Until(() => room.getMembers().Count == 2, "the second member");
        Assert.Contains(room.getMembers(), m => m.nickname == "2");
    }

    [Fact]
    public void JoinWhileNotConnectedFailsAtOnce()
    {
        World.Reset();
        var events = new List<string>();
        var client = new XMPPClient(new XMPPClient.Config { host = "openfire.chat-server.example", port = 5004, username = "Jack_1", password = "x", resource = "unity" });

        // The failure is reported during join itself, since the assert right after does not wait;
        // it must be the only event.
        Room("101", "1", events).join(client);

        Assert.Equal(new[] { "1 failed StanzaErrorClientDisConnected" }, events);
    }

    [Fact]
    public void JoiningARoomTwiceFailsAndKeepsTheFirstJoin()
    {
        World.Reset();
        var events = new List<string>();
        var client = Connect("Jack_1");
        var room = Join(client, "101", "1", events);

        // A second room object with the same name and nickname on the same client. Its failure is
        // asserted without waiting, and the send and member list that follow show the first join
        // still holds.
        Room("101", "1", events).join(client);

        Assert.Contains("1 failed StanzaErrorHasJoined", events);
        room.sendMessage("still here");
        World.Until(() => events.Contains("1 hears 1: still here"), "the first join still in the room");
        Assert.Equal(new[] { "1" }, Nicknames(room));
    }

    [Fact]
    public void JoinTimesOutWhenTheServerAnswersTooLate()
    {
        World.Reset();
        var events = new List<string>();
        var jack = Connect("Jack_1");
        // another client whose callbacks run on the library's thread holds that thread: the join answer comes late
        var busy = new XMPPClient(new XMPPClient.Config { host = "openfire.chat-server.example", port = 5004, username = "Jack_2", password = "x", resource = "unity" });
        // The thread is joined at once, and the connection is then confirmed by polling
        // isconnected, because this client has no connectCallback.
        var thread = new Thread(busy.connect);
        thread.Start();
        thread.Join();
        World.Until(() => busy.isconnected, "the busy client");
        var gate = new ManualResetEventSlim();
        var busyRoom = new XMPPRoom(new XMPPRoom.Config("101") { nickname = "2" });
        // Blocks for up to 10 seconds until the gate opens. The send below triggers it, because a
        // sender hears its own message.
        busyRoom.receivedMessageCallback = (r, nick, msg) => gate.Wait(10000);
        busyRoom.join(busy);
        World.Until(() => busyRoom.getMembers() != null, "the busy client in its room");
        busyRoom.sendMessage("hold");

        // Room 102 keeps this join apart from the busy client's room 101.
        var late = Room("102", "1", events);
        late.join(jack, 1);
        World.Until(() => events.Contains("1 failed StanzaErrorJoinTimeout"), "the join timeout");
        // the library forgets the room just after reporting the failure: the late answer must come after that
        var rooms = (System.Collections.IDictionary)typeof(GlobalListener).Assembly.GetType("XMPP.XMPPBridge")
            .GetField("rooms", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        // The rooms table is keyed by client identifier. Opening the gate only after the entry is
        // gone makes the late answer arrive after the room has been forgotten.
        World.Until(() => !rooms.Contains(jack.identifier), "the room forgotten");
        gate.Set();
        // The condition is never true, so this runs the engine for the whole time limit and lets
        // the late answer be delivered. That answer must add no event and no members, and a fresh
        // join of 102 must still succeed.
        EngineHost.RunUntil(() => false, 0.5f);

        Assert.Equal(new[] { "1 failed StanzaErrorJoinTimeout" }, events);
        Assert.Null(late.getMembers());
        Join(jack, "102", "1", events);
    }

    [Fact]
    public void MembersJoiningAndLeavingAreReportedAndListed()
    {
        World.Reset();
        var events = new List<string>();
        XMPPClient jack = Connect("Jack_1"), other = Connect("Jack_2");
        var room = Join(jack, "101", "1", events);
        var otherRoom = Join(other, "101", "2", events);
        // Only 1's view is awaited; the assert that follows relies on 2's report of 1 having
        // arrived no later than that.
        World.Until(() => events.Contains("1 sees 2 join"), "the member join");
        Assert.Contains("2 sees 1 join", events);
        // Members are listed in the order they joined.
        Assert.Equal(new[] { "1", "2" }, Nicknames(room));

        // The leave is reported to the leaver itself and to the remaining occupant. The leaver's
        // member list becomes null, and rejoining with the same nickname works afterwards.
        otherRoom.leave();

        World.Until(() => events.Contains("1 sees 2 leave") && events.Contains("2 left"), "the leave");
        Assert.Equal(new[] { "1" }, Nicknames(room));
        Assert.Null(otherRoom.getMembers());
        Join(other, "101", "2", events);
    }

    [Fact]
    public void KickedOccupantIsToldAndTheOthersSeeItGo()
    {
        World.Reset();
        var events = new List<string>();
        XMPPClient jack = Connect("Jack_1"), other = Connect("Jack_2");
        var room = Join(jack, "101", "1", events);
        var otherRoom = Join(other, "101", "2", events);
        World.Until(() => Nicknames(room).Count == 2, "both listed");

        // Kicks nickname "2" from room 101 on the "conference" service with a reason, which both
        // the kicked occupant and the others receive.
        World.xmppTestKick("101", "conference", "2", "cheating");

        World.Until(() => events.Contains("2 kicked: cheating") && events.Contains("1 sees 2 kicked: cheating"), "the kick");
        Assert.Equal(new[] { "1" }, Nicknames(room));
        room.sendMessage("after");
        World.Until(() => events.Contains("1 hears 1: after"), "the message");
        // Five engine frames give a stray message time to reach the kicked room before its absence
        // is asserted.
        EngineHost.Frames(5);
        Assert.DoesNotContain("2 hears 1: after", events);
        Join(other, "101", "2", events);
    }

    [Fact]
    public void DisconnectEndsTheConnectionAsTheUserAndLeavesTheRooms()
    {
        World.Reset();
        var events = new List<string>();
        XMPPClient jack = Connect("Jack_1"), other = Connect("Jack_2");
        Join(jack, "101", "1", events);
        var otherRoom = Join(other, "101", "2", events);
        // Nullable, so the wait can tell "no callback yet" apart from a reported error.
        XMPPClient.ConnectionError? error = null;
        other.disConnectCallback = (c, e) => error = e;

        other.disConnect();

        // The disconnect also appears in the other client's room as an ordinary leave.
        World.Until(() => error != null && events.Contains("1 sees 2 leave"), "the disconnect");
        Assert.Equal(XMPPClient.ConnectionError.ConnUserDisconnected, error);
        Assert.False(other.isconnected);
    }
}
