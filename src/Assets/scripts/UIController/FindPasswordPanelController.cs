/*
 * Resets an account password using an SMS code. Requesting a code checks the phone number, hooks
 * GlobalListener's SMS success and failure events, asks the SMS SDK for a code with country code
 * 86, and starts a 50-second countdown on the button. A success with action 1 marks the code as
 * received. Confirm validates the phone number, the code and both password fields. It then either
 * submits the code for checking, where a success with action 2 sends the update, or, if the code
 * was already accepted, sends the new password straight away. Each callback unhooks both events,
 * so every SDK request is paired with one subscription.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using DG;
using cn.SMSSDK.Unity;
using LitJson;

public class FindPasswordPanelController : MonoBehaviour
{
    private static FindPasswordPanelController _instance;


    public InputField _phoneNumInput;
    public InputField _captchaInput;
    public InputField _passwordInput;
    public InputField _passwordAgainInput;

    public Button _closeBtn;
    public Button _confirmBtn;
    public Button _getCaptchaBtn;

    public Text _getCaptchaButtonTxt;

    private SMSSDK _smssdk;
    private UserInfo _userInfo;

    /// <summary>
    /// Set when the SMS service accepts the code and cleared when a check fails. While it is set,
    /// the countdown never re-enables the request button.
    /// </summary>
    private bool _captchaCorrect;
    /// <summary>
    /// Set once the SDK reports that a code was sent. CheckCaptcha refuses to continue until then.
    /// </summary>
    private bool _gotCaptcha;
    /// <summary>
    /// Set together with _captchaCorrect when the code is accepted and never cleared here. A later
    /// confirm therefore skips verification and goes straight to the password update.
    /// </summary>
    private bool _CaptchaPass;

    private int _waitTime;

    /// <summary>
    /// Setting the value also writes it with an "s" suffix into the request button's label, so the
    /// countdown shows the seconds left.
    /// </summary>
    private int WaitTime
    {
        get
        {
            return _waitTime;
        }
        set
        {
            _waitTime = value;
            _getCaptchaButtonTxt.text = value + "s";
        }
    }
    /// <summary>
    /// Creates the panel on first use on the popup window layer and shows that layer. The
    /// double-checked lock builds it only once.
    /// </summary>
    public static FindPasswordPanelController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject uIObj = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "FindPasswordPanel", 10);
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        _instance = uIObj.GetComponent<FindPasswordPanelController>();
                    }
                }
            }
            return _instance;
        }
    }
    private static readonly object _lockHelper = new object();

    private void Start()
    {
        _gotCaptcha = false;
        _captchaCorrect = false;
        InitUI();
    }

    private void InitUI()
    {
        _closeBtn.onClick.AddListener(ExitBtnClick);
        _confirmBtn.onClick.AddListener(ConfirmBtnClick);
        _getCaptchaBtn.onClick.AddListener(GetCaptchaBtnClick);
    }

    private void ExitBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        // Scales the panel out over 0.3 seconds on unscaled time, so it still animates while the
        // game is paused. It then destroys the panel and hides the popup layer.
        this.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            Destroy(gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        });
    }
    private void ConfirmBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        if (!GetMessageCodeTool.CheckPhoneNum(_phoneNumInput.text))
        {
            return;
        }
        if (!CheckCaptcha(_captchaInput.text))
        {
            return;
        }
        if (!GetMessageCodeTool.CheckPassword(_passwordInput.text))
        {
            return;
        }
        if (!GetMessageCodeTool.CheckPasswordAgain(_passwordInput.text, _passwordAgainInput.text))
        {
            return;
        }

        // The SMS service checks the code only once. After that, confirming just resends the
        // password update.
        if (!_CaptchaPass)
        {
            GlobalListener._SMSSDKCallbackSuccessCallback += SMSSDKSccess;
            GlobalListener._SMSSDKCallbackFailedCallback += SMSSDKFailed;
            GlobalListener.Instance._smssdk.commitCode(_phoneNumInput.text, "86", _captchaInput.text);
        }
        else
        {
            SendUpdatePasswordMessage();
        }
    }
    private bool CheckCaptcha(string captchaCode)
    {
        // Once a code has been accepted, this passes without reading the input again.
        if (_CaptchaPass)
        {
            return true;
        }
        if (!_gotCaptcha)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("还未获取验证码", 1f);
            return false;
        }
        else
        {
            if (string.IsNullOrEmpty(captchaCode))
            {
                PanelMainUIController.Instance.ShowUIMsgBox("验证码不能为空", 1f);
                return false;
            }
        }
        return true;
    }
    private void GetCaptchaBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        if (!GetMessageCodeTool.CheckPhoneNum(_phoneNumInput.text))
        {
            return;
        }

        GlobalListener._SMSSDKCallbackSuccessCallback += SMSSDKSccess;
        GlobalListener._SMSSDKCallbackFailedCallback += SMSSDKFailed;
        GlobalListener.Instance._smssdk.getCode(CodeType.SMS_VERIFY_CODE, _phoneNumInput.text, "86");

        // Locks the button and shows 50s. CountDown then ticks once per second, so the button
        // stays locked for 50 seconds.
        _getCaptchaBtn.interactable = false;
        WaitTime = 50;
        Invoke("CountDown", 1f);

    }

    private void CountDown()
    {
        WaitTime--;
        // Starting from 50, this reschedules itself 49 times. On the 50th tick it stops and
        // restores the label.
        if (WaitTime > 0)
        {
            Invoke("CountDown", 1f);
        }
        else
        {
            _getCaptchaButtonTxt.text = "获取验证码";
            if (!_captchaCorrect)
            {
                _getCaptchaBtn.interactable = true;
            }
        }
    }

    private void SMSSDKFailed(int action, object resp)
    {
        GlobalListener._SMSSDKCallbackSuccessCallback -= SMSSDKSccess;
        GlobalListener._SMSSDKCallbackFailedCallback -= SMSSDKFailed;
        // Action 1 is treated as the result of a code request and action 2 as the result of a code
        // check, matching the getCode and commitCode calls.
        if (action == 1)
        {
            _captchaCorrect = false;
            PanelMainUIController.Instance.ShowUIMsgBox("验证码请求失败,请检查网络", 1f);
        }
        else if (action == 2)
        {
            _captchaCorrect = false;
            PanelMainUIController.Instance.ShowUIMsgBox("验证码错误", 1f);
        }
    }
    private void SMSSDKSccess(int action, object resp)
    {
        GlobalListener._SMSSDKCallbackSuccessCallback -= SMSSDKSccess;
        GlobalListener._SMSSDKCallbackFailedCallback -= SMSSDKFailed;
        if (action == 1)
        {
            _gotCaptcha = true;
            PanelMainUIController.Instance.ShowUIMsgBox("等待接收验证码", 1f);
        }
        else if (action == 2)
        {
            _captchaCorrect = true;
            _CaptchaPass = true;
            // An accepted code locks the code input and the request button, so the verified code
            // can't be changed.
            _getCaptchaBtn.interactable = false;
            _captchaInput.interactable = false;
            Debug.Log("SMSSDKSccess");

            SendUpdatePasswordMessage();
        }

    }


    private void SendUpdatePasswordMessage()
    {
        WWWForm form = new WWWForm();

        form.AddField("phonenum", _phoneNumInput.text);
        Debug.Log("this._phoneNumString : " + _phoneNumInput.text);

        form.AddField("newpassword", _passwordInput.text);
        // The password goes into the form but is masked in the log.
        Debug.Log("this._newPassword : ******");


        int fromtype = 2;
        form.AddField("fromtype", fromtype.ToString());

        StartCoroutine(WebManager.Instance.UpdatePasswordWithPhoneRequest(form));
    }


    /// <summary>
    /// Only logs the server's message, so the panel stays open for another try.
    /// </summary>
    internal void FindPasswordFail(JsonData jsonData)
    {
        Debug.Log(jsonData["message"].ToString());
    }

    internal void FindPasswordSuccess()
    {
        Debug.Log("修改密码成功");
        PanelMainUIController.Instance.ShowUIMsgBox("修改密码成功", 1f);
        // Uses the same closing animation as the close button.
        this.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            Destroy(gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        });
    }

    private void Update()
    {

    }
}
