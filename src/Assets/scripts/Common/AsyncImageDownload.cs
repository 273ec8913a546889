/*
 * Shows a placeholder sprite on an Image, then replaces it with an image downloaded in a coroutine
 * that runs on this persistent object. Callers reach it through the static Instance set in Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// 异步下载头像图片，下载完成前显示默认图片
/// 由登录界面从Prefabs/AsyncImageDownload实例化，切换场景不销毁
/// </summary>
public class AsyncImageDownload : MonoBehaviour
{
    public static AsyncImageDownload Instance;

    public Sprite placeholder;//默认头像

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 先显示默认图片，再下载url的图片显示到image上
    /// </summary>
    public void SetAsyncImage(string url, Image image)
    {
        SetPlaceholderImage(image);
        if (!string.IsNullOrEmpty(url))
        {
            StartCoroutine(DownloadImage(url, image));
        }
    }

    public void SetPlaceholderImage(Image image)
    {
        image.sprite = placeholder;
    }

    IEnumerator DownloadImage(string url, Image image)
    {
        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
        {
            yield return www.SendWebRequest();
            // On a network or HTTP error the placeholder stays in place.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log("DownloadImage fail " + url + " : " + www.error);
                yield break;
            }
            Texture2D texture = DownloadHandlerTexture.GetContent(www);
            // The Image may be destroyed while the download runs; Unity's null check then skips
            // the assignment.
            if (image != null)
            {
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
