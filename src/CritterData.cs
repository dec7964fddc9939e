/*
 * Holds one critter's persistent state and converts it between ZDO fields keyed by stable hashes,
 * a pipe-separated string stored in item custom data, and live values. Times are whole network
 * seconds taken from Now. Fullness, age and scale are computed from stored timestamps against the
 * current day length, not counted up per frame. TickHappiness must be called with the current time
 * before Happy is read, so that the elapsed days are applied; it then moves HappyT forward.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace CozyCritters
{
    public class CritterData
    {
        /// <summary>
        /// Field keys are hashes of these strings, so changing a string loses any values already
        /// stored under it.
        /// </summary>
        public static readonly int KSpecies = "cc_species".GetStableHashCode();
        public static readonly int KCoat = "cc_coat".GetStableHashCode();
        public static readonly int KName = "cc_name".GetStableHashCode();
        public static readonly int KBorn = "cc_born".GetStableHashCode();
        public static readonly int KFed = "cc_fed".GetStableHashCode();
        public static readonly int KHappy = "cc_happy".GetStableHashCode();
        public static readonly int KHappyT = "cc_happyT".GetStableHashCode();
        public static readonly int KBred = "cc_bred".GetStableHashCode();

        public const string ItemKey = "cozycritters";

        public static long Now
        {
            // Gives 0 when there is no network instance.
            get { return ZNet.instance ? (long)ZNet.instance.GetTimeSeconds() : 0L; }
        }

        public static float DayLen
        {
            // Day length is kept at 60 s or more, and is 1800 s when there is no environment
            // manager.
            get { return EnvMan.instance ? Mathf.Max(60f, EnvMan.instance.m_dayLengthSec) : 1800f; }
        }

        public Species Species;
        public int Coat;
        public string Name = "";
        public long Born;
        public long Fed;
        /// <summary>
        /// Same default as the ZDO read in FromZDO.
        /// </summary>
        public float Happy = 70f;
        public long HappyT;
        public long Bred;

        public static CritterData FromZDO(ZDO z)
        {
            return new CritterData
            {
                Species = (Species)z.GetInt(KSpecies, 0),
                Coat = z.GetInt(KCoat, 0),
                Name = z.GetString(KName, ""),
                Born = z.GetLong(KBorn, 0L),
                Fed = z.GetLong(KFed, 0L),
                Happy = z.GetFloat(KHappy, 70f),
                HappyT = z.GetLong(KHappyT, 0L),
                Bred = z.GetLong(KBred, 0L)
            };
        }

        public void ToZDO(ZDO z)
        {
            z.Set(KSpecies, (int)Species);
            z.Set(KCoat, Coat);
            z.Set(KName, Name ?? "");
            z.Set(KBorn, Born);
            z.Set(KFed, Fed);
            z.Set(KHappy, Happy);
            z.Set(KHappyT, HappyT);
            z.Set(KBred, Bred);
        }

        public string Serialize()
        {
            var inv = CultureInfo.InvariantCulture;
            // Order is version "1", species, coat, born, fed, happy, happyT, bred, name. The name
            // comes last and is URI-escaped so a '|' in it cannot shift fields; Parse depends on
            // this order and ignores index 0.
            return string.Join("|", new[]
            {
                "1",
                ((int)Species).ToString(inv),
                Coat.ToString(inv),
                Born.ToString(inv),
                Fed.ToString(inv),
                Happy.ToString("0.##", inv),
                HappyT.ToString(inv),
                Bred.ToString(inv),
                Uri.EscapeDataString(Name ?? "")
            });
        }

        public static CritterData Parse(string s)
        {
            var d = new CritterData();
            if (string.IsNullOrEmpty(s)) return d;
            var p = s.Split('|');
            var inv = CultureInfo.InvariantCulture;
            // If the string is short or malformed, fields parsed before the failure keep their
            // values and the rest keep defaults; the partial object is still returned.
            try
            {
                d.Species = (Species)int.Parse(p[1], inv);
                d.Coat = int.Parse(p[2], inv);
                d.Born = long.Parse(p[3], inv);
                d.Fed = long.Parse(p[4], inv);
                d.Happy = float.Parse(p[5], inv);
                d.HappyT = long.Parse(p[6], inv);
                d.Bred = long.Parse(p[7], inv);
                d.Name = Uri.UnescapeDataString(p[8]);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not read critter data '" + s + "': " + e.Message);
            }
            return d;
        }

        public float Fullness(long now)
        {
            // Falls from 1 at feeding to 0 after one day length; with 1800 s days, 900 s since
            // feeding gives 0.5.
            return Mathf.Clamp01(1f - (now - Fed) / DayLen);
        }

        public float GrowDays { get { return 1.5f; } }

        public float Age01(long now)
        {
            // Reaches 1 after 1.5 day lengths; with 1800 s days, an age of 1350 s gives 0.5.
            return Mathf.Clamp01((now - Born) / (DayLen * GrowDays));
        }

        public bool IsAdult(long now) { return Age01(now) >= 1f; }

        public float Scale(long now)
        {
            // Babies start at 55% size and grow linearly; Age01 of 0.5 gives 0.775.
            return Mathf.Lerp(0.55f, 1f, Age01(now));
        }

        public void TickHappiness(long now, bool hasFriends)
        {
            // The first tick only starts the clock.
            if (HappyT == 0L) HappyT = now;
            float days = (now - HappyT) / DayLen;
            // No time passed, or the clock went back: HappyT is left as is, so the gap is applied
            // on a later tick.
            if (days <= 0f) return;
            bool starving = Fullness(now) <= 0f;
            // Happy moves toward a target of 10 when starving, 80 with friends or 65 alone, by at
            // most 30 points per day (45 when starving). Example: Happy 20 with friends after half
            // a day moves by at most 15, giving 35.
            float target = starving ? 10f : (hasFriends ? 80f : 65f);
            float rate = starving ? 45f : 30f;
            float delta = Mathf.Clamp(target - Happy, -rate * days, rate * days);
            Happy = Mathf.Clamp(Happy + delta, 0f, 100f);
            HappyT = now;
        }

        public void AddHappy(float v)
        {
            Happy = Mathf.Clamp(Happy + v, 0f, 100f);
        }
    }
}
