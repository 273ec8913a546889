/// <summary>
/// http请求的消息类型，由HttpMessageManager分类处理
/// </summary>
public enum NET_MSG
{
    /// <summary>
    /// Values count from 0 in declaration order, so inserting a member shifts every later number.
    /// </summary>
    GetCurrentSystemConfig = 0,
    LoginService,
    RegisterService,
    GetHallListService,
    CanJoinService,
    CreateRoom,
    GetUserInfoService,
    QuickJoin,
    UpdatePasswordService,
    UpdatePasswordWithPhone,
    BindPhoneServiceRequest,
    UpdateUserinfo,
}

/// <summary>
/// http请求结果
/// </summary>
public enum NetResult
{
    /// <summary>
    /// Success is 0.
    /// </summary>
    Success = 0,
    Fail,//服务器返回失败或网络请求失败
}
