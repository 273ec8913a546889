/*
 * Sends form POSTs to the game's web server and routes each reply to HttpMessageManager. Each
 * public request method only picks a path, a NET_MSG type and whether to show the loading panel.
 * It then returns the PostRequest coroutine, which the caller must run, for example with
 * StartCoroutine, before anything is sent. Replies are parsed as JSON. A transport or HTTP error
 * becomes a Fail result that carries only the error text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

/// <summary>
/// 游戏Web服务器请求管理：各请求协程把表单POST到服务器，解析返回的JSON，交给HttpMessageManager处理
/// 服务器返回 {"code":0,"message":"...","data":...}，code为0表示成功
/// </summary>
public class WebManager
{
    private static readonly object lockHelper = new object();
    private static WebManager _instance;
    public static WebManager Instance
    {
        get
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from creating two instances.
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                    {
                        _instance = new WebManager();
                    }
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// 当前客户端版本号，小于服务器版本号时提示更新
    /// </summary>
    public static int CurrentVersion = 1;
    /// <summary>
    /// Web服务器地址
    /// </summary>
    public static string ServerUrl = "http://127.0.0.1:8080/";

    public bool IsFirstStartApp = true;
    //大厅里点击加入的房间所在的行和房间格子的名字
    public string cellName = string.Empty;
    public string roomName = string.Empty;
    public bool isCreateRobotRoom;

    private WebManager()
    {
    }

    #region 登录类
    public IEnumerator GetCurrentSystemConfigRequest(WWWForm form)
    {
        return PostRequest("system/config", form, NET_MSG.GetCurrentSystemConfig, false);
    }

    public IEnumerator LoginServiceRequest(WWWForm form)
    {
        return PostRequest("user/login", form, NET_MSG.LoginService, true);
    }

    public IEnumerator LoadRegistRequest(WWWForm form)
    {
        return PostRequest("user/register", form, NET_MSG.RegisterService, true);
    }

    public IEnumerator UpdateUserinfoRequest(WWWForm form)
    {
        return PostRequest("user/update", form, NET_MSG.UpdateUserinfo, true);
    }
    #endregion

    #region 大厅类
    public IEnumerator LoadHallListRequest(WWWForm form)
    {
        return PostRequest("hall/list", form, NET_MSG.GetHallListService, true);
    }

    /// <summary>
    /// 能否加入房间（userid, roomid）
    /// </summary>
    public IEnumerator CanJoinRequest(WWWForm form)
    {
        return PostRequest("room/canjoin", form, NET_MSG.CanJoinService, false);
    }
    #endregion

    #region 房间类
    public IEnumerator CreateRoomRequest(WWWForm form)
    {
        return PostRequest("room/create", form, NET_MSG.CreateRoom, true);
    }

    public IEnumerator QuickJoinRequest(WWWForm form)
    {
        return PostRequest("room/quickjoin", form, NET_MSG.QuickJoin, true);
    }

    public IEnumerator GetUserInfoServiceRequest(WWWForm form)
    {
        return PostRequest("user/info", form, NET_MSG.GetUserInfoService, false);
    }
    #endregion

    #region 弹框类
    /// <summary>
    /// 修改密码（userid, oldpassword, newpassword）
    /// </summary>
    public IEnumerator UpdatePasswordRequest(WWWForm form)
    {
        return PostRequest("user/password", form, NET_MSG.UpdatePasswordService, true);
    }

    public IEnumerator UpdatePasswordWithPhoneRequest(WWWForm form)
    {
        return PostRequest("user/password/phone", form, NET_MSG.UpdatePasswordWithPhone, true);
    }

    /// <summary>
    /// 绑定手机（userid, phonenum）
    /// </summary>
    public IEnumerator BindPhoneServiceRequest(WWWForm form)
    {
        return PostRequest("user/bindphone", form, NET_MSG.BindPhoneServiceRequest, true);
    }
    #endregion

    /// <summary>
    /// 发送请求，把结果交给HttpMessageManager
    /// </summary>
    IEnumerator PostRequest(string path, WWWForm form, NET_MSG msgType, bool showLoading)
    {
        // PostRequest only shows the loading panel and nothing here hides it again, so hiding it
        // is left to the handling of msgType.
        if (showLoading)
        {
            PanelMainUIController.Instance.ShowUILoading();
        }
        // ServerUrl must end in a slash because the path is appended as is, e.g. ServerUrl +
        // "user/login".
        UnityWebRequest request = UnityWebRequest.Post(ServerUrl + path, form);
        yield return request.SendWebRequest();

        JsonData jsonData;
        NetResult netResult;
        // A failed connection or a 4xx/5xx status skips parsing. The handler then gets Fail with
        // the error text under "message" and no "code" or "data".
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(path + " 网络错误: " + request.error);
            jsonData = new JsonData() { ["message"] = request.error };
            netResult = NetResult.Fail;
        }
        else
        {
            Debug.Log(path + " : " + request.downloadHandler.text);
            jsonData = JsonMapper.ToObject(request.downloadHandler.text);
            // Any code other than 0 counts as Fail, e.g. {"code":2,...}. The body must be JSON
            // whose "code" is an integer.
            netResult = (int)jsonData["code"] == 0 ? NetResult.Success : NetResult.Fail;
        }
        // Success and Fail both reach HandleMsg, so the handler for each message type decides what
        // a failure shows.
        new HttpMessageManager().HandleMsg(msgType, jsonData, netResult);
    }
}
