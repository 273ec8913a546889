/*
 * Shows a rule-introduction page with a back button that is moved on iPhone X layouts. Closing the
 * page hides the child WebView and clears its cache, clears cookies, and destroys the panel at
 * once. Instance builds the panel lazily on the top UI layer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIRuleIntroductionController : MonoBehaviour
{
    public Button _backBtn;
    private static UIRuleIntroductionController _instance;
    static readonly object _lockHelper = new object();

    public static UIRuleIntroductionController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject go = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Top, "UIRuleIntroductionPanel", 100);
                        _instance = go.GetComponent<UIRuleIntroductionController>();
                    }
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (UIControllerConst.IsiPhoneX)
        {
            _backBtn.transform.localPosition += Vector3.right * 50;
        }
    }
    void Start()
    {
        _backBtn.onClick.AddListener(BackBtnClick);
    }

    void BackBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        // The WebView child and its UniWebView component are each null-checked. The panel
        // therefore closes even if either is missing.
        var webView = transform.Find("WebView");
        if (webView != null)
        {
            UniWebView uniWebView = webView.GetComponent<UniWebView>();
            if (uniWebView != null)
            {
                    uniWebView.Hide();
                    uniWebView.CleanCache();
            }
        }
        // Cookies are cleared through the static method, so this step runs whether or not a
        // WebView child was found.
        UniWebView.ClearCookies();
        // DestroyImmediate removes the panel in the same frame. _instance then compares equal to
        // null before any later code in this frame runs.
        DestroyImmediate(gameObject);
    }
}
