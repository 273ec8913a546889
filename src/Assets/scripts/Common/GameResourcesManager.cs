/*
 * Loads prefabs and sprites by joining a fixed folder prefix with an asset name and passing the
 * path to ResourceManager.Load, which uses Unity's Resources.Load and returns null when no asset
 * matches. Names are relative to a Resources folder and carry no file extension. The prefix fields
 * are public and static, so changing one changes the path for every later load of that kind.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏UI预制体资源、棋子预制体资源、棋子图片资源加载管理
/// </summary>
public class GameResourcesManager
{

    /// <summary>
    /// For example, GetUIPrefab("LoginScreenPanel") loads "Prefabs/UIPrefab/LoginScreenPanel".
    /// </summary>
    public static string uiPath = "Prefabs/UIPrefab/";
    public static string prefabPath = "Prefabs/";

    public static string innocentCardPrefabPath = "Prefabs/InnocentCardPrefabs/";
    public static string roundCardPrefabPath = "Prefabs/RoundCardPrefabs/";
    public static string roleCardListPrefabPath = "Prefabs/RoleCardListPrefabs/";
    public static string endGamePrefabPath = "Prefabs/EndGamePrefabs/";
    public static string imagePath = "Pics/";
    public static string roleImagePath = "Pics/role/";



    public static GameObject GetUIPrefab(string pName)
    {
        return ResourceManager.Load<GameObject>(uiPath + pName);
    }
    
    public static GameObject GetInnocentCardPrefab(string pName)
    {
        return ResourceManager.Load<GameObject>(innocentCardPrefabPath + pName);

    }
    public static GameObject GetRoundCardPrefab(string pName)
    {
        return ResourceManager.Load<GameObject>(roundCardPrefabPath + pName);
        
    }
    public static GameObject GetRoleCardListPrefab(string pName)
    {
        return ResourceManager.Load<GameObject>(roleCardListPrefabPath+ pName);
         
    }
    public static GameObject GetEndGamePrefab(string pName)
    {
        return ResourceManager.Load<GameObject>(endGamePrefabPath + pName);
    }

    /// <summary>
    /// Loads from the Prefabs root, so pName may include a subfolder.
    /// </summary>
    public static GameObject GetPrefab(string pName)
    {
        return ResourceManager.Load<GameObject>(prefabPath + pName);
    }


    public static Sprite GetImage(string name)
    {
        return ResourceManager.Load<Sprite>(imagePath + name);
    }

    /// <summary>
    /// Role sprites live in a subfolder of imagePath, so GetImage("role/x") and GetRoleImage("x")
    /// resolve to the same path.
    /// </summary>
    public static Sprite GetRoleImage(string name)
    {
        return ResourceManager.Load<Sprite>(roleImagePath + name);
    }
    

}
