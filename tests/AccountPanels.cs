using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The account panels' prefabs: each public UI field of the controller is a child named after it, wired as the inspector would.</summary>
public static class AccountPanels
{
    public static void Register()
    {
        Panel<UIRegisterPanelController>("UIRegisterPanel");
        Panel<FindPasswordPanelController>("FindPasswordPanel");
        Panel<ChangePasswordPanelController>("ChangePasswordPanel");
        Panel<BindingPhonePanelController>("BindingPhonePanel");
        Panel<UIGameMenuController>("UIGameMenuPanel");
        Panel<UserInfoPanelController>("UserInfoPanel");
        Panel<GameOptionsPanelController>("GameOptionsPanel");
        Panel<UIRuleIntroductionController>("UIRuleIntroductionPanel", go => Scenes.Child<UniWebView>(go, "WebView"));
        Panel<UIOptionsPanelController>("UIOptionsPanel", go =>
        {
            // These toggle children already exist, because the field wiring runs before this extra
            // setup.
            foreach (var toggle in new[] { "PushBtn", "MusicBtn", "SoundBtn" })
                go.transform.Find(toggle).gameObject.AddComponent<ToggleButtonController>();
        });
        // The clip is registered under SoundManager's path plus the enum's name, so button clicks
        // have a sound to play.
        EngineHost.AddResource(SoundManager.soundPath + SoundType.btn_click, AudioClip.Create("btn_click", 1, 1, 44100, false));
    }

    static void Panel<T>(string name, Action<GameObject> more = null) where T : Component => Scenes.UIPrefab(name, go =>
    {
        var controller = go.AddComponent<T>();
        foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            if (!typeof(Component).IsAssignableFrom(f.FieldType)) continue;
            // "_loginBtn" gives the child "LoginBtn": the first character is dropped and the next
            // one is capitalised.
            var child = new GameObject(char.ToUpper(f.Name[1]) + f.Name.Substring(2), typeof(RectTransform));
            child.transform.SetParent(go.transform, false);
            if (f.FieldType == typeof(Button)) child.AddComponent<Image>();
            // A RectTransform field gets the child's own RectTransform rather than a second one.
            f.SetValue(controller, child.GetComponent(f.FieldType) ?? child.AddComponent(f.FieldType));
        }
        more?.Invoke(go);
    });

    public static T Find<T>(string path) where T : Component => GameObject.Find("Canvas/" + path)?.GetComponent<T>();

    /// <summary>Clicks a button as a finger would: only an active, interactable button answers; one frame runs.</summary>
    public static void Click(Button button)
    {
        button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        EngineHost.Frame();
    }

    /// <summary>Clicks the "get code" button and reads the code the SMS stand-in prints.</summary>
    public static string SmsCode(Button getCode)
    {
        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try { Click(getCode); }
        finally { Console.SetOut(console); }
        // Console.Out is restored even if the click throws; when nothing matching was printed, the
        // result is "".
        return Regex.Match(printed.ToString(), @"verification code is (\d+)").Groups[1].Value;
    }
}
