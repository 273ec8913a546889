/*
 * Builds in code the GameObjects that the game scripts load by path. Register gives EngineHost a
 * factory for each prefab path and a builder for login_scene and hall_scene; Program calls it
 * before loading the first scene. Each factory creates a RectTransform object through Prefab, adds
 * the script component, and creates the named children that the script or Program later find by
 * path. Those children are assigned to the script's public fields. Canvas gives both scenes the
 * same layer objects in a fixed sibling order, and Child creates and parents each child.
 */
using System;
using cn.SMSSDK.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The objects Unity would load from the game's editor assets (scenes and prefabs are not in the sources): built with
/// just the children and components the scripts look up, and wired as the inspector would. Art is blank.
/// </summary>
public static partial class Scenes
{
    /// <summary>Registers the prefabs and the builders of login_scene and hall_scene.</summary>
    public static void Register()
    {
        Prefab("Prefabs/globalListener", "globalListener", go =>
        {
            go.AddComponent<SMSSDK>();
            // The obj field of GlobalListener points back at the object that holds it.
            go.AddComponent<GlobalListener>().obj = go;
        });
        Prefab("Prefabs/SoundManager", "SoundManager", go =>
        {
            var sound = go.AddComponent<SoundManager>();
            sound._backgroundMusicSource = go.AddComponent<AudioSource>();
            // A one-sample clip at 44100 Hz gives PlayBackgroundMusic something to play without
            // any real audio data.
            sound._backgroundMusicSource.clip = AudioClip.Create("background", 1, 1, 44100, false);
            sound._exfSoundSource = go.AddComponent<AudioSource>();
        });
        // Registers one silent clip per SoundType name under SoundManager.soundPath, the same path
        // PlayExfSound loads, for example Sounds/btn_click.
        foreach (var sound in Enum.GetNames(typeof(SoundType)))
            EngineHost.AddResource(SoundManager.soundPath + sound, AudioClip.Create(sound, 1, 1, 44100, false));
        Prefab("Prefabs/AsyncImageDownload", "AsyncImageDownload", go => go.AddComponent<AsyncImageDownload>());
        UIPrefab("UIToast", go =>
        {
            Child<Image>(go, "BackgroundImage");
            // The label must be named LabelText, because Program.Watch finds each toast's text
            // through that child.
            Child<Text>(go, "LabelText");
        });
        UIPrefab("LoadingPanel", go => go.AddComponent<LoadingPanelController>()._loadingImage = Child<Image>(go, "LoadingImage"));
        // The child names are the paths Program uses; Main finds UpdateLaterBtn by name and clicks
        // it.
        UIPrefab("UpdatePanel", go =>
        {
            var panel = go.AddComponent<UpdatePanelController>();
            // _closeBtn and _updateLaterBtn are stored as GameObjects and _updateNowBtn as a
            // Button, matching the field types on UpdatePanelController.
            panel._closeBtn = Child<Button>(go, "CloseBtn").gameObject;
            panel._updateLaterBtn = Child<Button>(go, "UpdateLaterBtn").gameObject;
            panel._updateNowBtn = Child<Button>(go, "UpdateNowBtn");
            panel._message = Child<Text>(go, "Message");
        });
        UIPrefab("UIConfirmWindowPanel", go =>
        {
            var window = go.AddComponent<UIConfirmWindowController>();
            window._confirmBtn = Child<Button>(go, "ConfirmBtn");
            window._cancelBtn = Child<Button>(go, "CancelBtn");
            window._closeBtn = Child<Button>(go, "CloseBtn");
            window._labelText = Child<Text>(go, "LabelText");
        });
        UIPrefab("KickoutWindowPanel", go =>
        {
            var window = go.AddComponent<KickoutWindowController>();
            window._confirmBtn = Child<Button>(go, "ConfirmBtn");
            window._labelText = Child<Text>(go, "LabelText");
        });
        UIPrefab("UISetNicknamePanel", go =>
        {
            var window = go.AddComponent<UISetNicknameController>();
            window._confirmBtn = Child<Button>(go, "ConfirmBtn");
            window._closeBtn = Child<Button>(go, "CloseBtn");
            window._labelText = Child<Text>(go, "LabelText");
            window._nicknameField = Child<InputField>(go, "NicknameField");
        });
        // Runs when login_scene loads. It builds the canvas and puts LoginScreenPanel at
        // Canvas/PanelBottom/LoginScreenPanel, the path Program.Main looks up.
        EngineHost.OnSceneLoad("login_scene", () =>
        {
            var canvas = Canvas();
            var panel = Child<LoginScreen>(canvas.PanelBottom, "LoginScreenPanel");
            panel.gameObject.AddComponent<Image>();
            panel.gameObject.AddComponent<cn.sharesdk.unity3d.ShareSDK>();
            panel._UserNameInput = Child<InputField>(panel.gameObject, "UserNameInput");
            panel._PasswordInput = Child<InputField>(panel.gameObject, "PasswordInput");
            panel._loginBtn = Child<Button>(panel.gameObject, "LoginBtn");
            panel._registBtn = Child<Button>(panel.gameObject, "RegistBtn");
            panel._QQLoginBtn = Child<Button>(panel.gameObject, "QQLoginBtn");
            panel._WechatLoginBtn = Child<Button>(panel.gameObject, "WechatLoginBtn");
            panel._forgetPasswordBtn = Child<Button>(panel.gameObject, "ForgetPasswordBtn");
            // ElementPanel needs only a RectTransform. Child returns the one created with the
            // object instead of adding a second.
            panel._elementPanel = Child<RectTransform>(panel.gameObject, "ElementPanel").gameObject;
        });
        // Builds the hall scene. Main reads the user's name and level from
        // Canvas/PanelBottom/UIHomePanel.
        EngineHost.OnSceneLoad("hall_scene", () =>
        {
            var canvas = Canvas();
            var home = Child<UIHomePanelController>(canvas.PanelBottom, "UIHomePanel");
            var go = home.gameObject;
            home._userHeadIconImage = Child<Image>(go, "UserHeadIconImage");
            home._userNameTxt = Child<Text>(go, "UserNameTxt");
            home._userLevelTxt = Child<Text>(go, "UserLevelTxt");
            home._goldNumTxt = Child<Text>(go, "GoldNumTxt");
            home._diamondNumTxt = Child<Text>(go, "DiamondNumTxt");
            home._goldAddBtn = Child<Button>(go, "GoldAddBtn");
            home._diamondAddBtn = Child<Button>(go, "DiamondAddBtn");
            home._directionBtn = Child<Button>(go, "DirectionBtn");
            home._quickStartBtn = Child<Button>(go, "QuickStartBtn");
            home._vSRobotBtn = Child<Button>(go, "VSRobotBtn");
            home._gameHallBtn = Child<Button>(go, "GameHallBtn");
            home._packageBtn = Child<Button>(go, "PackageBtn");
            home._storeBtn = Child<Button>(go, "StoreBtn");
            home._homeBtn = Child<Button>(go, "HomeBtn");
            home._settingBtn = Child<Button>(go, "SettingBtn");
        });
    }

    /// <summary>A scene's canvas: child 0 the background, child 1 the bottom layer, then the other layers, the mask
    /// below the popups; the popup window layer starts hidden (the scripts show it when they open a window).</summary>
    public static PanelMainUIController Canvas()
    {
        // Siblings follow the order of these calls: Background, PanelBottom, PanelTop, PanelMask,
        // PanelPopupWindow, PanelPopupTip, PanelCanoperate. In Unity UI, later siblings draw over
        // earlier ones.
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        var main = canvas.AddComponent<PanelMainUIController>();
        Child<Image>(canvas, "Background");
        main.PanelBottom = Layer(canvas, "PanelBottom");
        main.PanelTop = Layer(canvas, "PanelTop");
        main.PanelMask = Layer(canvas, "PanelMask");
        main.PanelPopupWindow = Layer(canvas, "PanelPopupWindow");
        main.PanelPopupWindow.SetActive(false);
        main.PanelPopupTip = Layer(canvas, "PanelPopupTip");
        main.PanelCanoperate = Layer(canvas, "PanelCanoperate");
        return main;
    }

    /// <summary>
    /// Each layer is an empty RectTransform child, returned as its GameObject.
    /// </summary>
    static GameObject Layer(GameObject canvas, string name) => Child<RectTransform>(canvas, name).gameObject;

    /// <summary>Registers a prefab under Resources/<paramref name="path"/>.</summary>
    public static GameObject Prefab(string path, string name, Action<GameObject> build) =>
        EngineHost.Prefab(path, () =>
        {
            // The object is built only when EngineHost invokes this factory. The name passed in
            // becomes the object's name, which the Find paths depend on.
            var go = new GameObject(name, typeof(RectTransform));
            build(go);
            return go;
        });

    /// <summary>Registers a UI panel prefab, as PanelMainUIController.AddUI loads it.</summary>
    public static GameObject UIPrefab(string name, Action<GameObject> build) =>
        Prefab(GameResourcesManager.uiPath + name, name, build);

    /// <summary>A child UI object named <paramref name="name"/> holding a <typeparamref name="T"/>.</summary>
    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        // typeof(RectTransform) makes the child a UI object from the start. SetParent with false
        // keeps its local layout instead of preserving its world position.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        // A component already on the object, such as RectTransform, is returned as is; any other
        // type is added, so Child<Image> adds an Image.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
