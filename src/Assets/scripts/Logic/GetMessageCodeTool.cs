/*
 * Checks form input before it is sent. Each method tests its rules in order; on the first rule
 * that fails it shows a one-second message box and returns false, and it returns true only when
 * every rule passes. A phone number must pass the general 11-digit format and also match at least
 * one of three carrier patterns.
 */
using System.Text.RegularExpressions;

/// <summary>
/// 注册、找回密码等界面的输入检查：不合格时弹出提示并返回false
/// </summary>
public class GetMessageCodeTool
{
    /// <summary>
    /// 检查手机号（移动、联通、电信号段）
    /// </summary>
    public static bool CheckPhoneNum(string phoneNum)
    {
        if (string.IsNullOrEmpty(phoneNum))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("手机号不能为空", 1f);
            return false;
        }
        // Length is tested before the pattern, so a 10- or 12-digit entry gets the same "11
        // digits" message as one that fails Phone_num.
        if (phoneNum.Length != 11 || !Regex.IsMatch(phoneNum, UIControllerConst.Phone_num))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("请输入11位手机号", 1f);
            return false;
        }
        // The number is rejected only when all three carrier patterns fail; a match on any one of
        // them is enough.
        if (!Regex.IsMatch(phoneNum, UIControllerConst.Yidong_phone_num) && !Regex.IsMatch(phoneNum, UIControllerConst.Liantong_phone_num)
            && !Regex.IsMatch(phoneNum, UIControllerConst.Dianxin_phone_num))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("请输入正确的手机号", 1f);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 检查密码（6-16位）
    /// </summary>
    public static bool CheckPassword(string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("密码不能为空", 1f);
            return false;
        }
        // Both ends are inclusive: 6 and 16 characters pass, while 5 and 17 fail.
        if (password.Length < 6 || password.Length > 16)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("密码长度为6-16位", 1f);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 检查两次输入的密码是否一致
    /// </summary>
    public static bool CheckPasswordAgain(string password, string passwordAgain)
    {
        if (string.IsNullOrEmpty(passwordAgain))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("请再次输入密码", 1f);
            return false;
        }
        // The comparison is case-sensitive. The first password is not checked here, so its length
        // rules come from CheckPassword.
        if (password != passwordAgain)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("两次输入的密码不一致", 1f);
            return false;
        }
        return true;
    }

    /// <summary>
    /// 检查昵称（不超过10个字）
    /// </summary>
    public static bool CheckNickName(string nickName)
    {
        if (string.IsNullOrEmpty(nickName))
        {
            PanelMainUIController.Instance.ShowUIMsgBox("昵称不能为空", 1f);
            return false;
        }
        // Length counts UTF-16 characters, spaces included, so ten Chinese characters pass and an
        // eleventh fails.
        if (nickName.Length > 10)
        {
            PanelMainUIController.Instance.ShowUIMsgBox("昵称不能超过10个字", 1f);
            return false;
        }
        return true;
    }
}
