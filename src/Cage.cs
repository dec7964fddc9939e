/*
 * A placed cage that houses up to four critters and keeps a food bowl. Its id and bowl contents
 * live in the networked object data as a long and a comma-separated list of prefab names. Any peer
 * can ask for changes through the CC_AddFood and CC_TakeFood RPCs, but only the owner writes them;
 * taking food then forwards CC_Feed to the chosen critter. Cage-local geometry helpers keep
 * positions on the floor and outside the house block. Player interaction puts a held critter in,
 * calls nearby free critters home, releases every occupant on alt-use, or fills the bowl from
 * edible items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CozyCritters
{
    public class Cage : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Occupancy is not stored here: Count scans Critter.All for matching CageId, and PutIn and
        /// CallHome check it against this limit.
        /// </summary>
        public const int Capacity = 4;
        /// <summary>
        /// Registry of live cages, filled in Awake and emptied in OnDestroy, so Find can resolve an
        /// id without a scene search.
        /// </summary>
        public static readonly List<Cage> All = new List<Cage>();

        private static readonly int KId = "cc_cageid".GetStableHashCode();
        private static readonly int KFood = "cc_bowl".GetStableHashCode();
        /// <summary>
        /// Upper bound on bowl entries; RPC_AddFood stops appending at this length and UseItem
        /// sizes its transfer from the room left below it.
        /// </summary>
        public const int BowlMax = 20;
        /// <summary>
        /// InX and InZ are half-extents of the walkable floor in cage-local x and z, and Floor is
        /// the local height of that floor.
        /// </summary>
        private const float InX = 0.56f, InZ = 0.29f, Floor = 0.09f;
        /// <summary>
        /// Rect x/width map to local x and y/height map to local z, so the house spans x 0.20 to
        /// 0.60 and z -0.31 to 0.03.
        /// </summary>
        private static readonly Rect House = new Rect(0.20f, -0.31f, 0.40f, 0.34f);

        private ZNetView m_nview;
        private Piece m_piece;
        private GameObject m_bowlFood;
        private float m_bowlTick;

        /// <summary>
        /// Zero means either no valid view or an id not yet assigned; Find treats zero as no cage.
        /// </summary>
        public long Id
        {
            get
            {
                if (!m_nview || !m_nview.IsValid())
                {
                    return 0L;
                }
                return m_nview.GetZDO().GetLong(KId);
            }
        }

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_piece = GetComponent<Piece>();
            All.Add(this);
            // Includes inactive children so the bowl model is found even while hidden; if several
            // match, the last one found wins.
            foreach (Transform c in GetComponentsInChildren<Transform>(true))
            {
                if (c.name == "BowlFood")
                {
                    m_bowlFood = c.gameObject;
                }
            }
            if (!m_nview || !m_nview.IsValid())
            {
                return;
            }
            // Only the owner assigns the id, and only once. The low 31 bits cleared by the shift
            // receive the second value, which is at least 1, so the result is never zero.
            if (m_nview.IsOwner() && m_nview.GetZDO().GetLong(KId) == 0L)
            {
                m_nview.GetZDO().Set(KId, ((long)Random.Range(1, int.MaxValue) << 31) ^ Random.Range(1, int.MaxValue));
            }
            // Handlers are registered on every peer, but each returns early unless the local view
            // is the owner.
            m_nview.Register<string, int>("CC_AddFood", RPC_AddFood);
            m_nview.Register<long>("CC_TakeFood", RPC_TakeFood);
        }

        /// <summary>
        /// Re-parses the bowl string at most twice a second and shows the food model only while the
        /// bowl is non-empty.
        /// </summary>
        private void Update()
        {
            m_bowlTick -= Time.deltaTime;
            if (m_bowlTick > 0f || !m_bowlFood)
            {
                return;
            }
            m_bowlTick = 0.5f;
            bool has = FoodCount > 0;
            if (m_bowlFood.activeSelf != has)
            {
                m_bowlFood.SetActive(has);
            }
        }

        private string[] BowlItems()
        {
            if (!m_nview || !m_nview.IsValid())
            {
                return new string[0];
            }
            string s = m_nview.GetZDO().GetString(KFood);
            // Splitting an empty string would yield one empty entry, so an empty list is returned
            // instead to keep FoodCount at zero.
            return string.IsNullOrEmpty(s) ? new string[0] : s.Split(',');
        }

        public int FoodCount => BowlItems().Length;

        public ZNetView NView { get { return m_nview; } }

        public Vector3 BowlCenter => transform.TransformPoint(new Vector3(-0.42f, Floor, 0.15f));

        public Vector3 BowlSpot => transform.TransformPoint(new Vector3(-0.26f, Floor, 0.12f));

        /// <summary>
        /// Appends n copies of one prefab name, stopping at BowlMax: with 18 items and n = 5, only
        /// 2 are added. A non-positive n adds nothing.
        /// </summary>
        private void RPC_AddFood(long sender, string food, int n)
        {
            if (!m_nview.IsOwner())
            {
                return;
            }
            List<string> l = new List<string>(BowlItems());
            for (int i = 0; i < n && l.Count < BowlMax; i++)
            {
                l.Add(food);
            }
            m_nview.GetZDO().Set(KFood, string.Join(",", l));
        }

        /// <summary>
        /// Removes the oldest entry and hands it to the critter whose Uid matches. If the bowl is
        /// empty or no live critter has that Uid, the bowl is left unchanged.
        /// </summary>
        private void RPC_TakeFood(long sender, long critterUid)
        {
            if (!m_nview.IsOwner())
            {
                return;
            }
            List<string> l = new List<string>(BowlItems());
            if (l.Count == 0)
            {
                return;
            }
            Critter c = null;
            foreach (Critter k in Critter.All)
            {
                if (k && k.Uid == critterUid)
                {
                    c = k;
                    break;
                }
            }
            if (c == null)
            {
                return;
            }
            string f = l[0];
            l.RemoveAt(0);
            m_nview.GetZDO().Set(KFood, string.Join(",", l));
            c.NView.InvokeRPC("CC_Feed", f);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        public static Cage Find(long id)
        {
            if (id == 0L)
            {
                return null;
            }
            foreach (Cage c in All)
            {
                if (c && c.Id == id)
                {
                    return c;
                }
            }
            return null;
        }

        public float FloorY
        {
            get { return transform.position.y + Floor; }
        }

        /// <summary>
        /// Local z 0.62 lies beyond the 0.34 depth limit of Contains, so this point is always
        /// outside the cage, at ground level rather than floor height.
        /// </summary>
        public Vector3 DoorOutside
        {
            get { return transform.TransformPoint(new Vector3(0f, 0f, 0.62f)); }
        }

        public Vector3 HouseDoor
        {
            get { return transform.TransformPoint(new Vector3(0.38f, Floor, 0.08f)); }
        }

        /// <summary>
        /// The test box is slightly larger than the clamp area (0.61 by 0.34 against 0.56 by 0.29),
        /// so a clamped point always counts as inside.
        /// </summary>
        public bool Contains(Vector3 world)
        {
            Vector3 dl = transform.InverseTransformPoint(world);
            return Mathf.Abs(dl.x) <= 0.61f && Mathf.Abs(dl.z) <= 0.34f && dl.y > -0.2f && dl.y < 0.8f;
        }

        /// <summary>
        /// After clamping to the floor box, a point inside the house is pushed out along z just
        /// past its far edge, to -0.31 + 0.34 + 0.01 = 0.04. For example, local (0.4, y, -0.1)
        /// becomes (0.4, Floor, 0.04).
        /// </summary>
        public Vector3 ClampInside(Vector3 world)
        {
            Vector3 l = transform.InverseTransformPoint(world);
            l.x = Mathf.Clamp(l.x, -InX, InX);
            l.z = Mathf.Clamp(l.z, -InZ, InZ);
            if (InHouse(l))
            {
                l.z = House.y + House.height + 0.01f;
            }
            l.y = Floor;
            return transform.TransformPoint(l);
        }

        private static bool InHouse(Vector3 l)
        {
            return l.x > House.x && l.x < House.x + House.width && l.z > House.y && l.z < House.y + House.height;
        }

        /// <summary>
        /// Rejection sampling with up to 12 tries; if every try lands in the house, the fixed
        /// fallback point is used, and it is clear of the house because its x of -0.2 is below
        /// 0.20.
        /// </summary>
        public Vector3 RandomInside()
        {
            for (int t = 0; t < 12; t++)
            {
                Vector3 l = new Vector3(Random.Range(-InX, InX), Floor, Random.Range(-InZ, InZ));
                if (!InHouse(l))
                {
                    return transform.TransformPoint(l);
                }
            }
            return transform.TransformPoint(new Vector3(-0.2f, Floor, 0.1f));
        }

        public int Count()
        {
            long id = Id;
            int n = 0;
            foreach (Critter c in Critter.All)
            {
                if (c && c.CageId == id)
                {
                    n++;
                }
            }
            return n;
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverName()
        {
            return Localization.instance.Localize("$cc_cage");
        }

        /// <summary>
        /// Text is assembled from $ tokens and localized in one pass at the end; the put-in line is
        /// localized separately because it takes the item name as an argument.
        /// </summary>
        public string GetHoverText()
        {
            if (!m_nview || !m_nview.IsValid())
            {
                return "";
            }
            int n = Count();
            string t = "$cc_cage (" + n + "/" + Capacity + ")";
            ItemDrop.ItemData held = Held.HeldItem(Player.m_localPlayer);
            if (held != null)
            {
                t += "\n[<color=yellow><b>$KEY_Use</b></color>] " + Localization.instance.Localize("$cc_put_in", Held.DisplayName(held));
            }
            else
            {
                t += "\n[<color=yellow><b>$KEY_Use</b></color>] $cc_call_home";
            }
            if (n > 0)
            {
                t += "\n[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] $cc_let_out";
            }
            t += "\n$cc_bowl " + FoodCount + "/" + BowlMax + "   [<color=yellow><b>1-8</b></color>] $cc_fill_bowl";
            return Localization.instance.Localize(t);
        }

        /// <summary>
        /// Hold-use is ignored. Alt-use sends CC_Release to every critter in this cage and returns
        /// true even when none were inside.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            Player p = user as Player;
            if (hold || p == null || !m_nview || !m_nview.IsValid())
            {
                return false;
            }
            if (alt)
            {
                long id = Id;
                int n = 0;
                // Iterates a snapshot, so changes to Critter.All during the release calls cannot
                // disturb the loop.
                foreach (Critter c in Critter.All.ToArray())
                {
                    if (c && c.CageId == id)
                    {
                        c.NView.InvokeRPC("CC_Release");
                        n++;
                    }
                }
                if (n > 0)
                {
                    p.Message(MessageHud.MessageType.Center, "$cc_let_out_done");
                }
                return true;
            }
            ItemDrop.ItemData held = Held.HeldItem(p);
            if (held != null)
            {
                return PutIn(p, held);
            }
            CallHome(p);
            return true;
        }

        /// <summary>
        /// Critter items are placed in the cage; other items must be accepted foods. At most 5 are
        /// moved per use, also limited by bowl room and stack size: with 17 in the bowl and a stack
        /// of 10, room is 3, so 3 move. The owner's handler applies the BowlMax cap again.
        /// </summary>
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            Player p = user as Player;
            if (p == null || item == null || !m_nview || !m_nview.IsValid())
            {
                return false;
            }
            if (Held.IsCritterItem(item))
            {
                return PutIn(p, item);
            }
            string prefab = item.m_dropPrefab ? item.m_dropPrefab.name : "";
            if (!Food.Accepts(prefab))
            {
                return false;
            }
            int room = BowlMax - FoodCount;
            if (room <= 0)
            {
                p.Message(MessageHud.MessageType.Center, "$cc_bowl_full");
                return true;
            }
            int n = Mathf.Min(5, room, item.m_stack);
            p.GetInventory().RemoveItem(item, n);
            m_nview.InvokeRPC("CC_AddFood", prefab, n);
            Prefabs.PlayAt("eat_crunch", BowlSpot, 0.5f);
            p.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$cc_bowl_added", n.ToString()));
            return true;
        }

        /// <summary>
        /// A full cage still returns true, with a message, so the use counts as handled. The
        /// critter data is read before the item is removed, then spawned at a random floor point
        /// with random yaw.
        /// </summary>
        private bool PutIn(Player p, ItemDrop.ItemData item)
        {
            if (Count() >= Capacity)
            {
                p.Message(MessageHud.MessageType.Center, "$cc_cage_full");
                return true;
            }
            CritterData d = Held.ReadItem(item);
            if (item.m_equipped)
            {
                p.UnequipItem(item);
            }
            p.GetInventory().RemoveItem(item);
            Critter.Spawn(d, RandomInside(), Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), Id, 0L);
            Prefabs.PlayAt("box_pop", transform.position + Vector3.up * 0.2f, 0.6f);
            return true;
        }

        /// <summary>
        /// Gathers uncaged critters (CageId 0) with valid views within 20 units and sends CC_GoHome
        /// to the nearest ones, up to the free slots. With one occupant and five nearby, only the
        /// three closest are called.
        /// </summary>
        private void CallHome(Player p)
        {
            int free = Capacity - Count();
            if (free <= 0)
            {
                p.Message(MessageHud.MessageType.Center, "$cc_cage_full");
                return;
            }
            List<Critter> pool = new List<Critter>();
            foreach (Critter c in Critter.All)
            {
                if (c && c.NView && c.NView.IsValid() && c.CageId == 0L && Vector3.Distance(c.transform.position, transform.position) < 20f)
                {
                    pool.Add(c);
                }
            }
            pool.Sort((a, b) => Vector3.Distance(a.transform.position, transform.position).CompareTo(Vector3.Distance(b.transform.position, transform.position)));
            int sent = 0;
            foreach (Critter c in pool)
            {
                if (sent >= free)
                {
                    break;
                }
                c.NView.InvokeRPC("CC_GoHome", Id);
                sent++;
            }
            p.Message(MessageHud.MessageType.Center, sent > 0 ? "$cc_called" : "$cc_nobody_to_call");
        }
    }
}
