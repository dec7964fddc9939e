/*
 * Replaces the placeholder materials on bundled critter and prop models with tinted copies of
 * materials borrowed from vanilla prefabs. Init must run first, once vanilla prefabs can be looked
 * up: it picks a creature and a wood template material and builds a shared noise texture.
 * ApplyCoat and ApplyFixed then walk every renderer under a root, map each material to a slot
 * name, and swap in a material from Make. Make reuses a live cached copy per key, so all critters
 * sharing a slot and coat share one material.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace CozyCritters
{
    /// <summary>
    /// The bundled models carry placeholder materials named after their slot.
    /// Each is swapped for a copy of a vanilla material, tinted by slot:
    ///
    ///   CC_Fur       coated: take the chosen coat's fur colour
    ///   CC_Belly     coated: take the coat's belly colour
    ///   CC_Patch     coated: take the coat's patch colour
    ///   CC_Wood      wood prop: take the vanilla wood material as it is
    ///   CC_WoodDark  wood prop: take the vanilla wood material, darkened
    ///   other CC_    a fixed colour from the table below
    /// </summary>
    public static class Looks
    {
        /// <summary>
        /// Template for the coat slots and, in ApplyFixed, for fixed colours on non-pieces; null if
        /// neither search in Init matched, in which case Make falls back to the Standard shader.
        /// </summary>
        static Material s_creatureBase;
        /// <summary>
        /// Template for both wood slots and for fixed colours on pieces, with the same null
        /// fallback.
        /// </summary>
        static Material s_woodBase;

        static Texture2D s_noise;         // a little brightness variation so the fur is not flat
        /// <summary>
        /// Made materials by key; the key alone decides reuse, so a later call with another
        /// template or colour for the same key gets the first material back.
        /// </summary>
        static readonly Dictionary<string, Material> s_cache = new Dictionary<string, Material>();

        public static void Init()
        {
            // The first search wants a creature shader and skips tusk and eye materials; if
            // nothing matches, the looser second search takes any non-snow, non-tusk material on
            // the boar.
            s_creatureBase = Pick(new[] { "Boar", "Wolf", "Lox" },
                sh => sh.Contains("Creature"), m => !m.Contains("tusk") && !m.Contains("eye"))
                ?? Pick(new[] { "Boar" }, sh => !sh.Contains("Snow"), m => !m.Contains("tusk"));
            // Same two-stage search for wood: a piece shader with a wood-named material first,
            // then any non-snow material on a wall or chair.
            s_woodBase = Pick(new[] { "wood_wall", "wood_floor", "piece_chair", "piece_table", "wood_pole" },
                sh => sh.Contains("Piece") && !sh.Contains("Snow"), m => m.Contains("wood") && !m.Contains("snow"))
                ?? Pick(new[] { "wood_wall", "piece_chair" }, sh => !sh.Contains("Snow"), m => !m.Contains("snow"));
            Plugin.Log.LogInfo($"Materials: creature={Describe(s_creatureBase)} wood={Describe(s_woodBase)}");

            // Noise texture, grayscale, without mipmaps.
            var t = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Point;
            t.wrapMode = TextureWrapMode.Repeat;
            t.name = "cc_fur_noise";
            s_noise = t;
            // Fixed seed, so the pattern is the same every run; each of the 32×32 = 1024 pixels
            // gets a grey between 0.86 and just under 1.0, a brightness spread of about 14
            // percent.
            var rng = new System.Random(1234);
            var px = new Color[1024];
            for (int i = 0; i < px.Length; i++)
            {
                float v = 0.86f + (float)rng.NextDouble() * 0.14f;
                px[i] = new Color(v, v, v, 1f);
            }
            s_noise.SetPixels(px);
            s_noise.Apply();
        }

        /// <summary>
        /// Scans the named prefabs in order, inactive children included, and returns the first
        /// material whose shader name passes shaderOk and whose lower-cased name passes nameOk;
        /// prefabs missing from the cache are skipped, and null means no match anywhere.
        /// </summary>
        static Material Pick(string[] prefabs, Func<string, bool> shaderOk, Func<string, bool> nameOk)
        {
            foreach (var name in prefabs)
            {
                var go = PrefabManager.Cache.GetPrefab<GameObject>(name);
                if (!go) continue;
                foreach (var r in go.GetComponentsInChildren<Renderer>(true))
                    foreach (var m in r.sharedMaterials)
                        if (m && m.shader && shaderOk(m.shader.name) && nameOk(m.name.ToLowerInvariant()))
                            return m;
            }
            return null;
        }

        /// <summary>
        /// Log text listing name, shader and every shader property name, to show which properties
        /// Make can set.
        /// </summary>
        static string Describe(Material m)
        {
            if (!m) return "none";
            var sh = m.shader;
            var props = new List<string>();
            for (int i = 0; i < sh.GetPropertyCount(); i++) props.Add(sh.GetPropertyName(i));
            return $"{m.name} [{sh.name}] {{{string.Join(",", props)}}}";
        }

        static readonly Dictionary<string, Color> Fixed = new Dictionary<string, Color>
        {
            { "CC_Pink",    new Color(0.95f, 0.62f, 0.66f) },
            { "CC_Eye",     new Color(0.04f, 0.035f, 0.045f) },
            { "CC_White",   Color.white },
            { "CC_Straw",   new Color(0.86f, 0.74f, 0.42f) },
            { "CC_Paper",   new Color(0.72f, 0.13f, 0.12f) },
            { "CC_Ribbon",  new Color(0.95f, 0.75f, 0.25f) },
            { "CC_Iron",    new Color(0.25f, 0.25f, 0.27f) },
            { "CC_Heart",   new Color(0.95f, 0.25f, 0.40f) },
            { "CC_Cloud",   new Color(0.55f, 0.58f, 0.65f) },
            { "CC_Drop",    new Color(0.35f, 0.60f, 0.95f) },
            { "CC_Z",       new Color(0.75f, 0.85f, 1.00f) },
            { "CC_Star",    new Color(1.00f, 0.85f, 0.30f) },
            { "CC_Food",    new Color(0.75f, 0.20f, 0.25f) },
            { "CC_Food2",   new Color(0.25f, 0.30f, 0.70f) },
            { "CC_Seed",    new Color(0.85f, 0.72f, 0.45f) },
        };

        // Remembers which slot a made material stands for, so a critter can be dressed again.
        static readonly Dictionary<Material, string> SlotNames = new Dictionary<Material, string>();

        /// <summary>
        /// A cached material that Unity has since destroyed fails the second test and is rebuilt.
        /// Without keepTexture the copy drops the template's look: the main texture becomes the
        /// noise, the other maps are cleared and emission turned off, so _Color alone sets the
        /// tint; with keepTexture the textures stay and only _Color is set.
        /// </summary>
        static Material Make(string key, Material template, Color c, bool keepTexture)
        {
            if (s_cache.TryGetValue(key, out var existing) && existing) return existing;
            Material m;
            if (template)
            {
                m = new Material(template);
                m.name = key;
                if (!keepTexture)
                {
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", s_noise);
                    foreach (var p in new[] { "_BumpMap", "_EmissionMap", "_MetallicGlossMap", "_SpecGlossMap" })
                        if (m.HasProperty(p)) m.SetTexture(p, null);
                    if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", Color.black);
                }
                if (m.HasProperty("_Color")) m.SetColor("_Color", c);
            }
            else
            {
                // No template: a plain Standard-shader material carrying only the colour.
                m = new Material(Shader.Find("Standard"));
                m.name = key; m.color = c;
            }
            s_cache[key] = m;
            return m;
        }

        /// <summary>Dress a critter for this species and coat.</summary>
        public static void ApplyCoat(GameObject root, Species s, int coatIdx)
        {
            if (!root) return;
            var coat = Coats.Get(s, coatIdx);
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                // sharedMaterials hands back a copy of the array, so the edits only take effect
                // once it is assigned back below.
                var mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (!mats[i]) continue;
                    // A made material is named by its key, not its slot, so SlotNames recovers the
                    // slot; without it a second ApplyCoat with another coat would not recognise
                    // the fur_ materials and would keep the old colours. For coat index 2, CC_Fur
                    // becomes key fur_<species>_2.
                    string slot = SlotNames.TryGetValue(mats[i], out var bare) ? bare : Clean(mats[i].name);
                    Color c; string key;
                    switch (slot)
                    {
                        case "CC_Fur":   c = coat.Fur;   key = $"fur_{s}_{coatIdx}"; break;
                        case "CC_Belly": c = coat.Belly; key = $"belly_{s}_{coatIdx}"; break;
                        case "CC_Patch": c = coat.Patch; key = $"patch_{s}_{coatIdx}"; break;
                        default:
                            // Slots in neither the coat nor the Fixed table, such as the wood
                            // slots, are left untouched; fixed colours share one fixed_ key across
                            // every species and coat.
                            if (!Fixed.TryGetValue(slot, out c)) continue;
                            key = "fixed_" + slot; break;
                    }
                    mats[i] = Make(key, s_creatureBase, c, false);
                    SlotNames[mats[i]] = slot;
                }
                r.sharedMaterials = mats;
            }
        }

        static string Clean(string matName)
        {
            // Unity appends " (Instance)" to prefab copies.
            var i = matName.IndexOf(' ');
            // A name with no space, or one starting with a space, is returned whole; "CC_Fur
            // (Instance)" gives "CC_Fur".
            return i > 0 ? matName.Substring(0, i) : matName;
        }

        /// <summary>
        /// For models without a coat; piece picks the wood template and a p_ rather than c_ key, so
        /// the same slot gets separate materials on pieces and critters. It matches only raw slot
        /// names and records nothing in SlotNames.
        /// </summary>
        public static void ApplyFixed(GameObject root, bool piece)
        {
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                var mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (!mats[i]) continue;
                    string matName = Clean(mats[i].name);
                    if (matName == "CC_Wood")
                        mats[i] = Make("wood", s_woodBase, Color.white, true);
                    else if (matName == "CC_WoodDark")
                        mats[i] = Make("wooddark", s_woodBase, new Color(0.55f, 0.45f, 0.40f), true);
                    else if (Fixed.TryGetValue(matName, out var c))
                        mats[i] = Make((piece ? "p_" : "c_") + matName, piece ? s_woodBase : s_creatureBase, c, false);
                }
                r.sharedMaterials = mats;
            }
        }
    }
}
