/*
 * Account fields. RoomCell sends userid as a form field and uses it as the XMPP room nickname.
 */
using System;

/// <summary>
/// 玩家账号信息（登录、获取用户信息接口返回的data）
/// </summary>
[Serializable]
public class UserModel
{
    public string userid;
    public string nickname;
    public string avatarurl;
    public int level;
    public int exp;
    public int win_game_jack;
    public int lose_game_jack;
    public int win_game_police;
    public int lose_game_police;
}
