/*
 * Runs the in-game menu popup. Start wires four Inspector-assigned buttons. Options opens the
 * options panel on the top layer and destroys the menu, and close scales the menu out before
 * destroying it. Change-user and quit open a confirmation window and subscribe handlers to its
 * static confirm and cancel events. The handlers unsubscribe themselves when they run. Quitting
 * exits the application on Android and clears game data elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIGameMenuController : MonoBehaviour
{
	public Button _optionsBtn;
	public Button _changeUserBtn;
	public Button _closeBtn;
	public Button _quitBtn;

	//面板实例
	private static UIGameMenuController _instance = null;
	private static readonly object _lockHelper = new object();
	public UIGameMenuController() { }   //构造函数
	public static UIGameMenuController Instance
	{
		get
		{
			if (_instance == null)
			{
				lock (_lockHelper)
				{
					if (_instance == null)
					{

						//新建UI   置于popupWindow根节点下
						GameObject UIGo = PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UIGameMenuPanel", 101);
						// Activates the popup-window layer after AddUI has placed the menu in it.
						PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
						_instance = UIGo.GetComponent<UIGameMenuController>();
					}
				}
			}
			return _instance;
		}
	}

	void Start()
	{
		InitUI();

	}

	private void InitUI()
	{
		_optionsBtn.onClick.AddListener(OptionsBtnClick);
		_changeUserBtn.onClick.AddListener(ChangeUserBtnClick);
		_closeBtn.onClick.AddListener(ExitBtnClick);
		_quitBtn.onClick.AddListener(QuitBtnClick);


	}

	private void QuitBtnClick()
	{
		gameObject.SetActive(false);
		// Hides the menu rather than destroying it, so CancelQuit can destroy it later.
		PanelMainUIController.Instance.ShowUIConfirmWindow("确定要退出吗？", gameObject);
		// Static events keep these handlers until they remove themselves. ConfirmQuit and
		// CancelQuit each remove both.
		UIConfirmWindowController._confirmBtnOnClick += ConfirmQuit;
		UIConfirmWindowController._cancelBtnOnClick += CancelQuit;
	}

	public void ExitBtnClick()
	{
		SoundManager.instance.PlayExfSound(SoundType.btn_click);
		transform.DOScale(0, 0.3f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(
			() =>
			{
				PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
				Destroy(this.gameObject);
			}
		);
	}

	/// <summary>
	/// 切换账号
	/// </summary>
	private void ChangeUserBtnClick()
	{
		SoundManager.instance.PlayExfSound(SoundType.btn_click);
		UIConfirmWindowController.Instance.ShowConfirmWindow("确定退出当前账户？", gameObject);
		UIConfirmWindowController._confirmBtnOnClick += UIToChangeUser;
		UIConfirmWindowController._cancelBtnOnClick += UICancel;
		// Destroyed right after subscribing. UIToChangeUser and UICancel don't touch this object.
		Destroy(gameObject);
	}

	private void UICancel()
	{
		UIConfirmWindowController._cancelBtnOnClick -= UICancel;
		UIConfirmWindowController._confirmBtnOnClick -= UIToChangeUser;
		PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
	}



	private void OptionsBtnClick()
	{
		SoundManager.instance.PlayExfSound(SoundType.btn_click);

		PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_Top, "UIOptionsPanel", 100);
		PanelMainUIController.Instance.PanelPopupWindow.SetActive(false);
		Destroy(gameObject);
	}

	private void UIToChangeUser()
	{
		UIConfirmWindowController._confirmBtnOnClick -= UIToChangeUser;
		Debug.Log("UIToChangeUser");
		GameMainLogic.QuitGameClearData();
	}




	private void CancelQuit()
	{
		UIConfirmWindowController._confirmBtnOnClick -= ConfirmQuit;
		UIConfirmWindowController._cancelBtnOnClick -= CancelQuit;
		// Destroys the menu that QuitBtnClick only hid.
		Destroy(this.gameObject);
	}

	private void ConfirmQuit()
	{
		UIConfirmWindowController._confirmBtnOnClick -= ConfirmQuit;
		UIConfirmWindowController._cancelBtnOnClick -= CancelQuit;
		Debug.Log("ConfirmQuit");

		// Android closes the application. Other platforms call QuitGameClearData instead.
		if (Application.platform == RuntimePlatform.Android)
		{
			Application.Quit();
		}
		else
		{
			GameMainLogic.QuitGameClearData();
		}


	}

	void Update()
	{

	}
}
