/*
 * Keeps one persistent audio object, reachable through the static instance, that plays looped
 * background music and one-shot effects. Both play methods read PlayerPrefs strings, and only the
 * exact value "false" mutes; an unset key reads as defaultValue and plays.
 */
using UnityEngine;

/// <summary>
/// 背景音乐和音效的播放，遵循设置面板中的MusicStatus/SoundStatus开关
/// 由登录界面从Prefabs/SoundManager实例化，切换场景不销毁
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static string soundPath = "Sounds/";

    public static SoundManager instance;

    public AudioSource _backgroundMusicSource;//背景音乐，clip由预制体设置
    public AudioSource _exfSoundSource;//音效

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 播放背景音乐（音乐开关关闭时不播放）
    /// </summary>
    public void PlayBackgroundMusic()
    {
        if (PlayerPrefs.GetString("MusicStatus", "defaultValue") == "false")
        {
            return;
        }
        // Starts only when nothing is playing, so repeated calls do not restart the track.
        if (!_backgroundMusicSource.isPlaying)
        {
            _backgroundMusicSource.loop = true;
            _backgroundMusicSource.Play();
        }
    }

    public void StopBackgroundMusic()
    {
        _backgroundMusicSource.Stop();
    }

    /// <summary>
    /// 播放音效（音效开关关闭时不播放），音效文件为Resources/Sounds/下同名文件
    /// </summary>
    public void PlayExfSound(SoundType soundType)
    {
        if (PlayerPrefs.GetString("SoundStatus", "defaultValue") == "false")
        {
            return;
        }
        // For example, SoundType.btn_click loads Sounds/btn_click. When no clip is found, nothing
        // plays.
        AudioClip clip = ResourceManager.Load<AudioClip>(soundPath + soundType.ToString());
        if (clip != null)
        {
            _exfSoundSource.PlayOneShot(clip);
        }
    }
}
