// Stand-in for UnityEngine (Unity engine): blank asset placeholders (Texture2D, Sprite, AudioClip) and the AudioSource
// and CanvasGroup components. The art and sounds are missing; these keep what the code sets and reads.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps only its size and no pixel data, unlike Unity's Texture2D.
    /// </summary>
    public class Texture2D : Object
    {
        [SerializeField] int _width, _height;
        public Texture2D(int width, int height) { _width = width; _height = height; }
        Texture2D() { }
        public int width => _width;
        public int height => _height;
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D _texture;
        [SerializeField] Rect _rect;
        [SerializeField] Vector2 _pivot;
        public Texture2D texture => _texture;
        public Rect rect => _rect;
        public Vector2 pivot => _pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { _texture = texture, _rect = rect, _pivot = pivot, name = texture != null ? texture.name : "" };
    }

    public sealed class AudioClip : Object
    {
        [SerializeField] int _samples, _channels, _frequency;
        public float length => _frequency == 0 ? 0 : (float)_samples / _frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, _samples = lengthSamples, _channels = channels, _frequency = frequency };
    }

    /// <summary>Plays nothing; keeps its clip and state, and the one-shots it was asked to play (PlayedOneShots).</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip _clip;
        [SerializeField] bool _loop, _mute;
        [SerializeField] float _volume = 1f;
        bool _playing;
        float _startedAt;
        public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();

        public AudioClip clip { get => _clip; set => _clip = value; }
        public bool loop { get => _loop; set => _loop = value; }
        public bool mute { get => _mute; set => _mute = value; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }

        /// <summary>Playing until stopped, or until the clip's length has passed when not looping.</summary>
        public bool isPlaying => _playing && _clip != null && isActiveAndEnabled && (_loop || Time.time - _startedAt < _clip.length);

        /// <summary>
        /// Only records the start time for isPlaying; no sound is produced, unlike Unity.
        /// </summary>
        public void Play() { _playing = true; _startedAt = Time.time; }
        public void Stop() => _playing = false;
        public void PlayOneShot(AudioClip clip) { if (isActiveAndEnabled && clip != null) PlayedOneShots.Add(clip); }
        /// <summary>
        /// volumeScale is ignored here, whereas Unity scales the one-shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => PlayOneShot(clip);
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float _alpha = 1f;
        [SerializeField] bool _interactable = true, _blocksRaycasts = true, _ignoreParentGroups;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get => _interactable; set => _interactable = value; }
        public bool blocksRaycasts { get => _blocksRaycasts; set => _blocksRaycasts = value; }
        public bool ignoreParentGroups { get => _ignoreParentGroups; set => _ignoreParentGroups = value; }
    }
}
