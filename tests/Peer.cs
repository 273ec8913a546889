using System.Collections.Generic;
using LitJson;
using XMPP;

/// <summary>An XMPP client played by the test, through the XMPP stand-in: the other player or the game's server.</summary>
public class Peer
{
    public readonly XMPPClient Client;
    public XMPPRoom Room;
    /// <summary>Every room message this peer has received (its own included), parsed.</summary>
    public readonly List<JsonData> Heard = new List<JsonData>();

    public Peer(string username)
    {
        // Each peer has its own connection, and the constructor blocks until it connects.
        Client = new XMPPClient(new XMPPClient.Config { host = "openfire.chat-server.example", port = 5004, username = username, password = "x", resource = "test" });
        bool connected = false;
        Client.connectCallback = c => connected = true;
        Client.connect();
        World.Until(() => connected, username + " connected");
    }

    /// <summary>Joins the room named <paramref name="roomname"/> (the game uses the room id) as <paramref name="nickname"/>.</summary>
    public Peer Join(string roomname, string nickname)
    {
        Room = new XMPPRoom(new XMPPRoom.Config(roomname) { nickname = nickname });
        bool joined = false;
        Room.joinCallback = (r, a, role) => joined = true;
        // Every message is parsed as JSON; one that is not JSON makes ToObject throw inside the
        // callback.
        Room.receivedMessageCallback = (r, nick, message) => Heard.Add(JsonMapper.ToObject(message));
        Room.join(Client);
        World.Until(() => joined, nickname + " joined " + roomname);
        return this;
    }

    public void Send(JsonData message) => Room.sendMessage(message.ToJson());

    /// <summary>Waits for a room message whose "action" is <paramref name="action"/> and returns the last such one.</summary>
    public JsonData WaitFor(string action)
    {
        // Keys.Contains is checked first because indexing a missing "action" key throws.
        World.Until(() => Heard.Exists(m => m.Keys.Contains("action") && (string)m["action"] == action), "\"" + action + "\" in the room");
        // Earlier matches stay in Heard, so the last one is the newest.
        return Heard.FindLast(m => m.Keys.Contains("action") && (string)m["action"] == action);
    }
}
