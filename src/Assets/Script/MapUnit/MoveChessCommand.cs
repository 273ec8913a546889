/*
 * Wraps one piece move as an undoable command for CommandManager. Execute only asks the
 * destination MapUnit to run WhetherDetectiveCheckIdentity, and the piece itself is not moved
 * here. Undo builds a gameCtrl "cancel_move" message from the piece kind and the start and end map
 * numbers, and sends it over the room connection.
 */
using LitJson;
using UnityEngine;

/// <summary>
/// 移动棋子命令
/// 执行：同点击高亮的地图格子一样移动棋子
/// 撤回：把这次移动的起点和终点发给服务端（cancel_move），由 Map.SyncCancelMove 同步撤回
/// </summary>
public class MoveChessCommand : ICommand
{
    private GameObject _movedChess;
    private Transform _startTransform;
    private Transform _endTransform;

    public MoveChessCommand(GameObject movedChess, Transform startTransform, Transform endTransform)
    {
        _movedChess = movedChess;
        _startTransform = startTransform;
        _endTransform = endTransform;
    }

    public void Execute()
    {
        _endTransform.GetComponent<MapUnit>().WhetherDetectiveCheckIdentity();
    }

    public void Undo()
    {
        string roomid = GlobalListener.Roomid;
        // While Roomid still equals "defaultValue", Undo does nothing at all: it neither sends a
        // message nor reverts anything locally.
        if (roomid != "defaultValue")
        {
            JsonData jd = new JsonData();
            jd["msg_type"] = (int)GlobalListener.MsgType.gameCtrl;
            jd["action"] = "cancel_move";
            jd["move_chess"] = (int)_movedChess.GetComponent<ChessUnit>().chessUnitKind;//撤回的棋子
            jd["start_num"] = _startTransform.GetComponent<MapUnit>()._mapNumber;//移动前的位置
            jd["end_num"] = _endTransform.GetComponent<MapUnit>()._mapNumber;//移动后的位置
            jd["room_id"] = roomid;
            jd["userid"] = GlobalListener.Instance.UserModel.userid;
            string sendString = JsonMapper.ToJson(jd);
            Debug.Log("SendCancelMoveMessage " + sendString);
            GameDefaultManager.room.sendMessage(sendString);
        }
    }
}
