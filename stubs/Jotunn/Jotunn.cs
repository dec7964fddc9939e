// Stand-in for the Jötunn modding library: its plug-in, the network-compatibility declaration,
// the configs and entities for custom items and pieces, and the managers that register them with
// the game's prefab registry, item database and piece tables, feed its texts, and render icons
// (a blank sprite: no renderer is rebuilt). Only what the add-on and the host call. Prefabs made
// here are kept under an inactive holder, so they never wake; their copies do.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    [BepInPlugin(ModGuid, "Jotunn", "0.0.1")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "jotunn.standin";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Minor }

    /// <summary>A declaration only: one client is never out of step with itself.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel enforceMod, VersionStrictness enforceVersion) { }
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        /// <summary>Items have no quality levels and nothing is given back here, so the amount per level
        /// and the recover flag are not kept.</summary>
        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item; Amount = amount;
        }

        internal static Piece.Requirement[] Resolve(List<RequirementConfig> l) => l.Select(r => new Piece.Requirement
        {
            m_resItem = ObjectDB.instance.GetItemPrefab(r.Item)?.GetComponent<ItemDrop>(), m_amount = r.Amount
        }).ToArray();
    }

    public class ItemConfig
    {
        public string Name, Description, CraftingStation = "";
        public bool Enabled = true;
        public int Amount = 1;
        public List<RequirementConfig> Requirements = new List<RequirementConfig>();
        public void AddRequirement(RequirementConfig r) => Requirements.Add(r);
    }

    public class PieceConfig
    {
        public string Name, Description, PieceTable, Category, CraftingStation = "";
        public List<RequirementConfig> Requirements = new List<RequirementConfig>();
        public void AddRequirement(RequirementConfig r) => Requirements.Add(r);
    }

    public static class PieceCategories
    {
        public const string Furniture = "Furniture";
    }
}

namespace Jotunn.Entities
{
    /// <summary>A copy of the game's base item under a new name.</summary>
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig Config { get; }

        public CustomItem(string name, string basePrefabName, ItemConfig config)
        {
            var basePrefab = Managers.PrefabManager.Cache.GetPrefab<GameObject>(basePrefabName);
            ItemPrefab = UnityEngine.Object.Instantiate(basePrefab, Managers.PrefabManager.Holder, false);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            Config = config;
            if (config.Name != null) ItemDrop.m_itemData.m_shared.m_name = config.Name;
            if (config.Description != null) ItemDrop.m_itemData.m_shared.m_description = config.Description;
        }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }

        public CustomPiece(string name, bool addZNetView, PieceConfig config)
        {
            PiecePrefab = Managers.PrefabManager.Instance.CreateEmptyPrefab(name, addZNetView);
            Piece = PiecePrefab.AddComponent<Piece>();
            Config = config;
            Piece.m_name = config.Name ?? name;
            Piece.m_description = config.Description ?? "";
            Piece.m_category = config.Category ?? "";
            Piece.m_craftingStation = config.CraftingStation ?? "";
        }
    }

    public class CustomLocalization
    {
        /// <summary>The words go into the game's texts for that language.</summary>
        public void AddTranslation(ref string language, Dictionary<string, string> words)
        {
            foreach (var kv in words) Localization.instance.AddWord(language, kv.Key, kv.Value);
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        /// <summary>Fired by the game's part once its own prefabs exist.</summary>
        public static event Action OnVanillaPrefabsAvailable;
        static GameObject s_holder;

        internal static Transform Holder
        {
            get
            {
                if (!s_holder) { s_holder = new GameObject("Jotunn prefabs"); s_holder.SetActive(false); }
                return s_holder.transform;
            }
        }

        public static void InvokeVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        /// <summary>A cube: MeshFilter, MeshRenderer, BoxCollider, and a ZNetView when networked.</summary>
        public GameObject CreateEmptyPrefab(string name, bool networked = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(Holder, false);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            if (networked) go.AddComponent<ZNetView>();
            return go;
        }

        public void AddPrefab(GameObject prefab) => ZNetScene.instance.AddPrefab(prefab);

        public static class Cache
        {
            /// <summary>The game's prefab of that name, or a component of it; null when there is none.</summary>
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
            {
                var go = ZNetScene.instance.GetPrefab(name) ?? ObjectDB.instance.GetItemPrefab(name);
                if (!go) return null;
                return typeof(T) == typeof(GameObject) ? go as T : go.GetComponent<T>();
            }
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        /// <summary>Into the item database and the prefab registry, with its recipe when enabled.</summary>
        public void AddItem(CustomItem item)
        {
            ObjectDB.instance.m_items.Add(item.ItemPrefab);
            ZNetScene.instance.AddPrefab(item.ItemPrefab);
            if (!item.Config.Enabled) return;
            ObjectDB.instance.m_recipes.Add(new Recipe
            {
                name = "Recipe_" + item.ItemPrefab.name,
                m_item = item.ItemDrop,
                m_amount = item.Config.Amount,
                m_resources = RequirementConfig.Resolve(item.Config.Requirements)
            });
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        /// <summary>Into its piece table (Hammer is "_HammerPieceTable") and the prefab registry.</summary>
        public void AddPiece(CustomPiece piece)
        {
            piece.Piece.m_resources = RequirementConfig.Resolve(piece.Config.Requirements);
            var table = Cache(piece.Config.PieceTable);
            table.m_pieces.Add(piece.PiecePrefab);
            ZNetScene.instance.AddPrefab(piece.PiecePrefab);
        }

        static PieceTable Cache(string table) => PrefabManager.Cache.GetPrefab<PieceTable>("_" + table + "PieceTable");
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        readonly CustomLocalization m_localization = new CustomLocalization();
        public CustomLocalization GetLocalization() => m_localization;
    }

    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();

        public class RenderRequest
        {
            public GameObject Target;
            public Quaternion Rotation = Quaternion.identity;
            public int Width = 128, Height = 128;
            public RenderRequest(GameObject target) { Target = target; }
        }

        /// <summary>A blank sprite named after the target.</summary>
        public Sprite Render(RenderRequest request) => new Sprite { name = "icon_" + request.Target.name };
    }
}
