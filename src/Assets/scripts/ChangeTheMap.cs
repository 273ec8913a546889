/*
 * Sets up the board in two passes over the map node's children. First, each cell gets its child
 * index as _mapNumber, plus a neighbour list built by comparing it with every other cell. Then
 * each piece is recorded on, and moved to, the first cell whose coordinates equal its own.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 初始化棋盘：地图格子编号、相邻格子列表、棋子所站的格子
/// </summary>
public class ChangeTheMap
{
    /// <summary>
    /// 在 Map.Start 找到 map、chess 节点后调用
    /// 1.格子编号 _mapNumber 即其在 map 下的序号（服务端消息以此编号，Map 用 GetChild(编号) 取格子）
    /// 2.neighborsList：立方坐标差的绝对值之和为 2 的格子（相距一格），井另与其余的井相邻；空白区域不算
    /// 3.棋子坐在 mapUnitXYZ 与其 chessUnitXYZ 相同的格子上：人物记入 _standOnRole，灯、井盖、警察公告板记入 _putOnObject
    /// </summary>
    public static void ChangeTheDefaultMap()
    {
        Transform mapTrans = GameDefaultManager._mapTrans;
        for (int i = 0; i < mapTrans.childCount; i++)
        {
            MapUnit mapUnit = mapTrans.GetChild(i).GetComponent<MapUnit>();
            mapUnit._mapNumber = i;
            // A new list is made on each call, so running this again rebuilds the neighbours
            // instead of appending duplicates.
            mapUnit.neighborsList = new List<Transform>();
            foreach (Transform other in mapTrans)
            {
                MapUnit otherUnit = other.GetComponent<MapUnit>();
                // Only the other cell's kind is tested here. Blank cells never appear as anyone's
                // neighbour, yet a blank cell still gets its own number and its own list.
                if (otherUnit == mapUnit || otherUnit.mapUnitKind == MapUnitKind.SpaceArea)
                {
                    continue;
                }
                // Adjacent cells differ by 1 on two axes. For example, (0,0,0) and (1,-1,0) give 1
                // + 1 + 0 = 2, while a cell two steps away, such as (1,1,-2), gives 4.
                if (Mathf.Abs(otherUnit.mapUnitXYZ.x - mapUnit.mapUnitXYZ.x) + Mathf.Abs(otherUnit.mapUnitXYZ.y - mapUnit.mapUnitXYZ.y) + Mathf.Abs(otherUnit.mapUnitXYZ.z - mapUnit.mapUnitXYZ.z) == 2)
                {
                    mapUnit.neighborsList.Add(other);
                }
                else if (mapUnit.mapUnitKind == MapUnitKind.Well && otherUnit.mapUnitKind == MapUnitKind.Well)//井与井相通
                {
                    mapUnit.neighborsList.Add(other);
                }
            }
        }

        foreach (Transform chess in GameDefaultManager._chessTrans)
        {
            ChessUnit chessUnit = chess.GetComponent<ChessUnit>();
            foreach (Transform item in mapTrans)
            {
                MapUnit mapUnit = item.GetComponent<MapUnit>();
                // A piece with no matching cell keeps its position and is given no
                // _standAtMapTransform.
                if (mapUnit.mapUnitXYZ != chessUnit.chessUnitXYZ)
                {
                    continue;
                }
                if (chessUnit.chessUnitKind <= ChessUnitKind.Jeremy_Bert)//0-7 是人物
                {
                    mapUnit._standOnRole = chess.gameObject;
                }
                else//灯、井盖、警察公告板
                {
                    mapUnit._putOnObject = chess.gameObject;
                }
                chessUnit._standAtMapTransform = item;
                chess.localPosition = item.localPosition;
                break;
            }
        }
    }
}
