/*
 * Shows a player's profile in a popup. Instance creates the UserInfoPanel on the popup layer on
 * first use and turns on that layer. Start wires the close button, which destroys the panel and
 * hides the layer. ShowUserInfoPanel fills in the avatar (loaded asynchronously), the name, level,
 * account and experience. It also shows total games plus games and win rate for the jack and
 * detective roles. A null model leaves the panel unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserInfoPanelController : MonoBehaviour {

    public static UserInfoPanelController _instance;
    public static readonly object _lockHelper = new object();

    public Image _userHeadIconImage;
    public Text _userNameTxt;
    public Text _userLevelTxt;
    public Text _accountTxt;
    public Text _experienceTxt;
    public Text _totalPlayTxt;
    public Text _jackPlayTxt;
    public Text _jackRateTxt;
    public Text _detectivePlayTxt;
    public Text _detectiveRateTxt;
    public Button _closeBtn;

    public static UserInfoPanelController Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lockHelper)
                {
                    if (_instance == null)
                    {
                        GameObject popupWindow = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UserInfoPanel", 10);
                        PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
                        // The prefab must carry this component, or _instance stays null and the
                        // next read adds another panel.
                        _instance = popupWindow.GetComponent<UserInfoPanelController>();
                    }
                }
            }
            return _instance;
        }
    }

    void Start () {
        InitUI();
	}

    UserModel _userModel;

    void InitUI()
    {
        _closeBtn.onClick.AddListener(() => {
            SoundManager.instance.PlayExfSound(SoundType.btn_click);
            // Once destroyed, _instance compares as null, so the next read of Instance builds a
            // fresh panel.
            Destroy(gameObject);
            PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
        });
    }

    /// <summary>
    /// 展示个人信息
    /// </summary>
    /// <param name="userModel"></param>
    public void ShowUserInfoPanel(UserModel userModel)
    {
        if (userModel != null)
        {
            Debug.Log("ShowUserInfoPanel : " + userModel.avatarurl);
            AsyncImageDownload.Instance.SetAsyncImage(userModel.avatarurl, _userHeadIconImage);
            _userNameTxt.text = userModel.nickname;
            _userLevelTxt.text = "LV." + userModel.level;
            _accountTxt.text = userModel.userid;
            _experienceTxt.text = userModel.exp + "";
            // Total games is the sum of wins and losses in both roles.
            _totalPlayTxt.text = (userModel.win_game_jack + userModel.lose_game_jack + userModel.win_game_police +
                userModel.lose_game_police) + "";
            _jackPlayTxt.text = (userModel.win_game_jack + userModel.lose_game_jack) + "";
            // With no games in a role, "0%" is shown and the division by zero is avoided.
            if (userModel.win_game_jack != 0 || userModel.lose_game_jack != 0)
            {
                // The rate is wins times 100 over games in the role. With 2 wins and 1 loss this
                // is 200 / 3, shown as 66% if the counters are whole numbers.
                _jackRateTxt.text = (userModel.win_game_jack * 100 / (userModel.win_game_jack + userModel.lose_game_jack)) + "%";
            }
            else
            {
                _jackRateTxt.text = "0%";
            }
            _detectivePlayTxt.text = (userModel.win_game_police + userModel.lose_game_police) + "";
            if (userModel.win_game_police != 0 || userModel.lose_game_police != 0)
            {
                _detectiveRateTxt.text = (userModel.win_game_police * 100 / (userModel.win_game_police +userModel.lose_game_police)) + "%";
            }
            else
            {
                _detectiveRateTxt.text = "0%";
            }
        }
    }

	void Update () {
		
	}
}
