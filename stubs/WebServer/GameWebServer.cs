// Stand-in for the game's web server (HTTP): accounts and game tables kept in memory, answering WebManager's requests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

/// <summary>
/// Every request is a form-encoded POST; every answer is JSON <c>{"code":0,"message":...,...}</c>:
/// code 0 is success, anything else a failure whose <c>message</c> says why.
/// </summary>
public class GameWebServer
{
    class User
    {
        public string Id, Name, Password, Phone, Nickname;
        public int LoginType, Level = 1, Exp, WinJack, LoseJack, WinPolice, LosePolice;
        public string AvatarUrl = "";
    }

    class Room
    {
        public int Id, Time, IsSystem, IsBot, Module;
        public string Title;
        public List<string> Players = new List<string>();
    }

    static readonly JsonSerializerOptions _json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    readonly HttpListener _listener = new HttpListener();
    readonly object _lock = new object();
    readonly List<User> _users = new List<User>();
    readonly List<Room> _rooms = new List<Room>();
    readonly int _version;
    readonly bool _forceUpdate;
    int _nextUserId = 10001, _nextRoomId = 1001;

    public GameWebServer(int port, int version = 1, bool forceUpdate = false)
    {
        Url = "http://127.0.0.1:" + port + "/";
        _version = version;
        _forceUpdate = forceUpdate;
        _listener.Prefixes.Add(Url);
        RuleIntroduceUrl = Url + "rule";
    }

    /// <summary>Base address, e.g. "http://127.0.0.1:8080/" (what WebManager.ServerUrl should be set to).</summary>
    public string Url { get; }

    /// <summary>The rules page the system config names ("" for none).</summary>
    public string RuleIntroduceUrl { get; set; }

    public void Start()
    {
        _listener.Start();
        Task.Run(Loop);
    }

    public void Stop()
    {
        _listener.Stop();
        _listener.Close();
    }

    /// <summary>Registers a known account (phone/user name, password, nickname); returns its user id.</summary>
    public string AddUser(string name, string password, string nickname)
    {
        lock (_lock)
        {
            return NewUser(name, password, nickname, 1).Id;
        }
    }

    /// <summary>A finished game's result for a player, on Jack's side or the detective's, as the game's server records it.</summary>
    public void RecordGame(string userId, bool asJack, bool won)
    {
        lock (_lock)
        {
            User user = _users.Find(u => u.Id == userId);
            if (asJack)
            {
                if (won) user.WinJack++; else user.LoseJack++;
            }
            else if (won) user.WinPolice++;
            else user.LosePolice++;
        }
    }

    async Task Loop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    void Answer(HttpListenerContext context)
    {
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        NameValueCollection form = HttpUtility.ParseQueryString(body);
        JsonObject answer;
        lock (_lock)
        {
            answer = Handle(context.Request.Url.AbsolutePath.Trim('/'), form);
        }
        context.Response.StatusCode = answer == null ? 404 : 200;
        answer ??= Fail("unknown request " + context.Request.Url.AbsolutePath);
        byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString(_json));
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    JsonObject Handle(string path, NameValueCollection f)
    {
        User user = _users.Find(u => u.Id == f["userid"]);
        switch (path)
        {
            case "system/config":
                return Ok(new JsonObject
                {
                    ["version"] = _version,
                    ["updateurl"] = Url + "download",
                    ["updatemessage"] = "新版本 " + _version + " 已发布",
                    ["forceupdate"] = _forceUpdate ? 1 : 0,
                    ["ruleintroduceurl"] = RuleIntroduceUrl
                });
            case "user/register":
                if (string.IsNullOrEmpty(f["username"]) || string.IsNullOrEmpty(f["password"]))
                    return Fail("用户名和密码不能为空");
                if (FindByName(f["username"], 1) != null)
                    return Fail("该手机号已注册");
                return Ok(UserJson(NewUser(f["username"], f["password"], f["nickname"], 1)));
            case "user/login":
                {
                    int loginType = int.Parse(f["logintype"] ?? "1");
                    User found = FindByName(f["username"], loginType);
                    if (loginType != 1)
                    {
                        found ??= NewUser(f["username"], f["password"], null, loginType);
                    }
                    else if (found == null || found.Password != f["password"])
                    {
                        return Fail("用户名或密码错误");
                    }
                    return Ok(UserJson(found));
                }
            case "user/update":
                if (user == null)
                    return Fail("用户不存在");
                if (string.IsNullOrEmpty(f["nickname"]))
                    return Fail("昵称不能为空");
                user.Nickname = f["nickname"];
                return Ok(UserJson(user));
            case "user/info":
                return user == null ? Fail("用户不存在") : Ok(UserJson(user));
            case "user/password":
                if (user == null || user.Password != f["oldpassword"])
                    return Fail("原密码错误");
                user.Password = f["newpassword"];
                return Ok(UserJson(user));
            case "user/password/phone":
                {
                    User owner = _users.Find(u => u.Phone != null && u.Phone == f["phonenum"]);
                    if (owner == null)
                        return Fail("该手机号未注册");
                    owner.Password = f["newpassword"];
                    return Ok(UserJson(owner));
                }
            case "user/bindphone":
                if (user == null)
                    return Fail("用户不存在");
                if (_users.Exists(u => u != user && u.Phone == f["phonenum"]))
                    return Fail("该手机号已被绑定");
                user.Phone = f["phonenum"];
                return Ok(UserJson(user));
            case "hall/list":
                {
                    int page = int.Parse(f["page"] ?? "1"), size = int.Parse(f["size"] ?? "12");
                    List<Room> listed = _rooms.Where(r => r.IsBot == 0).ToList();
                    int pages = Math.Max(1, (listed.Count + size - 1) / size);
                    var data = new JsonArray();
                    if (page <= pages)
                    {
                        foreach (Room room in listed.Skip((page - 1) * size).Take(size))
                            data.Add(RoomJson(room));
                    }
                    JsonObject answer = Ok(null);
                    answer["page"] = Math.Min(page, pages);
                    answer["data"] = data;
                    return answer;
                }
            case "room/create":
                {
                    if (user == null)
                        return Fail("用户不存在");
                    var room = new Room
                    {
                        Id = _nextRoomId++, Title = f["roomtitle"], Time = int.Parse(f["roomtime"] ?? "0"),
                        Module = int.Parse(f["roommodule"] ?? "0"), IsBot = int.Parse(f["isbot"] ?? "0")
                    };
                    _rooms.Add(room);
                    return Ok(Seat(room, user));
                }
            case "room/quickjoin":
                {
                    if (user == null)
                        return Fail("用户不存在");
                    Room room = _rooms.Find(r => r.IsBot == 0 && r.Players.Count == 1 && !r.Players.Contains(user.Id));
                    if (room == null)
                    {
                        room = new Room { Id = _nextRoomId++, Title = user.Nickname + "的房间", Time = 60, IsSystem = 1 };
                        _rooms.Add(room);
                    }
                    return Ok(Seat(room, user));
                }
            case "room/canjoin":
                {
                    Room room = _rooms.Find(r => r.Id.ToString() == f["roomid"]);
                    if (user == null || room == null)
                        return Fail("房间不存在");
                    if (room.Players.Count(p => p != user.Id) >= 2)
                        return Fail("房间已满");
                    return Ok(Seat(room, user));
                }
        }
        return null;
    }

    User NewUser(string name, string password, string nickname, int loginType)
    {
        var user = new User
        {
            Id = (_nextUserId++).ToString(), Name = name, Password = password, Nickname = nickname,
            LoginType = loginType, Phone = loginType == 1 ? name : null
        };
        _users.Add(user);
        return user;
    }

    User FindByName(string name, int loginType)
    {
        return _users.Find(u => u.LoginType == loginType && u.Name == name)
            ?? (loginType == 1 ? _users.Find(u => u.Phone != null && u.Phone == name) : null);
    }

    /// <summary>Puts the user at this table (leaving any other one; tables left empty are closed).</summary>
    JsonObject Seat(Room room, User user)
    {
        foreach (Room other in _rooms)
            other.Players.Remove(user.Id);
        room.Players.Add(user.Id);
        _rooms.RemoveAll(r => r.Players.Count == 0);
        return RoomJson(room);
    }

    static JsonObject UserJson(User u)
    {
        return new JsonObject
        {
            ["userid"] = u.Id, ["nickname"] = u.Nickname, ["avatarurl"] = u.AvatarUrl, ["level"] = u.Level, ["exp"] = u.Exp,
            ["win_game_jack"] = u.WinJack, ["lose_game_jack"] = u.LoseJack, ["win_game_police"] = u.WinPolice,
            ["lose_game_police"] = u.LosePolice
        };
    }

    static JsonObject RoomJson(Room r)
    {
        return new JsonObject { ["roomid"] = r.Id, ["roomtitle"] = r.Title, ["roomtime"] = r.Time, ["issystem"] = r.IsSystem };
    }

    static JsonObject Ok(JsonNode data)
    {
        var answer = new JsonObject { ["code"] = 0, ["message"] = "ok" };
        if (data != null)
            answer["data"] = data;
        return answer;
    }

    static JsonObject Fail(string message)
    {
        return new JsonObject { ["code"] = 1, ["message"] = message };
    }
}
