/// <summary>
/// 棋子种类，名字同时是棋子、卡片预制体和物体的名字；数值与服务器一致
/// </summary>
public enum ChessUnitKind
{
    /// <summary>
    /// Values count up from 0, so the characters are 0 to 7, which is why MessageBox treats kind
    /// &lt;= Jeremy_Bert as a character.
    /// </summary>
    Sherlock_Holmes = 0,//神探夏洛克
    John_H_Watson,//守夜人华生
    John_Smith,//修灯工乔治
    Inspector_Lestrade,//警长雷洛
    Sergeant_Goodley,//警官古德莉
    Miss_Stealthy,//侠盗史黛西
    Sir_William_Gull,//魔术师古德加
    Jeremy_Bert,//井盖工吉米
    /// <summary>
    /// light1 to light6 take the values 8 to 13, cap0 is 14 and cap1 is 15.
    /// </summary>
    light1,
    light2,
    light3,
    light4,
    light5,
    light6,
    cap0,
    cap1,
    /// <summary>
    /// The police boards are set explicitly to 19 and 20, so no kind has 16 to 18. PoliceBoardEmpty
    /// is 21 and defaultKind continues at 22.
    /// </summary>
    PoliceBoardA = 19,
    PoliceBoardB = 20,
    PoliceBoardEmpty = 21,
    defaultKind,
}

/// <summary>
/// 玩家身份
/// </summary>
public enum RoleKind
{
    Jack = 0,
    Detective,
    Undefine,
}

/// <summary>
/// 搜索路线的形式
/// </summary>
public enum RouteForm
{
    defaultForm = 0,
    detectiveForm = 1,
    jackForm = 2,
}

/// <summary>
/// 游戏结束方式（服务器的overtype）
/// </summary>
public enum EndMode
{
    /// <summary>
    /// The implicit values 0 to 5 follow declaration order and are compared with the server's
    /// number, so reordering members changes their meaning.
    /// </summary>
    JackEscape = 0,
    CatchJackWrong,
    TimeOut,
    CatchJackCorrect,
    OffLine,
    GiveUp,
}

/// <summary>
/// 断线重连时服务器给出的游戏状态（status）
/// </summary>
public enum ResetGame_Status
{
    /// <summary>
    /// Values 0 to 9 in declaration order.
    /// </summary>
    ServerUnknown = 0,
    ChooseJackCard,
    ChoosePlayerCard,
    ChooseSkillOrMoveWindow,
    ChooseSkillThing,
    MoveSearchRoute,
    HolmesChooseInnocent,
    WatsonChooseSkill,
    GoodleyChooseRole,
    WaitForEnd,
}

/// <summary>
/// 地图格子种类
/// </summary>
public enum MapUnitKind
{
    defaultValue = 0,
    Street,
    Well,
    LightHolder,
    PoliceBoardHolder,
    Architecture,
    EscapeRoute,
    SpaceArea,
    Water,
}

/// <summary>
/// 玩家当前命令
/// </summary>
public enum CMD
{
    system_allocation_role = 0,
    jack_choose_card,
    showJackCard,
    system_allocation_card,
    detective_choose_firstcard,
    detective_choose_secondcard,
    jack_choose_firstcard,
    jack_choose_secondcard,
    holmes_choose_innocent,
}

/// <summary>
/// 音效种类，名字即Resources下音效文件名
/// </summary>
public enum SoundType
{
    /// <summary>
    /// ToString turns a member into a file name, so renaming a member changes which sound file
    /// loads.
    /// </summary>
    btn_click = 0,
    chess_move,
    choose_card,
    game_start,
    game_win,
    game_lose,
    your_round,
}
