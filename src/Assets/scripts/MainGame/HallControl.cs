/*
 * Shows the lobby's room list as a paged table with three rooms per row, and wires up the lobby
 * buttons. Start makes this object the table's data source and delegate and requests page 1. The
 * web layer's reply arrives in LoadHallListWithData, which groups the rooms into rows, stores them
 * in RoomListData and reloads the table; the table then asks this object for the row count, row
 * height and cells. Dragging to the top of the scroll view reloads from page 1, and dragging to
 * the bottom requests the next page. The static event subscriptions made in Start are removed in
 * OnDestroy.
 */
using Assets.Scripts.TableView;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HallControl : UIControllerBase, ITableViewDataSource, ITableViewDelegate
{
	public GameObject _roomPrefab;
	public GameObject _rowPrefab;
	public Button _createRoomBtn;
	public Button _quickJoinBtn;
	public Button _backBtn;

	/// <summary>
	/// Each inner list is one table row of up to three rooms. The getter creates an empty list
	/// whenever the field is null, so assigning null clears it.
	/// </summary>
	private List<List<RoomModel>> _roomListData;
	public List<List<RoomModel>> RoomListData
	{
		get
		{
			if (_roomListData == null)
			{
				_roomListData = new List<List<RoomModel>>();
			}
			return _roomListData;
		}
		set
		{
			_roomListData = value;
		}
	}
	public TableView tableView;
	/// <summary>
	/// The page number to request next. It starts at 1 and advances only after a page arrives with
	/// at least one room.
	/// </summary>
	private int page;

	/// <summary>
	/// Cleared when the server reports fewer pages than were requested; a page 1 reply sets it
	/// again.
	/// </summary>
	private bool _canBeLoadMore;


	private void Awake()
	{
		_createRoomBtn.onClick.AddListener(() =>
		{
			SoundManager.instance.PlayExfSound(SoundType.btn_click);
			CreateRoomBtnClick();
		});
		_quickJoinBtn.onClick.AddListener(() =>
		{
			SoundManager.instance.PlayExfSound(SoundType.btn_click);
			WWWForm wwwForm = new WWWForm();
			wwwForm.AddField("userid", GlobalListener.Instance.UserModel.userid);
			StartCoroutine(WebManager.Instance.QuickJoinRequest(wwwForm));
		});
		_backBtn.onClick.AddListener(() =>
		{
			SoundManager.instance.PlayExfSound(SoundType.btn_click);
			Destroy(gameObject);
		});

		// Moves the back button 50 units to the right on iPhone X layouts.
		if (UIControllerConst.IsiPhoneX)
		{
			_backBtn.transform.localPosition += Vector3.right * 50;
		}
	}


	// Use this for initialization
	void Start()
	{
		page = 1;
		_canBeLoadMore = true;
		tableView.Delegate = this;
		tableView.DataSource = this;
		tableView.RegisterPrefabForCellReuseIdentifier(_rowPrefab, "RowCellReuseIdentifier");

		LoadHallData(true);
		UICreatRoomPanelController._createRoomSuccessCallBack += CreateRoomSuccessCallBack;
		//在滑动时调用
		tableView.tableViewScroll.OnValueChanged.AddListener(ScrollViewOnValueChange);
		// These static subscriptions must be undone in OnDestroy, or the events would keep calling
		// this destroyed controller.
		ScrollViewController._scrollViewDragCallBack += ScrollViewDragCallBack;
	}

	void LoadHallData(bool isClear)
	{
		WWWForm wwwForm = new WWWForm();
		if (isClear)
		{
			page = 1;
		}
		wwwForm.AddField("page", page);
		// Each request asks for 12 rooms, which fill four rows of three.
		wwwForm.AddField("size", 12);
		wwwForm.AddField("userid", GlobalListener.Instance.UserModel.userid);
		Debug.Log("page = " + page);
		StartCoroutine(WebManager.Instance.LoadHallListRequest(wwwForm));
	}

	void OnDestroy()
	{
		UICreatRoomPanelController._createRoomSuccessCallBack -= CreateRoomSuccessCallBack;
		tableView.tableViewScroll.OnValueChanged.RemoveListener(ScrollViewOnValueChange);
		ScrollViewController._scrollViewDragCallBack -= ScrollViewDragCallBack;
	}

	public void LoadHallListWithData(JsonData data)
	{
		PanelMainUIController.Instance.CloseUILoading();
		// A page 1 reply replaces the whole list, so the old rows are dropped and the table is
		// emptied before the new rows are added.
		if (page == 1)
		{
			_canBeLoadMore = true;
			RoomListData = null;
			tableView.ReloadData();
		}

		HallData hallData = JsonMapper.ToObject<HallData>(JsonMapper.ToJson(data));
		// A returned page number lower than the one requested means there are no more rooms.
		if (hallData.page < page)
		{
			UIToastController.Instance.ShowMsg("没有更多房间了", 1.5f);
			_canBeLoadMore = false;
			return;
		}

		List<RoomModel> roomModels = new List<RoomModel>();
		if (hallData.data.GetJsonType() == JsonType.Array)
		{
			if (hallData.data.Count > 0)
			{
				page++;
			}
			else
			{
				return;
			}
		}
		else
		{
			return;
		}

		for (int i = 0; i < hallData.data.Count; i++)
		{
			RoomModel roomModel = new RoomModel();

			JsonUtility.FromJsonOverwrite(hallData.data[i].ToJson(), roomModel);
			roomModels.Add(roomModel);
			// Closes a row after every third room. For example, 7 rooms give rows [0,1,2] and
			// [3,4,5] here.
			if (roomModels.Count > 0 && i % 3 == 2 && i > 0)
			{
				RoomListData.Add(roomModels);
				roomModels = new List<RoomModel>();
			}

			// Flushes the leftover partial row at the last item. With 7 rooms, count is 1 and
			// index 6 forms its own row; with 6 rooms, count is 0 and nothing extra is added. A
			// partial last row stays partial, because the next page starts new rows.
			int count = hallData.data.Count % 3;
			if (i >= hallData.data.Count - count && i == hallData.data.Count - 1)
			{
				RoomListData.Add(roomModels);
				roomModels = new List<RoomModel>();
			}
		}
		Debug.Log("RoomListData.Count : " + RoomListData.Count);
		tableView.ReloadData();
	}

	public void LoadHallListFail(JsonData jsonData)
	{
		PanelMainUIController.Instance.CloseUILoading();
	}

	void ScrollViewOnValueChange(Vector2 newScrollValue)
	{
	}

	void ScrollViewDragCallBack()
	{
		//向下拽是刷新
		if (tableView.tableViewScroll.scrollRect.verticalNormalizedPosition >= 1)
		{
			LoadHallData(true);
		}
		//向上滑动是加载更多
		if (tableView.tableViewScroll.scrollRect.verticalNormalizedPosition <= 0)
		{
			if (_canBeLoadMore)
			{
				LoadHallData(false);
			}
			else
			{
				UIToastController.Instance.ShowMsg("没有更多房间了", 1.5f);
			}
		}
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void CreateRoomBtnClick()
	{
		Debug.Log("---");
		PanelMainUIController.Instance.PanelPopupWindow.SetActive(true);
		PanelMainUIController.Instance.AddUI(PanelMainUIController.UILayer.L_PopupWindow, "UICreatRoomPanel", 2);
	}

	void CreateRoomSuccessCallBack(RoomModel roomModel)
	{
		// Instantiates the room view under the root transform and gives it the new room so it can
		// run its join step.
		GameObject roomCell = GameObject.Instantiate(_roomPrefab);
		roomCell.transform.SetParent(transform.root);
		roomCell.name = "RoomCell";
		roomCell.GetComponent<RoomCell>().RoomModel = roomModel;
		roomCell.GetComponent<RoomCell>().JoinRoomSuccess();
	}

	public int NumberOfRowsInTableView(TableView tableView)
	{
		// The row count is the number of three-room groups, not the number of rooms.
		if (RoomListData != null && RoomListData.Count > 0)
		{
			return RoomListData.Count;
		}
		return 0;
	}

	public float SizeForRowInTableView(TableView tableView, int row)
	{
		return 110;
	}

	public TableViewCell CellForRowInTableView(TableView tableView, int row)
	{
		RowCell cell = (RowCell)tableView.ReusableCellForRow("RowCellReuseIdentifier", row);
		// Names the reused cell after its row index and gives it that row's rooms.
		cell.name = row.ToString();
		cell.RowRoomModels = RoomListData[row];
		return cell;
	}

	public void TableViewDidHighlightCellForRow(TableView tableView, int row)
	{
	}

	public void TableViewDidSelectCellForRow(TableView tableView, int row)
	{
	}
}
