using System;

/// <summary>
/// 恢复游戏时已选择的回合卡片
/// </summary>
[Serializable]
public class Choosed_card
{
    public int card;//ChessUnitKind
    public int isjack;
}

/// <summary>
/// 恢复游戏时棋子所在的地图位置
/// </summary>
[Serializable]
public class CardLocation
{
    public int map_num;
    public int chess_num;//ChessUnitKind
}
