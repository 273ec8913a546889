/*
 * Turns each board cell into a clickable target that moves a selected piece onto it, both locally
 * and in step with a game server. A click runs through the button listener or
 * WhetherDetectiveCheckIdentity into MapUnitOnClick, which sends a move_chess or catch_jack
 * request over the room connection. The server's reply reaches SyncMove, which resolves the piece,
 * its starting cell and a path, then animates with ObjectMove or RoleMove. ChessEndChoose then
 * updates cell occupancy and the turn flags on GameDefaultManager. movedChess, startTransform,
 * _movingWay and defaultRole are shared between these calls and must be set in that order.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
/// <summary>
/// 这个类是控制Image是否可以点击、判断谁是在这张街上的
/// 点击image如何移动棋子
/// </summary>
public class MapUnit : MonoBehaviour {
    /// <summary>
    /// Read in RoleMove, where a step between two Well cells is drawn as a shrink-and-grow instead
    /// of a plain slide.
    /// </summary>
    public MapUnitKind mapUnitKind;
    /// <summary>
    /// Compared with ChessUnit.chessUnitXYZ in FindStartTransform to find which cell a piece
    /// occupies, and copied onto the piece when it arrives here.
    /// </summary>
    public Vector3 mapUnitXYZ;
    /// <summary>
    /// Must be assigned before a click is handled; SyncMove overwrites it with the piece named in
    /// the server data.
    /// </summary>
    public GameObject movedChess;
    /// <summary>
    /// Found lazily by FindStartTransform and set back to null at the end of ChessEndChoose and in
    /// CancelBtnClick, so each new move searches for it again.
    /// </summary>
    public Transform startTransform;
    /// <summary>
    /// Seconds per leg in RoleMove; every Insert and callback time there is a multiple of this
    /// value.
    /// </summary>
    private float animationTime = 0.5f;
    public List<Transform> neighborsList;
    /// <summary>
    /// Role piece occupying this cell; set on arrival, cleared on the cell it left, and read when a
    /// detective may check identity.
    /// </summary>
    public GameObject _standOnRole;
    /// <summary>
    /// Item piece on this cell; for police boards this is a separate object that is faded in rather
    /// than the moved piece itself.
    /// </summary>
    public GameObject _putOnObject;
    public bool _isSeached;
    public HexAStar _hexAStar;
    public Transform _parentStep;
    /// <summary>
    /// Also used as the sibling index that lifts Watson above other pieces after he moves.
    /// </summary>
    public const int DEFAULT_STEP_LEVEL = 100;
    public int _stepLevel;
    /// <summary>
    /// Integer id of the cell, sent as target_position and used to convert between cells and
    /// numbers.
    /// </summary>
    public int _mapNumber;
    /// <summary>
    /// Filled by FindMovingWay only for "person" moves and consumed by RoleMove.
    /// </summary>
    List<Transform> _movingWay;
    MoveChessCommand _moveChessCommand;
    /// <summary>
    /// When non-null at the end of a move, ChessEndChoose sends catch_jack for this piece instead
    /// of running the normal turn logic.
    /// </summary>
    public GameObject defaultRole;
    private void Awake() {
        // Awake runs before Start and before any click, so _stepLevel always holds the default
        // before use.
        _stepLevel = DEFAULT_STEP_LEVEL;
    }
    // Use this for initialization
    void Start() {
        Image img = GetComponent<Image>();
        // Pixels with alpha below 0.1 ignore clicks, so transparent corners of a hex image do not
        // catch clicks meant for a neighbouring cell.
        img.alphaHitTestMinimumThreshold = 0.1f;
        Button btn = GetComponent<Button>();
        btn.onClick.AddListener(() => {
            Debug.Log("btn is onClick");
            // The start cell is searched for only when a piece is selected and its cell is not
            // already known.
            if (startTransform == null && movedChess != null) {
                FindStartTransform();
            }

            Map parentMap = GameDefaultManager.Instance._mapScript;
            // A new command is created on each click, holding the piece, its start cell and this
            // cell as the target.
            _moveChessCommand = new MoveChessCommand(movedChess, startTransform, transform);
            parentMap._commandManager.ExecuteCommand(_moveChessCommand);
        });
    }
    /// <summary>
    /// 移动棋子
    /// 找到被移动的棋子所在的MapUnit，并将移动信息发送给服务端
    /// </summary>
    public void MapUnitOnClick() {
        // Entry point that asks the server for a move to this cell; the piece is animated only
        // later, when SyncMove receives the reply.
        Debug.Log("街道点击" + mapUnitXYZ);
        if (movedChess == null) {
            Debug.Log(" movedChess = " + movedChess);
        } else {
            // Route highlights are cleared first, so they are removed even if no message is sent.
            HexAStar.ClearHighlightImage(GameDefaultManager._routeTrans);
            ChessUnitKind movedChessKind = movedChess.GetComponent<ChessUnit>().chessUnitKind;
            // During a Goodley call the cancel button is disabled for seven role kinds (Goodley
            // himself is not among them); outside a call it is disabled for lights, caps and
            // police boards instead.
            if (GameDefaultManager.Instance.GoodlayCallRole == true) {
                if (movedChessKind == ChessUnitKind.Inspector_Lestrade
                    || movedChessKind == ChessUnitKind.Jeremy_Bert
                    || movedChessKind == ChessUnitKind.John_H_Watson
                    || movedChessKind == ChessUnitKind.John_Smith
                    || movedChessKind == ChessUnitKind.Miss_Stealthy
                    || movedChessKind == ChessUnitKind.Sherlock_Holmes
                    || movedChessKind == ChessUnitKind.Sir_William_Gull) {
                    GameDefaultManager.Instance._mapScript.CancelBtnUnable();
                }
            } else {
                if(movedChessKind == ChessUnitKind.cap0
                    || movedChessKind == ChessUnitKind.cap1
                    || movedChessKind == ChessUnitKind.light1
                    || movedChessKind == ChessUnitKind.light2
                    || movedChessKind == ChessUnitKind.light3
                    || movedChessKind == ChessUnitKind.light4
                    || movedChessKind == ChessUnitKind.light5
                    || movedChessKind == ChessUnitKind.light6
                    || movedChessKind == ChessUnitKind.PoliceBoardA
                    || movedChessKind == ChessUnitKind.PoliceBoardB) {
                    GameDefaultManager.Instance._mapScript.CancelBtnUnable();
                }
            }
            // The Unity object truth test on movedChess is combined with the mask state to decide
            // whether to look for the start cell and send.
            if (movedChess || PanelMainUIController.Instance.PanelMask.activeSelf == true) {
                Debug.Log("first position");
                if (startTransform == null) {
                    FindStartTransform();
                }
                // Role pieces send a "person" message flagged 1 during a Goodley call and 0
                // otherwise; every other kind goes to the overload that sends "thing".
                if (movedChessKind == ChessUnitKind.Inspector_Lestrade
                    || movedChessKind == ChessUnitKind.Jeremy_Bert
                    || movedChessKind == ChessUnitKind.John_H_Watson
                    || movedChessKind == ChessUnitKind.John_Smith
                    || movedChessKind == ChessUnitKind.Miss_Stealthy
                    || movedChessKind == ChessUnitKind.Sergeant_Goodley
                    || movedChessKind == ChessUnitKind.Sherlock_Holmes
                    || movedChessKind == ChessUnitKind.Sir_William_Gull) {
                    // While PanelMask is showing, role moves send nothing from here.
                    if (PanelMainUIController.Instance.PanelMask.activeSelf == false) {
                        if (GameDefaultManager.Instance.GoodlayCallRole == true) {
                            SendMovingStatusMessage(1);
                        } else {
                            SendMovingStatusMessage(0);
                        }
                    }
                } else { SendMovingStatusMessage(); }
            }
        }
    }
    /// <summary>
    /// Runs right after the tweens are started, so it finishes before ChessEndChoose; pieces stay
    /// selectable only while a Goodley call still has steps left.
    /// </summary>
    void AfterMove() {
        // With no Goodley call, or with _totalSteps at or below 0, every piece stops blinking and
        // becomes non-interactive.
        if(GameDefaultManager.Instance.GoodlayCallRole == false || GameDefaultManager.Instance._totalSteps <= 0) {
            foreach (Transform child in GameDefaultManager._chessTrans) {
                child.GetComponent<ChessUnit>().ChessIconStopBlink();
                child.GetComponent<ChessUnit>()._interactable = false;
            }
        }
        HexAStar.ClearHighlightImage(GameDefaultManager._routeTrans);
    }
    /// <summary>
    /// Animates an item piece and calls ChessEndChoose when the tween completes.
    /// </summary>
    void ObjectMove(ChessUnitKind movedChessKind) {
        SoundManager.instance.PlayExfSound(SoundType.chess_move);
        // Both caps go to sibling index 0 so they render beneath the other pieces; each Find looks
        // them up by the names "cap0" and "cap1".
        if (movedChessKind == ChessUnitKind.cap0 || movedChessKind == ChessUnitKind.cap1) {
            Transform cap0Transform = GameDefaultManager._chessTrans.Find("cap0");
            cap0Transform.SetSiblingIndex(0);
            Transform cap1Transform = GameDefaultManager._chessTrans.Find("cap1");
            cap1Transform.SetSiblingIndex(0);
        }
        // A police board does not travel: the moved board fades out over 1 s and is hidden, then
        // this cell's preassigned _putOnObject is shown and faded in, and ChessEndChoose runs
        // after the second fade.
        if (movedChessKind == ChessUnitKind.PoliceBoardA || movedChessKind == ChessUnitKind.PoliceBoardB) {
            movedChess.GetComponent<Image>().DOFade(0, 1).SetEase(Ease.OutBack).OnComplete(() => {
                movedChess.gameObject.SetActive(false);
                _putOnObject.SetActive(true);
                _putOnObject.GetComponent<Image>().DOFade(1, 1).SetEase(Ease.OutBack).OnComplete(() => {
                    ChessEndChoose();
                });
            });
            HexAStar.ClearHighlightImage(GameDefaultManager._routeTrans);
        } else {
            // Other items slide to this cell's local position over 1 s, which assumes the piece
            // and the cells share a parent coordinate space.
            movedChess.transform.DOLocalMove(this.transform.localPosition, 1f).OnComplete(ChessEndChoose);
        }
    }
    /// <summary>
    /// Builds one DOTween sequence along _movingWay and calls ChessEndChoose when it ends;
    /// startTransform and a non-empty path are required.
    /// </summary>
    void RoleMove() {
        // Last sibling renders above the other pieces while the piece moves.
        movedChess.transform.SetAsLastSibling();
        Sequence moveSequence = DOTween.Sequence();
        // When both the start cell and the first step are Wells, the piece shrinks to 0 and slides
        // 0.475 right and up from the start, with both tweens at time 0.
        if (startTransform.GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well && _movingWay[0].GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well) {
            moveSequence.Append(movedChess.transform.DOScale(0, animationTime));
            moveSequence.Insert(0f, movedChess.transform.DOLocalMove(new Vector3(startTransform.localPosition.x + 0.475f, 
                startTransform.localPosition.y + 0.475f, startTransform.localPosition.z), animationTime));
        }
        // For a path of three plain cells the legs run 0–0.5, 0.5–1.0 and 1.0–1.5 s, and the
        // sounds play at (i+0.8)*0.5 = 0.4, 0.9 and 1.4 s, each 0.1 s before the piece arrives.
        for (int i = 0; i < _movingWay.Count; i++) {
            // 拆分所需动画移动，保证方向
            if (_movingWay[i].GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well
                && i != _movingWay.Count - 1
                && _movingWay[i + 1].GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well) {
                // The piece walks onto the well, then shrinks while drifting to the offset point;
                // with a plain first leg and i = 1, the shrink is appended at 1.0 s and the Insert
                // at (1+1)*0.5 = 1.0 s runs alongside it.
                moveSequence.Append(movedChess.transform.DOLocalMove(_movingWay[i].localPosition, animationTime));
                moveSequence.InsertCallback((i + 0.8f) * animationTime,() => {
                    SoundManager.instance.PlayExfSound(SoundType.chess_move);
                });
                moveSequence.Append(movedChess.transform.DOScale(0f, animationTime));
                moveSequence.Insert((i + 1) * animationTime, movedChess.transform.DOLocalMove(new Vector3(_movingWay[i].localPosition.x + 0.475f, 
                    _movingWay[i].localPosition.y + 0.475f, _movingWay[i].position.z), animationTime));
            } 
            else if (_movingWay[i].GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well && i != 0
                && _movingWay[i - 1].GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well
                || (startTransform.GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well && _movingWay[0].GetComponent<MapUnit>().mapUnitKind == MapUnitKind.Well && i<=0)) {
                
                // This is the second well of a pair, or the first step after leaving a well: the
                // piece reappears at the offset point, scales back to 1, and a slide to the centre
                // is inserted at (i+2)*animationTime.
                moveSequence.Append(movedChess.transform.DOLocalMove(new Vector3(_movingWay[i].localPosition.x + 0.475f, 
                    _movingWay[i].localPosition.y + 0.475f, _movingWay[i].localPosition.z), animationTime));
                moveSequence.Append(movedChess.transform.DOScale(1f, animationTime));
                moveSequence.Insert((i + 2) * animationTime, movedChess.transform.DOLocalMove(_movingWay[i].localPosition, animationTime));
                moveSequence.InsertCallback((i + 2.8f) * animationTime,() => {
                    SoundManager.instance.PlayExfSound(SoundType.chess_move);
                });
            } 
            else {
                moveSequence.Append(movedChess.transform.DOLocalMove(_movingWay[i].localPosition, animationTime));
                moveSequence.InsertCallback((i + 0.8f) * animationTime,() => {
                    SoundManager.instance.PlayExfSound(SoundType.chess_move);
                });
            }
        }
        // Appended after every leg, so occupancy and turn state change only once the whole
        // animation has played.
        moveSequence.AppendCallback(ChessEndChoose);
    }
    /// <summary>
    /// Finds the child named "highlight_img" and sets its alpha to 0; if there is no such child,
    /// nothing happens.
    /// </summary>
    void ClearHighlightImage(Transform child) {
        var highlightTransform = child.transform.Find("highlight_img");
        if (highlightTransform != null) {
            var img = highlightTransform.GetComponent<Image>();
            img.color = new Color(255, 182, 182, 0);
        }
    }
    /// <summary>
    /// Runs on the target cell once the animation ends; each path through it ends with exactly one
    /// call to EndMessageExcute.
    /// </summary>
    void ChessEndChoose() {
        Debug.Log(name + " : chessendchoose");
        ChessUnitKind movedChessKind = movedChess.GetComponent<ChessUnit>().chessUnitKind;
        if (movedChessKind == ChessUnitKind.Inspector_Lestrade
            || movedChessKind == ChessUnitKind.Jeremy_Bert
            || movedChessKind == ChessUnitKind.John_H_Watson
            || movedChessKind == ChessUnitKind.John_Smith
            || movedChessKind == ChessUnitKind.Miss_Stealthy
            || movedChessKind == ChessUnitKind.Sergeant_Goodley
            || movedChessKind == ChessUnitKind.Sherlock_Holmes
            || movedChessKind == ChessUnitKind.Sir_William_Gull) {
            // The target cell takes the role and the leaving cell is cleared, so a later
            // FindStartTransform finds this cell through the copied coordinates.
            _standOnRole = movedChess;
            startTransform.GetComponent<MapUnit>()._standOnRole = null;
            movedChess.GetComponent<ChessUnit>().chessUnitXYZ = GetComponent<MapUnit>().mapUnitXYZ;
            movedChess.GetComponent<ChessUnit>()._standAtMapTransform = transform;
        } else {
            // The two board objects swap kinds: the visible _putOnObject takes the moved kind and
            // the hidden board becomes PoliceBoardEmpty, while the occupancy fields stay as they
            // were.
            if (movedChessKind == ChessUnitKind.PoliceBoardA || movedChessKind == ChessUnitKind.PoliceBoardB) {
                _putOnObject.GetComponent<ChessUnit>().chessUnitKind = movedChessKind;
                movedChess.GetComponent<ChessUnit>().chessUnitKind = ChessUnitKind.PoliceBoardEmpty;
            } else {
                _putOnObject = movedChess;
                startTransform.GetComponent<MapUnit>()._putOnObject = null;
                movedChess.GetComponent<ChessUnit>().chessUnitXYZ = GetComponent<MapUnit>().mapUnitXYZ;
                movedChess.GetComponent<ChessUnit>()._standAtMapTransform = transform;
            }
        }
        // Cleared so that the next move looks up its start cell again.
        startTransform = null;
        // defaultRole is set only through ConfirmBtnClick, so a confirmed identity check skips all
        // the skill and turn bookkeeping below.
        if (defaultRole != null) {
            ChessUnitKind defaultRole_chessUnitKind = defaultRole.GetComponent<ChessUnit>().chessUnitKind;
            SendCatchJackMessage(defaultRole_chessUnitKind);
            GameDefaultManager.Instance._mapScript.EndMessageExcute();
        } else {
            // Watson moved during a Goodley call keeps his stored viewing angle, which is redrawn
            // here.
            if(GameDefaultManager.Instance.GoodlayCallRole == true && movedChessKind == ChessUnitKind.John_H_Watson) {
                Debug.Log("ChessEndChoose/_goodlayCallRole/RedrawWatsonAngle");
                GameDefaultManager.Instance._mapScript.RedrawWatsonAngle(GameDefaultManager.Instance._John_H_WastonAngle);
            }

           // With the mask up, a Goodley call is closed at once; outside a call only Holmes and
           // Watson go on to the switch below.
           if (PanelMainUIController.Instance.PanelMask.activeSelf == true) {
                if (GameDefaultManager.Instance.GoodlayCallRole == true) {
                    GameDefaultManager.Instance.GoodlayCallRole = false;
                    GameDefaultManager.Instance._mapScript.EndMessageExcute();
                    return;
                } else {
                    Debug.Log("PanelMask" + PanelMainUIController.Instance.PanelMask.activeSelf);
                    if (movedChessKind == ChessUnitKind.Sherlock_Holmes || movedChessKind == ChessUnitKind.John_H_Watson) {
                        Debug.Log("选择的是华生或者神探夏洛克");
                    } else {
                        GameDefaultManager.Instance._mapScript.EndMessageExcute();
                        return;
                    }
                }
            }
                // Outside a Goodley call, each moved kind sets RoleChessAlreadyMoved,
                // RoleSkillAlreadyUsed and _usingSkillFirst and arms follow-up pieces.
                if(GameDefaultManager.Instance.GoodlayCallRole == false){
                    Debug.Log("MapUnit/chessendchosse/ :NO Goodlay");
                    Debug.Log("MapUnit/chessendchosse/ :" + movedChessKind);

                    switch (movedChessKind) {
                        case ChessUnitKind.Sherlock_Holmes:
                            break;
                        // RoleSkillAlreadyUsed is not set here; it is set only when the
                        // JohnChangeAngle event fires JohnEndChangeAngle.
                        case ChessUnitKind.John_H_Watson:   //华生移动
                            GameObject watsonRotateAngle = movedChess.transform.Find("RotateAngle").gameObject;
                            watsonRotateAngle.SetActive(true);
                            movedChess.transform.SetSiblingIndex(DEFAULT_STEP_LEVEL);
                            GameDefaultManager.Instance._mapScript.CancelBtnEnable();
                            GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                            JohnRotateAngle._johnChangeAngle += new JohnRotateAngle.JohnChangeAngle(JohnEndChangeAngle);
                            break;
                        case ChessUnitKind.Sergeant_Goodley: //古德莱移动
                            // Unless _usingSkillFirst is set, every investigator piece starts
                            // blinking and becomes selectable, and GoodlayCallRole becomes true,
                            // so later moves are charged to _totalSteps.
                            if (GameDefaultManager.Instance._usingSkillFirst == false) {
                                // childCount limits the passes to the starting child count, so the
                                // loop still ends although i is stepped back after each match.
                                int childCount = GameDefaultManager._chessTrans.childCount;
                                for (int i = 0; i < GameDefaultManager._chessTrans.childCount; i++) {
                                    if (childCount == 0) { break; }
                                    ChessUnit child = GameDefaultManager._chessTrans.GetChild(i).GetComponent<ChessUnit>();
                                    switch (child.chessUnitKind) {
                                        case ChessUnitKind.Sherlock_Holmes:
                                        case ChessUnitKind.John_H_Watson:
                                        case ChessUnitKind.John_Smith:
                                        case ChessUnitKind.Inspector_Lestrade:
                                        case ChessUnitKind.Miss_Stealthy:
                                        case ChessUnitKind.Sir_William_Gull:
                                        case ChessUnitKind.Jeremy_Bert:
                                            Debug.Log("Chess _interactable");
                                            child.GetComponent<ChessUnit>()._interactable = true;
                                            child.GetComponent<ChessUnit>().ChessIconStartBlink();
                                            GameDefaultManager.Instance.GoodlayCallRole = true;
                                            i--;
                                            break;
                                        default:
                                            break;
                                    }
                                    childCount--;
                                }
                            }
                            GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                            GameDefaultManager.Instance._mapScript.CancelBtnEnable();
                            break;
                        case ChessUnitKind.John_Smith:      //史密斯移动
                            // Unless _usingSkillFirst is set, the six light pieces are made
                            // selectable and start blinking.
                            if (GameDefaultManager.Instance._usingSkillFirst == false) {
                                int childCount = GameDefaultManager._chessTrans.childCount;
                                for (int i = 0; i < GameDefaultManager._chessTrans.childCount; i++) {
                                    if (childCount == 0) { break; }
                                    ChessUnit child = GameDefaultManager._chessTrans.GetChild(i).GetComponent<ChessUnit>();
                                    switch (child.chessUnitKind) {
                                        case ChessUnitKind.light1:
                                        case ChessUnitKind.light2:
                                        case ChessUnitKind.light3:
                                        case ChessUnitKind.light4:
                                        case ChessUnitKind.light5:
                                        case ChessUnitKind.light6:
                                            child.GetComponent<ChessUnit>()._interactable = true;
                                            child.GetComponent<ChessUnit>().ChessIconStartBlink();
                                            i--;
                                            break;
                                    }
                                    childCount--;
                                }
                            }
                            GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                            GameDefaultManager.Instance._mapScript.CancelBtnEnable();
                            break;
                        case ChessUnitKind.Inspector_Lestrade:  //雷斯垂德移动
                            // Unless _usingSkillFirst is set, only the police boards that are
                            // active in the scene are made selectable.
                            if (GameDefaultManager.Instance._usingSkillFirst == false) {
                                int childCount = GameDefaultManager._chessTrans.childCount;
                                for (int i = 0; i < GameDefaultManager._chessTrans.childCount; i++) {
                                    if (childCount == 0) { break; }
                                    ChessUnit child = GameDefaultManager._chessTrans.GetChild(i).GetComponent<ChessUnit>();
                                    switch (child.chessUnitKind) {
                                        case ChessUnitKind.PoliceBoardA:
                                        case ChessUnitKind.PoliceBoardB:
                                            if (child.gameObject.activeSelf == true) {
                                                child.GetComponent<ChessUnit>()._interactable = true;
                                                child.GetComponent<ChessUnit>().ChessIconStartBlink();
                                                i--;
                                            }
                                            break;
                                    }
                                    childCount--;
                                }
                            }
                            GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                            GameDefaultManager.Instance._mapScript.CancelBtnEnable();
                            break;
                        // Both the move flag and the skill flag are set here, so no follow-up
                        // piece is armed.
                        case ChessUnitKind.Miss_Stealthy:   //杰玛移动
                            GameDefaultManager.Instance._mapScript.CancelBtnEnable();
                            GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                            GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
                            break;
                        case ChessUnitKind.Sir_William_Gull:    //威廉移动
                            // Sets _usingSkillFirst along with both turn flags, so nothing else is
                            // armed after this move.
                            GameDefaultManager.Instance._usingSkillFirst = true;
                            GameDefaultManager.Instance._mapScript.CancelBtnEnable();
                            GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                            GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
                            break;
                        case ChessUnitKind.Jeremy_Bert:
                            // The caps are made selectable and moved to last sibling so they
                            // render on top; ObjectMove later sends them back to index 0 once they
                            // have moved.
                            if (GameDefaultManager.Instance._usingSkillFirst == false) {
                                int childCount = GameDefaultManager._chessTrans.childCount;
                                for (int i = 0; i < GameDefaultManager._chessTrans.childCount; i++) {
                                    if (childCount == 0) { break; }
                                    ChessUnit child = GameDefaultManager._chessTrans.GetChild(i).GetComponent<ChessUnit>();
                                    switch (child.chessUnitKind) {
                                        case ChessUnitKind.cap0:
                                        case ChessUnitKind.cap1:
                                            child.GetComponent<ChessUnit>()._interactable = true;
                                            child.GetComponent<ChessUnit>().ChessIconStartBlink();
                                            child.transform.SetAsLastSibling();
                                            i--;
                                            break;
                                    }
                                    childCount--;
                                }
                            }
                            GameDefaultManager.Instance.RoleChessAlreadyMoved = true;
                            GameDefaultManager.Instance._mapScript.CancelBtnEnable();
                            break;
                        // Moving an armed item completes the skill: RoleSkillAlreadyUsed is set,
                        // and _usingSkillFirst is set if it was still false.
                        case ChessUnitKind.light1:
                        case ChessUnitKind.light2:
                        case ChessUnitKind.light3:
                        case ChessUnitKind.light4:
                        case ChessUnitKind.light5:
                        case ChessUnitKind.light6:
                            if (GameDefaultManager.Instance._usingSkillFirst == false) {
                                GameDefaultManager.Instance._usingSkillFirst = true;
                                Debug.Log("John_Smith end");
                            }
                            GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
                            break;
                        case ChessUnitKind.cap0:
                        case ChessUnitKind.cap1:
                            if (GameDefaultManager.Instance._usingSkillFirst == false) {
                                GameDefaultManager.Instance._usingSkillFirst = true;
                            }
                            GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
                            break;
                        case ChessUnitKind.PoliceBoardA:
                        case ChessUnitKind.PoliceBoardB:
                        case ChessUnitKind.PoliceBoardEmpty:
                            if (GameDefaultManager.Instance._usingSkillFirst == false) {
                                GameDefaultManager.Instance._usingSkillFirst = true;
                            }
                            GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
                            break;
                    }
                } else if (GameDefaultManager.Instance._totalSteps == 0) {
                    foreach(Transform child in GameDefaultManager._chessTrans) {
                        if (child.GetComponent<ChessUnit>()._interactable == true) {
                            child.GetComponent<ChessUnit>()._interactable = false;
                            child.GetComponent<ChessUnit>().ChessIconStopBlink();
                        }
                    }
                    if (GameDefaultManager.Instance._usingSkillFirst == false) {
                        GameDefaultManager.Instance._usingSkillFirst = true;
                    }
                    GameDefaultManager.Instance.GoodlayCallRole = false;
                    // The budget is restored for the next call; for example, a two-step move from
                    // 3 leaves 1, a one-step move then leaves 0, and that triggers this reset.
                    GameDefaultManager.Instance._totalSteps = 3;
                    GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
                }
                Debug.Log("mapunit EndMessageExcute");
                GameDefaultManager.Instance._mapScript.EndMessageExcute();
        }
    }
    /// <summary>
    /// Static, and it removes itself from the event, so each subscription fires once; removal works
    /// because delegates over the same static method compare equal.
    /// </summary>
    public static void JohnEndChangeAngle() {
        GameDefaultManager.Instance.RoleSkillAlreadyUsed = true;
        JohnRotateAngle._johnChangeAngle -= new JohnRotateAngle.JohnChangeAngle(JohnEndChangeAngle);
    }
    /// <summary>
    /// Scans sibling cells for the one whose coordinates match the piece; the last match wins, and
    /// if nothing matches, startTransform keeps its previous value.
    /// </summary>
    void FindStartTransform() {
        foreach (Transform child in transform.parent) {
            if (child.GetComponent<MapUnit>().mapUnitXYZ == movedChess.GetComponent<ChessUnit>().chessUnitXYZ) {
                startTransform = child;
            }
        }
    }

    /// <summary>
    /// Builds the path to this cell from the step rings on the piece's HexAStar: it looks in
    /// _firstSteps, then _secondSteps, then _thirdSteps, and chains backwards through neighbour
    /// lists, taking the first valid chain in list order.
    /// </summary>
    List<Transform> FindMovingWay() {
        List<Transform> movingWay = new List<Transform>();
        _hexAStar = movedChess.GetComponent<ChessUnit>()._hexAStar;
        Debug.Log("_hexAStar.chess.name : " + _hexAStar.chess.name);
        Debug.Log("hexAStar._firstSteps.Count : " + _hexAStar._firstSteps.Count);
        bool hasFind = false;
        foreach (Transform firstStep in _hexAStar._firstSteps) {
            // A cell one step away gives a path of length 1.
            if (firstStep == transform) {
                movingWay.Add(firstStep);
                hasFind = true;
                break;
            }
        }
        if (!hasFind) {
            foreach (Transform secondStep in _hexAStar._secondSteps) {
                if (secondStep == transform) {
                    foreach (Transform firstStep in _hexAStar._firstSteps) {
                        // For a second-ring target, the first first-ring cell that neighbours it
                        // becomes the intermediate step.
                        if (_hexAStar.GetNeighborList(secondStep.GetComponent<MapUnit>()).Contains(firstStep)) {
                            movingWay.Add(firstStep);
                            movingWay.Add(secondStep);
                            hasFind = true;
                            break;
                        }
                    }
                    break;
                }
            }
        }
        if (!hasFind) {
            foreach (Transform thirdStep in _hexAStar._thirdSteps) {
                if (thirdStep == transform) {
                    foreach (Transform firstStep in _hexAStar._firstSteps) {
                        foreach (Transform secondStep in _hexAStar._secondSteps) {
                            // Each link must be a neighbour of the next cell: the first ring next
                            // to the second, and the second next to the third.
                            if (_hexAStar.GetNeighborList(secondStep.GetComponent<MapUnit>()).Contains(firstStep) &&
                                _hexAStar.GetNeighborList(thirdStep.GetComponent<MapUnit>()).Contains(secondStep)) {
                                movingWay.Add(firstStep);
                                movingWay.Add(secondStep);
                                movingWay.Add(thirdStep);
                                hasFind = true;
                                break;
                            }
                        }
                        if (hasFind) { break; }
                    }
                    break;
                }
            }
        }
        // The fourth ring is searched only for Miss_Stealthy; if no ring matches, the list is
        // returned empty.
        if(!hasFind && movedChess.GetComponent<ChessUnit>().chessUnitKind == ChessUnitKind.Miss_Stealthy) {
            foreach(Transform fourthStep in _hexAStar._fourthSteps) {
                if(fourthStep == transform) {
                    foreach(Transform firstStep in _hexAStar._firstSteps) {
                        foreach(Transform secondStep in _hexAStar._secondSteps) {
                            foreach(Transform thirdStep in _hexAStar._thirdSteps) {
                                if(_hexAStar.GetNeighborList(secondStep.GetComponent<MapUnit>()).Contains(firstStep) &&
                                _hexAStar.GetNeighborList(thirdStep.GetComponent<MapUnit>()).Contains(secondStep) && 
                                _hexAStar.GetNeighborList(fourthStep.GetComponent<MapUnit>()).Contains(thirdStep)) {
                                    movingWay.Add(firstStep);
                                    movingWay.Add(secondStep);
                                    movingWay.Add(thirdStep);
                                    movingWay.Add(fourthStep);
                                    hasFind = true;
                                    break;
                                }
                            }
                            if (hasFind) { break; }
                        }
                        if (hasFind) { break; }
                    }
                    break;
                }
            }
        }
        // During a Goodley call, paths of 1, 2 or 3 cells reduce _totalSteps by that amount, for
        // example from 3 to 1 for a two-cell path; any other length leaves it unchanged.
        if (GameDefaultManager.Instance.GoodlayCallRole == true) {
            if (movingWay.Count == 1) {
                GameDefaultManager.Instance._totalSteps--;
            }
            if (movingWay.Count == 2) {
                GameDefaultManager.Instance._totalSteps -= 2;
            }
            if (movingWay.Count == 3) {
                GameDefaultManager.Instance._totalSteps -= 3;
            }
        }
        return movingWay;
    }

    /// <summary>
    /// Maps each cell in the path to its _mapNumber, keeping the path order.
    /// </summary>
    int[] TransformToMapNumber(List<Transform> movingWay) {
        int[] arrNum = new int[movingWay.Count];
        for (int i = 0; i < movingWay.Count; i++) {
            arrNum[i] = movingWay[i].GetComponent<MapUnit>()._mapNumber;
        }
        return arrNum;
    }

    /// <summary>
    /// Inverse lookup among sibling cells: the first cell with a matching number is used, and
    /// numbers with no matching cell are skipped.
    /// </summary>
    List<Transform> MapNumberToTransform(int[] arrNum) {
        List<Transform> list = new List<Transform>();
        foreach(int mapNumber in arrNum) {
            foreach(Transform child in this.transform.parent) {
                if(child.GetComponent<MapUnit>()._mapNumber == mapNumber) {
                    list.Add(child);
                    break;
                }
            }
        }
        return list;
    }

    //与服务端同步后执行该函数
    public void SyncMove(JsonData data) {
        //将同步移动的棋子赋值给movedchess
        foreach(Transform child in GameDefaultManager._chessTrans) {
            // The piece is found by comparing its kind as an int with the server's move_chess
            // value.
            if((int)child.GetComponent<ChessUnit>().chessUnitKind == (int)data["move_chess"]) {
                movedChess = child.gameObject;
                break;
            }
        }
        // The start cell is found from the piece's current coordinates, before any of them change.
        FindStartTransform();//开始位置
        //将移动路径赋值给movingway
        if ((string)data["chess_kind"] == "person") {
            // Only "person" moves need a path; "thing" moves go straight to the target.
            _movingWay = FindMovingWay();
        }
        ChessUnit mvdChess = movedChess.GetComponent<ChessUnit>();
        // The flag and the cancel button are set before the animation, so ChessEndChoose sees the
        // Goodley call when it runs.
        if ((int)data["IsGoodlayCall"] == 1) {
            GameDefaultManager.Instance.GoodlayCallRole = true;
            GameDefaultManager.Instance._mapScript.CancelBtnUnable();
        }
        if ((string)data["chess_kind"] == "thing") {
            ObjectMove(mvdChess.chessUnitKind);
        } else {
            RoleMove();
        }
        // The tweens are still running at this point, so AfterMove does its clean-up before
        // ChessEndChoose.
        AfterMove();
    }

    /// <summary>
    /// 将角色棋子移动信息发送给服务端
    /// </summary>
    void SendMovingStatusMessage(int IsGoodlayCall) {
        // Nothing is sent while Roomid equals "defaultValue".
        string roomid = GlobalListener.Roomid;
        if (roomid != "defaultValue") {//房间号存在的情况下
                                                    //构造json passage  目标位置目标地点的mapNumber

            JsonData jd = new JsonData();

            jd["msg_type"] = (int)GlobalListener.MsgType.gameCtrl; //游戏消息
            jd["action"] = "move_chess";

            jd["target_position"] = transform.GetComponent<MapUnit>()._mapNumber;//目标位置
            jd["move_chess"] = (int)movedChess.GetComponent<ChessUnit>().chessUnitKind;//移动的棋子
            jd["room_id"] = roomid;//房间号
            jd["userid"] = GlobalListener.Instance.UserModel.userid;//用户id

            jd["chess_kind"] = "person"; //人or物

            if (IsGoodlayCall == 1) {
                jd["IsGoodlayCall"] = 1;
                // movenum is added only for Goodley-call moves, so the server knows how many of
                // the steps were used.
                jd["movenum"] = SendCurrentRoleMoveNum();
            } else { 
                jd["IsGoodlayCall"] = 0;
            }

            string sendString = JsonMapper.ToJson(jd);
            Debug.Log("SendMovingStatusMessage" + sendString);
            GameDefaultManager.room.sendMessage(sendString);
        }
    }

    //将物品棋子移动信息发送给服务端
    void SendMovingStatusMessage() {
        string roomid = GlobalListener.Roomid;
        if (roomid != "defaultValue") {//房间号存在的情况下
                                                    //构造json passage  目标位置目标地点的mapNumber
            JsonData jd = new JsonData();

            jd["msg_type"] = (int)GlobalListener.MsgType.gameCtrl; //游戏消息
            jd["action"] = "move_chess";

            jd["target_position"] = transform.GetComponent<MapUnit>()._mapNumber;//目标位置
            jd["move_chess"] = (int)movedChess.GetComponent<ChessUnit>().chessUnitKind;//移动的棋子
            jd["chess_kind"] = "thing"; //人or物
            jd["IsGoodlayCall"] = 0;

            jd["room_id"] = roomid;//房间号
            jd["userid"] = GlobalListener.Instance.UserModel.userid;//用户id

            string sendString = JsonMapper.ToJson(jd);
            Debug.Log(sendString);

            GameDefaultManager.room.sendMessage(sendString);

            // Only the item path sets this flag after sending; the role overload leaves it
            // unchanged.
            GameDefaultManager.Instance._mapScript._moveChessMessageIsRequesting = true;
        }
    }
    /// <summary>
    /// Click entry that first decides whether the move is an identity check; it does nothing if no
    /// piece is selected.
    /// </summary>
    public void WhetherDetectiveCheckIdentity() {
        if (movedChess == null) { Debug.Log("WhetherDetectiveCheckIdentity movedchess == null"); return; }
        ChessUnitKind movedChessKind = movedChess.GetComponent<ChessUnit>().chessUnitKind;
        if (movedChessKind == ChessUnitKind.Inspector_Lestrade
            || movedChessKind == ChessUnitKind.Jeremy_Bert
            || movedChessKind == ChessUnitKind.John_H_Watson
            || movedChessKind == ChessUnitKind.John_Smith
            || movedChessKind == ChessUnitKind.Miss_Stealthy
            || movedChessKind == ChessUnitKind.Sergeant_Goodley
            || movedChessKind == ChessUnitKind.Sherlock_Holmes
            || movedChessKind == ChessUnitKind.Sir_William_Gull) {
            // A detective player moving any role onto a cell that already holds a role is asked to
            // confirm, and both handlers are subscribed to the dialog's static events.
            if (GameDefaultManager.Instance._roleKind == RoleKind.Detective && _standOnRole != null) {
                string standOnChessName = GameMainLogic.ReturnChineseName(_standOnRole.GetComponent<ChessUnit>().chessUnitKind);
                PanelMainUIController.Instance.ShowUIConfirmWindow("你确定要检查" + standOnChessName + "的身份吗？", null);
                UIConfirmWindowController._confirmBtnOnClick += new UIConfirmWindowController.ConfirmBtnOnClick(ConfirmBtnClick);
                UIConfirmWindowController._cancelBtnOnClick += new UIConfirmWindowController.CancelBtnOnClick(CancelBtnClick);
            } else {
                MapUnitOnClick();
            }
        } else {
            MapUnitOnClick();
        }
    }
    /// <summary>
    /// Declining clears the start cell and removes both dialog handlers.
    /// </summary>
    void CancelBtnClick() {
        startTransform = null;
        UIConfirmWindowController._confirmBtnOnClick -= new UIConfirmWindowController.ConfirmBtnOnClick(ConfirmBtnClick);
        UIConfirmWindowController._cancelBtnOnClick -= new UIConfirmWindowController.CancelBtnOnClick(CancelBtnClick);
    }
    /// <summary>
    /// Confirming records the occupant as defaultRole and calls MapUnitOnClick by name after 0.5 s;
    /// only the confirm handler is removed here.
    /// </summary>
    void ConfirmBtnClick() {
        defaultRole = _standOnRole;
        Invoke("MapUnitOnClick", 0.5f);
        UIConfirmWindowController._confirmBtnOnClick -= new UIConfirmWindowController.ConfirmBtnOnClick(ConfirmBtnClick);
    }
    /// <summary>
    /// Sends the kind of the role being checked; the same early exit on "defaultValue" applies.
    /// </summary>
    void SendCatchJackMessage(ChessUnitKind defaultRole_chessUnitKind) {
        string roomid = GlobalListener.Roomid;
        if (roomid != "defaultValue") {
            JsonData jd = new JsonData();
            jd["msg_type"] = (int)GlobalListener.MsgType.gameCtrl;
            jd["room_id"] = roomid;
            jd["userid"] = GlobalListener.Instance.UserModel.userid;

            jd["action"] = "catch_jack";
            jd["target_chess"] = (int)defaultRole_chessUnitKind;//某角色捕获杰克

            string sendString = JsonMapper.ToJson(jd);
            Debug.Log(sendString);
            GameDefaultManager.room.sendMessage(sendString);
        }
    }
    /// <summary>
    /// Returns 1 if this cell is in the first ring and 2 if it is in the second ring; any other
    /// cell, including a fourth-ring one, gives 3.
    /// </summary>
    int SendCurrentRoleMoveNum() {
        _hexAStar = movedChess.GetComponent<ChessUnit>()._hexAStar;
        if (_hexAStar._firstSteps.Contains(transform) == true) {
            return 1;
        } else if (_hexAStar._secondSteps.Contains(transform) == true) {
            return 2;
        } else {
            return 3;
        }
    }
}
