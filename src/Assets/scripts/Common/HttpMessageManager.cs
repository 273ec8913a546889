/*
 * Routes HTTP responses to the UI panel that is waiting for them. HandleMsg switches on the
 * message type, finds that panel by child name under PanelBottom or PanelPopupWindow, and calls
 * its success or failure method depending on netResult. Success paths pass either the whole
 * jsonData or jsonData["data"] as JSON text. In most cases a missing panel means the response is
 * dropped without notice. Some cases close the loading overlay here, while others leave that to
 * the panel's handler, and message types not listed in the switch are ignored.
 */
using UnityEngine;
using LitJson;
using UnityEngine.SceneManagement;

public class HttpMessageManager
{

    public HttpMessageManager()
    {

    }
    /// <summary>
    /// 消息类型分类处理
    /// </summary>
    /// <param name="msgType"></param>
    /// <param name="jsonData"></param>
    /// <param name="netResult"></param>
    public void HandleMsg(NET_MSG msgType, JsonData jsonData, NetResult netResult)
    {
        switch (msgType)
        {
            //登录类
            case NET_MSG.GetCurrentSystemConfig:
                {
                    // Transform.Find with a plain name matches only a direct child, so the login
                    // panel must sit directly under PanelBottom.
                    Transform tempTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("LoginScreenPanel");
                    if (tempTransform != null)
                    {
                        if (netResult == NetResult.Success)
                        {
                            // On success, only the "data" member is passed on, as serialised JSON
                            // text.
                            tempTransform.GetComponent<LoginScreen>().GetCurrentSystemConfigSuccess(jsonData["data"].ToJson());
                        }
                        else
                        {
                            tempTransform.GetComponent<LoginScreen>().GetCurrentSystemConfigFail();
                        }
                    }
                    break;
                }

            case NET_MSG.LoginService:
                {
                    Transform tempTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("LoginScreenPanel");
                    if (tempTransform != null)
                    {
                        if (netResult == NetResult.Success)
                        {
                            tempTransform.GetComponent<LoginScreen>().LoginXMPP(jsonData["data"].ToJson());
                        }
                        else
                        {
                            tempTransform.GetComponent<LoginScreen>().LoginFail();
                        }
                    }
                    break;
                }
            case NET_MSG.RegisterService:
                {
                    // The loading overlay is closed for both outcomes before the register panel is
                    // looked up.
                    PanelMainUIController.Instance.CloseUILoading();
                    Transform tempTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("UIRegisterPanel");
                    if (netResult == NetResult.Success)
                    {
                        tempTransform.GetComponent<UIRegisterPanelController>().RegistSuccess();
                    }
                    else
                    {
                        tempTransform.GetComponent<UIRegisterPanelController>().RegistFail();
                    }
                    break;
                }

            //大厅类
            case NET_MSG.GetHallListService:
                {
                    Transform tempTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("HallPanel1");
                    if (tempTransform != null)
                    {
                        if (netResult == NetResult.Success)
                        {
                            // Both outcomes receive the whole jsonData, so the hall panel can read
                            // error details on failure too.
                            tempTransform.GetComponent<HallControl>().LoadHallListWithData(jsonData);
                        }
                        else
                        {
                            tempTransform.GetComponent<HallControl>().LoadHallListFail(jsonData);
                        }
                    }
                    break;
                }
            case NET_MSG.CanJoinService:
                {
                    Transform tempTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("HallPanel1");

                    if (tempTransform != null)
                    {
                        if (netResult == NetResult.Success)
                        {
                            // The target cell is found by a path built from WebManager's cellName
                            // and roomName, which must already be set when the join request is
                            // sent. Both are cleared on either outcome so that the next join
                            // starts empty.
                            RoomCell joinCell = tempTransform.Find("TableView/TableViewContent/" + WebManager.Instance.cellName +
                             "/" + WebManager.Instance.roomName).GetComponent<RoomCell>();
                            WebManager.Instance.cellName = string.Empty;
                            WebManager.Instance.roomName = string.Empty;

                            joinCell.JoinRoomSuccess();
                        }
                        else
                        {
                            WebManager.Instance.cellName = string.Empty;
                            WebManager.Instance.roomName = string.Empty;
                            // Only failure closes the loading overlay here; on success that is
                            // left to JoinRoomSuccess.
                            PanelMainUIController.Instance.CloseUILoading();
                        }
                    }
                    break;

                }
            //房间类
            case NET_MSG.CreateRoom:
                {
                    // Two callers share this message. The create-room popup takes priority when it
                    // is open; otherwise the home panel handles it when a robot room was
                    // requested.
                    Transform tempCreateRoomPanelTransform = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("UICreatRoomPanel");
                    if (tempCreateRoomPanelTransform != null)
                    {
                        if (netResult == NetResult.Success)
                        {
                            tempCreateRoomPanelTransform.GetComponent<UICreatRoomPanelController>().CreateRoomSuccess(jsonData);
                        }
                        else
                        {
                            tempCreateRoomPanelTransform.GetComponent<UICreatRoomPanelController>().CreateRoomFail();
                        }
                    }
                    else if (WebManager.Instance.isCreateRobotRoom)
                    {
                        Transform tempUIHomePanelTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("UIHomePanel");
                        if (tempUIHomePanelTransform != null)
                        {
                            if (netResult == NetResult.Success)
                            {
                                tempUIHomePanelTransform.GetComponent<UIHomePanelController>().CreateRobotRoomSuccess(jsonData);
                            }
                            else
                            {
                                // For robot rooms, the loading overlay is closed here only on
                                // failure.
                                PanelMainUIController.Instance.CloseUILoading();
                                tempUIHomePanelTransform.GetComponent<UIHomePanelController>().CreateRobotRoomFail();
                            }
                        }

                    }

                    break;
                }


            case NET_MSG.GetUserInfoService:
                {
                    // The active scene decides the receiver. In hall_scene the room panel gets the
                    // user info, and in any other scene the end-game popup does.
                    if (SceneManager.GetActiveScene().Equals(SceneManager.GetSceneByName("hall_scene")))
                    {
                        //房间界面
                        Transform tempRoomTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("UIRoomPanel");
                        if (tempRoomTransform != null)
                        {
                            if (netResult == NetResult.Success)
                            {
                                // In the hall scene only success is forwarded, to a static
                                // RoomController method; failures are ignored.
                                RoomController.ReceiveOtherInfo(jsonData);
                            }
                        }
                    }
                    else
                    {
                        Transform endgamePaneltransform = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("UIEndGamePanel");
                        if (endgamePaneltransform != null)
                        {
                            if (netResult == NetResult.Success)
                            {
                                // The end-game popup is updated through static methods, so the
                                // Transform found above is used only to check that it exists.
                                UIEndGamePanel.ReseiveUserInfoSuccess(jsonData);
                            }
                            else
                            {
                                UIEndGamePanel.ReseiveUserInfoFail(jsonData);
                            }
                        }
                    }

                    break;
                }
            case NET_MSG.QuickJoin:
                {
                    Transform tempTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("UIHomePanel");
                    if (tempTransform != null)
                    {
                        if (netResult == NetResult.Success)
                        {
                            tempTransform.GetComponent<UIHomePanelController>().QuickJoinSuccess(jsonData);
                        }
                        else
                        {
                            tempTransform.GetComponent<UIHomePanelController>().QuickJoinFail();
                        }
                    }
                    break;
                }

            //弹框类
            case NET_MSG.UpdatePasswordService:
                {
                    Transform tempChangePasswordPanelTransform = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("ChangePasswordPanel");
                    if (tempChangePasswordPanelTransform != null)
                    {
                        // The overlay is closed only when the popup exists, and before either
                        // handler runs.
                        PanelMainUIController.Instance.CloseUILoading();
                        if (netResult == NetResult.Success)
                        {
                            tempChangePasswordPanelTransform.GetComponent<ChangePasswordPanelController>().ChangePasswordSuccess();
                        }
                        else
                        {
                            tempChangePasswordPanelTransform.GetComponent<ChangePasswordPanelController>().ChangePasswordFail(jsonData);
                        }
                    }
                    break;
                }
            case NET_MSG.UpdatePasswordWithPhone:
                {
                    Transform FindPasswordPanelTransform = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("FindPasswordPanel");
                    if (FindPasswordPanelTransform != null)
                    {
                        PanelMainUIController.Instance.CloseUILoading();
                        if (netResult == NetResult.Success)
                        {
                            FindPasswordPanelTransform.GetComponent<FindPasswordPanelController>().FindPasswordSuccess();
                        }
                        else
                        {
                            FindPasswordPanelTransform.GetComponent<FindPasswordPanelController>().FindPasswordFail(jsonData);
                        }
                    }
                    break;
                }
            case NET_MSG.BindPhoneServiceRequest:
                {
                    // The overlay is closed even when the binding popup is not found.
                    PanelMainUIController.Instance.CloseUILoading();
                    Transform UIBindingPhonePanelTransform = PanelMainUIController.Instance.PanelPopupWindow.transform.Find("BindingPhonePanel");
                    if (UIBindingPhonePanelTransform != null)
                    {
                        if (netResult == NetResult.Success)
                        {
                            UIBindingPhonePanelTransform.GetComponent<BindingPhonePanelController>().BindingSuccess();
                        }
                        else
                        {
                            UIBindingPhonePanelTransform.GetComponent<BindingPhonePanelController>().BindingFail(jsonData);
                        }
                    }
                    break;
                }
             case NET_MSG.UpdateUserinfo:
                {
                    Transform LoginScreenPanelTransform = PanelMainUIController.Instance.PanelBottom.transform.Find("LoginScreenPanel");
                    if (LoginScreenPanelTransform != null)
                    {
                        if (netResult == NetResult.Success)
                        {                       
                            // Like login, success passes only the "data" member as JSON text;
                            // failure closes the loading overlay first.
                            LoginScreenPanelTransform.GetComponent<LoginScreen>().SetNicknameSuccess(jsonData["data"].ToJson());
                        }
                        else
                        {
                            PanelMainUIController.Instance.CloseUILoading();
                            LoginScreenPanelTransform.GetComponent<LoginScreen>().SetNicknameFail();
                        }
                    }
                    break;
                }
        }
    }

}
