using System.Collections.Generic;
using UnityEngine;
using XMPP;
using Xunit;

public class XmppClientTests
{
    static XMPPClient Connect(string username)
    {
        var client = new XMPPClient(new XMPPClient.Config { host = "openfire.chat-server.example", port = 5004, username = username, password = "x", resource = "unity" });
        bool connected = false;
        client.connectCallback = c => connected = true;
        client.connect();
        World.Until(() => connected, username + " connected");
        return client;
    }

    [Fact]
    public void RoomMessageReachesEveryOccupantAndMembersAreListed()
    {
        World.Reset();
        XMPPClient jack = Connect("Jack_1"), other = Connect("Jack_2");
        var heard = new List<string>();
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

        room.sendMessage("{\"msg_type\":1}");
        World.Until(() => heard.Count == 2, "the message on both sides");

        Assert.Contains("1 hears 1: {\"msg_type\":1}", heard);
        Assert.Contains("2 hears 1: {\"msg_type\":1}", heard);
        World.Until(() => room.getMembers().Count == 2, "the second member");
        Assert.Contains(room.getMembers(), m => m.nickname == "2");
    }
}
