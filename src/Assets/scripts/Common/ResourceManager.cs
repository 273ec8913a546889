/*
 * A thin wrapper over Resources.Load; Load is static, so callers never need the lazily created
 * Instance to use it.
 */
using UnityEngine;
/// <summary>
/// 游戏资源加载管理类
/// </summary>
public class ResourceManager
{

    private static ResourceManager instance;

    public ResourceManager()
    {

    }
    public static ResourceManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ResourceManager();
            }
            return instance;
        }
    }

    public static  T Load<T>(string assetPath) where T : Object
    {
        return Resources.Load<T>(assetPath);
    }
}
