/*
 * Runs critters over simulated time to check how far they roam, where they sleep at night, how
 * their mood drifts, what happens when their cage is removed, and when they breed. Box shapes the
 * ground and walls a critter must respect. ShortDays shrinks the day so breeding and growth fit in
 * a few minutes. CageWithFood builds a stocked cage at a given spot, and Count tallies the live
 * critters assigned to one cage.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static CozyCritters.Tests.Play;

namespace CozyCritters.Tests
{
    /// <summary>Roaming, night, mood over time and babies.</summary>
    public class LifeTests
    {
        /// <summary>
        /// Makes a bare collider of the given size on the named layer and leaves it in the scene.
        /// </summary>
        static GameObject Box(string layer, Vector3 centre, Vector3 size)
        {
            var go = new GameObject("test " + layer) { layer = LayerMask.NameToLayer(layer) };
            go.transform.position = centre;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        [Fact]
        public void OutsideACritterRoamsNearHomeButNotIntoWallsStepsOrWater()
        {
            Fresh(-1600);
            float g = Host.World.GroundY, top = g + 0.3f;
            // A plateau with a pond of bare ground north of z 1.5, a wall east of x -1598.5 and a
            // step up west of x -1601.5.
            Box("terrain", new Vector3(-1600f, g + 0.15f, -4.25f), new Vector3(20f, 0.3f, 11.5f));
            Box("piece", new Vector3(-1598.4f, top + 0.5f, -4f), new Vector3(0.2f, 1f, 12f));
            Box("terrain", new Vector3(-1605f, top + 0.15f, -4f), new Vector3(7f, 0.3f, 12f));
            float water = ZoneSystem.instance.m_waterLevel;
            // The plateau box spans z from -10 to 1.5 at height g + 0.3, so the bare ground north
            // of it sits at g, below water raised to g + 0.15. The old water level is put back in
            // finally.
            ZoneSystem.instance.m_waterLevel = g + 0.15f;
            try
            {
                Run("move -1600 -1");
                var c = Spawn(Adult());
                var home = c.transform.position;
                float far = 0f;
                Assert.False(Within(1200f, () =>
                {
                    var p = c.transform.position;
                    far = Math.Max(far, Vector3.Distance(new Vector3(p.x, 0, p.z), new Vector3(home.x, 0, home.z)));
                    // Fails if, within 1200 seconds, the critter ever goes further than the 4
                    // metre roam radius plus 1.8, crosses the pond edge at z 1.55, the wall at x
                    // -1598.5 or the step at x -1601.55, or leaves the plateau height. It must
                    // still wander more than 1 metre.
                    return far > 4f + 1.8f || p.z > 1.55f || p.x > -1598.5f || p.x < -1601.55f || Math.Abs(p.y - top) > 0.01f;
                }));
                Assert.True(far > 1f);
            }
            finally { ZoneSystem.instance.m_waterLevel = water; }

            Fresh(-1620);
            var cage = BuildCage();
            var caged = Spawn(Adult(), cage);
            Assert.False(Within(300f, () =>
            {
                var l = cage.transform.InverseTransformPoint(caged.transform.position);
                // The caged critter must never leave the cage or enter the cage-local area of x
                // 0.2 to 0.6 and z -0.31 to 0.03.
                return !cage.Contains(caged.transform.position) || (l.x > 0.2f && l.x < 0.6f && l.z > -0.31f && l.z < 0.03f);
            }));
        }

        [Fact]
        public void AtNightCrittersSleepCagedOnesByTheHouseDoorUntilPettedAwake()
        {
            Fresh(-1800);
            var cage = BuildCage();
            var c = Spawn(Adult(), cage);
            // Waits until night. After 30 more seconds, the caged critter is within 0.25 of the
            // cage's house door and sleeping.
            Assert.True(Within(1200f, EnvMan.IsNight));
            Run("wait 30");
            Assert.True(Vector3.Distance(c.transform.position, cage.HouseDoor) < 0.25f);
            Assert.Contains("Zzz... sleeping", Hover("CC_Hamster"));
            Assert.True(Within(20f, () => EmoteOver(c, "Zzz")));
            // A pet wakes it, and 45 seconds later it is asleep again.
            Run("e");
            Assert.DoesNotContain("sleeping", Hover("CC_Hamster"));
            Run("wait 45");
            Assert.Contains("Zzz... sleeping", Hover("CC_Hamster"));
        }

        [Fact]
        public void MoodDriftsTo80WithFriends65AloneAnd10StarvingAndAGoneCageIsForgotten()
        {
            var d = new CritterData { Happy = 40f, Fed = 1000, HappyT = 1000 };
            // Half a day with friends lifts mood from 40 to 55, and half a day alone lowers it
            // from 90 to 75, each moving toward its 80 or 65 target.
            d.TickHappiness(1000 + (long)(CritterData.DayLen / 2), true);
            Assert.Equal(55f, d.Happy, 2);
            d = new CritterData { Happy = 90f, Fed = 1000, HappyT = 1000 };
            d.TickHappiness(1000 + (long)(CritterData.DayLen / 2), false);
            Assert.Equal(75f, d.Happy, 2);
            d = new CritterData { Happy = 50f, Fed = 0, HappyT = 0 };
            // A tick from HappyT 0 keeps mood at 50 and only records 5000 as HappyT. The next half
            // day, still unfed, takes mood down to 27.5.
            d.TickHappiness(5000, false);
            Assert.Equal((50f, 5000L), (d.Happy, d.HappyT));
            d.TickHappiness(5000 + (long)(CritterData.DayLen / 2), false);
            Assert.Equal(27.5f, d.Happy, 2);

            Fresh(-1900);
            var cage = BuildCage();
            var a = Adult();
            a.Happy = 40f;
            // The same data is spawned twice into the cage. The player then moves 30 metres away
            // so the next critter is spawned alone.
            var pair = new[] { Spawn(a, cage), Spawn(a, cage) };
            Run("move -1930 0");
            var alone = Adult();
            alone.Happy = 90f;
            var single = Spawn(alone);
            Run($"wait {CritterData.DayLen / 2}");
            Assert.All(pair, c => Assert.InRange(c.Data.Happy, 53f, 57f));
            Assert.InRange(single.Data.Happy, 73f, 77f);

            Run("move -1900 0");
            Hover("CC_Cage");
            var stood = cage.transform.position;
            // Removing the cage clears the pair's CageId within 30 seconds and leaves them at
            // their stored home position. They then wander more than 0.6 from where the cage
            // stood.
            Assert.Contains("Removed Critter cage", Run("remove"));
            Assert.True(Within(30f, () => pair[0].CageId == 0L));
            Assert.True(Vector3.Distance(pair[0].transform.position, Zdo(pair[0]).GetVec3(Critter.KHome, Vector3.zero)) < 0.05f);
            Assert.True(Within(120f, () => Vector3.Distance(pair[0].transform.position, stood) > 0.6f));
        }

        /// <summary>A day of 60 s (the shortest) for the test's own time.</summary>
        static void ShortDays(Action test)
        {
            // The old day length is restored in finally even if the test throws.
            long day = EnvMan.instance.m_dayLengthSec;
            EnvMan.instance.m_dayLengthSec = 60;
            try { test(); }
            finally { EnvMan.instance.m_dayLengthSec = day; }
        }

        static Cage CageWithFood(float x)
        {
            Run($"move {x} 0");
            var cage = BuildCage();
            Run("give BeechSeeds 20");
            Hover("CC_Cage");
            // Four uses of seeds on the hovered cage stock it with food.
            for (int i = 0; i < 4; i++) Run($"use {Slot("BeechSeeds")}");
            return cage;
        }

        static int Count(Cage cage) => Critter.All.Count(c => c && c.CageId == cage.Id);

        [Fact]
        public void HappyFedAdultsOfOneSpeciesInACageGetABabyTwoDaysAfterTheLastAndItGrows() => ShortDays(() =>
        {
            Fresh(-2200);
            var cage = CageWithFood(-2200);
            var mom = Adult(Species.Hamster, 0);
            mom.Name = "Mo";
            mom.Bred = CritterData.Now;
            var dad = Adult(Species.Hamster, 1);
            dad.Name = "Da";
            dad.Bred = CritterData.Now;
            long start = CritterData.Now;
            Spawn(mom, cage);
            Spawn(dad, cage);
            string said = "";
            while (Count(cage) == 2 && CritterData.Now - start < 300) said += Run("wait 5");
            Assert.InRange(CritterData.Now - start, 115, 300);
            Assert.Matches(@"\[Center\] (Mo and Da|Da and Mo) had a baby!", said);
            var baby = Critter.All.Single(c => c && c.CageId == cage.Id && !c.Data.IsAdult(CritterData.Now));
            Assert.Equal(Species.Hamster, baby.Species);
            // A newborn is scaled about 0.55 to 0.6, grows to about 0.8 after 45 seconds and
            // reaches full size after 95.
            Assert.InRange(baby.transform.localScale.x, 0.55f, 0.6f);
            Run("wait 45");
            Assert.InRange(baby.transform.localScale.x, 0.75f, 0.82f);
            Run("wait 50");
            Assert.Equal(1f, baby.transform.localScale.x);
        });

        [Fact]
        public void NoBabiesAcrossSpeciesOrInAFullCage() => ShortDays(() =>
        {
            Fresh(-2400);
            CritterData Bred(Species s) { var d = Adult(s); d.Bred = CritterData.Now; return d; }
            var mixed = CageWithFood(-2400);
            Spawn(Bred(Species.Hamster), mixed);
            Spawn(Bred(Species.GuineaPig), mixed);
            var full = CageWithFood(-2420);
            for (int i = 0; i < 4; i++) Spawn(Bred(Species.GuineaPig), full);
            Run("wait 250");
            // After 250 seconds the mixed pair still counts 2 and the cage of four still counts 4,
            // so neither cage bred.
            Assert.Equal((2, 4), (Count(mixed), Count(full)));
        });
    }
}
