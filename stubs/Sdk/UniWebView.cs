// Stand-in for the UniWebView web view component: keeps the url and prints what it would show.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public string urlOnStart;

    void Start()
    {
        if (!string.IsNullOrEmpty(urlOnStart)) Debug.Log("[UniWebView] would load and show " + urlOnStart);
    }

    public void Hide() { Debug.Log("[UniWebView] hide " + urlOnStart); }

    public void CleanCache() { }

    /// <summary>
    /// Empty here, unlike UniWebView, which clears the web view's cookies.
    /// </summary>
    public static void ClearCookies() { }
}
