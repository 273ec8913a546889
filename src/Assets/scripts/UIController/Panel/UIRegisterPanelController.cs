using cn.SMSSDK.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIRegisterPanelController : MonoBehaviour
{
    private static UIRegisterPanelController _instance = null;
    public Button _registerBtn;
    public Button _backBtn;
    public Button _getCaptchaBtn;
    public InputField _phoneNumInput;
    public InputField _captchaInput;
    public InputField _nickNameInput;
    public InputField _passwordInput;
    public InputField _passwordAgainInput;
    public Text _getCaptchaButtonTxt;
    private bool _captchaCorrect;
    private bool _gotCaptcha;
    private static readonly object _lockHelper = new object();

    private bool _CaptchaPass;

    private int _waitTime;

    private UIRegisterPanelController()
    {
    }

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

    public static UIRegisterPanelController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject go = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UIRegisterPanel", 101);
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        _instance = go.GetComponent<UIRegisterPanelController>();
                    }
                }
            }
            return _instance;
        }
    }

    void Start()
    {
        InitUI();
        _gotCaptcha = false;
    }

    void InitUI()
    {
        _registerBtn.onClick.AddListener(RegisterBtnClick);
        _backBtn.onClick.AddListener(BackBtnClick);
        _getCaptchaBtn.onClick.AddListener(GetCaptchaBtnClick);
    }

    private void OnToggleClick(Toggle toggle, bool value)
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
    }

    /// <summary>
    /// Raises the register button on click event.
    /// </summary>
    void RegisterBtnClick()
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
        if (!GetMessageCodeTool.CheckNickName(_nickNameInput.text))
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
        _registerBtn.interactable = false;
        if (!_CaptchaPass)
        {
            GlobalListener._SMSSDKCallbackSuccessCallback += SMSSDKSccess;
            GlobalListener._SMSSDKCallbackFailedCallback += SMSSDKFailed;
            GlobalListener.Instance._smssdk.commitCode(_phoneNumInput.text, "86", _captchaInput.text);
        }
        else
        {
            SendRegisterMessage();
        }

    }

    /// <summary>
    /// Backs the button click.
    /// </summary>
    void BackBtnClick()
    {
         SoundManager.instance.PlayExfSound(SoundType.btn_click);
         transform.DOScale(0f, 0.3f).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() =>
         {
             Destroy(gameObject);
         });
    }

    /// <summary>
    /// Raises the get captcha button click event.
    /// </summary>
    void GetCaptchaBtnClick()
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
        Invoke("CountDown", 1f);
    }

    void CountDown()
    {
        WaitTime--;
        if (WaitTime > 0)
        {
            Invoke("CountDown", 1f);
        }
        else
        {
            _getCaptchaButtonTxt.text = "获取验证码";
            if (!_captchaCorrect)
                _getCaptchaBtn.interactable = true;
        }
    }

    /// <summary>
    /// Checks the captcha input.
    /// </summary>
    /// <param name="captchaCode">Captcha text.</param>
    bool CheckCaptcha(string captchaCode)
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

    /// <summary>
    /// SMS SDK failure callback.
    /// </summary>
    /// <param name="action">Action.</param>
    void SMSSDKFailed(int action, object resp)
    {
        GlobalListener._SMSSDKCallbackSuccessCallback -= SMSSDKSccess;
        GlobalListener._SMSSDKCallbackFailedCallback -= SMSSDKFailed;
        if (action == 1)
        {
            _captchaCorrect = false;
            PanelMainUIController.Instance.ShowUIMsgBox("验证码请求失败", 1f);
        }
        else if (action == 2)
        {
            _captchaCorrect = false;
            _registerBtn.interactable = true;
            PanelMainUIController.Instance.ShowUIMsgBox("验证码错误", 1f);
        }
    }

    /// <summary>
    /// SMS SDK success callback.
    /// </summary>
    /// <param name="action">Action.</param>
    void SMSSDKSccess(int action, object resp)
    {
        GlobalListener._SMSSDKCallbackSuccessCallback -= SMSSDKSccess;
        GlobalListener._SMSSDKCallbackFailedCallback -= SMSSDKFailed;
        if (action == 1)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("等待接收验证码", 1f);
            _gotCaptcha = true;

        }
        else if (action == 2)
        {

            _captchaCorrect = true;
            _CaptchaPass = true;
            PanelMainUIController.Instance.ShowUIMsgBox("验证成功", 1f);
            _getCaptchaBtn.interactable = false;
            _captchaInput.interactable = false;
            SendRegisterMessage();

        }
    }

    /// <summary>
    /// Sends the register message.
    /// </summary>
    void SendRegisterMessage()
    {
        Debug.Log("httpservice");
        Debug.Log("******SendRegisterMessage******");
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("username", _phoneNumInput.text);
        wwwForm.AddField("nickname", _nickNameInput.text);
        wwwForm.AddField("password", _passwordInput.text);
        wwwForm.AddField("logintype", "1");
        int teminal = 0;
#if UNITY_IOS
        teminal = 1;
#elif UNITY_ANDROID
        teminal = 2;
#endif
        wwwForm.AddField("fromtype", teminal.ToString());
        StartCoroutine(WebManager.Instance.LoadRegistRequest(wwwForm));

    }
    public void RegistSuccess()
    {
        _registerBtn.interactable = true;
        Destroy(this.gameObject);
        PanelMainUIController.Instance.PanelBottom.transform.Find("LoginScreenPanel").GetComponent<LoginScreen>().LoginInBtnOnClick(1, _phoneNumInput.text, _passwordInput.text);
    }
    public void RegistFail()
    {
        _registerBtn.interactable = true;
    }
}
