/// 常量命名
/// 请求 <-
/// 返回 ->
using UnityEngine;


/// <summary>
/// Shared constants and screen checks. The lowercase action names are matched against the "action"
/// field of room JSON; GlobalListener compares UIControllerConst.Gameinfo that way. CanvasTool
/// reads IsFullScreenDevice in Awake.
/// </summary>
public class UIControllerConst {

	// 玩家加入房间 ->
	public const string Join_room = "join_room";
	// 玩家离开房间 ->
	public const string Leave_room = "leave_room";

	// 玩家准备 <-
	public const string Player_ready = "player_ready";
    // 玩家准备状态 ->
	public const string Ready_status = "readystatus";

    // 房主开始游戏 <-
    public const string Start_game = "startgame";
    // 快乐的下班时光开始分配玩家角色 ->
    public const string Allocation_role = "allocation_role";
	// 角色分配结果 ->
	public const string Role_kind = "role_kind";
	// 分配杰克牌 ->
	public const string Jack_cards = "jack_cards";
	// 系统分配卡片 ->
	public const string System_allocation_card = "system_allocation_card";
	// 杰克选择卡片 <->
	public const string Jack_choose_card = "jack_choose_card";
    // 玩家选择卡片 ->
	public const string Player_choosed_card = "player_choosed_card";
	// 结束回合 <-
	public const string EndRound = "end_round";
	// 玩家移动棋子 <- 
	public const string Move_chess = "move_chess";
	// 搜寻路线 -> 
	public const string Search_route = "search_route";
	// 福尔摩斯展示嫌疑人列表 ->
	public const string Holmes_show_innocent_list = "holmes_show_innocent_list";
	// 福尔摩斯选择嫌疑人 <->
	public const string Holmes_choose_innocent = "holmes_choose_innocent";
	// 海鸥交换线索 <->
	public const string Gull_exchange = "gull_exchange";
	// 取消移动 <-
	public const string Cancel_move = "cancel_move";
    //古莱隆召人
    public const string Goodlay_call_chess = "goodlay_call_chess";
    //光凯古莱召人
    public const string Light_goodlay_call = "light_goodlay_call";
    
    //华生小白旋转手柄 ~-
    public const string John_H_Waston_rotate = "john_H_Waston_rotate";
    //华生转手柄选择角度和轮次 ~-
    public const string John_H_Waston_angle_index = "john_H_Waston_angle_index";

    // 游戏结束 <-
    public const string Game_end = "game_end";

    // 搜索路径广播 ->
    public const string Search_route_result = "search_route_result";
    // 玩家修改密码 <- 
	public const string Change_password = "change_password";
	// 玩家是否先使用
	public const string Is_skill_first = "is_skill_first";

	// 开局倒计时
	public const string roomtimer = "roomtimer";
	// 背出标记的mark
	public const string Catch_jack = "catch_jack";
	// 玩家放弃
	public const string Player_give_up = "player_give_up";
	// 警探准备列表
	public const string Suspect_list = "suspect_list";
	// 放弃后杰克是否公开
	public const string Jack_expose = "jack_expose";

	//广播当前游戏信息
	public const string Gameinfo = "gameinfo";
    // 玩家断线重连游戏请求游戏信息 ->
    public const string Request_userinfo = "request_userinfo";
    /// 栈顶的面板是否响应后续操作
    public const string Canoperate = "canoperate";

    #region 手机号正则验证

    // 移动号段5
    public const string Yidong_phone_num =
		"^[1]{1}(([3]{1}[4-9]{1})|([4]{1}[7]{1})|([5]{1}[012789]{1})|([8]{1}[23478]{1})|([9]{1}[89]{1}))[0-9]{8}$";

	// 联通号段
	public const string Liantong_phone_num =
		"^[1]{1}(([3]{1}[0-2]{1})|([4]{1}[5]{1})|([5]{1}[56]{1})|([6]{1}[6]{1})|([7]{1}[6]{1})|([8]{1}[56]{1}))[0-9]{8}$";

	// 电信号段
	public const string Dianxin_phone_num =
		"^[1]{1}(([3]{1}[3]{1})|([5]{1}[3]{1})|([7]{1}[7]{1})|([8]{1}[019]{1}))[0-9]{8}$";

	// 手机号段
	public const string Phone_num = "^[1]{1}[0-9]{10}";

	#endregion

	public const string defaultValue = "defaultValue";
	public const string Login_user_name = "login_user_name";
	public const string Login_password = "login_password";
	public const string Logintype = "logintype";
	public const string versionCode = "versionCode";

	// 讲话内容
	public const string Jack_richtxt = "<color=#3fe2b8ff>杰克</color>"; 

	/// <summary>
	/// Unity rich-text markup: with rich text enabled, a Text component shows only the inner word,
	/// in the colour given by the tag.
	/// </summary>
	public const string Police_richtxt = "<color=#3096f5ff>警探</color>";

	public const string StartText = "<color=#2edb4fff>游戏中</color>";

	public const string No_StartText = "<color=#ff0000ff>未开始</color>";

	//默认密码
	public const string DefaultPassword = "123456";
	public const string RowCellReuseIdentifier = "RowCellReuseIdentifier";

    /// <summary>
    /// True only when the width-to-height ratio is strictly above 1334/750 (about 1.7787). For
    /// example, 2436x1125 gives 2.165, so it returns true, and CanvasTool then matches the canvas
    /// to height. 1920x1080 gives 1.7778, so it returns false. A screen of exactly 1334x750 is
    /// equal to the limit, so it also returns false. Any portrait size gives a ratio below 1, so it
    /// is always false in portrait.
    /// </summary>
    public static bool IsFullScreenDevice
    {
        get
        {
            if (ScreenScaler >constScaler)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Mathf.Epsilon is the smallest positive float, so this is in effect an exact equality test.
    /// 2436/1125 and 812/375 are the same real number and round to the same float, so a 2436x1125
    /// landscape screen matches. Portrait sizes never match.
    /// </summary>
    public static bool IsiPhoneX
    {
        get
        {
            if(Mathf.Abs(ScreenScaler- iPhoneXconstScaler)<Mathf.Epsilon)
            {
                return true;
            }
            return false;
        }
    }

    public static readonly bool DEBUG_FPS = false;

    public static readonly bool DEBUG_PING = false;

    public static readonly string UIPrefebOperationjinsumoshi = "ContainerOperationjinsumoshi";

    /// <summary>
    /// The dashboard constants describe a sweep from -87 to 115 degrees, a span of 202 degrees.
    /// </summary>
    public static readonly Vector3 Vector3DashBoardPointerLocalOffset = new Vector3(44,12,0);

    public static readonly float FloatDashBoardStartAngle = -87f;

    public static readonly float FloatDashBoardEndAngle = 115f;

    /// <summary>
    /// Unlike its readonly neighbours, this field is mutable static state shared by all code that
    /// reads it.
    /// </summary>
    public static bool UIPrefebPauseUIActive = false;

	public static readonly string InputTouch = "touch";

	public static readonly string InputGravity = "gravity";

	public static readonly int relaxationConsumpPower = 9;

    /// <summary>
    /// Casting to float before dividing keeps the fraction; plain integer division would turn
    /// 1920/1080 into 1. Because the field is static readonly, it is computed once when the type is
    /// first initialised, so later resolution or orientation changes are not reflected.
    /// </summary>
    public static readonly float ScreenScaler = (float)Screen.width / Screen.height;
    /// <summary>
    /// Both ratios are private and are read only by the two properties above.
    /// </summary>
    private static float constScaler = 1334F/750F;
    private static float iPhoneXconstScaler = 812F / 375F;

}
