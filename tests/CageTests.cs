/*
 * Tests the cage end to end through the shared Play helpers. Each test starts with Fresh at its
 * own distinct number, then drives play with command strings passed to Run. It checks the returned
 * output, inventory counts, each critter's CageId and values in the ZDOs. Hover picks the object
 * being looked at, so it must come before each "e", "alt" or "use" aimed at that object. "hold"
 * after hovering a hamster picks that hamster up. Results that take time are awaited with Within
 * or "wait".
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static CozyCritters.Tests.Play;

namespace CozyCritters.Tests
{
    /// <summary>The cage: building it, looking at it, putting critters in, calling them home, letting
    /// them out, and its bowl.</summary>
    public class CageTests
    {
        /// <summary>
        /// Key of the bowl's string entry in the cage's ZDO, from hashing the name with
        /// GetStableHashCode. The last test reads it to see which food is left.
        /// </summary>
        static readonly int KBowl = "cc_bowl".GetStableHashCode();

        /// <summary>
        /// Spawns an adult with the given name, put in cage when one is passed and left roaming
        /// when cage is null, as the tests below rely on.
        /// </summary>
        static Critter Named(string name, Cage cage = null)
        {
            var d = Adult();
            d.Name = name;
            return Spawn(d, cage);
        }

        [Fact]
        public void ACageIsBuiltFromTheHammerWithWoodAndResin()
        {
            Fresh(-200);
            // 10 Wood with no Resin fails and names the 2 Resin still needed. The Wood stays, and
            // the second build spends all 10 Wood and 2 Resin, so both counts end at zero.
            Assert.Contains("Not enough Resin: 2 needed", Run("give Wood 10", "build CC_Cage"));
            var output = Run("give Resin 2", "build CC_Cage");
            Assert.Contains("Built Critter cage (needs piece_workbench", output);
            var cage = Cage.All.Single(c => c && Vector3.Distance(c.transform.position, Me.transform.position) < 3f);
            // The cage stands 2 units along world forward from the player, to within 0.01.
            Assert.True(Vector3.Distance(cage.transform.position, Me.transform.position + Vector3.forward * 2f) < 0.01f);
            Assert.Equal(0, Me.GetInventory().CountItems("Wood") + Me.GetInventory().CountItems("Resin"));
            var piece = cage.GetComponent<Piece>();
            Assert.Equal(("Furniture", 1), (piece.m_category, piece.m_comfort));
        }

        [Fact]
        public void LookingAtACageShowsCountHintsAndBowl()
        {
            Fresh(-400);
            var cage = BuildCage();
            // An empty cage offers calling home as its E action and shows no let-out line, since
            // nobody is inside.
            var empty = Hover("CC_Cage");
            Assert.Contains("Critter cage (0/4)\n[<color=yellow><b>E</b></color>] Call critters home", empty);
            Assert.Contains("Bowl: 0/20", empty);
            Assert.DoesNotContain("Let everybody out", empty);
            // Nib is picked up while Bo goes straight into the cage, so the count reads 1/4 and E
            // becomes putting the carried Nib in. With someone inside, Left Shift + E lets
            // everybody out.
            Named("Nib");
            Hover("CC_Hamster");
            Run("hold");
            Named("Bo", cage);
            var text = Hover("CC_Cage");
            Assert.Contains("Critter cage (1/4)\n[<color=yellow><b>E</b></color>] Put Nib in", text);
            Assert.Contains("[<color=yellow><b>Left Shift + E</b></color>] Let everybody out", text);
        }

        [Fact]
        public void CarriedCrittersGoIntoACageWithRoomAndStayWithYouWhenItIsFull()
        {
            Fresh(-600);
            var cage = BuildCage();
            // A goes in by pressing E at the cage while held, which plays box_pop.
            Named("A");
            Hover("CC_Hamster");
            Run("hold");
            Hover("CC_Cage");
            Assert.Contains("[Sound] box_pop volume 0.48", Run("e"));
            Named("B");
            Hover("CC_Hamster");
            Run("hold");
            Hover("CC_Cage");
            // B goes in the other way, by using the carried hamster item from its inventory slot
            // while looking at the cage.
            Run($"use {Slot("CC_HamsterItem")}");
            var inside = Critter.All.Where(c => c && c.CageId == cage.Id).ToList();
            Assert.Equal(new[] { "A", "B" }, inside.Select(c => c.Data.Name).OrderBy(n => n));
            Assert.All(inside, c => Assert.True(cage.Contains(c.transform.position)));
            Assert.Equal(0, Slot("CC_HamsterItem"));

            // A and B plus C and D fill all 4 places, so carrying E and pressing E is refused and
            // E stays held.
            Named("C", cage);
            Named("D", cage);
            Named("E");
            Hover("CC_Hamster");
            Run("hold");
            Hover("CC_Cage");
            // Refused for lack of room, so the held item still reads back as E.
            Assert.Contains("[Center] The cage is full (4 critters)", Run("e"));
            Assert.Equal("E", Held.ReadItem(Held.HeldItem(Me)).Name);
        }

        [Fact]
        public void CallingHomeSendsTheNearestRoamersUpToTheFreePlaces()
        {
            Fresh(-800);
            var cage = BuildCage();
            Hover("CC_Cage");
            // With no roamers yet, calling home finds nobody.
            Assert.Contains("[Center] No free critters nearby", Run("e"));
            Named("In1", cage);
            Named("In2", cage);
            // In1 and In2 take two of the four places, leaving two free. Each roamer is named
            // after a move, so Near, Mid and Far start at x -801, -805 and -810, farther and
            // farther from the player back at -800.
            Run("move -801 0");
            var near = Named("Near");
            Run("move -805 0");
            var mid = Named("Mid");
            Run("move -810 0");
            var far = Named("Far");
            Run("move -800 0");
            Hover("CC_Cage");
            Assert.Contains("[Center] The critters hurry home", Run("e"));
            // Only the two nearest get the cage id in KGoHome, one per free place. Far gets 0.
            Assert.Equal((cage.Id, cage.Id, 0L), (Zdo(near).GetLong(Critter.KGoHome), Zdo(mid).GetLong(Critter.KGoHome), Zdo(far).GetLong(Critter.KGoHome)));
            // Walking home takes time, so arrival is awaited rather than checked at once. After
            // that the cage holds 4 again and a second call reports it full.
            Assert.True(Within(60f, () => near.CageId == cage.Id && mid.CageId == cage.Id));
            Assert.Equal(0L, far.CageId);
            Assert.Contains("[Center] The cage is full (4 critters)", Run("e"));
        }

        [Fact]
        public void LettingOutSetsEachCagedCritterOutsideTheDoor()
        {
            Fresh(-1000);
            var cage = BuildCage();
            var a = Named("A", cage);
            var b = Named("B", cage);
            Hover("CC_Cage");
            // alt is the let-out action. Each caged critter loses its cage id, lands within 0.5 of
            // DoorOutside, and that spot is stored as its KHome.
            Assert.Contains("[Center] The critters scurry out for a walk", Run("alt"));
            foreach (var c in new[] { a, b })
            {
                Assert.Equal(0L, c.CageId);
                Assert.True(Vector3.Distance(c.transform.position, cage.DoorOutside) < 0.5f);
                Assert.Equal(c.transform.position, Zdo(c).GetVec3(Critter.KHome, Vector3.zero));
            }
        }

        [Fact]
        public void TheBowlTakesFoodsFiveAtATimeUpToTwentyAndShowsWhileItHasSome()
        {
            Fresh(-1200);
            var cage = BuildCage();
            var food = cage.GetComponentsInChildren<Transform>(true).Single(t => t.name == "BowlFood").gameObject;
            // Carrot and BeechSeeds go into the bowl and Wood does not. The bowl's food model
            // stays hidden while the bowl is empty.
            Run("give Carrot 50", "give BeechSeeds 3", "give Wood 5", "wait 1");
            Assert.False(food.activeSelf);
            Hover("CC_Cage");
            // At most 5 go in per use: 50 Carrots become 45 and the bowl holds 5. The food model
            // only shows after the next wait.
            var output = Run($"use {Slot("Carrot")}");
            Assert.Contains("[TopLeft] Put 5 into the bowl", output);
            Assert.Contains("[Sound] eat_crunch volume 0.40", output);
            Assert.Equal((5, 45), (cage.FoodCount, Me.GetInventory().CountItems("Carrot")));
            Run("wait 1");
            Assert.True(food.activeSelf);
            // Two more Carrot uses add 10, making 15. The 3 BeechSeeds are less than 5, so the
            // whole stack goes in, making 18.
            Run($"use {Slot("Carrot")}", $"use {Slot("Carrot")}", $"use {Slot("BeechSeeds")}");
            Assert.Equal(18, cage.FoodCount);
            // Only 2 fit before 20, so this use takes 2: 50 - 5 - 5 - 5 - 2 = 33 Carrots left.
            Run($"use {Slot("Carrot")}");
            Assert.Equal((20, 33), (cage.FoodCount, Me.GetInventory().CountItems("Carrot")));
            // A full bowl refuses more and keeps the Carrots.
            Assert.Contains("[Center] The bowl is full", Run($"use {Slot("Carrot")}"));
            // Wood is not food, so nothing moves and the counts stay 20, 33 and 5.
            Run($"use {Slot("Wood")}");
            Assert.Equal((20, 33, 5), (cage.FoodCount, Me.GetInventory().CountItems("Carrot"), Me.GetInventory().CountItems("Wood")));
        }

        [Fact]
        public void HungryCagedCrittersEatFromTheBowlOldestFoodFirst()
        {
            Fresh(-1400);
            var cage = BuildCage();
            Run("give Carrot 1", "give BeechSeeds 1");
            Hover("CC_Cage");
            // The Carrot goes in before the BeechSeeds, so it is the older food.
            Run($"use {Slot("Carrot")}");
            Run($"use {Slot("BeechSeeds")}");
            var d = Adult();
            // Happy at 40 and last fed 0.7 of a day ago leave the critter needing food when it
            // spawns. One meal brings Fullness back to 1 and lifts Happy by about 11 to 13.
            d.Happy = 40f;
            d.Fed = CritterData.Now - (long)(CritterData.DayLen * 0.7f);
            var c = Spawn(d, cage);
            Assert.True(Within(60f, () => cage.FoodCount == 1));
            // The older Carrot was eaten, so only the BeechSeeds remain under KBowl.
            Assert.Equal("BeechSeeds", cage.NView.GetZDO().GetString(KBowl));
            Assert.Equal(1f, c.Data.Fullness(CritterData.Now), 2);
            Assert.InRange(c.Data.Happy, 51f, 53f);
            // One meal is enough: 60 more time units pass and the seeds stay in the bowl.
            Run("wait 60");
            Assert.Equal(1, cage.FoodCount);
        }
    }
}
