// Stand-in for the game's player: Humanoid with its inventory, hand item, attack, use and drop;
// Player with its id, messages, hover target and eating; VisEquipment putting the item's "attach"
// model in the hand. Only what the add-on and the host call. StartAttack, ConsumeItem and
// AttachItem are patched by the add-on, so they keep their parameters and are never inlined.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    readonly Inventory m_inventory = new Inventory();
    protected ItemDrop.ItemData m_rightItem;
    GameObject m_rightAttached;

    public Inventory GetInventory() => m_inventory;
    public virtual void Message(MessageHud.MessageType type, string msg) { }

    /// <summary>Only an unarmed swing: it always starts.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Humanoid target, bool secondaryAttack) => true;

    /// <summary>A hand item goes into the right hand, in place of the one there.</summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
        if (item == null || !item.IsEquipable()) return false;
        if (m_rightItem != null) UnequipItem(m_rightItem);
        item.m_equipped = true;
        m_rightItem = item;
        var vis = GetComponent<VisEquipment>();
        m_rightAttached = vis.AttachItem(item.m_dropPrefab.name.GetStableHashCode(), item.m_variant, vis.m_rightHand);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null || item != m_rightItem) return;
        item.m_equipped = false;
        m_rightItem = null;
        if (m_rightAttached) Destroy(m_rightAttached);
        m_rightAttached = null;
    }

    /// <summary>The hovered object's UseItem first; else a consumable is eaten and a hand item is
    /// equipped or put away.</summary>
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        var hovering = (this as Player)?.m_hovering;
        var target = hovering ? hovering.GetComponentInParent<Interactable>() : null;
        if (target != null && target.UseItem(this, item)) return;
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && this is Player p) p.ConsumeItem(inventory, item);
        else if (item.m_equipped) UnequipItem(item);
        else EquipItem(item);
    }

    /// <summary>Spawns the item 1 m ahead; it leaves the hand and the inventory.</summary>
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (item.m_equipped) UnequipItem(item);
        inventory.RemoveItem(item, amount);
        var pos = transform.position + transform.forward;
        ItemDrop.DropItem(item, amount, pos, Quaternion.identity);
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public long m_playerID = 12345678L;
    /// <summary>What the player looks at.</summary>
    public GameObject m_hovering;

    void Awake() => m_localPlayer = this;

    public long GetPlayerID() => m_playerID;
    public override void Message(MessageHud.MessageType type, string msg) => MessageHud.instance.ShowMessage(type, msg);

    /// <summary>Eats one of a food.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        if (item.m_shared.m_food <= 0f) return false;
        inventory.RemoveOneItem(item);
        return true;
    }

    public void Interact(GameObject go, bool hold, bool alt)
    {
        var target = go ? go.GetComponentInParent<Interactable>() : null;
        target?.Interact(this, hold, alt);
    }
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_rightHand;

    /// <summary>A copy of the item prefab's "attach" child in the joint, or null without one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject AttachItem(int itemHash, int variant, Transform joint, bool enableEquipEffects = true, bool backAttach = false)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(itemHash);
        var attach = prefab ? prefab.transform.Find("attach") : null;
        return attach ? Instantiate(attach.gameObject, joint, false) : null;
    }
}
