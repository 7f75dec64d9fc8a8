// Stand-in for UnityEngine (Unity engine): Sprite, Material, Renderer, SpriteRenderer, AudioClip, AudioSource; UnityEngine.U2D.SpriteAtlas
using System.Collections.Generic;

namespace UnityEngine
{
    // a blank sprite: a name and, when art would give one, a rect
    public class Sprite : Object
    {
        public Rect rect;

        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        public Material[] materials {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;
        public Vector2 size = Vector2.one;
    }

    public class AudioClip : Object
    {
        public float length;

        public AudioClip() { }
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool mute;
        public bool playOnAwake = true;

        bool playing;
        float startedAt;

        // playing from Play until Stop; a clip that does not loop ends after its length
        public bool isPlaying {
            get {
                if (!playing || clip == null) return false;
                if (!loop && Time.time - startedAt >= clip.length) playing = false;
                return playing;
            }
        }

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
        }

        public void Stop() { playing = false; }
        public void Pause() { playing = false; }

        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShots.Add(clip); }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public SpriteAtlas() { }
        public SpriteAtlas(string name) { this.name = name; }

        // no art here: every name gives a new blank sprite of that name
        public Sprite GetSprite(string name) { return new Sprite(name); }
    }
}
