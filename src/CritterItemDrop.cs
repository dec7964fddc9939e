/*
 * When a critter item appears in the world, the owner converts it into a live critter. It reads
 * the data from the item, snaps to ground, joins the first pen that contains the spot and has
 * room, spawns with random yaw, and destroys the item.
 */
using UnityEngine;

namespace CozyCritters
{
    public class CritterItemDrop : MonoBehaviour
    {
        private void Start()
        {
            var nview = GetComponent<ZNetView>();
            var item = GetComponent<ItemDrop>();
            // Only the owner converts, so a single critter is spawned.
            if (!nview || !nview.IsValid() || !nview.IsOwner() || !item) return;
            var d = Held.ReadItem(item.m_itemData);
            Vector3 pos = transform.position;
            RaycastHit hit;
            if (Physics.Raycast(pos + Vector3.up * 0.5f, Vector3.down, out hit, 3f, Prefabs.GroundMask))
                pos = hit.point;
            long pen = 0L;
            foreach (var c in Cage.All)
                if (c && c.Contains(pos) && c.Count() < Cage.Capacity) { pen = c.Id; pos = c.ClampInside(pos); break; }
            Critter.Spawn(d, pos, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), pen, 0L);
            ZNetScene.instance.Destroy(gameObject);
        }
    }
}
