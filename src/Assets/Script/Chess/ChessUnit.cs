/*
 * A board piece on a hex map that reacts to clicks and long presses from a
 * LongPressOrClickEventTrigger on the same object. A click goes through ChessClick, which picks
 * one action from GameDefaultManager flags. It can ask for a Gull position swap, spread step
 * levels from this piece to Sergeant Goodley and trace back the reachable cells, open the skill
 * popup, or ask for a route for a board item. Requests go out as JSON through
 * GameDefaultManager.room, and the public methods SyncRoute, SyncLight and GullExchangeRole apply
 * results. Every MapUnit's _stepLevel is shared scratch state, so ResetAllStepLevel must clear it
 * before each spread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChessUnit : MonoBehaviour
{

	/// <summary>
	/// Decides which branch a click, long press or scale animation takes, and is sent as the
	/// integer "move_chess" in every request.
	/// </summary>
	public ChessUnitKind chessUnitKind;
	public Sprite _grayIcon;
    public HexAStar _hexAStar;
	/// <summary>
	/// Hex coordinate of the piece, matched against MapUnit.mapUnitXYZ to find the cell it stands
	/// on; GullExchangeRole swaps it with Gull's.
	/// </summary>
	public Vector3 chessUnitXYZ;
	/// <summary>
	/// The map cell under the piece; set when a Goodley-call search finds the start cell or after a
	/// Gull swap.
	/// </summary>
	public Transform _standAtMapTransform;
	/// <summary>
	/// Map numbers of empty cells found by RecallSteps, kept without repeats and sent as "steps" in
	/// light_goodlay_call.
	/// </summary>
	private List<int> highLightsForGoodlayCallRole;
	public bool _isExclude;
	/// <summary>
	/// Gates the click action; cleared when the skill popup opens, when SyncRoute handles a person
	/// piece, and on every piece by GullExchangeRole.
	/// </summary>
	public bool _interactable;
	/// <summary>
	/// Card instance shown during a long press; destroyed on release or when the app pauses.
	/// </summary>
	private GameObject _largeCard;
    /// <summary>
    /// When true, a click also asks the standing cell to check identity, even if the piece is not
    /// interactable.
    /// </summary>
    public bool _canMoveOn = false;

    /// <summary>
    /// Kept so PlayChessScaleAnimation(false) can pause the endless scale loop it started.
    /// </summary>
    private Tweener _scaleTweener;

    /// <summary>
    /// Static and shared by all pieces: a second click on the piece that is already selected is
    /// ignored.
    /// </summary>
    public static ChessUnit _selectedChess;

    /// <summary>
    /// True for Goodley, Smith, Lestrade, Gull and Bert, and false for Holmes, Watson, Stealthy and
    /// every other kind; when true, ChessClick opens the skill popup instead of a route search.
    /// </summary>
    public bool _isSkillCanFirst
    {
        get
        {
            switch (chessUnitKind)
            {
                case ChessUnitKind.Sherlock_Holmes://先使用移动
                    return false;
                case ChessUnitKind.John_H_Watson:
                    return false;//华生
                case ChessUnitKind.Sergeant_Goodley:
                    return true;
                case ChessUnitKind.John_Smith:
                    return true;
                case ChessUnitKind.Inspector_Lestrade:
                    return true;
                case ChessUnitKind.Miss_Stealthy:
                    return false;
                case ChessUnitKind.Sir_William_Gull:
                    return true;
                case ChessUnitKind.Jeremy_Bert:
                    return true;
                default:
                    return false;
            }
        }
    }

	// Use this for initialization
	void Start()
	{
        // Listeners are added once here, so the trigger component must already be on the same
        // GameObject.
        LongPressOrClickEventTrigger eventTrigger = this.gameObject.GetComponent<LongPressOrClickEventTrigger>();

        eventTrigger.onClick.AddListener(() => {
            Debug.Log("chess onClick " + this.name);
            // A first click on this piece selects it and runs ChessClick; clicking the selected
            // piece again returns at once, which also skips the _canMoveOn check below.
            if (_interactable)
            {
                SoundManager.instance.PlayExfSound(SoundType.btn_click);
                if (_selectedChess == null || _selectedChess != this)
                {
                    _selectedChess = this;
                    this.ChessClick();
                }
                else
                {
                    Debug.Log(_selectedChess + " return");
                    return;
                }
            }
            // Also reached when the piece is not interactable, so a locked piece can still trigger
            // the identity check on its cell.
            if (_canMoveOn)
            {
                Debug.Log("can move on ");
                _standAtMapTransform.GetComponent<MapUnit>().WhetherDetectiveCheckIdentity();
            }
           
        });

        eventTrigger.onLongPress.AddListener(() =>
        {
            Debug.Log("onLongPress");
            // Only the eight character kinds show a large card; the prefab path is the enum name,
            // so each such kind needs a Resources prefab with that exact name.
            if (chessUnitKind == ChessUnitKind.Inspector_Lestrade ||
                chessUnitKind == ChessUnitKind.Jeremy_Bert ||
                chessUnitKind == ChessUnitKind.John_H_Watson ||
                chessUnitKind == ChessUnitKind.John_Smith ||
                chessUnitKind == ChessUnitKind.Miss_Stealthy ||
                chessUnitKind == ChessUnitKind.Sergeant_Goodley ||
                chessUnitKind == ChessUnitKind.Sherlock_Holmes ||
                chessUnitKind == ChessUnitKind.Sir_William_Gull)
            {
                string tmpName = "Prefabs/UIPrefab/LargeCard/" + chessUnitKind.ToString();
                GameObject largeCard = Instantiate(Resources.Load(tmpName)) as GameObject;
                // Parented without keeping world position, then placed at the piece's world
                // position so the offsets below start from the piece.
                largeCard.transform.SetParent(PanelMainUIController.Instance.PanelPopupTip.transform, false);
                _largeCard = largeCard;
                _largeCard.transform.position = this.transform.position;

                Vector2 largeCardSizeDelta = _largeCard.GetComponent<RectTransform>().rect.size;
                Vector2 sizeDelta = this.transform.GetComponent<RectTransform>().rect.size;

                Debug.Log("largeCardSizeDelta1" + largeCardSizeDelta.x);
                Debug.Log("sizeDelta1" + sizeDelta.x);

                // The card goes toward the panel centre: at local x -200 with a 300-wide card and
                // a 100-wide piece, x becomes -200 + 150 + 50 = 0; on the right half it shifts
                // left by the same amount.
                if (_largeCard.transform.localPosition.x < Mathf.Epsilon)
                {
                    _largeCard.transform.localPosition = new Vector3(_largeCard.transform.localPosition.x + Mathf.Abs(largeCardSizeDelta.x / 2) + Mathf.Abs(sizeDelta.x / 2), _largeCard.transform.localPosition.y, 0);
                }
                else
                {
                    _largeCard.transform.localPosition = new Vector3(_largeCard.transform.localPosition.x - Mathf.Abs(largeCardSizeDelta.x / 2) - Mathf.Abs(sizeDelta.x / 2), _largeCard.transform.localPosition.y, 0);
                }

                // The vertical position is clamped to ±165: y 240 becomes 165, y -300 becomes
                // -165, and y 100 stays.
                float localY = 165f;

                if (Mathf.Abs(_largeCard.transform.localPosition.y) > localY)
                {
                    if (_largeCard.transform.localPosition.y > Mathf.Epsilon)
                    {
                    _largeCard.transform.localPosition = new Vector3(_largeCard.transform.localPosition.x, localY, 0);                                            
                    }
                    else
                    {
                        _largeCard.transform.localPosition = new Vector3(_largeCard.transform.localPosition.x, -localY, 0);                        
                    }
                }
            }
        });

        eventTrigger.onLongPressEnd.AddListener(() =>
        {
            Debug.Log("onLongPressEnd");
            if (_largeCard != null)
            {
                Destroy(_largeCard);
            }
        });
	}

    /// <summary>
    /// Removes an open card when the app pauses, as the long-press release would.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause == true)
        {
            if (_largeCard != null)
            {
                Debug.Log("OnApplicationPause Destroy(_largeCard)");
                Destroy(_largeCard);
            }
        }
    }

	/// <summary>
	/// Runs the same Goodley-call search as ChessClick but ignores its argument and skips the mask
	/// and mode checks.
	/// </summary>
	public void ChessClickWithData(LitJson.JsonData data)
	{
        // Must come first because SprayStepLevelForMapUnit treats DEFAULT_STEP_LEVEL as an
        // unvisited cell.
        ResetAllStepLevel();
        highLightsForGoodlayCallRole = new List<int>();//限定范围为十六个或更少
        Queue<Transform> queue = new Queue<Transform>();
        Transform goodlayPositon = null;

        // Finds this piece's cell, which becomes the level-0 seed, and Goodley's cell, which is
        // the target, then stops once both are found; it needs a sibling named "Sergeant_Goodley".
        foreach (Transform item in GameDefaultManager._mapTrans)
        {
            if (item.GetComponent<MapUnit>().mapUnitXYZ == this.chessUnitXYZ)
            {
                queue.Enqueue(item);
                this._standAtMapTransform = item;
                this._standAtMapTransform.GetComponent<MapUnit>()._stepLevel = 0;
            }
            //只寻找古德莱拉着本人,高度，地形均会改变计算方式
            if (item.GetComponent<MapUnit>().mapUnitXYZ == this.transform.parent.Find("Sergeant_Goodley").GetComponent<ChessUnit>().chessUnitXYZ)//找古德莱拉着的
            {
                goodlayPositon = item;
            }
            if ((queue.Count != 0) && (goodlayPositon != null))
            {
                break;//找到初始节点和目的节点停止循环
            }
        }
        // Counts the cells dequeued during the spread and is only logged.
        int executeTimes = 0;
        SprayStepLevelForMapUnit(queue, goodlayPositon, executeTimes);
	}

    /// <summary>
    /// Does nothing while the mask panel is shown; otherwise the checks run in a fixed priority:
    /// Gull exchange, Goodley call, skill-first character, then board items.
    /// </summary>
    public void ChessClick()
    {
        if (PanelMainUIController.Instance.PanelMask.activeSelf)
        {
            Debug.Log("ChessClick PanelMask : " + PanelMainUIController.Instance.PanelMask.activeSelf);
            return;
        }
        if (GameDefaultManager.Instance._gullExchangeRole)//古德询问交换位置
        {
            // While a Gull swap is pending, clicking any piece except Gull sends gull_exchange
            // naming that piece.
            if (this.chessUnitKind != ChessUnitKind.Sir_William_Gull)//询问却点击自己时不发送
            {
                this.SendGullexchangeMessage();
            }
        }
        else if (GameDefaultManager.Instance.GoodlayCallRole)
        {
            // Same search as ChessClickWithData: levels spread from this piece until Goodley's
            // cell is reached, then the path is traced back.
            Debug.Log("_goodlayCallRole 收到古德列拉人棋子点击事件");
            ResetAllStepLevel();
            highLightsForGoodlayCallRole = new List<int>();//限定范围为十六个或更少
            Queue<Transform> queue = new Queue<Transform>();
            Transform goodlayPositon = null;

            foreach (Transform item in GameDefaultManager._mapTrans)
            {
                if (item.GetComponent<MapUnit>().mapUnitXYZ == this.chessUnitXYZ)
                {
                    queue.Enqueue(item);
                    this._standAtMapTransform = item;
                    this._standAtMapTransform.GetComponent<MapUnit>()._stepLevel = 0;
                }
                //只寻找古德莱拉着本人,高度，地形均会改变计算方式
                if (item.GetComponent<MapUnit>().mapUnitXYZ == this.transform.parent.Find("Sergeant_Goodley").GetComponent<ChessUnit>().chessUnitXYZ)//找古德莱拉着的
                {
                    goodlayPositon = item;
                }
                if ((queue.Count != 0) && (goodlayPositon != null))
                {
                    break;//找到初始节点和目的节点停止循环
                }
            }
            int executeTimes = 0;
            SprayStepLevelForMapUnit(queue, goodlayPositon, executeTimes);
        }
        else if (_isSkillCanFirst)
        {
            // The popup gets this piece and a new HexAStar that the piece keeps too, and the piece
            // stops reacting to clicks.
            ChessUnit chessUnit = this.gameObject.GetComponent<ChessUnit>();
            PanelMainUIController.Instance.ShowLayer(PanelMainUIController.UILayer.L_PopupWindow);
            MessageBox.Instance._chessUnit = chessUnit;
            MessageBox.Instance._sender = this.gameObject;
            MessageBox.Instance._hexAStar = new HexAStar(this.gameObject);
            this._hexAStar = MessageBox.Instance._hexAStar;
            this._interactable = false;
        }
        else
        {
            // Only for police boards, caps and lights: every piece of the same kind shows
            // select_effect and all others hide it; for character kinds the loop changes nothing.
            foreach (Transform item in GameDefaultManager._chessTrans)
            {
                ChessUnitKind itemKind = item.GetComponent<ChessUnit>().chessUnitKind;
                if (this.chessUnitKind == ChessUnitKind.PoliceBoardA || this.chessUnitKind == ChessUnitKind.PoliceBoardB ||
                    this.chessUnitKind == ChessUnitKind.cap0 || this.chessUnitKind == ChessUnitKind.cap1 ||
                    this.chessUnitKind == ChessUnitKind.light1
                || this.chessUnitKind == ChessUnitKind.light2 || this.chessUnitKind == ChessUnitKind.light3 || this.chessUnitKind == ChessUnitKind.light4
                || this.chessUnitKind == ChessUnitKind.light5 || this.chessUnitKind == ChessUnitKind.light6)
                {
                    if (itemKind == this.chessUnitKind)
                    {
                        item.Find("select_effect").gameObject.SetActive(true);
                    }
                    else
                    {
                        item.Find("select_effect").gameObject.SetActive(false);
                    }
                }
            }
            // Board items always request a route; a character with _isSkillCanFirst false sends
            // nothing from here.
            if (this.chessUnitKind == ChessUnitKind.PoliceBoardA || this.chessUnitKind == ChessUnitKind.PoliceBoardB ||
                    this.chessUnitKind == ChessUnitKind.cap0 || this.chessUnitKind == ChessUnitKind.cap1 ||
                    this.chessUnitKind == ChessUnitKind.light1
                || this.chessUnitKind == ChessUnitKind.light2 || this.chessUnitKind == ChessUnitKind.light3 || this.chessUnitKind == ChessUnitKind.light4
                || this.chessUnitKind == ChessUnitKind.light5 || this.chessUnitKind == ChessUnitKind.light6)//以棋子id做棋子基本信息判断数据依据
            {
                this.SendSearchRouteMessage();
            }


        }
    }
    /// <summary>
    /// Swaps this piece with its sibling "Sir_William_Gull" on the map, in coordinates and on
    /// screen, then ends the turn when the animation finishes.
    /// </summary>
    public void GullExchangeRole()
    {
        //不能再点击
        foreach (Transform item in GameDefaultManager._chessTrans)
        {
            // Every piece is locked and stops blinking first, so nothing can be clicked during the
            // swap.
            if (item.GetComponent<ChessUnit>()._interactable)
            {
                item.GetComponent<ChessUnit>()._interactable = false;
            }
            item.GetComponent<ChessUnit>().ChessIconStopBlink();
        }
        //方案通过程序交换map子物体角色控制地图
        Transform OtherRole = this.transform.parent.Find("Sir_William_Gull");
        Transform preTrans = this.transform;
        // Uses the coordinates from before the swap, so it must run before the chessUnitXYZ
        // exchange below; each cell's _standOnRole is pointed at the piece that is moving in.
        foreach (Transform item in GameDefaultManager._mapTrans)
        {
            if (item.GetComponent<MapUnit>().mapUnitXYZ == this.chessUnitXYZ)
            {
                item.GetComponent<MapUnit>()._standOnRole = OtherRole.gameObject;
                OtherRole.GetComponent<ChessUnit>()._standAtMapTransform = item;
            }
            else if (item.GetComponent<MapUnit>().mapUnitXYZ == OtherRole.GetComponent<ChessUnit>().chessUnitXYZ)
            {
                item.GetComponent<MapUnit>()._standOnRole = this.gameObject;
                this._standAtMapTransform = item;
            }
        }
        // Swaps coordinates through a copy, because the first assignment would otherwise overwrite
        // the value needed by the second.
        Vector3 tempVector = new Vector3(this.chessUnitXYZ.x, this.chessUnitXYZ.y, this.chessUnitXYZ.z);
        this.chessUnitXYZ = OtherRole.GetComponent<ChessUnit>().chessUnitXYZ;
        OtherRole.GetComponent<ChessUnit>().chessUnitXYZ = tempVector;
        //切换位置动画
        Sequence s = DOTween.Sequence();
        s.Append(transform.DOLocalMove(OtherRole.localPosition, 1));
        s.Insert(0,OtherRole.transform.DOLocalMove(preTrans.localPosition, 1));
        s.AppendCallback(SequenceCallBack);
    }
    /// <summary>
    /// Runs on the piece that called GullExchangeRole. It redraws the map angle if that piece is
    /// Watson, clears the exchange flag, marks both move and skill used, and ends the turn.
    /// </summary>
    void SequenceCallBack()
    {
        Debug.Log("gull exchange call back");
        if (chessUnitKind == ChessUnitKind.John_H_Watson)//更改华生手上地图角度
        {
            GameDefaultManager.Instance._mapScript.RedrawWatsonAngle(GameDefaultManager.Instance._John_H_WastonAngle);
        }

        GameDefaultManager.Instance._gullExchangeRole = false;
        GameDefaultManager.Instance._usingSkillFirst = true;
        GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
        GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
        GameDefaultManager.Instance._mapScript.EndMessageExcute();
    }

	// Update is called once per frame
	void Update()
	{

	}

	public void ChessIconStartBlink()
	{
		// Moving to the last sibling draws this piece above its UI siblings while it blinks.
		this.transform.SetAsLastSibling();
		this.transform.Find("select_effect").gameObject.SetActive(true);
	}
	public void ChessIconStopBlink()
	{
		this.transform.Find("select_effect").gameObject.SetActive(false);
	}

	/// <summary>
	/// Breadth-first search written as recursion, with one queue head handled per call. Neighbours
	/// get level + 1 until the head is Goodley's cell. The target must be reachable, because Peek
	/// on an emptied queue throws.
	/// </summary>
	void SprayStepLevelForMapUnit(Queue<Transform> mapPositionQueue,Transform goodlayPositon,int executeTimes)
	{
		Transform mapPositon = mapPositionQueue.Peek();

		if(mapPositon == goodlayPositon)
		{
            Queue<Transform> recallStepsQueue = new Queue<Transform>();
			recallStepsQueue.Enqueue(mapPositon);

			Debug.Log("use " + executeTimes + " Steps to Goodlay");

			MapUnit recallStep = mapPositon.gameObject.GetComponent<MapUnit>();
			// A level of 0 or 1 means Goodley is on the same or an adjacent cell, so the levels
			// are cleared and a close message with null steps is sent.
			if (recallStep._stepLevel <= 1)
			{
                ResetAllStepLevel();
				Debug.Log("To close");
                SendGoodlayCallMessage(true);
			}
			else
			{
                // Fresh step lists are filled by RecallSteps and read later by
                // SendGoodlayCallMessage.
                this._hexAStar = new HexAStar();
                this._hexAStar._firstSteps = new List<Transform>();
                this._hexAStar._secondSteps = new List<Transform>();
                this._hexAStar._thirdSteps = new List<Transform>();
                RecallSteps(recallStepsQueue);
			}
			
			return;
		}

        foreach (Transform item in mapPositon.GetComponent<MapUnit>().neighborsList)
        {
            // An edge can be crossed only between two default cells, or between a default cell and
            // a Well; Well to Well and any other terrain block the way.
            if (((item.GetComponent<MapUnit>().mapUnitKind == MapUnitKind.defaultValue) && (mapPositon.GetComponent<MapUnit>().mapUnitKind == MapUnitKind.defaultValue)) ||
                 (item.GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well && (mapPositon.GetComponent<MapUnit>().mapUnitKind == MapUnitKind.defaultValue) ||
                 (item.GetComponent<MapUnit>().mapUnitKind == MapUnitKind.defaultValue && (mapPositon.GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well))))
            {
                // Marks unvisited cells, or relabels a cell whose level is more than one above the
                // current one: a neighbour at 5 next to a cell at 2 becomes 3 and is queued again.
                if (item.GetComponent<MapUnit>()._stepLevel == MapUnit.DEFAULT_STEP_LEVEL || item.GetComponent<MapUnit>()._stepLevel - mapPositon.GetComponent<MapUnit>()._stepLevel > 1)
                {
                    mapPositionQueue.Enqueue(item);
                    item.GetComponent<MapUnit>()._stepLevel = mapPositon.GetComponent<MapUnit>()._stepLevel + 1;
                }
            }
        }
		// The head is removed only after its neighbours are expanded; recursion depth grows with
		// the number of cells visited.
		mapPositionQueue.Dequeue();//弹出第一个角色进行邻近点标注
		executeTimes++;
		SprayStepLevelForMapUnit(mapPositionQueue,goodlayPositon,executeTimes);
	}
	void ResetAllStepLevel()
	{
		foreach (Transform item in GameDefaultManager._mapTrans)
		{
			item.GetComponent<MapUnit>()._stepLevel = MapUnit.DEFAULT_STEP_LEVEL;
		}
	}
	/// <summary>
	/// Walks back from Goodley's cell through decreasing step levels, recording cells at levels 1
	/// to 3. The queue holds levels in falling order, so every cell above level 0 is handled before
	/// the first level-0 head sends the message.
	/// </summary>
	void RecallSteps(Queue<Transform> recallStepsQueue)
	{
        MapUnit recallStepUnit = recallStepsQueue.Peek().GetComponent<MapUnit>();
        Debug.Log("RecallSteps");
		if(recallStepUnit._stepLevel == 0)
		{
			Debug.Log("RecallSteps recallStep._stepLevel");
			SendGoodlayCallMessage(false);
			return;
		}
        foreach (Transform item in recallStepUnit.neighborsList)
        {
			{
				MapUnit neighbor = item.GetComponent<MapUnit>();
				if(neighbor._stepLevel + 1 == recallStepUnit._stepLevel)//存在上一格的
				{
					// In cube coordinates, adjacent hexes differ by a total of exactly 2 across x,
					// y and z, so only true neighbours are followed back.
					if(Mathf.Abs(neighbor.mapUnitXYZ.x - recallStepUnit.mapUnitXYZ.x) + Mathf.Abs(neighbor.mapUnitXYZ.y - recallStepUnit.mapUnitXYZ.y) + Mathf.Abs(neighbor.mapUnitXYZ.z - recallStepUnit.mapUnitXYZ.z) == 2)
					{
						recallStepsQueue.Enqueue(item);
					}
				}
			}
        }
		// New items go to the tail, so the head is still recallStepUnit; the _standOnRole checks
		// below test whether this cell is empty.
		MapUnit recallQueueHead = recallStepsQueue.Peek().GetComponent<MapUnit>();

		// Cells are recorded only for levels within _totalSteps: with _totalSteps 2, level-3 cells
		// are walked through but not listed. A cell reached from several successors can appear
		// more than once in the step lists, but only once in the highlights.
		if((recallStepUnit._stepLevel == 3)&&(GameDefaultManager.Instance._totalSteps >= 3))
		{
			_hexAStar._thirdSteps.Add(recallStepUnit.transform);
			_hexAStar.chess = this.gameObject;
			if((highLightsForGoodlayCallRole.Contains(recallStepUnit._mapNumber) == false)&&(recallQueueHead._standOnRole == null))
			{
				highLightsForGoodlayCallRole.Add(recallStepUnit._mapNumber);
			}
		}
		else if((recallStepUnit._stepLevel == 2)&&(GameDefaultManager.Instance._totalSteps >= 2))
		{
			_hexAStar._secondSteps.Add(recallStepUnit.transform);
			_hexAStar.chess = this.gameObject;
			if((highLightsForGoodlayCallRole.Contains(recallStepUnit._mapNumber) == false)&&(recallQueueHead._standOnRole == null))
			{
				highLightsForGoodlayCallRole.Add(recallStepUnit._mapNumber);
			}
		}
		else if((recallStepUnit._stepLevel == 1)&&(GameDefaultManager.Instance._totalSteps >= 1))
		{
			_hexAStar._firstSteps.Add(recallStepUnit.transform);
			_hexAStar.chess = this.gameObject;
			if((highLightsForGoodlayCallRole.Contains(recallStepUnit._mapNumber) == false)&&(recallQueueHead._standOnRole == null))
			{
				highLightsForGoodlayCallRole.Add(recallStepUnit._mapNumber);
			}
		}
		recallStepsQueue.Dequeue();
		RecallSteps(recallStepsQueue);
	}

    /// <summary>
    /// Nothing is sent while the room id is "defaultValue".
    /// </summary>
    public void SendSearchRouteMessage()
    {
		string roomid = GlobalListener.Roomid;
		if(roomid != "defaultValue")
		{
			LitJson.JsonData jsonData = new LitJson.JsonData();
			jsonData["msg_type"] = (int)GlobalListener.MsgType.gameCtrl;
			jsonData["action"] = "search_route";
			jsonData["move_chess"] = (int)chessUnitKind ;

            jsonData["room_id"] = roomid;
			jsonData["userid"] = GlobalListener.Instance.UserModel.userid;
            if(chessUnitKind == ChessUnitKind.Inspector_Lestrade ||
                chessUnitKind == ChessUnitKind.Jeremy_Bert ||
                chessUnitKind == ChessUnitKind.John_H_Watson ||
                chessUnitKind == ChessUnitKind.John_Smith ||
                chessUnitKind == ChessUnitKind.Miss_Stealthy ||
                chessUnitKind == ChessUnitKind.Sergeant_Goodley ||
                chessUnitKind == ChessUnitKind.Sherlock_Holmes ||
                chessUnitKind == ChessUnitKind.Sir_William_Gull)
            {
                // A detective gets the detective form for any character. Jack gets the reverse
                // form only for his own piece after day 1. All other cases use the default form.
                if(GameDefaultManager.Instance._roleKind == RoleKind.Detective)
                {
                    jsonData["route_form"] = (int)RouteForm.detectiveForm;
                }
                else if(GameDefaultManager.Instance._roleKind == RoleKind.Jack && chessUnitKind == GameDefaultManager.Instance._jackChessUnitKind && GameDefaultManager.Instance.CurrentDay > 1)
                {
					jsonData["route_form"] = (int)RouteForm.jackForm;//逆向收集
                }
                else
                {
                    jsonData["route_form"] = (int)RouteForm.defaultForm;
                }
				Debug.Log("******route_form : " + GameDefaultManager.Instance._roleKind + "*" + GameDefaultManager.Instance._jackChessUnitKind + "*" + GameDefaultManager.Instance.CurrentDay);
                jsonData["chess_kind"] = "person";
            }
            else
            {
                jsonData["chess_kind"] = "thing";
                jsonData["route_form"] = (int)RouteForm.defaultForm;
            }
            jsonData["from_type"] = "app";

            string jsonMsg = LitJson.JsonMapper.ToJson(jsonData);
			Debug.Log("客户端发送search_route" + jsonMsg);
			GameDefaultManager.room.sendMessage(jsonMsg);
		}
    }
	/// <summary>
	/// Applies a route result: a person piece loses its click, and a new HexAStar in the given form
	/// searches from this piece.
	/// </summary>
	public void SyncRoute(RouteForm routeForm,string chessKind)
	{
		//如果点击了玩家的选择就没行动力了
		if((_interactable == true)&&(chessKind == "person"))
		{
			_interactable = false;
		}

        Transform map_trans = GameDefaultManager._mapTrans;
        this._hexAStar = new HexAStar(routeForm);
        this._hexAStar.chess = this.gameObject;
        this._hexAStar.map_trans = map_trans;

        // Watson's exposed cells are cleared first so their old highlights do not mix with the new
        // route.
        if (this.chessUnitKind == ChessUnitKind.John_H_Watson)
        {
            foreach (Transform item in GameDefaultManager.Instance._John_H_WastonExposeList)
            {
                Debug.Log("this._hexAStar " + this._hexAStar.chess.name);
                this._hexAStar.ClearHighlightImage(item, item.GetComponent<MapUnit>());
            }
        }
        this._hexAStar.SearchRoute();
	}
	private void SendGullexchangeMessage()
	{
		string roomid = GlobalListener.Roomid;
		if(roomid != "defaultValue")
		{
			LitJson.JsonData jsonData = new LitJson.JsonData();
			jsonData["msg_type"] = (int)GlobalListener.MsgType.gameCtrl;
			jsonData["action"] = "gull_exchange";
			jsonData["move_chess"] = (int)chessUnitKind;
			jsonData["room_id"] = roomid;
			jsonData["userid"] = GlobalListener.Instance.UserModel.userid;
			string jsonMsg = LitJson.JsonMapper.ToJson(jsonData);
			Debug.Log(jsonMsg);
			GameDefaultManager.room.sendMessage(jsonMsg);
		}
	}
	/// <summary>
	/// Sends the Goodley-call result. "steps" is an object keyed by index, so highlights [12, 7]
	/// become {"0":12,"1":7}; it is null when closing or when nothing was found.
	/// </summary>
	private void SendGoodlayCallMessage(bool toClose)
	{
		string roomid = GlobalListener.Roomid;
		Debug.Log(roomid);
		if(roomid != "defaultValue")
		{
			LitJson.JsonData jsonData = new LitJson.JsonData();
			jsonData["msg_type"] = (int)GlobalListener.MsgType.gameCtrl;
			jsonData["action"] = "light_goodlay_call";
			jsonData["move_chess"] = (int)chessUnitKind;
			jsonData["steps"] = new LitJson.JsonData();
			jsonData["room_id"] = roomid;
			jsonData["userid"] = GlobalListener.Instance.UserModel.userid ;
			Debug.Log("at least info correct");
			if(toClose)
			{
				jsonData["steps"] = null;
			}
			else
			{
				for (int i = 0; i < highLightsForGoodlayCallRole.Count; i++)
				{
					jsonData["steps"][i.ToString()] = highLightsForGoodlayCallRole[i];
				}
				if(highLightsForGoodlayCallRole.Count == 0)
				{
					jsonData["steps"] = null;
				}
			}
			// Each step list stays null unless it has entries; when toClose is true, _hexAStar is
			// not read at all.
			jsonData["first_steps"] = null;
			jsonData["second_steps"] = null;
			jsonData["third_steps"] = null;
			//兼容断线重连得了功能--新开一条线路得了
			if(!toClose)
			{
				if(_hexAStar._firstSteps.Count != 0)
				{
					jsonData["first_steps"] = new LitJson.JsonData();
					for (int i = 0; i < _hexAStar._firstSteps.Count; i++)
					{
						jsonData["first_steps"][i.ToString()] = _hexAStar._firstSteps[i].GetComponent<MapUnit>()._mapNumber;
					}
				}
				if(_hexAStar._secondSteps.Count != 0)
				{
					jsonData["second_steps"] = new LitJson.JsonData();
					for (int i = 0; i < _hexAStar._secondSteps.Count; i++)
					{
						jsonData["second_steps"][i.ToString()] = _hexAStar._secondSteps[i].GetComponent<MapUnit>()._mapNumber;
					}
				}
				if(_hexAStar._thirdSteps.Count != 0)
				{
					jsonData["third_steps"] = new LitJson.JsonData();
					for (int i = 0; i < _hexAStar._thirdSteps.Count; i++)
					{
						jsonData["third_steps"][i.ToString()] = _hexAStar._thirdSteps[i].GetComponent<MapUnit>()._mapNumber;
					}
				}
			}
			
			string jsonMsg = LitJson.JsonMapper.ToJson(jsonData);
			Debug.Log("SendGoodlayCallMessage " + jsonMsg);
			GameDefaultManager.room.sendMessage(jsonMsg);
		}
		else
		{
			Debug.Log("room id error");
		}
	}
    /// <summary>
    /// Reuses the HexAStar held by the moving piece, so that piece must already have one. Each
    /// number is used as a child index of _mapTrans, so map numbers must follow sibling order.
    /// </summary>
    public void SyncLight(List<int> highLights,Transform movechess)
    {
        this._hexAStar = movechess.GetComponent<ChessUnit>()._hexAStar;
        this._hexAStar.chess = movechess.gameObject;
		foreach (var item in highLights)
		{
			this._hexAStar.HighlightImage(GameDefaultManager._mapTrans.GetChild(item), GameDefaultManager._mapTrans.GetChild(item).GetComponent<MapUnit>());
		}
    }

    /// <summary>
    /// Only the eight character kinds pulse, scaling to 1.3 in x and y over 0.7 s and repeating
    /// without end; stopping scales back to one and pauses the loop.
    /// </summary>
    public void PlayChessScaleAnimation(bool interactable)
    {
        Debug.Log("interactable = " + interactable);
        if (interactable)
        {
            if (chessUnitKind == ChessUnitKind.Inspector_Lestrade ||
                chessUnitKind == ChessUnitKind.Jeremy_Bert ||
                chessUnitKind == ChessUnitKind.John_H_Watson ||
                chessUnitKind == ChessUnitKind.John_Smith ||
                chessUnitKind == ChessUnitKind.Miss_Stealthy ||
                chessUnitKind == ChessUnitKind.Sergeant_Goodley ||
                chessUnitKind == ChessUnitKind.Sherlock_Holmes ||
                chessUnitKind == ChessUnitKind.Sir_William_Gull)
            {
                Debug.Log("scale");
                _scaleTweener = transform.DOScale(new Vector3(1, 1, 0) * 1.3f, 0.7f);
                _scaleTweener.SetLoops(-1);
            }
        }
        else
        {
            Debug.Log("stopscale");
            transform.DOScale(Vector3.one, 0.7f);

            if (_scaleTweener != null)
            {
                _scaleTweener.Pause();
            }
        }
    }
}
