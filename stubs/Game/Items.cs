// Stand-in for the game's items: ItemDrop with its ItemData and SharedData, the attack and the
// 32-slot inventory. Only what the add-on and the host call. GetTooltip is patched by the add-on,
// so it keeps its parameters and is never inlined.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class Attack
{
    public enum AttackType { None }
    public AttackType m_attackType;
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class SharedData
    {
        public string m_name = "", m_description = "";
        public ItemData.ItemType m_itemType = ItemData.ItemType.Material;
        public ItemData.AnimationState m_animationState;
        public int m_maxStackSize = 1, m_variants, m_value;
        public float m_weight = 1f, m_food, m_foodStamina, m_foodEitr, m_foodBurnTime, m_foodRegen;
        public bool m_teleportable = true, m_useDurability;
        public StatusEffect m_consumeStatusEffect, m_equipStatusEffect;
        public Attack m_attack = new Attack(), m_secondaryAttack = new Attack();
        public Sprite[] m_icons = new Sprite[0];
    }

    [Serializable]
    public class ItemData
    {
        public enum ItemType { Material, Consumable, Torch }
        public enum AnimationState { Torch }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1, m_quality = 1, m_variant;
        public bool m_equipped;
        [NonSerialized] public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        /// <summary>Shares the SharedData, as items of one prefab do; the custom data is its own.</summary>
        public ItemData Clone()
        {
            var c = (ItemData)MemberwiseClone();
            c.m_customData = new Dictionary<string, string>(m_customData);
            return c;
        }

        public bool IsEquipable() => m_shared.m_itemType == ItemType.Torch;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool compact = false)
        {
            var s = Localization.instance.Localize(item.m_shared.m_description);
            if (item.m_shared.m_food > 0f) s += string.Format(CultureInfo.InvariantCulture, "\nFood: {0:0}", item.m_shared.m_food);
            return s + string.Format(CultureInfo.InvariantCulture, "\nWeight: {0:0.0}", item.m_shared.m_weight * item.m_stack);
        }
    }

    public ItemData m_itemData = new ItemData();

    void Awake()
    {
        if (ZNetScene.instance) m_itemData.m_dropPrefab = ZNetScene.instance.GetPrefab(ZNetScene.GetPrefabName(gameObject));
    }

    /// <summary>Spawns the item's prefab holding a copy of that item with the given stack.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        return drop;
    }
}

/// <summary>32 slots in 8 columns and 4 rows.</summary>
public class Inventory
{
    public const int Width = 8, Height = 4;
    readonly ItemDrop.ItemData[] m_slots = new ItemDrop.ItemData[Width * Height];

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_slots[y * Width + x];
    public List<ItemDrop.ItemData> GetAllItems() => m_slots.Where(i => i != null).ToList();
    public bool HaveEmptySlot() => m_slots.Any(i => i == null);
    public int CountItems(string name) => GetAllItems().Where(i => i.m_dropPrefab.name == name).Sum(i => i.m_stack);

    /// <summary>A new item of that prefab from the item database, or null when it is unknown or does
    /// not all fit.</summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, bool isNew = false)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(name);
        if (!prefab) return null;
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_variant = variant;
        return AddItem(item);
    }

    /// <summary>Tops up stacks of the same item first, then takes free slots. Nothing is added when it
    /// does not all fit. Returns the item in the slot that took the last of it.</summary>
    public ItemDrop.ItemData AddItem(ItemDrop.ItemData item)
    {
        int max = item.m_shared.m_maxStackSize;
        var same = GetAllItems().Where(i => i.m_dropPrefab == item.m_dropPrefab && i.m_quality == item.m_quality && i.m_stack < max).ToList();
        if (same.Sum(i => max - i.m_stack) + m_slots.Count(i => i == null) * max < item.m_stack) return null;
        int left = item.m_stack;
        ItemDrop.ItemData last = null;
        foreach (var s in same)
        {
            if (left == 0) break;
            int n = Math.Min(left, max - s.m_stack);
            s.m_stack += n; left -= n; last = s;
        }
        while (left > 0)
        {
            var it = last == null && left <= max ? item : item.Clone();
            it.m_stack = Math.Min(left, max);
            left -= it.m_stack;
            m_slots[Array.IndexOf(m_slots, null)] = it;
            last = it;
        }
        return last;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        int i = Array.IndexOf(m_slots, item);
        if (i < 0) return false;
        m_slots[i] = null;
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (Array.IndexOf(m_slots, item) < 0) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) RemoveItem(item);
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    /// <summary>Takes that many of the named item, from whichever stacks hold it.</summary>
    public void RemoveItem(string name, int amount)
    {
        foreach (var i in GetAllItems().Where(i => i.m_dropPrefab.name == name))
        {
            int n = Math.Min(amount, i.m_stack);
            RemoveItem(i, n);
            amount -= n;
            if (amount == 0) break;
        }
    }
}
