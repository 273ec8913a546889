/*
 * Builds a bare scene canvas through Scenes and drives each common control frame by frame with
 * EngineHost, checking timings, positions and callbacks. Every test starts with Canvas(), which
 * resets the world, builds the main canvas, adds the SoundManager prefab and runs one frame.
 * Per-control helpers create the control's objects inside EngineHost.Build and run one frame
 * before the test touches them. Seconds turns a duration into 0.05 s frames, so timed behaviour
 * such as toasts, tweens, long presses and the spinner timeout is checked at fixed points just
 * before and after its deadline.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static PanelMainUIController;

/// <summary>The common controls (toast, confirm/kickout windows, spinner, page view, map zoom, large card,
/// toggle button, chat log and friend panels), each built on a scene canvas and driven by the frame loop.</summary>
public class ControlsTests
{
    static PanelMainUIController Canvas()
    {
        World.Reset();
        Scenes.Register();
        PanelMainUIController main = null;
        // The canvas is built inside EngineHost.Build, and the SoundManager prefab is instantiated
        // before the first frame runs.
        EngineHost.Build(() => main = Scenes.Canvas());
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/SoundManager"));
        EngineHost.Frame();
        return main;
    }

    /// <summary>
    /// Each frame advances 0.05 s, and the count is rounded to the nearest whole frame. For
    /// example, Seconds(1.5f) runs 30 frames and Seconds(0.4f) runs 8.
    /// </summary>
    static void Seconds(float s) => EngineHost.Frames((int)System.Math.Round(s / 0.05f), 0.05f);

    static GameObject Popup(string name) => GameObject.Find("Canvas/PanelPopupWindow/" + name);

    /// <summary>
    /// The toast is checked 0.2 s before and 0.2 s after the expected close. For the row (2, 2.5)
    /// that means present at 2.3 s and gone at 2.7 s. A duration of 0 still shows the toast for
    /// about 1.5 s.
    /// </summary>
    [Theory]
    [InlineData(2f, 2.5f)]
    [InlineData(0f, 1.5f)]
    public void ToastShowsItsTextThenClosesItself(float seconds, float shown)
    {
        var main = Canvas();
        main.ShowUIMsgBox("已经到达第一页", seconds);
        Seconds(shown - 0.2f);
        Assert.Equal(new[] { "已经到达第一页" }, World.Toasts());
        Seconds(0.4f);
        Assert.Empty(World.Toasts());
    }

    [Theory]
    [InlineData("ConfirmBtn", true)]
    [InlineData("ConfirmBtn", false)]
    [InlineData("CancelBtn", true)]
    [InlineData("CloseBtn", true)]
    public void ConfirmWindowCallsBackConfirmOrCancel(string button, bool withPanel)
    {
        var main = Canvas();
        // With a panel, the window is given the GameOptionsPanel child as well, and what happens
        // to that panel depends on the button pressed.
        var panel = withPanel ? Scenes.Child<Image>(main.PanelPopupWindow, "GameOptionsPanel").gameObject : null;
        int confirmed = 0, cancelled = 0;
        // The handlers are added to the window's static events before it opens. The counts then
        // show which callback ran, and that it ran once.
        UIConfirmWindowController._confirmBtnOnClick += () => confirmed++;
        UIConfirmWindowController._cancelBtnOnClick += () => cancelled++;
        main.ShowUIConfirmWindow("确定要认输吗？", panel);
        Seconds(0.5f);
        var window = Popup("UIConfirmWindowPanel");
        Assert.True(main.PanelPopupWindow.activeInHierarchy);
        Assert.Equal("确定要认输吗？", window.transform.Find("LabelText").GetComponent<Text>().text);
        // After 0.5 s the opening animation has reached full scale.
        Assert.Equal(Vector3.one, window.transform.localScale);

        window.transform.Find(button).GetComponent<Button>().onClick.Invoke();
        Seconds(1f);
        bool confirm = button == "ConfirmBtn";
        Assert.Null(Popup("UIConfirmWindowPanel"));
        Assert.Equal((confirm ? 1 : 0, confirm ? 0 : 1), (confirmed, cancelled));
        // Confirm destroys the passed panel (it compares equal to null afterwards), and cancel or
        // close leaves it.
        if (withPanel) Assert.Equal(confirm, panel == null);
        Assert.Equal(withPanel && !confirm, main.PanelPopupWindow.activeSelf); // hidden once no popup is left open
    }

    [Fact]
    public void KickoutWindowShowsTheReasonAndConfirmCallsBack()
    {
        var main = Canvas();
        int confirmed = 0;
        // The handler is added after the window is shown and still counts the confirm.
        KickoutWindowController.Instance.ShowKickoutWindow("你被踢出房间 afk");
        KickoutWindowController._confirmBtnOnClick += () => confirmed++;
        Seconds(0.5f);
        var window = Popup("KickoutWindowPanel");
        Assert.True(main.PanelPopupWindow.activeSelf);
        Assert.Equal("你被踢出房间 afk", window.transform.Find("LabelText").GetComponent<Text>().text);

        window.transform.Find("ConfirmBtn").GetComponent<Button>().onClick.Invoke();
        Seconds(0.5f);
        Assert.Equal(1, confirmed);
        Assert.Null(Popup("KickoutWindowPanel"));
        Assert.False(main.PanelPopupWindow.activeSelf);
    }

    [Fact]
    public void LoadingSpinnerTurnsAndClosesItselfAfter30Seconds()
    {
        var main = Canvas();
        main.ShowUILoading();
        // Showing the spinner twice must still leave a single child under the tip panel.
        main.ShowUILoading();
        Seconds(29f);
        var loading = GameObject.Find("Canvas/PanelPopupTip/LoadingPanel");
        Assert.Equal(1, main.PanelPopupTip.transform.childCount);
        // At 29 s the spinner is still up and its image has turned away from zero. By 30.5 s it
        // has closed itself.
        Assert.NotEqual(0f, loading.transform.Find("LoadingImage").localEulerAngles.z);
        Seconds(1.5f);
        Assert.Null(GameObject.Find("Canvas/PanelPopupTip/LoadingPanel"));
    }

    static (ScrollRect, PageViewController) PageView(PanelMainUIController main)
    {
        ScrollRect scroll = null;
        PageViewController view = null;
        // The content is 300 wide with three pages. The normalized positions of the pages are 0,
        // 0.5 and 1.
        EngineHost.Build(() =>
        {
            scroll = Scenes.Child<ScrollRect>(main.PanelBottom, "PageView");
            scroll.content = Scenes.Child<RectTransform>(scroll.gameObject, "Content");
            scroll.content.sizeDelta = new Vector2(300, 100);
            for (int i = 0; i < 3; i++) Scenes.Child<Image>(scroll.content.gameObject, "Page" + i);
            view = scroll.gameObject.AddComponent<PageViewController>();
            view._content = scroll.content;
        });
        EngineHost.Frame();
        return (scroll, view);
    }

    static void Swipe(ScrollRect scroll, PageViewController view, float dx)
    {
        // Sends the same event to the ScrollRect and to the page view in drag order: begin, drag,
        // end. The test then waits 0.5 s for the snap.
        var e = new PointerEventData(null) { delta = new Vector2(dx, 0) };
        scroll.OnBeginDrag(e);
        view.OnBeginDrag(e);
        scroll.OnDrag(e);
        scroll.OnEndDrag(e);
        view.OnEndDrag(e);
        Seconds(0.5f);
    }

    [Fact]
    public void PageViewButtonsTurnPagesAndSayWhenThereIsNoMore()
    {
        var main = Canvas();
        var (scroll, view) = PageView(main);
        var seen = new List<float>();
        // Three adds then three subtracts. The third add on the last page stays at 1, and the
        // third subtract on the first page stays at 0, each with its own toast.
        foreach (var add in new[] { true, true, true, false, false, false })
        {
            if (add) view.AddPage(); else view.SubPage();
            Seconds(0.3f);
            seen.Add(scroll.horizontalNormalizedPosition);
        }
        Assert.Equal(new[] { 0.5f, 1f, 1f, 0.5f, 0f, 0f }, seen);
        Assert.Equal(new[] { "已经到达最后一页", "已经到达第一页" }, World.Toasts());
    }

    /// <summary>
    /// A negative dx moves toward the next page. From page 0, -20 snaps to 0.5. Swiping past the
    /// first or last page leaves the position where it was and shows the matching toast.
    /// </summary>
    [Theory]
    [InlineData(0, -20f, 0.5f, null)]
    [InlineData(0, 20f, 0f, "已经到达第一页")]
    [InlineData(2, -20f, 1f, "已经到达最后一页")]
    public void PageViewSwipeSnapsToTheNearestPageOrSaysThereIsNoMore(int page, float dx, float snapped, string toast)
    {
        var main = Canvas();
        var (scroll, view) = PageView(main);
        for (int i = 0; i < page; i++) view.AddPage();
        Seconds(0.5f);

        Swipe(scroll, view, dx);
        Assert.Equal(snapped, scroll.horizontalNormalizedPosition);
        Assert.Equal(toast == null ? new string[0] : new[] { toast }, World.Toasts());
    }

    static MapScaleControl Map(PanelMainUIController main)
    {
        MapScaleControl map = null;
        EngineHost.Build(() =>
        {
            map = Scenes.Child<MapScaleControl>(main.PanelBottom, "Map");
            // The map uses its own transform as the root it scales and moves.
            map.map_root = (RectTransform)map.transform;
        });
        EngineHost.Frame();
        return map;
    }

    static void Touch(params (float x, float y, float dx, float dy, TouchPhase phase)[] touches)
    {
        var list = new Touch[touches.Length];
        // Each touch gets its index as fingerId. The whole set is handed to the engine for one
        // frame.
        for (int i = 0; i < touches.Length; i++)
            list[i] = new Touch { fingerId = i, position = new Vector2(touches[i].x, touches[i].y),
                deltaPosition = new Vector2(touches[i].dx, touches[i].dy), phase = touches[i].phase };
        EngineHost.SetTouches(list);
        EngineHost.Frame();
    }

    /// <summary>
    /// Two fingers on one horizontal line, distance apart. The first finger is always Moved and the
    /// second carries the phase.
    /// </summary>
    static void Pinch(float distance, TouchPhase phase) =>
        Touch((300, 300, 0, 0, TouchPhase.Moved), (300 + distance, 300, 0, 0, phase));

    static void Pan(float dx, float dy) => Touch((300, 300, dx, dy, TouchPhase.Moved));

    [Fact]
    public void MapPinchZoomsBetween1And2PansInsideTheZoomedBorderAndResets()
    {
        var main = Canvas();
        // The mask layer is hidden first; the next test shows that while it is up, touches do not
        // zoom the map.
        main.HideLayer(UILayer.L_Mask);
        var map = Map(main);
        var t = map.transform;

        Pan(100, 50);
        // At scale 1 a pan does not move the map.
        Assert.Equal(Vector3.zero, t.localPosition);
        Pinch(100, TouchPhase.Began);
        // The pinch goes from a start distance of 100 to 150, and the scale becomes 1.5.
        Pinch(150, TouchPhase.Moved);
        Assert.Equal(new Vector3(1.5f, 1.5f, 1), t.localScale);
        Pan(100, 50);
        Assert.Equal(new Vector3(100, 50, 0), t.localPosition);
        Pan(1000, -1000);
        // A large pan is clamped to a border that depends on the zoom.
        Assert.Equal(new Vector3(223.5f, -187.5f, 0), t.localPosition);

        // At 450 against the start of 100 the ratio is 4.5, and the scale is capped at 2.
        Pinch(450, TouchPhase.Moved);
        Assert.Equal(new Vector3(2, 2, 1), t.localScale);
        Pinch(450, TouchPhase.Ended);
        // After the pinch has ended, a Moved pinch without a new Began does not change the scale.
        Pinch(50, TouchPhase.Moved);
        Assert.Equal(new Vector3(2, 2, 1), t.localScale);
        Pinch(400, TouchPhase.Began);
        // Going from 400 down to 100 leaves the scale at 1, the lower bound.
        Pinch(100, TouchPhase.Moved);
        Assert.Equal(Vector3.one, t.localScale);

        Pinch(100, TouchPhase.Began);
        Pinch(200, TouchPhase.Moved);
        // ResetMap undoes both zoom and pan, even in the middle of a pinch.
        map.ResetMap();
        Assert.Equal((Vector3.one, Vector3.zero), (t.localScale, t.localPosition));
    }

    [Fact]
    public void MapIgnoresTouchesUnderTheMask()
    {
        var main = Canvas();
        var map = Map(main);
        Pinch(100, TouchPhase.Began);
        Pinch(200, TouchPhase.Moved);
        Assert.Equal(Vector3.one, map.transform.localScale);
    }

    static (LongPressOrClickEventTrigger, List<string>) Card(PanelMainUIController main, ChessUnitKind kind, float x, float y)
    {
        // The large card prefab for this kind is registered at 200 by 300. The card itself is
        // placed at the given position under the bottom panel.
        Scenes.Prefab("Prefabs/UIPrefab/LargeCard/" + kind, kind.ToString(),
            go => ((RectTransform)go.transform).sizeDelta = new Vector2(200, 300));
        CardLongPressScaleTool card = null;
        EngineHost.Build(() =>
        {
            card = Scenes.Child<CardLongPressScaleTool>(main.PanelBottom, "Card");
            card.chessUnitKind = kind;
            card.transform.localPosition = new Vector3(x, y, 0);
        });
        EngineHost.Frame();
        var trigger = card.GetComponent<LongPressOrClickEventTrigger>();
        var events = new List<string>();
        trigger.onClick.AddListener(() => events.Add("click"));
        trigger.onLongPressEnd.AddListener(() => events.Add("end"));
        return (trigger, events);
    }

    /// <summary>
    /// Null while the tip panel has no child. Otherwise its first child is taken as the large card.
    /// </summary>
    static Transform LargeCard(PanelMainUIController main) =>
        main.PanelPopupTip.transform.childCount == 0 ? null : main.PanelPopupTip.transform.GetChild(0);

    /// <summary>
    /// The large card appears between 0.9 s and 1.2 s of holding. Its position follows the card's
    /// side: from (-200, 300) it shows at (-50, 165), and from (200, 100) at (50, 100).
    /// </summary>
    [Theory]
    [InlineData(ChessUnitKind.Sherlock_Holmes, -200f, 300f, -50f, 165f)]
    [InlineData(ChessUnitKind.Miss_Stealthy, 200f, -300f, 50f, -165f)]
    [InlineData(ChessUnitKind.Jeremy_Bert, 200f, 100f, 50f, 100f)]
    public void LongPressShowsTheLargeCardBesideTheCardUntilReleased(ChessUnitKind kind, float x, float y, float bigX, float bigY)
    {
        var main = Canvas();
        var (trigger, events) = Card(main, kind, x, y);
        trigger.OnPointerDown(new PointerEventData(null));
        Seconds(0.9f);
        Assert.Null(LargeCard(main));
        Seconds(0.3f);
        Assert.Equal(kind + "(Clone)", LargeCard(main).name);
        Assert.Equal(new Vector3(bigX, bigY, 0), LargeCard(main).localPosition);

        trigger.OnPointerUp(new PointerEventData(null));
        EngineHost.Frame();
        Assert.Null(LargeCard(main));
        // A release after a long press closes the card and fires only the end event, not a click.
        Assert.Equal(new[] { "end" }, events);
    }

    /// <summary>
    /// A 0.5 s press counts as a click. A 1.5 s press that left the card, or one on light1, fires
    /// end without showing a large card.
    /// </summary>
    [Theory]
    [InlineData(ChessUnitKind.Sherlock_Holmes, 0.5f, false, "click")]
    [InlineData(ChessUnitKind.Sherlock_Holmes, 1.5f, true, "end")]
    [InlineData(ChessUnitKind.light1, 1.5f, false, "end")]
    public void ShortPressClicksAndALightOrLeavingTheCardShowsNoLargeCard(ChessUnitKind kind, float held, bool exit, string ev)
    {
        var main = Canvas();
        var (trigger, events) = Card(main, kind, 0, 0);
        trigger.OnPointerDown(new PointerEventData(null));
        Seconds(held);
        if (exit) trigger.OnPointerExit(new PointerEventData(null));
        trigger.OnPointerUp(new PointerEventData(null));
        EngineHost.Frame();
        Assert.Null(LargeCard(main));
        Assert.Equal(new[] { ev }, events);
    }

    [Fact]
    public void ToggleButtonSwitchesItsPictureAndReportsTheState()
    {
        var main = Canvas();
        Sprite on = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        Sprite off = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        ToggleButtonController toggle = null;
        EngineHost.Build(() =>
        {
            toggle = Scenes.Child<ToggleButtonController>(main.PanelBottom, "MusicBtn");
            toggle.gameObject.AddComponent<Image>();
            toggle.gameObject.AddComponent<Button>();
            (toggle._onImage, toggle._offImage) = (on, off);
        });
        var states = new List<bool>();
        // The callback is set before the first frame, and it receives the new state after each
        // click.
        toggle._toggleButtonClickCallBack = states.Add;
        EngineHost.Frame();
        var button = toggle.GetComponent<Button>();
        var image = toggle.GetComponent<Image>();

        button.onClick.Invoke();
        Assert.Same(on, image.sprite);
        button.onClick.Invoke();
        Assert.Same(off, image.sprite);
        Assert.Equal(new[] { true, false }, states);
    }

    /// <summary>
    /// The slide button has a Text child, whose label Slide reads back.
    /// </summary>
    static Button SlideButton(GameObject panel)
    {
        var button = Scenes.Child<Button>(panel, "MovingPanelBtn");
        Scenes.Child<Text>(button.gameObject, "Text");
        return button;
    }

    static string Slide(Button button)
    {
        button.onClick.Invoke();
        // Clicks, then reads the label 0.6 s later.
        Seconds(0.6f);
        return button.transform.Find("Text").GetComponent<Text>().text;
    }

    static void ChatPrefabs(float viewport, float content)
    {
        Scenes.UIPrefab("UIDialogPanel", go =>
        {
            var scroll = Scenes.Child<RectTransform>(go, "Scroll View");
            scroll.sizeDelta = new Vector2(400, viewport);
            var view = Scenes.Child<RectTransform>(scroll.gameObject, "Viewport");
            view.sizeDelta = new Vector2(400, viewport);
            // The viewport is 400 wide and the content starts at the given height.
            Scenes.Child<RectTransform>(view.gameObject, "Content").sizeDelta = new Vector2(400, content);
            SlideButton(Scenes.Child<Image>(go, "BackgroundImage").gameObject);
        });
        Scenes.UIPrefab("UIScrollItemImage", go => Scenes.Child<Text>(go, "ContentText"));
    }

    [Fact]
    public void ChatLogAddsEachLineAndSlidesOutAndBack()
    {
        var main = Canvas();
        ChatPrefabs(591.5f, 100);
        var chat = UIDialogPanelController.Instance;
        chat.AddItem("Alice: 你好");
        chat.AddItem("Bob: 开始吧");
        EngineHost.Frame();
        var lines = new List<string>();
        foreach (Transform item in chat.transform.Find("Scroll View/Viewport/Content"))
            lines.Add(item.Find("ContentText").GetComponent<Text>().text);
        Assert.Equal(new[] { "Alice: 你好", "Bob: 开始吧" }, lines);

        var button = chat.transform.Find("BackgroundImage/MovingPanelBtn").GetComponent<Button>();
        button.onClick.Invoke();
        // The first click's slide is still running, so the click inside Slide is ignored. When
        // Slide reads the label, the first slide has finished at x = 450.
        Seconds(0.2f); // a second click while it slides is ignored
        Assert.Equal("<<", Slide(button));
        Assert.Equal(450f, chat.transform.localPosition.x);
        Assert.Equal(">>", Slide(button));
        Assert.Equal(0f, chat.transform.localPosition.x);
    }

    /// <summary>
    /// The viewport is 591.5 tall. With content 900 the log jumps to the end, 900 - 591.5 = 308.5.
    /// Content of 500 fits inside the viewport, and with 1300 the reader is taken to be far from
    /// the end, so both stay at 0.
    /// </summary>
    [Theory]
    [InlineData(500f, 0f)]
    [InlineData(900f, 308.5f)]
    [InlineData(1300f, 0f)]
    public void ChatLogScrollsToANewLineOnlyWhenTheReaderIsNearTheEnd(float content, float scrolled)
    {
        Canvas();
        ChatPrefabs(591.5f, content);
        var chat = UIDialogPanelController.Instance;
        chat.AddItem("Alice: 你好");
        Seconds(1.5f);
        Assert.Equal(scrolled, chat.transform.Find("Scroll View/Viewport/Content").localPosition.y, 3);
    }

    [Fact]
    public void FriendPanelSlidesOutByItsWidthAndBack()
    {
        var main = Canvas();
        Scenes.UIPrefab("UIFriendPanel", go =>
        {
            ((RectTransform)go.transform).sizeDelta = new Vector2(320, 750);
            go.AddComponent<UIFriendPanelController>()._movingPanelBtn = SlideButton(go);
        });
        var friends = UIFriendPanelController.Instance;
        EngineHost.Frame();
        var button = friends._movingPanelBtn;
        button.onClick.Invoke();
        Seconds(0.2f); // a second click while it slides is ignored
        // The friend panel's labels run opposite to the chat log's: ">>" once slid out and "<<"
        // once back.
        Assert.Equal(">>", Slide(button));
        Assert.Equal(-320f, friends.transform.localPosition.x);
        Assert.Equal("<<", Slide(button));
        Assert.Equal(0f, friends.transform.localPosition.x);
    }
}
