using System;
using LitJson;

/// <summary>
/// 大厅房间列表的一页
/// </summary>
[Serializable]
public class HallData
{
    public int page;
    public JsonData data;//房间数组
}
