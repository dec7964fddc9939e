/*
 * Builds every custom prefab for the critters at startup. LoadBundle opens the asset bundle and
 * caches its audio clips by name. Build then creates an inactive template root, emote templates,
 * two critter prefabs, two held-critter items, a gift box item with its opened counterpart, and a
 * buildable cage, registering each with Jotunn's managers. Models appear only if LoadBundle
 * succeeded before Build; otherwise Model returns null and AddModel hands back empty children.
 * Shared static state covers the bundle, the sound and emote dictionaries, the borrowed SFX mixer
 * group and the template root, alongside helpers for positional sound and species-to-name lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Audio;

namespace CozyCritters;

public static class Prefabs
{
    public const string Hamster = "CC_Hamster";
    public const string GuineaPig = "CC_GuineaPig";
    public const string HamsterItem = "CC_HamsterItem";
    public const string GuineaPigItem = "CC_GuineaPigItem";
    public const string GiftBoxItem = "CC_GiftBox";
    public const string GiftBoxOpen = "CC_GiftBoxOpen";
    public const string CagePiece = "CC_Cage";

    /// <summary>
    /// Null until LoadBundle succeeds; Model checks it before every lookup.
    /// </summary>
    private static AssetBundle s_bundle;
    /// <summary>
    /// Borrowed by FindSfxGroup; when none is found it stays null and SetupAudio leaves the
    /// source's output group untouched.
    /// </summary>
    private static AudioMixerGroup s_sfx;
    /// <summary>
    /// Inactive, kept across scene loads; emote pivots live under it, and icon copies are first
    /// made under it so their components stay inactive while the coat is applied.
    /// </summary>
    private static GameObject s_templates;
    /// <summary>
    /// Keyed by clip asset name; a later clip with the same name overwrites an earlier one.
    /// </summary>
    private static readonly Dictionary<string, AudioClip> s_sounds = new();
    /// <summary>
    /// Filled by BuildEmotes; a kind whose part is missing from the model gets no entry, so
    /// EmoteTemplate returns null for it.
    /// </summary>
    private static readonly Dictionary<Emote.Kind, GameObject> s_emotes = new();
    /// <summary>
    /// Rotating a vector by this product applies the -35 degree yaw first, then the 18 degree tilt
    /// about X.
    /// </summary>
    private static readonly Quaternion IconRot = Quaternion.Euler(18, 0, 0) * Quaternion.Euler(0, -35, 0);

    // masks for critter terrain sticking and raycasts
    public static int GroundMask;
    /// <summary>
    /// Both masks are assigned in Build and read as 0 before it runs; they differ only by the
    /// terrain layer.
    /// </summary>
    public static int SolidMask;

    /// <summary>
    /// Any species other than GuineaPig maps to the hamster names, and SpeciesOfItem treats every
    /// unknown item name as Hamster, so only IsCritterItemPrefab tells critter items apart from
    /// others.
    /// </summary>
    public static string CritterPrefabName(Species s) => s == Species.GuineaPig ? GuineaPig : Hamster;
    public static string CritterItemName(Species s) => s == Species.GuineaPig ? GuineaPigItem : HamsterItem;
    public static bool IsCritterItemPrefab(string n) => n == HamsterItem || n == GuineaPigItem;
    public static Species SpeciesOfItem(string n) => n == GuineaPigItem ? Species.GuineaPig : Species.Hamster;

    // ---------------- asset bundle ----------------

    public static bool LoadBundle(string dir)
    {
        // The bundle is expected directly in dir under a fixed file name; a missing file or failed
        // load logs an error and returns false without filling the sound cache.
        var path = Path.Combine(dir, "cozycritters");
        if (!File.Exists(path)) { Plugin.Log.LogError("Asset bundle not found: " + path); return false; }
        s_bundle = AssetBundle.LoadFromFile(path);
        if (!s_bundle) { Plugin.Log.LogError("Could not load asset bundle " + path); return false; }
        // Every audio clip is loaded eagerly, so Sound and PlayAt are plain dictionary lookups
        // afterwards.
        foreach (var c in s_bundle.LoadAllAssets<AudioClip>())
            s_sounds[c.name] = c;
        Plugin.Log.LogInfo("Bundle loaded: " + s_sounds.Count + " sounds, assets: " +
                           string.Join(", ", s_bundle.GetAllAssetNames()));
        return true;
    }

    /// <summary>
    /// An unknown clip name gives null, which PlayAt treats as silence.
    /// </summary>
    public static AudioClip Sound(string n) => s_sounds.TryGetValue(n, out var c) ? c : null;
    public static GameObject EmoteTemplate(Emote.Kind k) => s_emotes.TryGetValue(k, out var g) ? g : null;

    /// <summary>
    /// Fully 3D source with linear falloff: full volume within 0.6 units, fading to nothing at 6
    /// units, with no Doppler pitch shift.
    /// </summary>
    public static void SetupAudio(AudioSource a)
    {
        a.playOnAwake = false;
        a.spatialBlend = 1f;
        a.rolloffMode = AudioRolloffMode.Linear;
        a.minDistance = 0.6f;
        a.maxDistance = 6f;
        a.dopplerLevel = 0f;
        if (s_sfx) a.outputAudioMixerGroup = s_sfx;
    }

    public static void PlayAt(string clip, Vector3 pos, float vol)
    {
        var c = Sound(clip);
        if (!c) return;
        // A separate object carries the sound so it keeps playing at pos independently of whoever
        // requested it.
        var go = new GameObject("cc_sfx") { transform = { position = pos } };
        var a = go.AddComponent<AudioSource>();
        SetupAudio(a);
        // Example: vol 0.5 with a Volume setting of 0.8 plays at 0.4.
        a.PlayOneShot(c, vol * Plugin.Volume.Value); // multiplier applied on top of the group
        // Lifetime is the clip length plus 0.2 s, so a 1.5 s clip's object is destroyed after 1.7
        // s.
        UnityEngine.Object.Destroy(go, c.length + 0.2f);
    }

    private static GameObject Model(string name) => s_bundle ? s_bundle.LoadAsset<GameObject>(name) : null;

    private static GameObject Empty(string name, bool persistent)
    {
        // Jotunn's empty prefab comes with a visible cube and a box collider; both are stripped so
        // callers add their own model and colliders.
        var go = PrefabManager.Instance.CreateEmptyPrefab(name, networked: true);
        UnityEngine.Object.DestroyImmediate(go.GetComponent<MeshRenderer>());
        UnityEngine.Object.DestroyImmediate(go.GetComponent<MeshFilter>());
        UnityEngine.Object.DestroyImmediate(go.GetComponent<BoxCollider>());
        // Critters pass true so they are saved with the world; the opened gift box passes false.
        go.GetComponent<ZNetView>().m_persistent = persistent;
        return go;
    }

    private static GameObject AddModel(Transform parent, string model, string childName)
    {
        var src = Model(model);
        // When the model is missing, an empty child of the requested name is returned so callers
        // can still add components to it.
        if (!src)
        {
            Plugin.Log.LogError("Model missing in bundle: " + model);
            var bare = new GameObject(childName);
            bare.transform.SetParent(parent, false);
            return bare;
        }
        var g = UnityEngine.Object.Instantiate(src, parent, false);
        g.name = childName;
        // The search includes inactive children, so no collider from the bundle model remains
        // anywhere in the copy.
        foreach (var c in g.GetComponentsInChildren<Collider>(true))
            UnityEngine.Object.DestroyImmediate(c); // colliders are added by the callers
        return g;
    }

    // ---------------- build ----------------

    public static void Build()
    {
        GroundMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
        SolidMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "vehicle");

        // Looks and the SFX group are prepared before any builder, because the builders apply
        // coats or fixed looks and call SetupAudio, which reads s_sfx.
        Looks.Init();
        FindSfxGroup();

        // Deactivated before anything is parented under it, so copies placed beneath it stay
        // inactive.
        s_templates = new GameObject("CozyCritters_Templates");
        s_templates.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(s_templates);

        // BuildEmotes and BuildCritterItem parent copies under s_templates, which is why the root
        // is created first.
        BuildEmotes();
        BuildCritter(Species.Hamster);
        BuildCritter(Species.GuineaPig);
        BuildCritterItem(Species.Hamster);
        BuildCritterItem(Species.GuineaPig);
        BuildGiftBox();
        BuildCage();
        Plugin.Log.LogInfo("Cozy Critters prefabs registered.");
    }

    private static void FindSfxGroup()
    {
        // borrow the game's SFX mixer group off a known SFX prefab so critter
        // sounds follow the effects slider
        foreach (var n in new[] { "sfx_build_hammer_wood", "sfx_pickable_pick", "sfx_wolf_idle" })
        {
            // Candidates are tried in order and a missing prefab is skipped; the first AudioSource
            // with a mixer group wins.
            var p = PrefabManager.Cache.GetPrefab<GameObject>(n);
            var a = p ? p.GetComponentInChildren<AudioSource>(true) : null;
            if (a && a.outputAudioMixerGroup) { s_sfx = a.outputAudioMixerGroup; break; }
        }
        if (!s_sfx) Plugin.Log.LogWarning("No vanilla SFX mixer group found; critter sounds ignore the SFX volume slider.");
    }

    private static void BuildEmotes()
    {
        // Without an emotes model, no emote templates exist and EmoteTemplate returns null for
        // every kind.
        var root = Model("emotes");
        if (!root) return;
        var inst = UnityEngine.Object.Instantiate(root, s_templates.transform, false);
        Looks.ApplyFixed(inst, false);
        // Each enum name must exactly match a direct child of the emotes model, since
        // Transform.Find with a plain name only searches direct children.
        foreach (Emote.Kind k in Enum.GetValues(typeof(Emote.Kind)))
        {
            var part = inst.transform.Find(k.ToString());
            if (!part) { Plugin.Log.LogWarning("Emote part missing: " + k); continue; }
            // Each part moves under its own pivot and its position is zeroed, so the pivot origin
            // becomes the emote's position whatever its offset in the combined model; the part
            // keeps its local rotation.
            var pivot = new GameObject("cc_emote_" + k);
            pivot.transform.SetParent(s_templates.transform, false);
            part.SetParent(pivot.transform, false);
            part.localPosition = Vector3.zero;
            s_emotes[k] = pivot;
        }
    }

    private static void BuildCritter(Species s)
    {
        var go = Empty(CritterPrefabName(s), true);
        // Position and rotation are synced over the network; scale is not.
        var sync = go.AddComponent<ZSyncTransform>();
        sync.m_syncPosition = true;
        sync.m_syncRotation = true;
        sync.m_syncScale = false;

        SetupAudio(go.AddComponent<AudioSource>());
        var model = AddModel(go.transform, s == Species.GuineaPig ? "guineapig" : "hamster", "Model");
        model.AddComponent<CritterAnim>();
        Looks.ApplyCoat(model, s, 0);

        // A trigger collider on piece_nonsolid gives the critter a hit volume that doesn't
        // physically block anything.
        var hit = new GameObject("Hit");
        hit.transform.SetParent(go.transform, false);
        hit.layer = LayerMask.NameToLayer("piece_nonsolid");
        var col = hit.AddComponent<CapsuleCollider>();
        col.isTrigger = true;
        // Direction 2 lays the capsule along Z, the body's length: 0.48 long with radius 0.13 for
        // a guinea pig, 0.38 with radius 0.11 for a hamster.
        col.direction = 2;
        col.radius = s == Species.GuineaPig ? 0.13f : 0.11f;
        col.height = s == Species.GuineaPig ? 0.48f : 0.38f;
        col.center = new Vector3(0f, s == Species.GuineaPig ? 0.10f : 0.09f, 0.02f);

        // Species is set on the prefab itself, so every spawned copy carries it.
        var c = go.AddComponent<Critter>();
        c.Species = s;

        PrefabManager.Instance.AddPrefab(go);
    }

    private static Sprite RenderIcon(GameObject src, Quaternion rot)
    {
        var inst = UnityEngine.Object.Instantiate(src);
        // The copy is parked 5000 units below the origin, away from the visible scene, while it
        // renders.
        inst.transform.position = new Vector3(0f, -5000f, 0f);
        Sprite s = null;
        // A failed render is logged and yields null; the copy is destroyed either way.
        try
        {
            s = RenderManager.Instance.Render(new RenderManager.RenderRequest(inst)
            {
                Rotation = rot, Width = 128, Height = 128
            });
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("Icon render failed: " + e.Message);
        }
        UnityEngine.Object.Destroy(inst);
        return s;
    }

    private static void BuildCritterItem(Species s)
    {
        // Enabled false keeps the item's recipe disabled, so it can't be crafted.
        var name = CritterItemName(s);
        var cfg = new ItemConfig
        {
            Name = s == Species.GuineaPig ? "$cc_guineapig" : "$cc_hamster",
            Description = "$cc_pet_item_desc",
            Enabled = false
        };
        // Cloned from the Raspberry item; its visuals are replaced and its edible stats zeroed
        // below.
        var ci = new CustomItem(name, "Raspberry", cfg);
        var itemGo = ci.ItemPrefab;

        // drop the base item's children and colliders; keep only our model
        for (int i = itemGo.transform.childCount - 1; i >= 0; i--)
            UnityEngine.Object.DestroyImmediate(itemGo.transform.GetChild(i).gameObject);
        foreach (var c in itemGo.GetComponents<Collider>())
            UnityEngine.Object.DestroyImmediate(c);

        // This dropped-item model shows coat 0; the box collider is sized to it, longest along Z
        // at 0.32.
        var held = AddModel(itemGo.transform, s == Species.GuineaPig ? "guineapig" : "hamster", "model");
        Looks.ApplyCoat(held, s, 0);
        var bc = itemGo.AddComponent<BoxCollider>();
        bc.size = new Vector3(0.20f, 0.18f, 0.32f);
        bc.center = new Vector3(0f, 0.09f, 0f);

        // in-hand model with the animator
        var attach = new GameObject("attach");
        attach.transform.SetParent(itemGo.transform, false);
        var hand = AddModel(attach.transform, s == Species.GuineaPig ? "guineapig" : "hamster", "handmodel");
        hand.AddComponent<CritterAnim>();
        var hv = attach.AddComponent<HeldVisual>();
        hv.Species = s;

        itemGo.AddComponent<CritterItemDrop>();

        var shared = ci.ItemDrop.m_itemData.m_shared;
        shared.m_name = cfg.Name;
        shared.m_description = "$cc_pet_item_desc";
        // Torch type and animation make the critter an equippable item held in one hand.
        shared.m_itemType = ItemDrop.ItemData.ItemType.Torch;
        shared.m_animationState = ItemDrop.ItemData.AnimationState.Torch;
        shared.m_maxStackSize = 1;
        // One variant per coat, matching the icons array built below, so variant i shows icon i.
        shared.m_variants = Coats.For(s).Length;
        shared.m_weight = 0.4f;
        shared.m_value = 0;
        shared.m_teleportable = true;
        shared.m_useDurability = false;
        shared.m_food = 0f; // the base is a raspberry, which is edible; critters are not
        shared.m_foodStamina = 0f;
        shared.m_foodEitr = 0f;
        shared.m_consumeStatusEffect = null;
        shared.m_equipStatusEffect = null;
        // Both attacks are replaced with AttackType.None, discarding whatever the base item had.
        shared.m_attack = new Attack { m_attackType = Attack.AttackType.None };
        shared.m_secondaryAttack = new Attack { m_attackType = Attack.AttackType.None };

        var coats = Coats.For(s);
        var icons = new Sprite[coats.Length];
        var src = Model(s == Species.GuineaPig ? "guineapig" : "hamster");
        // src is checked on every pass, so a missing model leaves every icon null.
        for (int i = 0; src && i < coats.Length; i++)
        {
            // The coat is applied while the copy sits under the inactive root, then it is moved to
            // the scene root before rendering.
            var render = UnityEngine.Object.Instantiate(src, s_templates.transform, false);
            Looks.ApplyCoat(render, s, i);
            render.transform.SetParent(null, false);
            icons[i] = RenderIcon(render, IconRot);
            UnityEngine.Object.Destroy(render);
        }
        // If the model is missing or the first render failed, the base item's icons are kept.
        if (icons[0]) shared.m_icons = icons;

        ItemManager.Instance.AddItem(ci);
    }

    private static void BuildGiftBox()
    {
        var cfg = new ItemConfig
        {
            Name = "$cc_giftbox",
            Description = "$cc_giftbox_desc",
            CraftingStation = "",
            Amount = 1
        };
        // Bought with Coins at the configured cost; an empty CraftingStation means no station is
        // needed, and one box is made per craft.
        cfg.AddRequirement(new RequirementConfig("Coins", Plugin.BoxCost.Value, 0, false));
        var ci = new CustomItem(GiftBoxItem, "Raspberry", cfg);
        var itemGo = ci.ItemPrefab;
        for (int i = itemGo.transform.childCount - 1; i >= 0; i--)
            UnityEngine.Object.DestroyImmediate(itemGo.transform.GetChild(i).gameObject);
        foreach (var c in itemGo.GetComponents<Collider>())
            UnityEngine.Object.DestroyImmediate(c);
        var body = AddModel(itemGo.transform, "giftbox", "model");
        body.transform.localScale = Vector3.one * 0.6f; // raspberry-sized gift
        Looks.ApplyFixed(body, false);
        var bc = itemGo.AddComponent<BoxCollider>();
        bc.size = new Vector3(0.22f, 0.22f, 0.22f);
        bc.center = new Vector3(0f, 0.11f, 0f);
        var shared = ci.ItemDrop.m_itemData.m_shared;
        shared.m_name = "$cc_giftbox";
        shared.m_description = "$cc_giftbox_desc";
        // Consumable lets the box be used from the inventory; every food stat is zeroed because
        // the raspberry base would otherwise feed the player.
        shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
        shared.m_maxStackSize = 10;
        shared.m_weight = 1f;
        shared.m_food = 0f;
        shared.m_foodStamina = 0f;
        shared.m_foodEitr = 0f;
        shared.m_foodBurnTime = 0f;
        shared.m_foodRegen = 0f;
        shared.m_consumeStatusEffect = null;
        // Rendered from the item's own 0.6-scaled model; if rendering fails, the base item's icon
        // stays.
        var icon = RenderIcon(body, IconRot);
        if (icon) shared.m_icons = new[] { icon };
        ItemManager.Instance.AddItem(ci);

        // the opened version
        var open = Empty(GiftBoxOpen, false);
        SetupAudio(open.AddComponent<AudioSource>());
        var obody = AddModel(open.transform, "giftbox", "model");
        Looks.ApplyFixed(obody, false);
        var obc = open.AddComponent<BoxCollider>();
        obc.size = new Vector3(0.36f, 0.36f, 0.36f);
        obc.center = new Vector3(0f, 0.18f, 0f);
        // Only the root moves to piece_nonsolid; the model's children keep their own layers.
        open.layer = LayerMask.NameToLayer("piece_nonsolid");
        open.AddComponent<GiftBoxOpening>();
        PrefabManager.Instance.AddPrefab(open);
    }

    private static void BuildCage()
    {
        var cfg = new PieceConfig
        {
            Name = "$cc_cage",
            Description = "$cc_cage_desc",
            PieceTable = "Hammer",
            Category = PieceCategories.Furniture,
            CraftingStation = "piece_workbench"
        };
        // The last argument, true here, makes the materials recoverable when the cage is
        // deconstructed, unlike the gift box's Coins.
        cfg.AddRequirement(new RequirementConfig("Wood", 10, 0, true));
        cfg.AddRequirement(new RequirementConfig("Resin", 2, 0, true));
        var cp = new CustomPiece(CagePiece, true, cfg);
        var go = cp.PiecePrefab;

        // Each collider becomes its own child copying go.layer at call time, so every call comes
        // after the layer is set to piece below.
        void Box(Vector3 center, Vector3 size)
        {
            var c = new GameObject("col") { layer = go.layer };
            c.transform.SetParent(go.transform, false);
            var bc = c.AddComponent<BoxCollider>();
            bc.center = center;
            bc.size = size;
        }

        // replace the stub mesh and collider with the cage model and its colliders
        UnityEngine.Object.DestroyImmediate(go.GetComponent<MeshRenderer>());
        UnityEngine.Object.DestroyImmediate(go.GetComponent<MeshFilter>());
        UnityEngine.Object.DestroyImmediate(go.GetComponent<BoxCollider>());
        go.layer = LayerMask.NameToLayer("piece");
        var model = AddModel(go.transform, "cage", "model");
        Looks.ApplyFixed(model, true);
        // Floor slab 1.30 by 0.76 and 0.08 thick, then four 0.72-tall posts at x ±0.62 and z
        // ±0.35, one at each slab corner, spanning y 0.04 to 0.76.
        Box(new Vector3(0f, 0.04f, 0f), new Vector3(1.30f, 0.08f, 0.76f));
        foreach (float x in new[] { -0.62f, 0.62f })
            foreach (float z in new[] { -0.35f, 0.35f })
                Box(new Vector3(x, 0.40f, z), new Vector3(0.07f, 0.72f, 0.07f));

        go.AddComponent<Cage>();
        cp.Piece.m_comfort = 1; // cage counts for comfort
        // The cage icon uses a steeper 30 degree tilt and a -25 degree yaw instead of IconRot.
        cp.Piece.m_icon = RenderIcon(model, Quaternion.Euler(30, 0, 0) * Quaternion.Euler(0, -25, 0));
        cp.Piece.m_description = "$cc_cage_desc";
        PieceManager.Instance.AddPiece(cp);
    }
}
