// Stand-ins for Unity's rendering, audio and animation components: placeholders that keep their state and draw
// nothing (Camera, renderers, Material, LineRenderer, ParticleSystem, TextMesh, textures, audio, Canvas, Animator),
// and TextAsset and JsonUtility.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int cullingMask = -1;
        public Color backgroundColor;

        internal override void OnAttach() => Host.Cameras.Add(this);

        public static Camera main => Host.Cameras.FirstOrDefault(c => c && c.enabled && c.gameObject.activeInHierarchy && c.tag == "MainCamera");

        /// <summary>Pinhole projection with fieldOfView (vertical) over the Screen size.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float z = Math.Abs(v.z) < 1e-5f ? 1e-5f : v.z;
            return new Vector3(Screen.width / 2f + v.x * f / z, Screen.height / 2f + v.y * f / z, v.z);
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();
        public Vector2 mainTextureScale = new Vector2(1, 1);

        public Material(string name) { this.name = name; }

        public void SetColor(string property, Color value) => m_properties[property] = value;
        public void SetTexture(string property, Texture value) => m_properties[property] = value;
        public void SetTextureOffset(string property, Vector2 offset) => m_properties[property + "_Offset"] = offset;
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] m_materials = new Material[1];

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }

        /// <summary>
        /// Reads and sets the shared material itself. In Unity, reading material makes a copy for
        /// this renderer alone, so changes to it don't reach other renderers.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public enum LineTextureMode { Stretch, Tile }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[2];
        public AnimationCurve widthCurve = new AnimationCurve();
        public float widthMultiplier = 1f;
        public LineTextureMode textureMode;

        public int positionCount
        {
            get => m_positions.Length;
            set => Array.Resize(ref m_positions, value);
        }

        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
        public Vector3 GetPosition(int index) => m_positions[index];
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Does nothing here, whereas Unity emits that many particles at once.
        /// </summary>
        public void Emit(int count) { }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        /// <summary>
        /// Only logs the clip's name, and only while AudioListener.volume is above zero.
        /// volumeScale is ignored, whereas Unity plays the clip scaled by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (AudioListener.volume > 0f) Debug.Log("Sound: " + clip?.name);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class Canvas : Behaviour
    {
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public class CanvasRenderer : Component
    {
        float m_alpha = 1f;
        public void SetAlpha(float alpha) => m_alpha = alpha;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    // ------------------------------------------------------------------------------------------ animation

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public AnimationClip this[string name]
        {
            get => m_overrides.TryGetValue(name, out var c) ? c : null;
            set => m_overrides[name] = value;
        }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
        public float speed;
    }

    public class Animator : Behaviour
    {
        [Serializable]
        public class TiedClip
        {
            public string name;
            public AnimationClip clip;
        }

        [NonSerialized] Dictionary<string, (AnimatorControllerParameterType type, object value)> m_parameters =
            new Dictionary<string, (AnimatorControllerParameterType, object)>();
        public List<TiedClip> tiedClips = new List<TiedClip>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        [NonSerialized] int m_stateHash;
        [NonSerialized] AnimationClip m_playing;
        [NonSerialized] float m_clipTime;

        internal override void OnAttach() => Host.Animators.Add(this);

        /// <summary>Host-only: the clip played when this trigger is set or this state is played.</summary>
        public void Tie(string triggerOrState, AnimationClip clip) => tiedClips.Add(new TiedClip { name = triggerOrState, clip = clip });

        /// <summary>
        /// A simple 17/31 hash whose values differ from Unity's, so its results should only be
        /// compared with other results of this method.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = 17;
                foreach (char c in name) h = h * 31 + c;
                return h;
            }
        }

        public AnimatorControllerParameter[] parameters =>
            m_parameters.Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value.type }).ToArray();

        T Get<T>(string name) => m_parameters.TryGetValue(name, out var p) ? (T)p.value : default;

        /// <summary>
        /// The trigger stays set until Rebind, whereas Unity resets a trigger once a transition
        /// uses it.
        /// </summary>
        public void SetTrigger(string name) { m_parameters[name] = (AnimatorControllerParameterType.Trigger, true); StartClip(name); }
        public void SetBool(string name, bool value) => m_parameters[name] = (AnimatorControllerParameterType.Bool, value);
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float value) => m_parameters[name] = (AnimatorControllerParameterType.Float, value);
        public float GetFloat(string name) => Get<float>(name);
        public void SetInteger(string name, int value) => m_parameters[name] = (AnimatorControllerParameterType.Int, value);
        public int GetInteger(string name) => Get<int>(name);

        public void Play(string stateName) { m_stateHash = StringToHash(stateName); StartClip(stateName); }
        /// <summary>
        /// Changes only the state hash: no tied clip starts, and layer and normalizedTime are
        /// ignored. Unity plays that state from the given normalized time.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) => m_stateHash = stateNameHash;

        public void Rebind()
        {
            m_parameters.Clear();
            m_stateHash = 0;
            m_playing = null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            shortNameHash = m_stateHash,
            speed = speed,
            normalizedTime = m_playing != null && m_playing.length > 0 ? m_clipTime / m_playing.length : 0f
        };

        void StartClip(string name)
        {
            var tied = tiedClips.FirstOrDefault(t => t.name == name);
            if (tied == null) return;
            m_playing = tied.clip;
            m_clipTime = 0;
        }

        // sends the playing clip's AnimationEvents at their times
        internal void Tick(float deltaTime)
        {
            if (m_playing == null || !isActiveAndEnabled) return;
            float before = m_clipTime;
            m_clipTime += deltaTime * speed;
            var clip = m_playing;
            foreach (var e in clip.events)
                if (e.time > before && e.time <= m_clipTime || before == 0 && e.time == 0) gameObject.SendMessage(e.functionName);
            if (m_clipTime >= clip.length && m_playing == clip) m_playing = null;
        }
    }

    // ------------------------------------------------------------------------------------------ JSON

    /// <summary>Unity's JsonUtility through System.Text.Json: public and [SerializeField] fields.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } }
        };

        static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions(Options) { WriteIndented = true };

        /// <summary>
        /// Takes the public and [SerializeField] fields of any class, marked [Serializable] or not,
        /// and leaves lists and dictionaries to System.Text.Json, which writes dictionaries.
        /// Unity's JsonUtility skips fields of classes that aren't marked [Serializable] and skips
        /// dictionaries.
        /// </summary>
        static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = f.GetValue;
                    p.Set = f.SetValue;
                    info.Properties.Add(p);
                }
            }
        }

        public static string ToJson(object obj, bool prettyPrint = false) => JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            var source = JsonSerializer.Deserialize(json, objectToOverwrite.GetType(), Options);
            using var doc = JsonDocument.Parse(json);
            foreach (var prop in doc.RootElement.EnumerateObject())
            {
                var f = objectToOverwrite.GetType().GetField(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                f?.SetValue(objectToOverwrite, f.GetValue(source));
            }
        }
    }
}
