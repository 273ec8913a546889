/*
 * Registers builders for the hall, room-cell, row, create-room, room and user-info prefabs. Each
 * builder adds the controller and creates, by name or path, the children and components that the
 * controller's fields and lookups need. The RoomCell and RowCell prefabs are registered first
 * because the hall builder keeps references to them. Register also makes the Ready and Readied
 * sprites handed to room panels and hooks Canvas to the loading of game_scene. At finds or creates
 * every segment of a path and reuses or adds the wanted component, so repeated calls on the same
 * path give back the same object.
 */
using Assets.Scripts.TableView;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

/// <summary>The hall and room prefabs, built with the children and components their controllers look up.</summary>
public static class HallPanels
{
    /// <summary>
    /// One pair of 1×1 sprites, made in Register, used as the room panel's ready and readied button
    /// images.
    /// </summary>
    public static Sprite Ready, Readied;

    public static void Register()
    {
        // the cell the program makes on the fly under the canvas (quick join, robot and created rooms) is never shown
        var roomCell = UIPrefab("RoomCell", go => { RoomCell(go); go.SetActive(false); });
        // The row prefab holds three room cells named "0", "1" and "2".
        var row = Prefab(null, "RowCell", go =>
        {
            go.AddComponent<RowCell>();
            for (int i = 0; i < 3; i++) RoomCell(Child<RectTransform>(go, i.ToString()).gameObject);
        });
        UIPrefab("HallPanel1", go =>
        {
            var hall = go.AddComponent<HallControl>();
            hall._roomPrefab = roomCell;
            hall._rowPrefab = row;
            hall._createRoomBtn = Child<Button>(go, "CreateRoomBtn");
            hall._quickJoinBtn = Child<Button>(go, "QuickJoinBtn");
            hall._backBtn = Child<Button>(go, "BackBtn");
            hall.tableView = Child<TableView>(go, "TableView");
            // The table view gets a ScrollRect whose content is its TableViewContent child.
            var scroll = hall.tableView.gameObject.AddComponent<ScrollRect>();
            hall.tableView.gameObject.AddComponent<ScrollViewController>();
            scroll.content = Child<RectTransform>(hall.tableView.gameObject, "TableViewContent");
        });
        UIPrefab("UICreatRoomPanel", go =>
        {
            var panel = go.AddComponent<UICreatRoomPanelController>();
            panel._roomNameInput = Child<InputField>(go, "RoomNameInput");
            panel._creatBtn = Child<Button>(go, "CreatBtn");
            panel._closeBtn = Child<Button>(go, "CloseBtn");
            panel._goldCostTxt = Child<Text>(go, "GoldCostTxt");
            // Two mode toggles and three round toggles, each group with its first toggle on.
            panel._moduleToggleGruop = Toggles(go, "ModuleToggleGroup", 2);
            panel._roundToggleGruop = Toggles(go, "RoundToggleGroup", 3);
        });
        Ready = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        Readied = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        UIPrefab("UIRoomPanel", go =>
        {
            var room = go.AddComponent<RoomController>();
            room._readyBtnImage = Ready;
            room._readiedBtnImage = Readied;
            // These texts and buttons are only created, not assigned, so they exist at the paths
            // looked up.
            foreach (var name in new[] { "RoomDetail", "RoomId", "RoomTitle" }) At<Text>(go, "UpBorderImage/RoomInfo/" + name);
            // Each player's avatar image becomes a button wired to the room's click handler for
            // that player.
            Player(go, "UpBorderImage/PlayerAInfo").onClick.AddListener(room.PlayerAAvatorClick);
            Player(go, "DownBorderImage/PlayerBInfo").onClick.AddListener(room.PlayerBAvatorClick);
            At<Image>(go, "CenterObj/StartGameBtn").gameObject.AddComponent<Button>();
            At<Button>(go, "CenterObj/ChangeRoomBtn");
            At<Button>(go, "CenterObj/InviteBtn");
            At<Button>(go, "UpBorderImage/LeaveRoomBtn");
        });
        UIPrefab("UserInfoPanel", go =>
        {
            var info = go.AddComponent<UserInfoPanelController>();
            // Every public instance field of a Component type is filled with the object at the
            // path named after the field, with that component; other fields are left alone.
            foreach (var f in typeof(UserInfoPanelController).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                if (typeof(Component).IsAssignableFrom(f.FieldType))
                    f.SetValue(info, At(go, f.Name, f.FieldType));
        });
        // Canvas() is hooked to the loading of game_scene.
        EngineHost.OnSceneLoad("game_scene", () => Canvas());
    }

    static void RoomCell(GameObject go)
    {
        go.AddComponent<Button>();
        var cell = go.AddComponent<RoomCell>();
        cell._roomIdTxt = Child<Text>(go, "RoomIdTxt");
        cell._roomTitleTxt = Child<Text>(go, "RoomTitleTxt");
        cell._roomTimeTxt = Child<Text>(go, "RoomTimeTxt");
    }

    static ToggleGroup Toggles(GameObject go, string name, int count)
    {
        var group = Child<ToggleGroup>(go, name);
        for (int i = 0; i < count; i++)
        {
            var toggle = Child<Toggle>(group.gameObject, "Toggle" + i);
            // Only Toggle0 starts on.
            toggle.isOn = i == 0;
            toggle.group = group;
            // Creates the Label text child; the return value is not needed.
            Child<Text>(toggle.gameObject, "Label");
        }
        return group;
    }

    static Button Player(GameObject go, string path)
    {
        At<Text>(go, path + "/UserNameTxt");
        At<Text>(go, path + "/UserLevelTxt");
        At<RectTransform>(go, path + "/BoderImage/ReadyStatus");
        // The name, level and ready-status children are created along the way; the Button added to
        // the head icon image is returned for the caller to wire up.
        return At<Image>(go, path + "/BoderImage/UserHeadIconImage").gameObject.AddComponent<Button>();
    }

    static T At<T>(GameObject root, string path) where T : Component => (T)At(root, path, typeof(T));

    /// <summary>The object at <paramref name="path"/> under <paramref name="root"/> (made as needed) with a <paramref name="type"/>.</summary>
    static Component At(GameObject root, string path, System.Type type)
    {
        Transform t = root.transform;
        foreach (var name in path.Split('/'))
            t = t.Find(name) ?? Child<RectTransform>(t.gameObject, name).transform;
        // An existing component of the type is returned as it is; otherwise one is added.
        return t.GetComponent(type) ?? t.gameObject.AddComponent(type);
    }
}
