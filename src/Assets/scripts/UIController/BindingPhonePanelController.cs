/*
 * Binds a phone number to the signed-in user after SMS verification through the SMSSDK instance on
 * GlobalListener, always with country code 86. Requesting a code checks the number, starts the
 * request and locks the request button for a 50-second countdown, and only a successful request
 * lets confirm go on. Confirm sends the typed code for checking; when the SDK reports it correct,
 * the inputs lock and the bind form is posted, and later confirms post it directly. BindingSuccess
 * closes the panel and BindingFail shows the server's message.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using cn.SMSSDK.Unity;
using LitJson;

/// <summary>
/// 绑定手机面板：手机号、短信验证码
/// </summary>
public class BindingPhonePanelController : MonoBehaviour
{
    public InputField _phoneNumInput;
    public InputField _captchaInput;

    public Button _closeBtn;
    public Button _confirmBtn;
    public Button _getCaptchaBtn;

    public Text _getCaptchaButtonTxt;

    /// <summary>
    /// _gotCaptcha lets confirm go on once a code request succeeds, _captchaCorrect keeps the
    /// request button locked after the countdown, and _CaptchaPass makes confirm skip the SDK check
    /// and post straight away.
    /// </summary>
    private bool _captchaCorrect;
    private bool _gotCaptcha;
    private bool _CaptchaPass;

    private int _waitTime;

    /// <summary>
    /// Setting the value also shows it on the request button, e.g. 50 shows 50s, so the countdown
    /// only has to change this property.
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
        ClosePanel();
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

        // Checking is asynchronous: on success the form is posted from SMSSDKSccess, not here.
        if (!_CaptchaPass)
        {
            // Handlers are added before the SDK call so the reply is not missed; whichever handler
            // runs first removes both, so each request adds them once.
            GlobalListener._SMSSDKCallbackSuccessCallback += SMSSDKSccess;
            GlobalListener._SMSSDKCallbackFailedCallback += SMSSDKFailed;
            GlobalListener.Instance._smssdk.commitCode(_phoneNumInput.text, "86", _captchaInput.text);
        }
        else
        {
            SendBindPhoneMessage();
        }
    }

    private bool CheckCaptcha(string captchaCode)
    {
        if (_CaptchaPass)
        {
            return true;
        }
        if (!_gotCaptcha)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("还未获取验证码", 1f);
            return false;
        }
        if (string.IsNullOrEmpty(captchaCode))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("验证码不能为空", 1f);
            return false;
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
        GlobalListener.Instance._smssdk.getCode(CodeType.TextCode, _phoneNumInput.text, "86");

        _getCaptchaBtn.interactable = false;
        WaitTime = 50;
        // Invoke by name calls CountDown one second later, and it reschedules itself each second,
        // so the label counts 49s, 48s and on down to 0.
        Invoke("CountDown", 1f);
    }

    private void CountDown()
    {
        WaitTime--;
        if (WaitTime > 0)
        {
            Invoke("CountDown", 1f);
        }
        else
        {
            _getCaptchaButtonTxt.text = "获取验证码";
            // A verified code leaves the request button disabled for good.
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
        _captchaCorrect = false;
        // Action 1 answers getCode and action 2 answers commitCode in this class.
        if (action == 1)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("验证码请求失败,请检查网络", 1f);
        }
        else if (action == 2)
        {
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
            _getCaptchaBtn.interactable = false;
            _captchaInput.interactable = false;
            SendBindPhoneMessage();
        }
    }

    private void SendBindPhoneMessage()
    {
        WWWForm form = new WWWForm();
        form.AddField("userid", GlobalListener.Instance.UserModel.userid);
        form.AddField("phonenum", _phoneNumInput.text);
        form.AddField("fromtype", "2");
        // The coroutine belongs to this panel, so destroying the panel stops it.
        StartCoroutine(WebManager.Instance.BindPhoneServiceRequest(form));
    }

    internal void BindingSuccess()
    {
        PanelMainUIController.Instance.ShowUIMsgBox("绑定手机成功", 1f);
        ClosePanel();
    }

    internal void BindingFail(JsonData jsonData)
    {
        // Expects a message key in the reply; a missing key throws from the indexer.
        Debug.Log(jsonData["message"].ToString());
        PanelMainUIController.Instance.ShowUIMsgBox(jsonData["message"].ToString(), 1f);
    }

    private void ClosePanel()
    {
        // SetUpdate(true) runs the shrink on unscaled time, so it finishes even with
        // Time.timeScale at 0; only then is the panel destroyed and the popup layer hidden.
        this.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            Destroy(gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        });
    }
}
