/*
 * Turns using a gift box item into an opening animation that produces a random critter. The
 * ConsumeItem patch handles the box for the local player. It finds ground ahead, removes one item,
 * places the opening prefab facing the player, and stores the player ID in its ZDO. GiftBoxOpening
 * shakes the box harder over 2.8 s and pops the lid at 2.45 s. On the ZDO owner only, it then
 * spawns a critter with the opener's ID and destroys itself 0.6 s later.
 */
using UnityEngine;

namespace CozyCritters
{
    public class GiftBoxOpening : MonoBehaviour
    {
        public static readonly int KOpener = "cc_opener".GetStableHashCode();
        private const float Duration = 2.8f;
        private ZNetView m_nview;
        private Transform m_box, m_lid;
        private Quaternion m_lidRest;
        private AudioSource m_audio;
        private float m_t;
        private bool m_popped, m_spawned;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "Box") m_box = t;
                if (t.name == "Lid") m_lid = t;
            }
            if (m_lid) m_lidRest = m_lid.localRotation;
            m_audio = GetComponent<AudioSource>();
            var shake = Prefabs.Sound("box_shake");
            if (shake && m_audio) m_audio.PlayOneShot(shake, 0.8f * Plugin.Volume.Value);
        }

        private void Update()
        {
            m_t += Time.deltaTime;
            float k = Mathf.Clamp01(m_t / Duration);
            // Shake grows with k squared from 2 to 12 degrees; halfway, k=0.5 gives 4.5.
            float amp = Mathf.Lerp(2f, 12f, k * k);
            float jx = Mathf.Sin(m_t * 31f) * amp;
            float jz = Mathf.Sin(m_t * 27f + 1f) * amp;
            // Lifts only on the positive half of the sine, scaled by k, so the box starts without
            // lifting.
            float lift = Mathf.Max(0f, Mathf.Sin(m_t * 9f)) * 0.03f * k;
            if (m_box)
            {
                m_box.localRotation = Quaternion.Euler(jx, 0f, jz);
                m_box.localPosition = new Vector3(0f, lift, 0f);
            }

            if (m_t > 2.45f && !m_popped)
            {
                m_popped = true;
                var pop = Prefabs.Sound("box_pop");
                if (pop && m_audio) m_audio.PlayOneShot(pop, 0.9f * Plugin.Volume.Value);
            }
            if (m_popped && m_lid)
            {
                // The lid eases toward 110 degrees open about its local x axis at rate 14 per
                // second.
                Quaternion target = m_lidRest * Quaternion.Euler(-110f, 0f, 0f);
                m_lid.localRotation = Quaternion.Slerp(m_lid.localRotation, target, Time.deltaTime * 14f);
            }

            // m_spawned limits each box to one spawn, and the owner check keeps other clients from
            // spawning.
            if (m_t >= Duration && !m_spawned && m_nview && m_nview.IsValid() && m_nview.IsOwner())
            {
                m_spawned = true;
                // One random generator feeds both the species choice and the coat roll.
                var rng = new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
                Species sp = rng.NextDouble() < Plugin.HamsterChance.Value ? Species.Hamster : Species.GuineaPig;
                long now = CritterData.Now;
                var data = new CritterData
                {
                    Species = sp,
                    Coat = Coats.Roll(sp, rng),
                    Born = now - (long)(CritterData.DayLen * 2f),
                    Fed = now,
                    Happy = 75f,
                    HappyT = now,
                };
                long opener = m_nview.GetZDO().GetLong(KOpener, 0L);
                Vector3 pos = transform.position + transform.forward * 0.05f;
                Critter.Spawn(data, pos, transform.rotation, 0L, opener);
                // Despawn checks ownership again before destroying.
                Invoke("Despawn", 0.6f);
            }
        }

        private void Despawn()
        {
            if (m_nview && m_nview.IsValid() && m_nview.IsOwner())
                ZNetScene.instance.Destroy(gameObject);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Player), "ConsumeItem")]
    static class OpenGiftBox
    {
        /// <summary>
        /// Other items return true and run the normal ConsumeItem. For gift boxes the original is
        /// always skipped; __result stays false unless the box is actually opened, and calls for
        /// non-local players do nothing.
        /// </summary>
        static bool Prefix(Player __instance, Inventory inventory, ItemDrop.ItemData item, ref bool __result)
        {
            if (item == null || !item.m_dropPrefab || item.m_dropPrefab.name != Prefabs.GiftBoxItem) return true;
            __result = false;
            var player = __instance;
            if (player != Player.m_localPlayer) return false;

            Vector3 at = player.transform.position + player.transform.forward * 1.1f;
            RaycastHit hit;
            // The ray starts 1.2 above the spot and reaches 3 down; if no ground is hit, the
            // player gets a message and keeps the item.
            if (Physics.Raycast(at + Vector3.up * 1.2f, Vector3.down, out hit, 3f, Prefabs.GroundMask))
                at = hit.point;
            else
            {
                player.Message(MessageHud.MessageType.Center, "$cc_no_room");
                return false;
            }

            inventory.RemoveOneItem(item);
            // Facing the reverse of the flattened player forward turns the box back toward the
            // player.
            GameObject go = Object.Instantiate(ZNetScene.instance.GetPrefab(Prefabs.GiftBoxOpen), at,
                                               Quaternion.LookRotation(-player.transform.forward.Flat().normalized));
            go.GetComponent<ZNetView>().GetZDO().Set(GiftBoxOpening.KOpener, player.GetPlayerID());
            __result = true;
            return false;
        }
    }
}
