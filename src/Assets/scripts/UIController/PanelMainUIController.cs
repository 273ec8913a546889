/*
 * Central per-scene controller for the Canvas layers. Other code reaches it through Instance to
 * stack prefab panels into a layer by order, to switch layers on and off, and to forward common
 * windows (toasts, confirm boxes, loading, versus and identity displays, options, user info,
 * update notice) to the Instance of each window's own controller. AddUI records each panel's order
 * in _uiOrders and uses it to pick the panel's place among its siblings.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// 每个场景Canvas上的UI总管：按层添加UI面板，显示/隐藏层，弹出提示、确认框、加载等公共窗口
/// Canvas的子物体：0 背景，1 PanelBottom，之后各层
/// </summary>
public class PanelMainUIController : MonoBehaviour
{
    /// <summary>
    /// UI层
    /// </summary>
    public enum UILayer
    {
        L_Bottom,
        L_Top,
        L_PopupWindow,
        L_PopupTip,
        /// <summary>
        /// Has no object of its own: GetLayer's default case returns PanelPopupTip for it, the same
        /// as for L_PopupTip.
        /// </summary>
        L_Toast,
        L_Mask,
        L_Canoperate,
    }

    #region 各层（场景中设置）
    public GameObject PanelBottom;
    public GameObject PanelTop;
    public GameObject PanelPopupWindow;
    public GameObject PanelPopupTip;//提示层，Toast也在这一层
    public GameObject PanelMask;//不是自己回合时的遮罩
    public GameObject PanelCanoperate;//服务器通知不能操作时的遮罩
    #endregion

    /// <summary>
    /// AddUI添加的面板的排序值，同一层中排序值大的在上面
    /// </summary>
    private Dictionary<GameObject, int> _uiOrders = new Dictionary<GameObject, int>();

    private static readonly object lockHelper = new object();
    private static PanelMainUIController _instance;
    /// <summary>
    /// Awake sets the instance directly; the scene search runs only while it is still unset or,
    /// since Unity's == treats destroyed objects as null, after the old one was destroyed.
    /// </summary>
    public static PanelMainUIController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                    {
                        _instance = FindObjectOfType<PanelMainUIController>();
                    }
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    #region 层操作
    /// <summary>
    /// 取得层对应的物体
    /// </summary>
    GameObject GetLayer(UILayer layer)
    {
        switch (layer)
        {
            case UILayer.L_Bottom:
                return PanelBottom;
            case UILayer.L_Top:
                return PanelTop;
            case UILayer.L_PopupWindow:
                return PanelPopupWindow;
            case UILayer.L_Mask:
                return PanelMask;
            case UILayer.L_Canoperate:
                return PanelCanoperate;
            default:
                return PanelPopupTip;
        }
    }

    /// <summary>
    /// 在层中添加UI预制体，物体以预制体名字命名（其他代码按名字查找面板）
    /// </summary>
    /// <param name="layer">所在层</param>
    /// <param name="prefabName">Prefabs/UIPrefab/下的预制体名</param>
    /// <param name="order">排序值，大的在上面</param>
    public GameObject AddUI(UILayer layer, string prefabName, int order = 0)
    {
        Transform layerTrans = GetLayer(layer).transform;
        GameObject ui = Instantiate(GameResourcesManager.GetUIPrefab(prefabName));
        ui.name = prefabName;
        ui.transform.SetParent(layerTrans, false);
        // Keyed by the new instance, so two panels made from one prefab keep separate orders.
        _uiOrders[ui] = order;
        ui.transform.SetAsLastSibling();
        // Scans every sibling below the new panel and moves the new panel under the first one with
        // a strictly higher order. Example: a layer holds A(0) and B(5), and C(3) is put last; B
        // at index 1 is the first with 5 > 3, so the result is A, C, B. An equal order does not
        // stop the scan, so the newer panel goes above it, and children missing from _uiOrders are
        // never matched.
        for (int index = 0; index < layerTrans.childCount - 1; index++)
        {
            int childOrder;
            GameObject child = layerTrans.GetChild(index).gameObject;
            if (_uiOrders.TryGetValue(child, out childOrder) && childOrder > order)
            {
                ui.transform.SetSiblingIndex(index);
                break;
            }
        }
        return ui;
    }

    public void ShowLayer(UILayer layer)
    {
        GetLayer(layer).SetActive(true);
    }

    public void HideLayer(UILayer layer)
    {
        GetLayer(layer).SetActive(false);
    }
    #endregion

    #region 公共窗口
    /// <summary>
    /// 弹出文字提示
    /// </summary>
    public void ShowUIMsgBox(string msg, float seconds)
    {
        UIToastController.Instance.ShowMsg(msg, seconds);
    }

    /// <summary>
    /// 确认窗口，确认后关闭panel
    /// </summary>
    public void ShowUIConfirmWindow(string msg, GameObject panel)
    {
        UIConfirmWindowController.Instance.ShowConfirmWindow(msg, panel);
    }

    public void ShowUILoading()
    {
        LoadingPanelController.Instance.gameObject.SetActive(true);
    }

    public void CloseUILoading()
    {
        // Finds the loading window by its object name under the tip layer and destroys it; if
        // there is none, nothing happens.
        Transform loading = PanelPopupTip.transform.Find("LoadingPanel");
        if (loading != null)
        {
            Destroy(loading.gameObject);
        }
    }

    /// <summary>
    /// 对战双方展示
    /// </summary>
    public void ShowVsPanel(JsonData data)
    {
        VSPanelController.Instance.ShowVSPanel(data);
    }

    /// <summary>
    /// 提示本局身份
    /// </summary>
    public void ShowIdentityMsg(string msg, float seconds)
    {
        ShowIdentityPanelController.Instance.ShowMsg(msg, seconds);
    }

    /// <summary>
    /// 游戏中的设置菜单
    /// </summary>
    public void ShowGameOptionsPanel()
    {
        GameOptionsPanelController.Instance.gameObject.SetActive(true);
        // Unlike the other window methods, this one also turns the popup-window layer on.
        PanelPopupWindow.SetActive(true);
    }

    public void ShowUserInfoPanel(UserModel model)
    {
        UserInfoPanelController.Instance.ShowUserInfoPanel(model);
    }

    /// <summary>
    /// 版本更新提示
    /// </summary>
    public void ShowUpdataPanel()
    {
        UpdatePanelController.Instance.ShowUpdatePanel();
    }
    #endregion
}
