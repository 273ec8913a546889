/*
 * Changes the signed-in user's password: confirm checks that an old password was typed, that the
 * new one passes GetMessageCodeTool's rules and matches its repeat, and then posts the user id
 * with the old and new passwords. On success the new password is saved for automatic login and the
 * panel shrinks away; on failure the server's message is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;

/// <summary>
/// 修改密码面板：原密码、新密码、再次输入新密码
/// </summary>
public class ChangePasswordPanelController : MonoBehaviour
{
    public InputField _oldPasswordInput;
    public InputField _passwordInput;
    public InputField _passwordAgainInput;

    public Button _closeBtn;
    public Button _confirmBtn;

    private void Start()
    {
        InitUI();
    }

    private void InitUI()
    {
        _closeBtn.onClick.AddListener(ExitBtnClick);
        _confirmBtn.onClick.AddListener(ConfirmBtnClick);
    }

    private void ExitBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        ClosePanel();
    }

    private void ConfirmBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        if (string.IsNullOrEmpty(_oldPasswordInput.text))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("请输入原密码", 1f);
            return;
        }
        if (!GetMessageCodeTool.CheckPassword(_passwordInput.text))
        {
            return;
        }
        // Confirm shows nothing itself when these checks fail; it just returns.
        if (!GetMessageCodeTool.CheckPasswordAgain(_passwordInput.text, _passwordAgainInput.text))
        {
            return;
        }
        SendChangePasswordMessage();
    }

    private void SendChangePasswordMessage()
    {
        WWWForm form = new WWWForm();
        form.AddField("userid", GlobalListener.Instance.UserModel.userid);
        form.AddField("oldpassword", _oldPasswordInput.text);
        form.AddField("newpassword", _passwordInput.text);
        StartCoroutine(WebManager.Instance.UpdatePasswordRequest(form));
    }

    /// <summary>
    /// Reads the input field again, so the field must still hold the password that was sent.
    /// </summary>
    internal void ChangePasswordSuccess()
    {
        //自动登录使用新密码
        PlayerPrefs.SetString("login_password", _passwordInput.text);
        PanelMainUIController.Instance.ShowUIMsgBox("修改密码成功", 1f);
        ClosePanel();
    }

    internal void ChangePasswordFail(JsonData jsonData)
    {
        Debug.Log(jsonData["message"].ToString());
        PanelMainUIController.Instance.ShowUIMsgBox(jsonData["message"].ToString(), 1f);
    }

    private void ClosePanel()
    {
        // Shrinks on unscaled time, then destroys the panel and hides the popup layer, as the
        // phone binding panel does.
        this.transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() =>
        {
            Destroy(gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        });
    }
}
