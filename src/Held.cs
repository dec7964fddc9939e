/*
 * Lets a player carry a critter as an equipped item. The critter's state lives in the item's
 * custom data through CritterData's string form, and the item variant mirrors the coat. Patches
 * block the local player's attack while holding a critter and turn it into petting with a 0.8 s
 * cooldown. Another patch puts the name, coat, baby tag and bars in front of the tooltip.
 * HeldVisual animates and voices the attached model, and the AttachItem postfix applies the coat
 * from the variant.
 */
using HarmonyLib;
using UnityEngine;

namespace CozyCritters
{
    public static class Held
    {
        /// <summary>
        /// Time of the last pet, shared by all held critters.
        /// </summary>
        private static float s_lastPet;

        public static bool IsCritterItem(ItemDrop.ItemData item)
        {
            return item != null && item.m_dropPrefab && Prefabs.IsCritterItemPrefab(item.m_dropPrefab.name);
        }

        public static ItemDrop.ItemData HeldItem(Player p)
        {
            if (!p) return null;
            foreach (var it in p.GetInventory().GetAllItems())
                if (it.m_equipped && IsCritterItem(it)) return it;
            return null;
        }

        public static CritterData ReadItem(ItemDrop.ItemData item)
        {
            item.m_customData.TryGetValue(CritterData.ItemKey, out var data);
            var d = CritterData.Parse(data);
            // Species is always taken from the prefab name; with no stored data, the coat falls
            // back to the item variant.
            d.Species = Prefabs.SpeciesOfItem(item.m_dropPrefab.name);
            if (string.IsNullOrEmpty(data)) d.Coat = item.m_variant;
            return d;
        }

        public static void WriteItem(ItemDrop.ItemData item, CritterData d)
        {
            item.m_customData[CritterData.ItemKey] = d.Serialize();
            item.m_variant = d.Coat;
        }

        public static string DisplayName(ItemDrop.ItemData item)
        {
            var d = ReadItem(item);
            if (!string.IsNullOrEmpty(d.Name)) return d.Name;
            return Localization.instance.Localize(item.m_shared.m_name);
        }

        public static ItemDrop.ItemData GiveItem(Player p, CritterData d)
        {
            var inv = p.GetInventory();
            // Returns null when the inventory has no empty slot or adding fails; on success the
            // new item is equipped.
            if (!inv.HaveEmptySlot()) return null;
            var item = inv.AddItem(Prefabs.CritterItemName(d.Species), 1, 1, d.Coat, 0L, "", false, false);
            if (item == null) return null;
            WriteItem(item, d);
            p.EquipItem(item);
            return item;
        }

        [HarmonyPatch(typeof(Humanoid), "StartAttack")]
        static class NoAttackWithPet
        {
            static bool Prefix(Humanoid __instance, bool secondaryAttack, ref bool __result)
            {
                var p = __instance as Player;
                if (p == null || p != Player.m_localPlayer) return true;
                var item = HeldItem(p);
                if (item == null) return true;
                __result = false;
                // Presses within 0.8 s of the last pet change nothing, but the attack stays
                // blocked.
                if (Time.time - s_lastPet < 0.8f) return false;
                s_lastPet = Time.time;
                var d = ReadItem(item);
                long now = CritterData.Now;
                // Elapsed happiness is applied as if alone, then petting adds 4 before the item is
                // written back.
                d.TickHappiness(now, false);
                d.AddHappy(4f);
                WriteItem(item, d);
                HeldVisual.Local?.Pet();
                return false;
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new[] {
            typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        static class Tooltip
        {
            static void Postfix(ItemDrop.ItemData item, ref string __result)
            {
                if (!IsCritterItem(item)) return;
                var d = ReadItem(item);
                long now = CritterData.Now;
                // The ticked values are only shown; nothing is written back to the item here.
                d.TickHappiness(now, false);
                var coat = Coats.Get(d.Species, d.Coat);
                string head = (string.IsNullOrEmpty(d.Name) ? "" : "<color=#FFD38A>" + d.Name + "</color>\n")
                    + "$cc_coat_" + coat.Key + (d.IsAdult(now) ? "" : " · $cc_baby") + "\n"
                    + Critter.Bars(d.Fullness(now), d.Happy) + "\n";
                __result = Localization.instance.Localize(head) + __result;
            }
        }
    }

    public class HeldVisual : MonoBehaviour
    {
        /// <summary>
        /// Set only for the visual under the local player's model and cleared when that visual is
        /// destroyed.
        /// </summary>
        public static HeldVisual Local;
        public Species Species;
        private CritterAnim m_anim;
        private AudioSource m_audio;
        private float m_nextSqueak;

        private void Awake()
        {
            m_anim = GetComponentInChildren<CritterAnim>();
            // Held mode makes CritterAnim tilt the body and paddle the feet.
            if (m_anim) m_anim.Held = true;
            m_audio = gameObject.AddComponent<AudioSource>();
            Prefabs.SetupAudio(m_audio);
            m_nextSqueak = Time.time + UnityEngine.Random.Range(2f, 8f);
            ApplyOffset();
        }

        private void Start()
        {
            var player = GetComponentInParent<Player>();
            // Becomes Local only when it sits under the local player.
            if (player == Player.m_localPlayer && Player.m_localPlayer)
                Local = this;
            ApplyOffset();
        }

        private void OnDestroy()
        {
            if (Local == this) Local = null;
        }

        private void ApplyOffset()
        {
            if (!m_anim) return;
            m_anim.transform.localPosition = Plugin.HeldOffset;
            m_anim.transform.localRotation = Quaternion.Euler(Plugin.HeldRotation);
        }

        public void Setup(int coat)
        {
            Looks.ApplyCoat(m_anim ? m_anim.gameObject : gameObject, Species, coat);
        }

        public void Pet()
        {
            m_anim?.Hop();
            Squeak(true);
            Emote.Show(Emote.Kind.Heart, transform, 0.25f);
        }

        private void Update()
        {
            if (Time.time > m_nextSqueak)
            {
                // Plays an ambient squeak every 7–18 s, the first after 2–8 s.
                m_nextSqueak = Time.time + UnityEngine.Random.Range(7f, 18f);
                Squeak(false);
            }
        }

        private void Squeak(bool happy)
        {
            // Guinea pigs purr when happy and wheek otherwise; hamsters use a happy clip or one of
            // squeak1 to squeak3, since the integer Range excludes 4.
            AudioClip clip = Species == Species.GuineaPig
                ? Prefabs.Sound(happy ? "guinea_purr" : "guinea_wheek")
                : Prefabs.Sound(happy ? "hamster_happy" : "hamster_squeak" + UnityEngine.Random.Range(1, 4));
            if (clip) m_audio.PlayOneShot(clip, 0.6f * Plugin.Volume.Value);
        }
    }

    [HarmonyPatch(typeof(VisEquipment), "AttachItem")]
    static class HeldCoat
    {
        /// <summary>
        /// The variant given to AttachItem is used as the coat index.
        /// </summary>
        static void Postfix(int variant, GameObject __result)
        {
            if (!__result) return;
            var v = __result.GetComponentInChildren<HeldVisual>();
            if (v) v.Setup(variant);
        }
    }
}
