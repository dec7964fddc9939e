// Stand-in for the Unity engine's renderers, materials, shaders, textures, sprites, audio and
// asset bundles. Nothing is drawn: these hold data. The audio stand-in prints each sound that a
// listener within the source's range would hear. AssetBundle reads the plain text file that
// stands in for a bundle (see the bundle file itself for its lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] m_materials = new Material[0];
        /// <summary>A copy of the array: edits take effect once it is assigned back.</summary>
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = (Material[])value.Clone(); }
    }

    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        readonly string[] m_properties = { "_Color", "_MainTex", "_BumpMap", "_EmissionColor", "_EmissionMap", "_MetallicGlossMap" };

        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        public int GetPropertyCount() => m_properties.Length;
        public string GetPropertyName(int i) => m_properties[i];
        internal bool Has(string p) => Array.IndexOf(m_properties, p) >= 0;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        public Shader shader { get; }

        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }
        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            foreach (var kv in source.m_values) m_values[kv.Key] = kv.Value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string n) => shader && shader.Has(n);
        public void SetColor(string n, Color c) => m_values[n] = c;
        public Color GetColor(string n) => m_values.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
        public void SetTexture(string n, Texture2D t) => m_values[n] = t;
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point }
    public enum TextureWrapMode { Repeat }

    public class Texture2D : Object
    {
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;

        /// <summary>Nothing is drawn, so no pixels are kept.</summary>
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true) { }

        public void SetPixels(Color[] colors) { }
        public void Apply() { }
    }

    /// <summary>Blank: only a name.</summary>
    public class Sprite : Object { }

    public enum AudioRolloffMode { Linear }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioListener : Behaviour
    {
        internal static readonly List<AudioListener> s_all = new List<AudioListener>();
        public AudioListener() { s_all.Add(this); }
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f, maxDistance = 500f;
        public float dopplerLevel = 1f;
        public float pitch = 1f;
        public AudioMixerGroup outputAudioMixerGroup;

        /// <summary>Prints the clip and its volume, unless the sound is 3D and the listener is out of range.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (!clip) return;
            var listener = AudioListener.s_all.FirstOrDefault(l => l && l.gameObject.activeInHierarchy);
            if (spatialBlend > 0f && listener && Vector3.Distance(listener.transform.position, transform.position) > maxDistance) return;
            string group = outputAudioMixerGroup ? $" [{outputAudioMixerGroup.name}]" : "";
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Sound] {0} volume {1:0.00}{2}", clip.name, volumeScale, group));
        }
    }

    /// <summary>A bundle read from the plain text file that stands in for one. Models are kept under an
    /// inactive holder, so they never wake; their copies do.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();

        /// <summary>Any readable file is read as a bundle; null when the file is missing or its read
        /// fails with an I/O error.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string[] lines;
            try { lines = File.ReadAllLines(path); } catch (IOException) { return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var holder = new GameObject("AssetBundle " + bundle.name);
            holder.SetActive(false);
            var materials = new Dictionary<string, Material>();
            GameObject model = null;
            var inv = CultureInfo.InvariantCulture;
            foreach (var raw in lines)
            {
                var w = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0 || w[0].StartsWith("#")) continue;
                switch (w[0])
                {
                    case "clip":
                        bundle.m_assets[w[1]] = new AudioClip { name = w[1], length = float.Parse(w[2], inv) };
                        break;
                    case "model":
                        model = new GameObject(w[1]);
                        model.transform.SetParent(holder.transform, false);
                        bundle.m_assets[w[1]] = model;
                        break;
                    case "part":
                        int cut = w[1].LastIndexOf('/');
                        var parent = cut < 0 ? model.transform : model.transform.Find(w[1].Substring(0, cut));
                        var part = new GameObject(w[1].Substring(cut + 1));
                        part.transform.SetParent(parent, false);
                        var p = w[2].Split(',').Select(s => float.Parse(s, inv)).ToArray();
                        part.transform.localPosition = new Vector3(p[0], p[1], p[2]);
                        if (w.Length > 3)
                        {
                            part.AddComponent<MeshFilter>();
                            part.AddComponent<MeshRenderer>().sharedMaterials = w[3].Split(',').Select(m =>
                                materials.TryGetValue(m, out var mat) ? mat : materials[m] = new Material(Shader.Find("Standard")) { name = m }).ToArray();
                        }
                        break;
                }
            }
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object => m_assets.Values.OfType<T>().ToArray();
        public T LoadAsset<T>(string name) where T : Object => m_assets.TryGetValue(name, out var a) ? a as T : null;
        public string[] GetAllAssetNames() => m_assets.Keys.ToArray();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
