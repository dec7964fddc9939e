/*
 * Runs one pet critter on every peer. The owner of the networked object writes state to shared ZDO
 * keys, and every peer reads those keys back to draw coat, size, mood, sleep and hover text.
 * Player actions such as pet, feed, name and cage commands arrive as RPCs that only the owner
 * applies, and the owner then broadcasts a CC_Fx RPC so each client plays the same sound, hop and
 * emote. The static All list of loaded critters is used for counting cage occupants and finding
 * mates. Behaviour is decided in fixed order each frame: half-second visual refresh, ambience,
 * then for the owner only the needs and movement AI.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CozyCritters
{
    // Gentle roamer AI, netview-based and owner-simulated: only the ZDO
    // owner runs steering, needs and breeding, everyone else just renders
    // and plays one-shot RPC effects.
    public class Critter : MonoBehaviour, Hoverable, Interactable, TextReceiver
    {
        /// <summary>
        /// Sent over the network as an int through CC_Fx and cast back in RPC_Fx, so the numeric
        /// values must stay the same on every peer.
        /// </summary>
        public enum Fx { Pet = 1, Eat = 2, EatFav = 3, Born = 4 }
        /// <summary>
        /// Keys are hashed with GetStableHashCode so every peer computes the same integer key for
        /// the same ZDO field.
        /// </summary>
        public static readonly int KCage = "cc_cage".GetStableHashCode();
        public static readonly int KHome = "cc_home".GetStableHashCode();
        public static readonly int KUid = "cc_uid".GetStableHashCode();
        public static readonly int KNamer = "cc_namer".GetStableHashCode();
        public static readonly int KAwake = "cc_awake".GetStableHashCode();
        public static readonly int KGoHome = "cc_gohome".GetStableHashCode();
        public static readonly int KPetT = "cc_petT".GetStableHashCode();
        /// <summary>
        /// Filled in Awake and emptied in OnDestroy, so it holds only critters loaded on this peer;
        /// cage counts and mate searches see nothing beyond that.
        /// </summary>
        public static readonly List<Critter> All = new List<Critter>();

        enum Act { Idle, Walk, Eat, Happy, Sleep, GoEat }
        public Species Species = Species.Hamster;
        public ZNetView NView => m_nview;
        /// <summary>
        /// Returns 0 when the netview is missing or invalid, the same value Awake treats as "no uid
        /// assigned yet".
        /// </summary>
        public long Uid => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(KUid) : 0L;
        public long CageId => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(KCage) : 0L;
        /// <summary>
        /// Builds a new CritterData from the ZDO on every read, with no validity check, so callers
        /// need a valid netview.
        /// </summary>
        public CritterData Data => CritterData.FromZDO(m_nview.GetZDO());

        ZNetView m_nview;
        CritterAnim m_anim;
        AudioSource m_audio;
        Act m_act = Act.Idle;
        /// <summary>
        /// Countdown timers reduced by frame time; m_tick, m_needsTick and m_breedTick start at 0
        /// so each fires on the first frame it is checked.
        /// </summary>
        float m_timer, m_stuck, m_tick, m_needsTick, m_breedTick;
        /// <summary>
        /// Starting at -10 makes a hold without a recent press fall outside the 0.55–3 s pickup
        /// window in Interact.
        /// </summary>
        float m_pressTime = -10f;
        bool m_pickedUp;
        Vector3 m_target, m_lastPos;
        float m_nextSqueak, m_nextEmote;
        float m_cageMissing;
        float m_nextBowl;
        bool m_namePrompted;
        /// <summary>
        /// Starts at -1 so the first half-second tick applies the stored coat unless that stored
        /// value is itself -1.
        /// </summary>
        int m_appliedCoat = -1;
        bool m_bornFxDone;

        void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_anim = GetComponentInChildren<CritterAnim>();
            m_audio = GetComponent<AudioSource>();
            All.Add(this);
            m_lastPos = transform.position;
            // Random first delays of 4–15 s and 5–12 s keep newly loaded critters from squeaking
            // or emoting on the same frame.
            m_nextSqueak = Time.time + UnityEngine.Random.Range(4f, 15f);
            m_nextEmote = Time.time + UnityEngine.Random.Range(5f, 12f);
            // Without a ZDO no RPCs are registered, yet the critter stays in All.
            if (m_nview == null || m_nview.GetZDO() == null) return;
            m_nview.Register("CC_Pet", RPC_Pet);
            m_nview.Register<string>("CC_Feed", RPC_Feed);
            m_nview.Register<string>("CC_Name", RPC_Name);
            m_nview.Register<int>("CC_Fx", RPC_Fx);
            m_nview.Register("CC_Bred", RPC_Bred);
            m_nview.Register<long>("CC_Enter", RPC_Enter);
            m_nview.Register("CC_Release", RPC_Release);
            m_nview.Register<long>("CC_GoHome", RPC_GoHome);
            m_nview.Register<string>("CC_BabyMsg", RPC_BabyMsg);
            // Only the owner assigns a uid, and only once. Two values in 1..int.MaxValue-1 are
            // combined as (a << 31) ^ b, which is nonzero because a is at least 1 and the shift
            // puts it above b's bits.
            if (m_nview.IsOwner() && m_nview.GetZDO().GetLong(KUid) == 0L)
                m_nview.GetZDO().Set(KUid, (((long)UnityEngine.Random.Range(1, int.MaxValue)) << 31) ^ UnityEngine.Random.Range(1, int.MaxValue));
        }

        void OnDestroy() { All.Remove(this); }

        // ---------------------------------------------------------------
        public static Critter Spawn(CritterData d, Vector3 pos, Quaternion rot, long cageId, long namer)
        {
            // Awake already runs inside Instantiate, so the ZDO exists here; the data written next
            // overwrites that fresh ZDO. The spawn point becomes the home used for roaming.
            var go = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(Prefabs.CritterPrefabName(d.Species)), pos, rot);
            var c = go.GetComponent<Critter>();
            var zdo = c.m_nview.GetZDO();
            long now = CritterData.Now;
            if (d.HappyT == 0) d.HappyT = now; // birth / import: start fair, not bored
            d.ToZDO(zdo);
            zdo.Set(KCage, cageId);
            zdo.Set(KHome, pos);
            zdo.Set(KNamer, namer);
            c.m_lastPos = pos;
            return c;
        }

        // ---------------------------------------------------------------
        void Update()
        {
            if (m_nview == null || !m_nview.IsValid()) return;
            var zdo = m_nview.GetZDO();
            long now = CritterData.Now;
            float dt = Time.deltaTime;

            // Half-second refresh that runs on every peer: coat swap, growth scale, sad pose,
            // one-time birth effect and the name prompt.
            m_tick -= dt;
            if (m_tick <= 0f)
            {
                m_tick = 0.5f;
                int coat = zdo.GetInt(CritterData.KCoat);
                if (coat != m_appliedCoat)
                {
                    m_appliedCoat = coat;
                    Looks.ApplyCoat(m_anim.gameObject, Species, coat);
                }
                var d = CritterData.FromZDO(zdo);
                transform.localScale = Vector3.one * d.Scale(now);
                if (m_anim) m_anim.Sad = d.Happy < 30f;
                // Checked once per loaded instance. Because && binds tighter than ||, the effect
                // plays if Born is 0–3 units before now, or if a namer is pending and Fed is under
                // 4 units old.
                if (!m_bornFxDone)
                {
                    m_bornFxDone = true;
                    if (now - d.Born >= 0 && now - d.Born < 4 ||
                        (zdo.GetLong(KNamer) != 0 && now - d.Fed < 4))
                        PlayFx(Fx.Born);
                }
                AskNameIfMine(zdo);
            }

            // Computed from the shared ZDO on each peer, so sleep animation matches the owner
            // without an RPC.
            bool sleeping = IsSleepingTime(zdo, now);
            if (m_anim)
            {
                Vector3 cur = transform.position;
                // Speed comes from horizontal displacement since the last frame, so it works
                // whether this peer moved the transform or the network did.
                float spd = dt > 0 ? new Vector3(cur.x - m_lastPos.x, 0, cur.z - m_lastPos.z).magnitude / dt : 0f;
                m_lastPos = cur;
                m_anim.Speed = spd;
                // The sleep pose needs near-stillness (under 0.05 m/s), so a critter still walking
                // to its house at night keeps its walk animation.
                m_anim.Sleeping = sleeping && spd < 0.05f;
            }

            LocalAmbience(sleeping, zdo);
            if (!m_nview.IsOwner()) return;

            OwnerNeeds(zdo, now, dt);
            OwnerAI(zdo, now, dt, sleeping);
        }

        static bool IsSleepingTime(ZDO zdo, long now)
        {
            // Night puts the critter to sleep unless KAwake is still in the future; pet, feed and
            // go-home push KAwake forward.
            return EnvMan.IsNight() && now > zdo.GetLong(KAwake);
        }

        // ---- everywhere: squeaks, zzz, clouds and stars --------------
        void LocalAmbience(bool sleeping, ZDO zdo)
        {
            float t = Time.time;
            if (t > m_nextSqueak)
            {
                // While asleep the squeak timer is reused to show Zzz every 7–14 s instead of a
                // sound.
                if (sleeping)
                {
                    m_nextSqueak = t + UnityEngine.Random.Range(7f, 14f);
                    Emote.Show(Emote.Kind.Zzz, transform, HeadHeight());
                }
                else
                {
                    m_nextSqueak = t + UnityEngine.Random.Range(10f, 30f);
                    if (UnityEngine.Random.value < 0.55f) PlayVoice(false);
                }
            }
            if (!sleeping && t > m_nextEmote)
            {
                m_nextEmote = t + UnityEngine.Random.Range(14f, 26f);
                // Missing happiness defaults to 70, and the 30 threshold matches the sad pose set
                // in Update.
                if (zdo.GetFloat(CritterData.KHappy, 70f) < 30f)
                    Emote.Show(Emote.Kind.Cloud, transform, HeadHeight());
                else if (Coats.Get(Species, zdo.GetInt(CritterData.KCoat)).Shiny)
                    Emote.Show(Emote.Kind.Star, transform, HeadHeight());
            }
        }

        float HeadHeight() => (Species == Species.GuineaPig ? 0.32f : 0.27f) * transform.localScale.y;

        // ---- owner: happiness, cage recovery, breeding ---------------
        void OwnerNeeds(ZDO zdo, long now, float dt)
        {
            // Runs once per 10 s of frame time on the owner; every increment below assumes that 10
            // s step.
            m_needsTick -= dt;
            if (m_needsTick > 0f) return;
            m_needsTick = 10f;
            var d = CritterData.FromZDO(zdo);
            long cage = zdo.GetLong(KCage);
            // The count includes this critter, so crowded means at least one other loaded critter
            // of any species shares the cage.
            bool crowded = cage != 0 && CountInCage(cage) > 1;
            d.TickHappiness(now, crowded);
            zdo.Set(CritterData.KHappy, d.Happy);
            zdo.Set(CritterData.KHappyT, d.HappyT);

            if (cage != 0)
            {
                // Each missing check adds 10, so two misses in a row (about 20 s) release the
                // critter in place and make its current position home. A single successful find
                // resets the count.
                if (Cage.Find(cage) == null)
                {
                    m_cageMissing += 10f;
                    if (m_cageMissing >= 20f) { zdo.Set(KCage, 0L); zdo.Set(KHome, transform.position); }
                }
                else m_cageMissing = 0f;
            }

            // Starting from 0 the first needs tick breeds at once, then the counter goes 30, 20,
            // 10, 0, so TryBreed runs on every third needs tick, about every 30 s.
            m_breedTick -= 10f;
            if (m_breedTick <= 0f)
            {
                m_breedTick = 30f;
                TryBreed(zdo, d, now);
            }
        }

        static int CountInCage(long cageId)
        {
            int n = 0;
            // Counts every valid critter on this peer whose CageId matches, regardless of species.
            foreach (var c in All) if (c && c.m_nview && c.m_nview.IsValid() && c.CageId == cageId) n++;
            return n;
        }

        /// <summary>
        /// Needs adulthood, fullness above 0.15, happiness of at least 60 and at least two DayLen
        /// since this critter last bred.
        /// </summary>
        bool CanBreed(CritterData d, long now) =>
            d.IsAdult(now) && d.Fullness(now) > 0.15f && d.Happy >= 60f && now - d.Bred >= CritterData.DayLen * 2f;

        void TryBreed(ZDO zdo, CritterData d, long now)
        {
            if (!Plugin.Breeding.Value) return;
            long cageId = zdo.GetLong(KCage);
            if (cageId == 0 || !CanBreed(d, now)) return;
            var cage = Cage.Find(cageId);
            // Breeding stops once the loaded occupants reach Cage.Capacity, so a baby never pushes
            // the count past it.
            if (cage == null || CountInCage(cageId) >= Cage.Capacity) return;

            long uid = zdo.GetLong(KUid);
            Critter mate = null;
            // Takes the first qualifying mate in All order; the mate's data is read from its own
            // ZDO copy on this peer.
            foreach (var o in All)
                if (o != this && o && o.m_nview && o.m_nview.IsValid() && o.Species == Species &&
                    o.CageId == cageId && CanBreed(o.Data, now)) { mate = o; break; }
            if (mate == null || mate.Uid < uid) return; // lower uid acts, so the pair rolls once

            // Each 30 s roll succeeds with probability 30 / (0.75 × DayLen). For example, with
            // DayLen 1200 that is 30 / 900, about 3.3 % per roll.
            float chance = 30f / (CritterData.DayLen * 0.75f);
            if (UnityEngine.Random.value > chance) return;

            var md = mate.Data;
            // A System.Random seeded from Unity's generator is handed to Coats.Mix to pick the
            // baby's coat.
            var rng = new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
            // Spawn gets namer 0, so no name prompt follows a birth.
            var baby = new CritterData { Species = Species, Coat = Coats.Mix(Species, d.Coat, md.Coat, rng), Born = now, Fed = now, Happy = 75f };
            Spawn(baby, cage.RandomInside(), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), cageId, 0L);
            zdo.Set(CritterData.KBred, now);
            // The mate's owner may be another peer; CC_Bred makes that owner stamp its own KBred
            // so both parents share the cooldown.
            mate.m_nview.InvokeRPC("CC_Bred");
            // An unnamed parent is shown by its species key, which RPC_BabyMsg localizes on each
            // client.
            string na = string.IsNullOrEmpty(d.Name) ? "$cc_" + Species.ToString().ToLowerInvariant() : d.Name;
            string nb = string.IsNullOrEmpty(md.Name) ? "$cc_" + Species.ToString().ToLowerInvariant() : md.Name;
            // The two names are joined with a newline, the separator RPC_BabyMsg splits on.
            m_nview.InvokeRPC(ZNetView.Everybody, "CC_BabyMsg", na + "\n" + nb);
        }

        void RPC_BabyMsg(long sender, string names)
        {
            var p = Player.m_localPlayer;
            // Only local players within 40 m of the critter see the birth message.
            if (!p || Vector3.Distance(p.transform.position, transform.position) > 40f) return;
            string[] n = names.Split('\n');
            // The length check keeps a message without a newline from indexing past the array.
            string msg = Localization.instance.Localize("$cc_baby_born", Localization.instance.Localize(n[0]),
                n.Length > 1 ? Localization.instance.Localize(n[1]) : "");
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, msg);
        }

        void RPC_Bred(long sender) { if (m_nview.IsOwner()) m_nview.GetZDO().Set(CritterData.KBred, CritterData.Now); }

        // ---- owner: wander / eat from bowl / go home -----------------
        float Speed => (Species == Species.GuineaPig ? 0.38f : 0.5f) * (transform.localScale.x < 0.9f ? 0.8f : 1f);

        /// <summary>
        /// Priority order: a pending go-home trip overrides everything, then night sleep, then the
        /// idle, walk and eat state machine.
        /// </summary>
        void OwnerAI(ZDO zdo, long now, float dt, bool sleepingTime)
        {
            long cageId = zdo.GetLong(KCage);
            var cage = cageId != 0 ? Cage.Find(cageId) : null;

            long goHome = zdo.GetLong(KGoHome);
            if (goHome != 0)
            {
                var c = Cage.Find(goHome);
                // The trip is dropped if the target cage is gone or full by its own Count, which
                // may differ from CountInCage.
                if (c == null || c.Count() >= Cage.Capacity) { zdo.Set(KGoHome, 0L); }
                else
                {
                    m_target = c.DoorOutside;
                    // Arriving within 0.25 m of the outside door, or being blocked for over 6 s in
                    // total, teleports the critter inside via EnterCage.
                    if (Flat(transform.position - m_target) < 0.25f || m_stuck > 6f) { EnterCage(c); return; }
                    if (!Step(cage, dt)) m_stuck += dt;
                    return;
                }
            }

            // Eating and happy animations finish before sleep takes over. Until blocked for 4 s
            // the critter walks to a point jittered up to 8 cm around its house door.
            if (sleepingTime && m_act != Act.Eat && m_act != Act.Happy)
            {
                if (cage != null && Flat(transform.position - cage.HouseDoor) > 0.22f && m_stuck < 4f)
                {
                    m_target = cage.HouseDoor + VecExt.Flat(UnityEngine.Random.insideUnitSphere) * 0.08f;
                    if (!Step(cage, dt)) m_stuck += dt;
                }
                m_act = Act.Sleep;
                return;
            }
            // The first awake frame after sleep clears the stuck time and idles 1–3 s before
            // choosing anything.
            if (m_act == Act.Sleep) { m_act = Act.Idle; m_timer = UnityEngine.Random.Range(1f, 3f); m_stuck = 0f; }

            switch (m_act)
            {
                case Act.Idle:
                    m_timer -= dt;
                    if (m_timer <= 0f)
                    {
                        // Goes for the bowl only when fullness is below 0.35, the bowl has food
                        // and 20 s have passed since the last bowl visit.
                        if (cage != null && Time.time > m_nextBowl && cage.FoodCount > 0 &&
                            CritterData.FromZDO(zdo).Fullness(now) < 0.35f)
                        {
                            m_act = Act.GoEat;
                            m_target = cage.BowlSpot + VecExt.Flat(UnityEngine.Random.insideUnitSphere) * 0.07f;
                            m_stuck = 0f; m_timer = 10f;
                        }
                        else if (ChooseTarget(cage, zdo)) { m_act = Act.Walk; m_stuck = 0f; m_timer = 8f; }
                        else m_timer = UnityEngine.Random.Range(1f, 3f);
                    }
                    break;
                case Act.GoEat:
                    m_timer -= dt;
                    if (!Step(cage, dt)) m_stuck += dt;
                    // Checked after Step because Step accepts a null cage; without a cage the trip
                    // is abandoned.
                    if (cage == null) { m_act = Act.Idle; break; }
                    // Ends on arrival within 6 cm, after 10 s, or after 2 s blocked. The 20 s
                    // cooldown starts whether or not food is actually taken, and the cage's owner
                    // handles CC_TakeFood with this critter's uid.
                    if (Flat(transform.position - m_target) < 0.06f || m_timer <= 0f || m_stuck > 2f)
                    {
                        m_nextBowl = Time.time + 20f;
                        transform.rotation = Quaternion.LookRotation(VecExt.Flat(cage.BowlCenter - transform.position).normalized);
                        cage.NView.InvokeRPC("CC_TakeFood", zdo.GetLong(KUid));
                        m_act = Act.Idle; m_timer = 1f;
                    }
                    break;
                case Act.Walk:
                    m_timer -= dt;
                    // A walk stops on the first blocked step, after 8 s, or within 5 cm, then
                    // idles 1.5–6 s.
                    if (!Step(cage, dt) || m_timer <= 0f || Flat(transform.position - m_target) < 0.05f)
                    { m_act = Act.Idle; m_timer = UnityEngine.Random.Range(1.5f, 6f); }
                    break;
                case Act.Eat:
                case Act.Happy:
                    m_timer -= dt;
                    if (m_timer <= 0f) { m_act = Act.Idle; m_timer = UnityEngine.Random.Range(1f, 3f); }
                    break;
            }
        }

        static float Flat(Vector3 v) => new Vector3(v.x, 0, v.z).magnitude;

        bool ChooseTarget(Cage cage, ZDO zdo)
        {
            // Caged critters pick any inside point with no wall check.
            if (cage != null) { m_target = cage.RandomInside(); return true; }
            Vector3 home = zdo.GetVec3(KHome, transform.position);
            float radius = Plugin.RoamRadius.Value;
            // Up to six tries. Each tries a point 0.4–1.8 m away; a point beyond the roam radius
            // from home is replaced by a 0.4–1.2 m step back toward home. A solid hit along the
            // path rejects the try, and after six failures the caller idles and tries again later.
            for (int i = 0; i < 6; i++)
            {
                Vector3 dir = VecExt.Flat(UnityEngine.Random.insideUnitSphere).normalized;
                Vector3 p = transform.position + dir * UnityEngine.Random.Range(0.4f, 1.8f);
                if (Flat(p - home) > radius) p = transform.position + VecExt.Flat(home - transform.position).normalized * UnityEngine.Random.Range(0.4f, 1.2f);
                if (Physics.Raycast(transform.position + Vector3.up * 0.08f, VecExt.Flat(p - transform.position).normalized,
                    Flat(p - transform.position), Prefabs.SolidMask)) continue;
                m_target = p;
                return true;
            }
            return false;
        }

        // Terrain-following step: ray down from just ahead, refuse steep or
        // underwater targets, keep y glued to the ground.
        bool Step(Cage cage, float dt)
        {
            Vector3 pos = transform.position;
            Vector3 to = VecExt.Flat(m_target - pos);
            float dist = to.magnitude;
            // Within 2 cm counts as a successful step without moving.
            if (dist < 0.02f) return true;
            Vector3 dir = to / dist;
            // Capping the move at the remaining distance prevents overshooting and oscillating
            // around the target.
            Vector3 next = pos + dir * Mathf.Min(Speed * dt, dist);

            // Inside a cage the move is clamped to the cage and held at its floor height, with no
            // raycasts.
            if (cage != null && cage.Contains(pos))
            {
                next = cage.ClampInside(next);
                next.y = cage.FloorY;
            }
            else
            {
                // A wall or obstacle within 16 cm ahead, probed 8 cm above the feet, blocks the
                // step.
                if (Physics.Raycast(pos + Vector3.up * 0.08f, dir, 0.16f, Prefabs.SolidMask)) return false;
                // The ray starts 35 cm above the next point and reaches 0.9 m down, so ground from
                // 0.35 m above to 0.55 m below is found.
                if (!Physics.Raycast(next + Vector3.up * 0.35f, Vector3.down, out var g, 0.9f, Prefabs.GroundMask)) return false;
                float rise = g.point.y - pos.y;
                // Climbs up to 0.26 m and drops up to 0.4 m per step; anything steeper counts as
                // blocked.
                if (rise > 0.26f || rise < -0.4f) return false;
                // don't step onto terrain below the waterline
                if (ZoneSystem.instance && g.point.y < ZoneSystem.instance.m_waterLevel - 0.05f &&
                    g.collider.gameObject.layer == LayerMask.NameToLayer("terrain")) return false;
                next.y = g.point.y;
            }

            transform.position = next;
            // Turns toward the move direction at up to 400 degrees per second.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), 400f * dt);
            return true;
        }

        /// <summary>
        /// Clears the go-home order, moves the critter into the cage and plays the pet effect on
        /// every client; KHome is left as it was.
        /// </summary>
        void EnterCage(Cage cage)
        {
            var zdo = m_nview.GetZDO();
            zdo.Set(KGoHome, 0L);
            zdo.Set(KCage, cage.Id);
            transform.position = cage.RandomInside();
            m_lastPos = transform.position;
            m_stuck = 0f;
            m_act = Act.Happy; m_timer = 1f;
            m_nview.InvokeRPC(ZNetView.Everybody, "CC_Fx", (int)Fx.Pet);
        }

        void RPC_Enter(long sender, long cageId) { if (m_nview.IsOwner()) { var c = Cage.Find(cageId); if (c != null) EnterCage(c); } }
        void RPC_GoHome(long sender, long cageId)
        {
            if (!m_nview.IsOwner()) return;
            m_nview.GetZDO().Set(KGoHome, cageId);
            // Keeps IsSleepingTime false for 120 units, which also keeps the sleep pose and
            // sleeping hover text off on every peer during the trip.
            m_nview.GetZDO().Set(KAwake, CritterData.Now + 120);
            m_stuck = 0f;
        }
        /// <summary>
        /// The cage is cleared even if the cage object can't be found. A found cage places the
        /// critter within 0.3 m of its outside door, snapped to the ground when the ray hits, and
        /// that spot becomes the new roaming home.
        /// </summary>
        void RPC_Release(long sender)
        {
            if (!m_nview.IsOwner()) return;
            var zdo = m_nview.GetZDO();
            var cage = Cage.Find(zdo.GetLong(KCage));
            zdo.Set(KCage, 0L);
            if (cage == null) return;
            Vector3 p = cage.DoorOutside + VecExt.Flat(UnityEngine.Random.insideUnitSphere) * 0.3f;
            if (Physics.Raycast(p + Vector3.up * 0.5f, Vector3.down, out var g, 1.5f, Prefabs.GroundMask)) p.y = g.point.y;
            transform.position = p; m_lastPos = p;
            zdo.Set(KHome, p);
            m_act = Act.Idle; m_timer = 0.5f;
        }

        // ---------------------------------------------------------------
        // Hoverable / Interactable
        public float GetHoverOffset() => 0f;
        /// <summary>
        /// Falls back to the localized species name when no name is stored.
        /// </summary>
        public string GetHoverName()
        {
            if (!m_nview || !m_nview.IsValid()) return "";
            string n = m_nview.GetZDO().GetString(CritterData.KName);
            return string.IsNullOrEmpty(n) ? Localization.instance.Localize(SpeciesName) : n;
        }
        string SpeciesName => Species == Species.GuineaPig ? "$cc_guineapig" : "$cc_hamster";

        /// <summary>
        /// Built from $ tokens and localized in a single call at the end; the custom name is
        /// inserted too, so a name containing $ tokens would also be localized.
        /// </summary>
        public string GetHoverText()
        {
            if (!m_nview || !m_nview.IsValid()) return "";
            var zdo = m_nview.GetZDO();
            var d = CritterData.FromZDO(zdo);
            long now = CritterData.Now;
            var coat = Coats.Get(Species, d.Coat);

            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(d.Name)) sb.Append("<color=#FFD38A>").Append(d.Name).Append("</color>\n");
            sb.Append(SpeciesName).Append(" · $cc_coat_").Append(coat.Key);
            // Rare gets one purple star and Legendary two gold ones; rarities below Rare get none.
            if (coat.Rarity >= Rarity.Rare) sb.Append(coat.Rarity == Rarity.Legendary ? " <color=#FFD54A>★★</color>" : " <color=#C9A8FF>★</color>");
            if (!d.IsAdult(now)) sb.Append(" · $cc_baby");
            sb.Append('\n').Append(Bars(d.Fullness(now), d.Happy));

            // Sleeping is shown instead of hungry when both apply.
            if (IsSleepingTime(zdo, now)) sb.Append("\n<color=#9FB7FF>$cc_sleeping</color>");
            else if (d.Fullness(now) <= 0f) sb.Append("\n<color=#FF9A9A>$cc_hungry</color>");
            sb.Append("\n[<color=yellow><b>$KEY_Use</b></color>] $cc_pet");
            sb.Append("\n[<color=yellow><b>$cc_hold $KEY_Use</b></color>] $cc_pickup");
            sb.Append("\n[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] $hud_rename");
            sb.Append("\n[<color=yellow><b>1-8</b></color>] $cc_feed");
            return Localization.instance.Localize(sb.ToString());
        }

        /// <summary>
        /// Each bar has 5 symbols. Fullness 0.6 gives ceil(2.99) = 3 filled, happiness 61 gives
        /// ceil(3.04) = 4, and 0 gives ceil(-0.01) = 0. The -0.01 keeps an exact multiple from
        /// rounding up one step.
        /// </summary>
        public static string Bars(float fullness, float happy)
        {
            int f = Mathf.CeilToInt(fullness * 5f - 0.01f);
            int h = Mathf.CeilToInt(happy / 20f - 0.01f);
            var sb = new StringBuilder("$cc_food ");
            sb.Append("<color=#E9B872>").Append('●', Mathf.Clamp(f, 0, 5)).Append("</color><color=#5A5048>").Append('●', 5 - Mathf.Clamp(f, 0, 5)).Append("</color>");
            sb.Append("   $cc_mood ");
            sb.Append("<color=#FF6F91>").Append('♥', Mathf.Clamp(h, 0, 5)).Append("</color><color=#5A5048>").Append('♥', 5 - Mathf.Clamp(h, 0, 5)).Append("</color>");
            return sb.ToString();
        }

        /// <summary>
        /// Alt-tap opens rename, and a plain tap pets and records the press time. Holding picks up
        /// only while 0.55–3 s have passed since the last tap and no pickup has happened on this
        /// instance.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (!m_nview || !m_nview.IsValid() || !(user is Player p)) return false;
            if (alt && !hold) { TextInput.instance.RequestText(this, "$hud_rename", 16); return true; }
            if (!hold)
            {
                m_pressTime = Time.time;
                m_nview.InvokeRPC("CC_Pet");
                return true;
            }
            if (!m_pickedUp && Time.time - m_pressTime > 0.55f && Time.time - m_pressTime < 3f)
            {
                PickUp(p);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Too-full critters (above 0.8) show a message and return true so the item is not used
        /// elsewhere, but nothing is consumed. Otherwise one item is removed locally and the owner
        /// applies the feeding.
        /// </summary>
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            if (!m_nview || !m_nview.IsValid() || item == null) return false;
            string prefab = item.m_dropPrefab ? item.m_dropPrefab.name : "";
            if (!Food.Accepts(prefab)) return false;
            if (Data.Fullness(CritterData.Now) > 0.8f)
            {
                user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$cc_not_hungry", GetHoverName()));
                return true;
            }
            user.GetInventory().RemoveOneItem(item);
            m_nview.InvokeRPC("CC_Feed", prefab);
            return true;
        }

        /// <summary>
        /// A full inventory is reported when Held.GiveItem returns null, and the critter then
        /// stays. Ownership is claimed before ZNetScene.Destroy removes the networked object.
        /// </summary>
        void PickUp(Player p)
        {
            var d = Data;
            if (Held.GiveItem(p, d) == null) { p.Message(MessageHud.MessageType.Center, "$inventory_full"); return; }
            m_pickedUp = true;
            p.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$cc_picked_up", GetHoverName()));
            m_nview.ClaimOwnership();
            ZNetScene.instance.Destroy(gameObject);
        }

        // ---------------------------------------------------------------
        // TextReceiver (naming)
        public string GetText() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetString(CritterData.KName) : "";
        /// <summary>
        /// Naming is routed to the owner, who trims and stores it.
        /// </summary>
        public void SetText(string text) => m_nview.InvokeRPC("CC_Name", text ?? "");

        /// <summary>
        /// Runs only on the client of the player stored as namer, once per instance, and only while
        /// no other text input is open.
        /// </summary>
        void AskNameIfMine(ZDO zdo)
        {
            if (m_namePrompted) return;
            long namer = zdo.GetLong(KNamer);
            var p = Player.m_localPlayer;
            if (namer == 0 || p == null || p.GetPlayerID() != namer || TextInput.IsVisible()) return;
            m_namePrompted = true;
            TextInput.instance.RequestText(this, "$cc_name_it", 16);
            m_nview.InvokeRPC("CC_Name", "\x01"); // cleared first
        }

        /// <summary>
        /// Any name RPC clears the pending namer, so the prompt is not shown again. The \x01 marker
        /// stops there, while real text is trimmed and cut to 16 characters. An empty result stores
        /// an empty name, so hover falls back to the species.
        /// </summary>
        void RPC_Name(long sender, string text)
        {
            if (!m_nview.IsOwner()) return;
            m_nview.GetZDO().Set(KNamer, 0L);
            if (text == "\x01") return;
            text = text.Trim();
            if (text.Length > 16) text = text.Substring(0, 16);
            m_nview.GetZDO().Set(CritterData.KName, text);
            m_nview.InvokeRPC(ZNetView.Everybody, "CC_Fx", (int)Fx.Pet);
        }

        // ---------------------------------------------------------------
        // RPCs
        void RPC_Pet(long sender)
        {
            // Petting wakes a sleeper for 40 units and always plays the happy reaction, but adds
            // happiness (+8, capped at 100) at most once per 20 units.
            if (!m_nview.IsOwner()) return;
            var zdo = m_nview.GetZDO();
            long now = CritterData.Now;
            if (IsSleepingTime(zdo, now)) zdo.Set(KAwake, now + 40);
            if (now - zdo.GetLong(KPetT) >= 20)
            {
                zdo.Set(KPetT, now);
                zdo.Set(CritterData.KHappy, Mathf.Clamp(zdo.GetFloat(CritterData.KHappy, 70f) + 8f, 0f, 100f));
            }
            m_act = Act.Happy; m_timer = 1.3f;
            m_nview.InvokeRPC(ZNetView.Everybody, "CC_Fx", (int)Fx.Pet);
        }

        /// <summary>
        /// Stamps Fed and wakes the critter for 40 units. Favourite food gives +20 happiness and
        /// other food +12; the 3.2 s eat state matches the Eat(3.2f) animation in PlayFx.
        /// </summary>
        void RPC_Feed(long sender, string food)
        {
            if (!m_nview.IsOwner()) return;
            var zdo = m_nview.GetZDO();
            long now = CritterData.Now;
            zdo.Set(CritterData.KFed, now);
            zdo.Set(KAwake, now + 40);
            bool fav = Food.IsFavourite(Species, food);
            zdo.Set(CritterData.KHappy, Mathf.Clamp(zdo.GetFloat(CritterData.KHappy, 70f) + (fav ? 20f : 12f), 0f, 100f));
            m_act = Act.Eat; m_timer = 3.2f;
            m_nview.InvokeRPC(ZNetView.Everybody, "CC_Fx", (int)(fav ? Fx.EatFav : Fx.Eat));
        }

        /// <summary>
        /// Values outside the Fx cases match no branch and play nothing.
        /// </summary>
        void RPC_Fx(long sender, int fx) => PlayFx((Fx)fx);

        void PlayFx(Fx fx)
        {
            switch (fx)
            {
                case Fx.Pet:
                    m_anim?.Hop();
                    PlayVoice(true);
                    Emote.Show(Emote.Kind.Heart, transform, HeadHeight());
                    break;
                case Fx.Eat:
                case Fx.EatFav:
                    m_anim?.Eat(3.2f);
                    Play("eat_crunch", 0.8f);
                    if (fx == Fx.EatFav) Emote.Show(Emote.Kind.Heart, transform, HeadHeight());
                    break;
                case Fx.Born:
                    Play("box_pop", 0.9f);
                    Emote.Show(Emote.Kind.Star, transform, HeadHeight());
                    m_anim?.Hop();
                    break;
            }
        }

        /// <summary>
        /// For hamsters the condition picks between "hamster_happy" and "hamster_squeak" followed
        /// by 1, 2 or 3, since the int Range excludes its maximum.
        /// </summary>
        public void PlayVoice(bool happy)
        {
            if (Species == Species.GuineaPig)
                Play(happy
                    ? (UnityEngine.Random.value < 0.5f ? "guinea_purr" : "guinea_wheek")
                    : (UnityEngine.Random.value < 0.6f ? "guinea_chut" : "guinea_wheek"), 0.8f);
            else
                Play(happy ? "hamster_happy" : "hamster_squeak" + UnityEngine.Random.Range(1, 4), 0.75f);
        }

        /// <summary>
        /// Silent if the clip or AudioSource is missing. Small critters (scale x under 0.9) get
        /// pitch raised by 18 %, and volume is scaled by the configured setting.
        /// </summary>
        void Play(string clip, float vol)
        {
            var c = Prefabs.Sound(clip);
            if (c && m_audio)
            {
                m_audio.pitch = UnityEngine.Random.Range(0.93f, 1.08f) * (transform.localScale.x < 0.9f ? 1.18f : 1f);
                m_audio.PlayOneShot(c, vol * Plugin.Volume.Value);
            }
        }
    }
}
