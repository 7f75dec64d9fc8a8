// Stand-in for UnityEngine (Unity engine): Sprite, Material, Renderer, SpriteRenderer, AudioClip, AudioSource; UnityEngine.U2D.SpriteAtlas
namespace UnityEngine
{
    // a blank sprite: a name and, when art would give one, a rect
    public class Sprite : Object
    {
        public Rect rect;

        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        public Material[] materials {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Vector2 size = Vector2.one;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        // no sound here: nothing reads whether a clip plays
        public void Play() { }
        public void Stop() { }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        // no art here: every name gives a new blank sprite of that name
        public Sprite GetSprite(string name) { return new Sprite(name); }
    }
}
