/*
 * Builds the settings panel: it binds the back, feedback, phone-binding, change-password and
 * version buttons to click handlers, and the push, music and sound toggles to bool callbacks. On
 * Start it turns on each toggle whose stored PlayerPrefs value is anything other than "false".
 * Each toggle handler writes its state back to PlayerPrefs as "true" or "false". The music handler
 * also starts or stops background music. The panel is created lazily on the top UI layer through
 * Instance, and it hides the shared popup layer and destroys itself when closed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Ui options panel controller.
/// </summary>
public class UIOptionsPanelController : MonoBehaviour
{
    private static UIOptionsPanelController _instance;
    public Button _backBtn;
    public Button _feedbackBtn;
    public Button _pushBtn;
    public Button _musicBtn;
    public Button _soundBtn;
    public Button _bindingPhoneBtn;
    public Button _changePasswordBtn;
    public Button _versionCheckBtn;
    static readonly object _lockHelper = new object();

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static UIOptionsPanelController Instance
    {
        get
        {
            // Double-checked lazy creation: the lock is taken only while no instance exists. The
            // second null check stops two callers from both adding a panel.
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        // The panel is instantiated by name on the top layer with order 100. The
                        // controller is taken from the created GameObject, so the prefab must
                        // carry this component.
                        GameObject go = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Top, "UIOptionsPanel", 100);
                        _instance = go.GetComponent<UIOptionsPanelController>();
                    }
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        // On iPhone X layouts the back button shifts 50 units right and the feedback button 35
        // units left, away from the screen edges.
        if (UIControllerConst.IsiPhoneX)
        {
            _backBtn.transform.localPosition += Vector3.right * 50;
            _feedbackBtn.transform.localPosition += Vector3.left * 35;
        }
    }
    void Start()
    {
        _backBtn.onClick.AddListener(BackBtnClick);
        _feedbackBtn.onClick.AddListener(FeedbackBtnClick);
        _bindingPhoneBtn.onClick.AddListener(BindingPhoneBtnClick);
        _changePasswordBtn.onClick.AddListener(ChangePasswordBtnClick);
        _versionCheckBtn.onClick.AddListener(VersionCheckBtnClick);
        // The toggle callbacks are assigned before the PlayerPrefs checks below. Any callback that
        // ToggleButtonClick raises during Start therefore already reaches these handlers.
        _pushBtn.GetComponent<ToggleButtonController>()._toggleButtonClickCallBack = PushBtnClick;
        _musicBtn.GetComponent<ToggleButtonController>()._toggleButtonClickCallBack = MusicBtnClick;
        _soundBtn.GetComponent<ToggleButtonController>()._toggleButtonClickCallBack = SoundBtnClick;

        // A missing key returns "defaultValue", which is not "false". So on first launch push,
        // sound and music are all switched on, and only an explicit "false" leaves a toggle off.
        if (PlayerPrefs.GetString("PushStatus", "defaultValue") != "false")
        {
            _pushBtn.GetComponent<ToggleButtonController>().ToggleButtonClick();
        }
        if (PlayerPrefs.GetString("SoundStatus", "defaultValue") != "false")
        {
            _soundBtn.GetComponent<ToggleButtonController>().ToggleButtonClick();
        }
        if (PlayerPrefs.GetString("MusicStatus", "defaultValue") != "false")
        {
            _musicBtn.GetComponent<ToggleButtonController>().ToggleButtonClick();
        }
    }

    /// <summary>
    /// Backs the button click.
    /// </summary>
    void BackBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        // Hiding the popup layer before Destroy leaves no active overlay behind. After destruction
        // Unity's overloaded null check makes _instance compare equal to null, so the next
        // Instance call builds a fresh panel.
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Feedbacks the button click.
    /// </summary>
    void FeedbackBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
    }

    /// <summary>
    /// Bindings the phone button click.
    /// </summary>
    void BindingPhoneBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);

        PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "BindingPhonePanel", 10);
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
    }

    /// <summary>
    /// Changes the password button click.
    /// </summary>
    void ChangePasswordBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
        PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "ChangePasswordPanel", 10);
        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);

    }

    /// <summary>
    /// Versions the check button click.
    /// </summary>
    void VersionCheckBtnClick()
    {
        SoundManager.instance.PlayExfSound(SoundType.btn_click);
    }

    /// <summary>
    /// Pushs the button click.
    /// </summary>
    /// <param name="IsOn">If set to <c>true</c> is on.</param>
    void PushBtnClick(bool IsOn)
    {

        if (IsOn)
        {
            PlayerPrefs.SetString("PushStatus", "true");
        }
        else
        {
            PlayerPrefs.SetString("PushStatus", "false");
        }
        Debug.Log(IsOn);
    }

    /// <summary>
    /// Musics the button click.
    /// </summary>
    /// <param name="IsOn">If set to <c>true</c> is on.</param>
    void MusicBtnClick(bool IsOn)
    {
        if (IsOn)
        {
            // Returns early when music is already stored as "true". For example, the Start-time
            // toggle on a saved "true" does not restart playback that is already running.
            if (PlayerPrefs.GetString("MusicStatus", "defaultValue") == "true")
            {
                return;
            }
            PlayerPrefs.SetString("MusicStatus", "true");
            // Saving "true" always happens, but playback starts only in the scene named
            // "game_scene". In other scenes the stored flag is all that changes.
            if (SceneManager.GetActiveScene().name == "game_scene")
            {
                SoundManager.instance.PlayBackgroundMusic();
            }
        }
        else
        {
            // Turning music off stops the background track in any scene, not only in "game_scene".
            PlayerPrefs.SetString("MusicStatus", "false");
            SoundManager.instance.StopBackgroundMusic();
        }
        Debug.Log(IsOn);
    }

    /// <summary>
    /// Sounds the button click.
    /// </summary>
    /// <param name="IsOn">If set to <c>true</c> is on.</param>
    void SoundBtnClick(bool IsOn)
    {

        if (IsOn)
        {
            PlayerPrefs.SetString("SoundStatus", "true");
        }
        else
        {
            PlayerPrefs.SetString("SoundStatus", "false");
        }
        Debug.Log(IsOn);
    }
    void Update()
    {

    }
}
