/*
 * Works out which map cells a selected piece may move to, highlights them, and reports them to the
 * game room. A HexAStar is built around one piece, and its constructor picks a route form from the
 * local role and the chosen jack piece kind. map_trans must be assigned before SearchRoute runs.
 * For item pieces, SearchRoute scans every cell for a free holder of the matching kind. For
 * character pieces it expands GetNeighborList out three cells (four for Miss_Stealthy), highlights
 * the cells it reaches and sorts them into step-distance lists. HighlightImage and the static
 * ClearHighlightImage set and undo the clickable state, overlays and _canMoveOn flags, and the
 * Send methods serialize the result as JSON for the room.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class HexAStar
{
    /// <summary>
    /// The piece being moved. SearchRoute, GetNeighborList, HighlightImage and both Send methods
    /// read it, so it must be set; the RouteForm constructor leaves it null.
    /// </summary>
    public GameObject chess;
    /// <summary>
    /// GetNeighborList uses this to decide whether escape-route cells can be entered (only in
    /// jackForm). SearchRoute uses it to decide whether occupied cells are offered (detectiveForm
    /// offers them).
    /// </summary>
    public RouteForm routeForm;
    /// <summary>
    /// Parent whose direct children are the map cells. Every scan in this class iterates its
    /// children, and no constructor assigns it.
    /// </summary>
    public Transform map_trans;
    /// <summary>
    /// Working set of SearchRoute: every distinct cell the expansion reaches. It is later trimmed
    /// step by step, and what is left becomes _thirdSteps or _fourthSteps.
    /// </summary>
    public List<Transform> team;
    public MapUnit current_mapUnit;
    Transform current_mapTrans;
    /// <summary>
    /// Cells one step from the start. _secondSteps holds cells adjacent to a first step, and the
    /// rest go to _thirdSteps, or for Miss_Stealthy to _thirdSteps and _fourthSteps. These lists
    /// are filled only for character pieces.
    /// </summary>
    public List<Transform> _firstSteps;
    public List<Transform> _secondSteps;
    public List<Transform> _thirdSteps;
    public List<Transform> _fourthSteps;

    public HexAStar() { }

    /// <summary>
    /// routeForm changes only once a jack piece kind has been chosen. A Detective role gets
    /// detectiveForm; a Jack role gets jackForm if this piece is the chosen kind, otherwise
    /// defaultForm. Every other case leaves routeForm at the enum's default value.
    /// </summary>
    public HexAStar(GameObject chess)
    {
        if(GameDefaultManager.Instance._jackChessUnitKind != ChessUnitKind.defaultKind){
            //警探方向
            if(GameDefaultManager.Instance._roleKind == RoleKind.Detective){
                routeForm = RouteForm.detectiveForm;
            }
            else if(GameDefaultManager.Instance._roleKind == RoleKind.Jack){
                //杰克形态
                if(GameDefaultManager.Instance._jackChessUnitKind == chess.GetComponent<ChessUnit>().chessUnitKind){
                    routeForm = RouteForm.jackForm;
                }
                //无变身
                else{
                    routeForm = RouteForm.defaultForm;
                }
            }
        }

        this.chess = chess;
    }
    /// <summary>
    /// Leaves chess and map_trans unset, so both must be assigned before SearchRoute or
    /// GetNeighborList is called.
    /// </summary>
    public HexAStar(RouteForm routeForm){
        this.routeForm = routeForm;
    }

    /// <summary>
    /// 路线搜索
    /// </summary>
    public void SearchRoute()
    {
          // Each call replaces team and the step lists, creates new overlay objects and sets
          // _canMoveOn flags. None of these are cleared here, so ClearHighlightImage(route) must
          // run between searches.
          Debug.Log("this.routeForm : " + this.routeForm);
        
        team = new List<Transform>();
        //找到当前棋子所站位置
        ChessUnit sourceCu = chess.GetComponent<ChessUnit>();
        // Finds the start cell by comparing coordinates. If no cell matches, current_mapUnit keeps
        // its previous value; if several match, the last one wins.
        foreach (Transform mapUnitTrans in map_trans)
        {
            MapUnit mapUnit = mapUnitTrans.gameObject.GetComponent<MapUnit>();
            if(mapUnit.mapUnitXYZ == sourceCu.chessUnitXYZ){
                current_mapUnit = mapUnit;
                current_mapTrans = mapUnitTrans;
            }
        }

        switch (sourceCu.chessUnitKind)
        {
            // Cap pieces may go to any well that holds no object. A role standing on such a well
            // is flagged _canMoveOn so it can be clicked as the target.
            case ChessUnitKind.cap0:
            case ChessUnitKind.cap1:
                List<Transform> capTransList = new List<Transform>();
                foreach (Transform mapUnitTrans in map_trans)
                {
                    MapUnit mapUnit = mapUnitTrans.gameObject.GetComponent<MapUnit>();
                    if (mapUnit.mapUnitKind == MapUnitKind.Well)//如果目的地是井 且没有物品
                    {
                        if (mapUnit._putOnObject == null)
                        {
                            capTransList.Add(mapUnitTrans);
                            HighlightImage(mapUnitTrans, mapUnit);

                            //如果被角色占了
                            if(mapUnit._standOnRole != null){
                                mapUnit._standOnRole.GetComponent<ChessUnit>()._canMoveOn = true;
                            }
                        } 
                    }
                }
                SendSearch_thing_resultMessage(capTransList);
                break;
            // Light pieces may go to any light holder that has nothing on it.
            case ChessUnitKind.light1:
            case ChessUnitKind.light2:
            case ChessUnitKind.light3:
            case ChessUnitKind.light4:
            case ChessUnitKind.light5:
            case ChessUnitKind.light6:
                List<Transform> lightTransList = new List<Transform>();
                foreach (Transform mapUnitTrans in map_trans)
                {
                    MapUnit mapUnit = mapUnitTrans.GetComponent<MapUnit>();
                    if (mapUnit.mapUnitKind == MapUnitKind.LightHolder)//如果目的地是灯架 且没有物品
                    {
                        if (mapUnit._putOnObject == null)
                        {
                            lightTransList.Add(mapUnitTrans);
                            HighlightImage(mapUnitTrans, mapUnit);

                            //如果被角色占了
                            if(mapUnit._putOnObject != null){
                                mapUnit._putOnObject.GetComponent<ChessUnit>()._canMoveOn = true;
                            }
                        }
                    }
                }
                SendSearch_thing_resultMessage(lightTransList);
                break;
            // Police boards work the other way round: a holder qualifies only when it carries an
            // object that is inactive. A holder with no object at all is skipped and only logged.
            case ChessUnitKind.PoliceBoardA:
            case ChessUnitKind.PoliceBoardB:
                Debug.Log("PoliceBoard search route");
                List<Transform> PoliceBoardTransList = new List<Transform>();
                foreach (Transform mapUnitTrans in map_trans)
                {
                    MapUnit mapUnit = mapUnitTrans.GetComponent<MapUnit>();
                    if (mapUnit.mapUnitKind == MapUnitKind.PoliceBoardHolder)//如果目的地是警察公告板架 且没有物品
                    {
                        if(mapUnit._putOnObject != null){
                            Debug.Log(mapUnit._putOnObject.name + " : " + mapUnit._putOnObject.GetComponent<ChessUnit>().chessUnitKind);
                            if (!mapUnit._putOnObject.activeSelf)
                            {
                                PoliceBoardTransList.Add(mapUnitTrans);
                                HighlightImage(mapUnitTrans, mapUnit);
                            }
                        }else{
                            Debug.Log("child_mapUnit._putOnObject  :" + mapUnit._putOnObject);
                        }
                    }
                }
                SendSearch_thing_resultMessage(PoliceBoardTransList);
                break;
            // Character pieces use a breadth expansion through GetNeighborList, which already
            // applies the terrain, well and escape-route rules, so team only holds cells those
            // rules allow.
            case ChessUnitKind.Sherlock_Holmes:
            case ChessUnitKind.John_H_Watson:
            case ChessUnitKind.Sergeant_Goodley:
            case ChessUnitKind.John_Smith:
            case ChessUnitKind.Inspector_Lestrade:
            case ChessUnitKind.Miss_Stealthy:
            case ChessUnitKind.Sir_William_Gull:
            case ChessUnitKind.Jeremy_Bert:
                _firstSteps = new List<Transform>();
                _secondSteps = new List<Transform>();
                _thirdSteps = new List<Transform>();
                List<Transform> neighborFirstList = GetNeighborList(current_mapUnit);

                foreach (Transform first_mapUnitTrans in neighborFirstList)
                {
                    MapUnit first_mapUnit = first_mapUnitTrans.gameObject.GetComponent<MapUnit>();

                    // Dropping the cell just stepped from keeps the expansion off the path's own
                    // cells. The start cell is not dropped here and can enter team through a
                    // second step, which is why it is removed afterwards.
                    List<Transform> neighborSecondList = GetNeighborList(first_mapUnit);

                    //路线有遍历过的点需要剔除
                    neighborSecondList.Remove(first_mapUnitTrans);

                    //判断是否已在路线内
                    if(!team.Contains(first_mapUnitTrans)){
                        team.Add(first_mapUnitTrans);
                    }

                    //第二层
                    foreach (Transform second_mapUnitTrans in neighborSecondList)
                    {
                        MapUnit second_mapUnit = second_mapUnitTrans.gameObject.GetComponent<MapUnit>();
                        List<Transform> neighborThirdList = GetNeighborList(second_mapUnit);

                        //路线有遍历过的点需要剔除
                        neighborThirdList.Remove(first_mapUnitTrans);
                        neighborThirdList.Remove(second_mapUnitTrans);

                        //判断是否已在路线内
                        if(!team.Contains(second_mapUnitTrans)){
                            team.Add(second_mapUnitTrans);
                        }
                        //第三层
                        foreach (Transform third_mapUnitTrans in neighborThirdList)
                        {
                            //我自创的第三步的移动方式
                            MapUnit third_mapUnit = third_mapUnitTrans.gameObject.GetComponent<MapUnit>();
     
                            //判断是否已在路线内
                            if(!team.Contains(third_mapUnitTrans)){
                                team.Add(third_mapUnitTrans);
                            }

                            //米斯可以多走一步
                            if(sourceCu.chessUnitKind == ChessUnitKind.Miss_Stealthy){
                                List<Transform> thirdStep_neighborList = GetNeighborList(third_mapUnit);
                                thirdStep_neighborList.Remove(first_mapUnitTrans);
                                thirdStep_neighborList.Remove(second_mapUnitTrans);
                                thirdStep_neighborList.Remove(third_mapUnitTrans);
                                foreach (Transform fourth_mapUnitTrans in thirdStep_neighborList)
                                {
                                    //判断是否已在路线内
                                    if(!team.Contains(fourth_mapUnitTrans)){
                                        team.Add(fourth_mapUnitTrans);
                                    }
                                }
                            }
                        }
                    }
                }


                //剔除的第一步
                if(team.Contains(current_mapTrans)){
                    team.Remove(current_mapTrans);
                }

                // level counts the cells that pass the filter below and is only logged.
                int level = 0;
                List<Transform> searchRouteList = new List<Transform>();
                for (int i = 0; i < team.Count; i++)
                {
                    // Outside detectiveForm, a cell is offered only when no role stands on it; in
                    // detectiveForm every reached cell is offered, occupied or not. Miss_Stealthy
                    // also keeps only road, well and escape-route cells, because GetNeighborList
                    // lets her pass through any kind.
                    MapUnitKind mapUnitKind = team[i].GetComponent<MapUnit>().mapUnitKind;
                    //非警探方下，路线为空且不是内层形态的杰克才出来
                    //警探方下,除了trans不为空的，都出来
                    //前提：1.路线为空
                    //     2.警探方形态，包括内层形态
                    if (
                    (team[i].GetComponent<MapUnit>()._standOnRole == null && routeForm != RouteForm.detectiveForm)
                    ||(routeForm == RouteForm.detectiveForm)
                    )
                    {
                        MapUnit mapUnit = team[i].GetComponent<MapUnit>();

                        if(sourceCu.chessUnitKind == ChessUnitKind.Miss_Stealthy)
                        {
                            if(mapUnitKind == MapUnitKind.Well|| mapUnitKind == MapUnitKind.defaultValue || mapUnitKind == MapUnitKind.EscapeRoute){
                                searchRouteList.Add(team[i]);
                                // When the local player is a Detective, escape-route cells still
                                // go into the list sent to the room but get no overlay.
                                if (mapUnitKind == MapUnitKind.EscapeRoute && GameDefaultManager.Instance._roleKind == RoleKind.Detective)
                                {
                                    
                                }
                                else
                                {
                                    HighlightImage(team[i], mapUnit);
                                }
                                
                                // Flags the role standing on the cell, or failing that the object
                                // on it, as a click target for this move.
                                if (mapUnit._standOnRole != null)
                                {
                                    mapUnit._standOnRole.GetComponent<ChessUnit>()._canMoveOn = true;
                                } else if (mapUnit._putOnObject != null) {
                                    mapUnit._putOnObject.GetComponent<ChessUnit>()._canMoveOn = true;
                                }
                                level++;
                            }
                        }else{
                            searchRouteList.Add(team[i]);
                            // Same handling as the Miss_Stealthy branch, without the cell-kind
                            // restriction.
                            if (mapUnitKind == MapUnitKind.EscapeRoute && GameDefaultManager.Instance._roleKind == RoleKind.Detective)
                            {
                                
                            }
                            else
                            {
                                HighlightImage(team[i], mapUnit);
                            }
                            
                            if (mapUnit._standOnRole != null)
                            {
                                mapUnit._standOnRole.GetComponent<ChessUnit>()._canMoveOn = true;
                            } else if (mapUnit._putOnObject != null) {
                                mapUnit._putOnObject.GetComponent<ChessUnit>()._canMoveOn = true;
                            }
                            level++;
                        }
                    }
                }
                // The room receives the filtered list. The step classification below works on the
                // unfiltered team, so occupied cells still land in the step lists.
                SendSearch_route_resultMessage(searchRouteList);

                Debug.Log(level);
                
                //剔除一步
                foreach (Transform route_mapUnitTrans in team)
                {
                    foreach (Transform neighborTrans in GetNeighborList(current_mapTrans.GetComponent<MapUnit>()))
                    {
                        if (neighborTrans == route_mapUnitTrans)
                        {
                            _firstSteps.Add(route_mapUnitTrans);
                        }
                    }
                }
                // Takes every first step out of team, so the next pass only classifies farther
                // cells.
                team.RemoveAll(_firstSteps.Contains);//intersect 有交集的元素

                //剔除二步
                foreach (Transform route_mapUnitTrans in team)
                {
                    foreach (Transform first_mapUnitTrans in _firstSteps)
                    {
                        foreach (Transform neighborTrans in GetNeighborList(first_mapUnitTrans.GetComponent<MapUnit>()))
                        {
                            if (neighborTrans == route_mapUnitTrans)
                            {
                                _secondSteps.Add(route_mapUnitTrans);
                            
                            }
                        }
                    }
                }
                team.RemoveAll(_secondSteps.Contains);//intersect 有交集的元素

                // After the first and second steps are removed, what remains is the third ring.
                // _thirdSteps then refers to the same list object as team rather than a copy.
                if(sourceCu.chessUnitKind != ChessUnitKind.Miss_Stealthy){
                _thirdSteps = team;
            }else{
                // For Miss_Stealthy, cells adjacent to a second step form the third ring and the
                // rest form the fourth. _fourthSteps is assigned only on this path, so for other
                // pieces it keeps whatever an earlier search left.
                foreach (Transform route_mapUnitTrans in team)
                {
                    foreach (Transform secondSteps_mapUnitTrans in _secondSteps)
                    {
                        foreach (Transform neighborTrans in GetNeighborList(secondSteps_mapUnitTrans.GetComponent<MapUnit>()))
                        {
                            if (neighborTrans == route_mapUnitTrans)
                            {
                                _thirdSteps.Add(route_mapUnitTrans);
                                
                            }
                        }
                    }
                }
                team.RemoveAll(_thirdSteps.Contains);//intersect 有交集的元素
                _fourthSteps = team;
            }
                break;
            default:
                break;

        }
    }

    /// <summary>
    /// 查找临接格子
    /// </summary>
    /// <returns>The neighbors.</returns>
    /// <param name="search_current_mapUnit">Search current map unit.</param>
    public List<Transform> GetNeighborList(MapUnit search_current_mapUnit)
    {
        // Filters search_current_mapUnit.neighborsList for the piece in chess. A well carrying a
        // cap0 or cap1 object cannot pass to a neighboring well, and a well holding such a cap
        // cannot be entered from a well. Escape routes open only in jackForm, after the first day,
        // while the jack is not exposed, and with no active police board nearby. Pieces other than
        // Miss_Stealthy then keep only road, well and escape-route cells; Miss_Stealthy keeps
        // every neighbor that survived the earlier checks.
        List<Transform> neighborList = new List<Transform>();
        ChessUnit chessUnit = chess.GetComponent<ChessUnit>();
        foreach (Transform neighborTrans in search_current_mapUnit.neighborsList)
        {
            MapUnit neighborMapUnit = neighborTrans.GetComponent<MapUnit>();
                if(search_current_mapUnit.mapUnitKind == MapUnitKind.Well){
                    // A Unity object tests true only when it is non-null and not destroyed.
                    if(search_current_mapUnit._putOnObject){
                        GameObject capObj = search_current_mapUnit._putOnObject;
                        if(capObj.name == "cap0" || capObj.name == "cap1" ){
                            //帽子不出现位置禁止到达井
                            if(neighborMapUnit.mapUnitKind == MapUnitKind.Well){
                                continue;
                            }
                        }
                    }
                    if(neighborMapUnit._putOnObject && neighborMapUnit.mapUnitKind == MapUnitKind.Well){
                        GameObject capObj = neighborMapUnit._putOnObject;
                        if(capObj.name == "cap0" || capObj.name == "cap1" ){
                            continue;
                        }
                    }
                }
                //逃跑路线没有开启
                if(neighborMapUnit.mapUnitKind == MapUnitKind.EscapeRoute)
                {
                    //非杰克形态
                    if(routeForm != RouteForm.jackForm){
                        continue;
                        //第一天不能走逃跑路线
                    }else if(GameDefaultManager.Instance.CurrentDay <= 1){
                        continue;
                        //曝光了逃跑路线
                    }else if(GameMainLogic.JackExposeFlag()){
                        continue;
                        //检查是否有警探公告版在10格内
                    }else{
                        //检查逃跑路线周围是否有警探公告版
                        bool policeBoardNearby = false;
                        // A board counts as near when the absolute x, y and z differences add up
                        // to less than 10. For example, a board at (0,0,0) and a cell at (3,-2,-1)
                        // give 6, so the cell is skipped. Inactive boards never block.
                        foreach (Transform chessTrans in GameDefaultManager._chessTrans)
                        {
                            ChessUnit playerChessUnit = chessTrans.GetComponent<ChessUnit>();
                            //警察公告
                            if(playerChessUnit.chessUnitKind == ChessUnitKind.PoliceBoardA || playerChessUnit.chessUnitKind == ChessUnitKind.PoliceBoardB)
                            {   
                                if(Mathf.Abs(playerChessUnit.chessUnitXYZ.x - neighborMapUnit.mapUnitXYZ.x) + Mathf.Abs(playerChessUnit.chessUnitXYZ.y - neighborMapUnit.mapUnitXYZ.y) + Mathf.Abs(playerChessUnit.chessUnitXYZ.z - neighborMapUnit.mapUnitXYZ.z) < 10f && chessTrans.gameObject.activeSelf){
                                    policeBoardNearby = true;
                                }
                            }
                         }
                        if(policeBoardNearby){
                            continue;
                        }
                    }
                }

            //米斯没有移动限制，四周道路全部开启
            if(chessUnit.chessUnitKind != ChessUnitKind.Miss_Stealthy)
            {
                // Architecture and holder cells are excluded for every piece but Miss_Stealthy.
                if (neighborMapUnit.mapUnitKind == MapUnitKind.defaultValue 
                    || neighborMapUnit.mapUnitKind == MapUnitKind.Well 
                    || neighborMapUnit.mapUnitKind == MapUnitKind.EscapeRoute)
                {
                    neighborList.Add(neighborTrans);
                    //邻居列表添加
                }

            }else{
                
                    neighborList.Add(neighborTrans);
            }
        }
        return neighborList;
    }
       /// <summary>
    /// 查找此格子周围的不临接一个格子的格子
    /// </summary>
    /// <returns>The neighbors.</returns>
    /// <param name="search_current_mapUnit">Search current map unit.</param>
    List<Transform> GetEveryNeighborList(MapUnit search_current_mapUnit)
    {
        // When the start is road, architecture, light holder or well, collects every cell other
        // than SpaceArea whose coordinates differ from the start by exactly 2 in total. A well
        // start also adds every other well, so a well at total 2 from it is added twice.
        List<Transform> everyNeighborList = new List<Transform>();
        int start_hexdirection_x = (int)search_current_mapUnit.mapUnitXYZ.x;
        int start_hexdirection_y = (int)search_current_mapUnit.mapUnitXYZ.y;
        int start_hexdirection_z = (int)search_current_mapUnit.mapUnitXYZ.z;
        foreach (Transform mapUnitTrans in map_trans)
        {
            if (mapUnitTrans.GetComponent<MapUnit>().mapUnitKind != MapUnitKind.SpaceArea)
            {
                MapUnit mapUnit = mapUnitTrans.gameObject.GetComponent<MapUnit>();
                int grid2_hexdirection_x = (int)mapUnit.mapUnitXYZ.x;
                int grid2_hexdirection_y = (int)mapUnit.mapUnitXYZ.y;
                int grid2_hexdirection_z = (int)mapUnit.mapUnitXYZ.z;
                //如果是路面类型，距离为2，就是坐标格局的变化总数为2的都是
                if (search_current_mapUnit.mapUnitKind == MapUnitKind.defaultValue || search_current_mapUnit.mapUnitKind == MapUnitKind.Architecture || search_current_mapUnit.mapUnitKind == MapUnitKind.LightHolder || search_current_mapUnit.mapUnitKind == MapUnitKind.Well)
                {
                    if (
                        Mathf.Abs(grid2_hexdirection_x - start_hexdirection_x)
                    + Mathf.Abs(grid2_hexdirection_y - start_hexdirection_y)
                    + Mathf.Abs(grid2_hexdirection_z - start_hexdirection_z) == 2)
                    {
                        everyNeighborList.Add(mapUnitTrans);
                    }
                }
                //如果出发格子是井，目的地是其余的井
                if (search_current_mapUnit.mapUnitKind == MapUnitKind.Well && mapUnit.mapUnitKind == MapUnitKind.Well && mapUnit != search_current_mapUnit)
                {
                    everyNeighborList.Add(mapUnitTrans);
                }
            }
        }
        return everyNeighborList;
    }

    /// <summary>
    /// 高亮显示格子
    /// </summary>
    /// <param name="child">Child.</param>
    /// <param name="mapUnit">Map unit.</param>
    public void HighlightImage(Transform child,MapUnit mapUnit)
    {
        // Makes the cell clickable, records which piece the click should move, and adds an overlay
        // from the HighLightImage prefab. The overlay is created with the cell's localPosition as
        // its world position, then reparented with worldPositionStays false, so it ends at that
        // same local position under _routeTrans.
        mapUnit.GetComponent<Button>().interactable = true;
        mapUnit.GetComponent<Image>().raycastTarget = true;
        mapUnit.movedChess = chess;
        GameObject highlightPrefab = GameResourcesManager.GetUIPrefab("HighLightImage");
        GameObject highlight = MonoBehaviour.Instantiate(highlightPrefab, child.localPosition, Quaternion.identity);
        highlight.transform.SetParent(GameDefaultManager._routeTrans, false);
    } 

    /// <summary>
    /// 取消高亮显示格子
    /// </summary>
    /// <param name="child">Child.</param>
    /// <param name="mapUnit">Map unit.</param>
    public void ClearHighlightImage(Transform child, MapUnit mapUnit)
    {
        // Undoes a single cell: disables the click and fades a child named highlight_img to zero
        // alpha. Overlays made by HighlightImage live under _routeTrans and are not touched here.
        mapUnit.GetComponent<Button>().interactable = false;
        mapUnit.GetComponent<Image>().raycastTarget = false;

        Transform highlight_img_trans = child.Find("highlight_img");
        if(highlight_img_trans != null){
            Image highlight_img = highlight_img_trans.GetComponent<Image>();
            highlight_img.color = new Color(255, 182, 182, 0);
        }
    }
    /// <summary>
    /// 换回所有区域的状态 可被点击的格子标识解除
    /// </summary>
    public static void ClearHighlightImage(Transform route)
    {
        // Resets every map cell's button and raycast, destroys every child of route (the overlays,
        // when route is _routeTrans), and clears _canMoveOn on every piece. Destroying inside the
        // foreach works because Unity defers Destroy to the end of the frame.
        foreach (Transform mapUnitTrans in GameDefaultManager._mapTrans)
        {
            if(mapUnitTrans.GetComponent<Button>().interactable == true)
            {
                mapUnitTrans.GetComponent<Button>().interactable = false;
                mapUnitTrans.GetComponent<Image>().raycastTarget = false;
            }
        }


        
        foreach (Transform child in route)
        {
            MonoBehaviour.Destroy(child.gameObject);
        }

        //删除标识
        foreach (Transform chessTrans in GameDefaultManager._chessTrans)
        {
            ChessUnit chessUnit = chessTrans.GetComponent<ChessUnit>();
            if(chessUnit._canMoveOn)
            {
                chessUnit._canMoveOn = false;
            }
        }
        
    }

    /// <summary>
    /// 取得全部棋子标识
    /// </summary>
    string GetOtherChessLocation()
    {
        // Builds a JSON array with one {chess_num, map_num} entry per piece in _chessTrans, the
        // moving piece included. Every piece must have _standAtMapTransform set.
        LitJson.JsonData locations_jd = new LitJson.JsonData();
        foreach (Transform chessTrans in GameDefaultManager._chessTrans)
        {
            ChessUnit chessUnit = chessTrans.GetComponent<ChessUnit>();

            int map_num = chessUnit._standAtMapTransform.GetComponent<MapUnit>()._mapNumber;
            LitJson.JsonData location = new LitJson.JsonData();
            location["chess_num"] = (int)chessUnit.chessUnitKind;
            location["map_num"] = map_num;
            locations_jd.Add(location);
        }
        Debug.Log("locations = " + locations_jd.ToJson());
        return locations_jd.ToJson();
    }
    //通讯协议工具
    string ReturnSearch_route_result_numList(List<Transform> list)
    {
        // Joins map numbers with commas and no trailing comma: [3, 7, 12] builds "3," then "3,7,"
        // then "3,7,12". An empty list returns null.
        string numList = null;
        for (int i = 0; i < list.Count; i++)
        {
            int map_num = list[i].GetComponent<MapUnit>()._mapNumber;
            if (i == list.Count - 1)
            {
                numList += map_num;
            }
            else
            {
                numList = numList + map_num + ",";
            }
        }
        return numList;
    }

    /// <summary>
    /// 发送路线信息
    /// </summary>
    void SendSearch_route_resultMessage(List<Transform> list)
    {
        // Sent only when the room id is not the "defaultValue" sentinel. The payload is marked as
        // a person move and carries every piece's location.
        string roomid = GlobalListener.Roomid;
        if (roomid != "defaultValue")
        {
            string jsonstr = LitJson.JsonMapper.ToJson(new LitJson.JsonData()
            {
                ["action"] = "search_route_result",
                ["msg_type"] = (int)GlobalListener.MsgType.gameCtrl,
                ["search_route_result"] = ReturnSearch_route_result_numList(list),
                ["room_id"] = roomid,
                ["chess_kind"] = "person",
                ["userid"] = GlobalListener.Instance.UserModel.userid,//传入当前用户ID 特征码
                ["move_chess"] = (int)chess.GetComponent<ChessUnit>().chessUnitKind,
                ["locations"] = GetOtherChessLocation()//全部棋子当前位置
            });
            Debug.Log("SendSearch_route_resultMessage : " + jsonstr);
            GameDefaultManager.room.sendMessage(jsonstr);
        }
    }
    /// <summary>
    /// 发送访问到的物件的位置信息
    /// </summary>
    void SendSearch_thing_resultMessage(List<Transform> list)
    {
        // Uses the same action name as the route message, but chess_kind is "thing" and locations
        // is null.
        string roomid = GlobalListener.Roomid;
        if (roomid != "defaultValue")
        {
            string jsonstr = LitJson.JsonMapper.ToJson(new LitJson.JsonData()
            {
                ["action"] = "search_route_result",
                ["msg_type"] = (int)GlobalListener.MsgType.gameCtrl,
                ["search_route_result"] = ReturnSearch_route_result_numList(list),
                ["room_id"] = roomid,
                ["chess_kind"] = "thing",
                ["userid"] = GlobalListener.Instance.UserModel.userid,//传入当前用户ID 特征码
                ["move_chess"] = (int)chess.GetComponent<ChessUnit>().chessUnitKind,
                ["locations"] = null
            });
            Debug.Log(jsonstr);
            GameDefaultManager.room.sendMessage(jsonstr);
        }
    }
    
}
