// Stand-in for Unity's built-in components and assets that the mod touches: renderers (a
// SpriteRenderer's bounds come from its sprite's size and the object's scale), Sprite, Texture2D
// (LoadImage reads a PNG's width and height), Material and Shader, Camera.main, AudioClip and
// AudioSource, Rigidbody2D (velocity moves the body each frame), Collider2D, Input (no keys are
// ever down here) and UnityEngine.UI's Image with its RectTransform.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear }
    public enum ForceMode2D { Force, Impulse }
    public enum KeyCode { Space = 32, W = 119, UpArrow = 273, JoystickButton0 = 330 }

    public class Texture2D : Object
    {
        private Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }

        public void SetPixels(Color[] colors) { pixels = colors; }
        public void Apply() { }

        /// <summary>Takes the size from the PNG's IHDR chunk; anything that is not a PNG is refused.</summary>
        internal bool Load(byte[] data)
        {
            // Only the size is read here and JPG data is refused; Unity's LoadImage decodes PNG or
            // JPG data into the texture's pixels.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.Load(data); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = "Sprite" };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a shader in this stub; Unity's Shader.Find gives null for a name it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; private set; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public Material material;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var s = transform.lossyScale;
                var size = new Vector3(sprite.rect.width / sprite.pixelsPerUnit * Mathf.Abs(s.x), sprite.rect.height / sprite.pixelsPerUnit * Mathf.Abs(s.y), 0f);
                // The box here is centred on the object's position whatever the sprite's pivot,
                // and ignores rotation; Unity's bounds follow the pivot and the rotated sprite.
                return new Bounds(transform.position, size);
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time, startWidth, endWidth;
        public Gradient colorGradient;
    }

    /// <summary>
    /// Camera.main here takes the first enabled camera; Unity also requires the MainCamera tag.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>The first live, enabled camera of the scene.</summary>
        public static Camera main { get { return Engine.Live<Camera>().FirstOrDefault(c => c.enabled); } }
    }

    public class AudioClip : Object
    {
        private float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private float startedAt = float.NegativeInfinity;
        public AudioClip clip;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float volume = 1f;

        public void Play() { startedAt = Time.time; }
        public bool isPlaying { get { return clip != null && Time.time < startedAt + clip.length; } }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool simulated = true;
        public float mass = 1f;
        public float drag;

        /// <summary>
        /// Bodies here only move by their velocity and drag, with no gravity or collisions, unlike
        /// Unity's 2D physics.
        /// </summary>
        internal void Simulate(float dt)
        {
            if (!simulated) return;
            transform.position += (Vector3)(velocity * dt);
            velocity *= Mathf.Max(0f, 1f - drag * dt);
        }
    }

    public class Collider2D : Behaviour { }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public bool preserveAspect;

        internal override void OnAttached()
        {
            if (!(gameObject.transform is RectTransform)) gameObject.Attach(new RectTransform());
        }
    }
}
