using System;

/// <summary>
/// 房间信息（大厅列表、创建房间、快速加入）
/// </summary>
[Serializable]
public class RoomModel
{
    public int roomid;
    public string roomtitle;
    public int roomtime;//每回合时长
    public int issystem;//是否系统房间
}
