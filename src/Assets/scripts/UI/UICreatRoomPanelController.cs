/*
 * Runs the create-room popup: it labels the round-time toggles, checks the entered name and the
 * chosen module, and posts the room settings as a form through WebManager's CreateRoomRequest
 * coroutine. The panel shrinks to zero while the request runs. CreateRoomSuccess and
 * CreateRoomFail are public and are not called in this class. They either close the panel and
 * raise the static success event with a RoomModel, or scale the panel back and re-enable the
 * button. The title and round time are kept in fields because the success response supplies only
 * the room id.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 创建房间界面
/// </summary>
public class UICreatRoomPanelController : MonoBehaviour
{

    #region PublicDataStructure  --  公共数据结构

    #endregion

    #region PrivateDataStructure  --   私有数据结构

    public delegate void CreateRoomSuccessCallBack(RoomModel roomModel);
    #endregion

    #region PublicData  --  公共数据

    public static event CreateRoomSuccessCallBack _createRoomSuccessCallBack;



    /// <summary>
    /// 自身单例
    /// </summary>
    public UICreatRoomPanelController Instance // Es necesario usar propiedades para acceder a variables privadas desde otros scripts
    {
        // Creates the panel in the popup layer on first access and switches that layer on.
        get
        {
            // Si la instancia (que es la variable _instance) no se encuentra
            if (_instance == null)
            {
                // Evitamos que en cualquier lugar se requiera de este script. 
                lock (_lockHelper)
                {
                    // Volvemos a comprobar si la instancia es diferente de null
                    if (_instance == null)
                    {
                        // Le asignamos dentro al Panel de UI
                        var temp = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UICreatRoomPanel", 100);
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        _instance = temp.GetComponent<UICreatRoomPanelController>();

                    }
                }
            }

            return _instance;
        }
    }

    #endregion

    #region PrivateData  --  私有数据

    public InputField _roomNameInput;
    public Button _creatBtn;
    public Button _closeBtn;
    public Text _goldCostTxt;
    //       4人殖民扩充版    纽约版
    public ToggleGroup _moduleToggleGruop;
    public ToggleGroup _roundToggleGruop;
    private static readonly object _lockHelper = new object();
    /// <summary>
    /// 单例的实现  
    /// </summary>
    private static UICreatRoomPanelController _instance;
    private string _roomtitle;
    private int _roomtime;
    /// <summary>
    /// Round lengths in seconds, in the same order as the round toggles.
    /// </summary>
    private static int[] _roundTimes = { 45, 60, 120 };
    private static int creatRoomGoldCost = 500;

    #endregion

    #region PublicMethod  --  公共方法

    // Use this for initialization
    void Start()
    {
        InitUI();
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitUI()
    {
        _creatBtn.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            CreatBtnClick();
        });
        _closeBtn.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            ExitBtnClick();
        });
        // Labels the round toggles by child order, so the group must hold no more children than
        // _roundTimes has entries; a fourth child would index past the array. For example, the
        // first child reads 45秒.
        int cnt = 0;
        foreach (Transform item in _roundToggleGruop.transform)
        {
            item.Find("Label").GetComponent<Text>().text = _roundTimes[cnt] + "秒";
            cnt++;
        }
        _goldCostTxt.text = "消耗  <color=#ff4e00ff>" + creatRoomGoldCost + "</color>  金币";
    }

    /// <summary>
    ///  创建按钮Click
    /// </summary>
    private void CreatBtnClick()
    {
        // Disabled first so repeated presses cannot post twice. Each early return re-enables it;
        // on the request path, CreateRoomSuccess or CreateRoomFail does.
        _creatBtn.interactable = false;
        // Only ASCII spaces are removed before the checks, so "My Room 1" becomes "MyRoom1" (7
        // characters, accepted), and a name of only spaces becomes empty and is rejected.
        string roomname = _roomNameInput.text.Replace(" ", string.Empty);

        // Any module other than 0 is refused before the name checks.
        if (GetModule() != 0)
        {
            UIToastController.Instance.ShowMsg("纽约版敬请期待！", 1.5f);
            _creatBtn.interactable = true;
            return;
        }
        if (roomname.Length == 0)
        {
            UIToastController.Instance.ShowMsg("请输入房间名称", 1.5f);
            _creatBtn.interactable = true;
            return;
        }
        if (roomname.Length > 9)
        {
            UIToastController.Instance.ShowMsg("房间名称不能大于9个字哦", 1.5f);
            _creatBtn.interactable = true;
            return;
        }

        WWWForm form = new WWWForm();
        form.AddField("roomtitle", roomname);
        form.AddField("roomtime", GetRoundTime());
        form.AddField("roommodule", GetModule());
        form.AddField("userid", GlobalListener.Instance.UserModel.userid);
        // The title and round time are stored because CreateRoomSuccess rebuilds the RoomModel
        // from them.
        _roomtitle = roomname;
        _roomtime = GetRoundTime();
        int tempBot = 0;// 为以后创建机器人对战做扩展
        form.AddField("isbot", tempBot);

        // The panel is shrunk rather than destroyed so CreateRoomFail can scale it back.
        transform.DOScale(Vector3.zero, 0.2f);

        StartCoroutine(WebManager.Instance.CreateRoomRequest(form));
    }


    /// <summary>
    /// 创建房间成功
    /// </summary>
    /// <param name="jsonData">Json data.</param>
    public void CreateRoomSuccess(JsonData jsonData)
    {
        // Destroy is deferred to the end of the frame, so the rest of this method still runs on
        // this object. The response must hold data.roomid as an integer, and the RoomModel is
        // built only when the event has subscribers.
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        Destroy(gameObject);
        _creatBtn.interactable = true;
        jsonData = jsonData["data"];
        int roomid = (int)jsonData["roomid"];
        if (_createRoomSuccessCallBack != null)
        {
            RoomModel roomModel = new RoomModel();
            roomModel.roomtitle = _roomtitle;
            roomModel.roomtime = _roomtime;
            roomModel.roomid = roomid;
            roomModel.issystem = 0;
            _createRoomSuccessCallBack(roomModel);// 触发挂起的函数
        }

    }
    /// <summary>
    /// 创建房间失败
    /// </summary>
    public void CreateRoomFail()
    {
        // Closes the loading indicator, restores the panel shrunk in CreatBtnClick and allows
        // another attempt.
        PanelMainUIController.Instance.CloseUILoading();
        transform.DOScale(Vector3.one, 0.2f);
        _creatBtn.interactable = true;
    }

    private int GetRoundTime()
    {
        // ActiveToggles yields only toggles that are on, and each toggle's name picks its entry in
        // _roundTimes. No match, or no toggle on, leaves 0; with several on, the last one seen
        // wins.
        IEnumerable<Toggle> roundToggles = _roundToggleGruop.ActiveToggles();
        int roundTime = 0;
        foreach (Toggle toggle in roundToggles)
        {

            if (toggle.isOn)
            {
                switch (toggle.name)
                {
                    case "Toggle0":
                        roundTime = _roundTimes[0];
                        break;
                    case "Toggle1":
                        roundTime = _roundTimes[1];
                        break;
                    case "Toggle2":
                        roundTime = _roundTimes[2];
                        break;
                    default:
                        break;
                }
            }
        }
        return roundTime;

    }
    private int GetModule()
    {
        // Same scheme as GetRoundTime: Toggle1 gives 1, and anything else, including no selection,
        // gives 0, which CreatBtnClick accepts.
        IEnumerable<Toggle> moduleToggles = _moduleToggleGruop.ActiveToggles();
        int module = 0;
        foreach (Toggle toggle in moduleToggles)
        {

            if (toggle.isOn)
            {
                switch (toggle.name)
                {
                    //                       4人殖民扩充版    纽约版
                    case "Toggle0":
                        module = 0;
                        break;
                    case "Toggle1":
                        module = 1;
                        break;
                    default:
                        break;
                }
            }
        }
        return module;

    }

    /// <summary>
    /// 退出按钮Click
    /// </summary>
    private void ExitBtnClick()
    {
        // Scales out while ignoring Time.timeScale, then switches off the popup layer and destroys
        // the panel.
        transform.DOScale(0, .3f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
            Destroy(gameObject);
        });

    }
    #endregion

    #region PrivateMethod  --  私有方法

    // Update is called once per frame
    void Update()
    {
    }

    #endregion


}
