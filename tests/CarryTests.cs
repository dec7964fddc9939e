/*
 * Checks that a hamster can be lifted into the hand with a held use key, carried as an item that
 * keeps its name and coat, petted there with the attack button, and dropped back into the world or
 * into a cage. Each test starts with Fresh at its own position, hovers the critter, runs commands
 * and then reads the logged lines or the carried item's stored data.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static CozyCritters.Tests.Play;

namespace CozyCritters.Tests
{
    /// <summary>A critter picked up, carried, petted in the hand and let go.</summary>
    public class CarryTests
    {
        /// <summary>
        /// Looked up on every use, so it follows the latest pick-up or drop and is null when
        /// nothing has been picked up.
        /// </summary>
        static ItemDrop.ItemData Carried => Held.HeldItem(Me);

        /// <summary>
        /// Spawns an adult hamster with a known name and coat index, so the carried item's data can
        /// be compared field by field.
        /// </summary>
        static Critter NamedAdult(string name, int coat)
        {
            var d = Adult(Species.Hamster, coat);
            d.Name = name;
            return Spawn(d);
        }

        [Fact]
        public void HoldingTheUseKeyPicksTheCritterUpIntoTheHand()
        {
            Fresh(800);
            var c = NamedAdult("Nib", 5);
            Hover("CC_Hamster");
            var output = Run("hold");
            Assert.Contains("[Center] You picked up Nib", output);
            Assert.Contains("[Hand] handmodel", output);
            // A destroyed Unity object compares false, so this shows the world critter was removed
            // when it went into the hand.
            Assert.False(c);
            Assert.Equal("CC_HamsterItem", Carried.m_dropPrefab.name);
            Assert.Equal(("Nib", 5), (Held.ReadItem(Carried).Name, Held.ReadItem(Carried).Coat));
        }

        [Fact]
        public void AHoldTooSoonOrTooLateAfterThePressOrAFullInventoryLeavesTheCritter()
        {
            Fresh(850);
            var c = NamedAdult("Dot", 0);
            // A hold only counts when it follows an E press within a window: no press at all, a
            // hold right after the press and one 3.1 seconds later are all refused.
            Assert.False(c.Interact(Me, true, false)); // no press before
            Hover("CC_Hamster");
            Run("e");
            Assert.False(c.Interact(Me, true, false));
            Run("wait 3.1");
            Assert.False(c.Interact(Me, true, false));

            // Fifty and then 1550 wood fill the inventory, so the pick-up fails and the critter
            // stays in the world.
            Run("give Wood 50");
            Run("give Wood 1550");
            Assert.Contains("[Center] Your inventory is full", Run("hold"));
            Assert.True(c);
            Assert.Null(Carried);
        }

        [Fact]
        public void TheCarriedModelWearsItsCoatAtTheConfiguredSpotAndSqueaks()
        {
            Fresh(900);
            NamedAdult("Sable", 7);
            Hover("CC_Hamster");
            var fur = ColorUtility.ToHtmlStringRGB(Coats.Hamster[7].Fur);
            Assert.Contains($"[Hand] handmodel at (0.00, 0.00, 0.00) turned (0.0, 0.0, 0.0), colours {fur}", Run("hold"));
            Assert.Contains("[Sound] hamster_squeak", Run("wait 20"));
        }

        [Fact]
        public void AttackPetsTheCarriedCritterInsteadOfSwingingAtMostEvery08Seconds()
        {
            Fresh(1000);
            // With nothing carried, the attack swings as usual.
            Assert.Equal("Attack started", Run("attack").Trim());
            NamedAdult("Tip", 0);
            Hover("CC_Hamster");
            Run("hold", "wait 1");
            // Each attack on a carried critter adds about 4 mood. The second attack, sent at once,
            // adds nothing because of the 0.8 second gap. After a one-second wait another 4 is
            // added, for about 8 in total.
            float before = Held.ReadItem(Carried).Happy;
            var output = Run("attack");
            Assert.Contains("No attack", output);
            Assert.Contains("[Sound] hamster_happy volume 0.48", output);
            Assert.InRange(Held.ReadItem(Carried).Happy, before + 3.9f, before + 4.1f);
            Run("attack");
            Assert.InRange(Held.ReadItem(Carried).Happy, before + 3.9f, before + 4.1f);
            Run("wait 1", "attack");
            Assert.InRange(Held.ReadItem(Carried).Happy, before + 7.9f, before + 8.1f);
        }

        [Fact]
        public void TheItemTooltipPutsNameCoatAndBarsAboveTheGamesText()
        {
            Fresh(1100);
            var d = Adult(Species.GuineaPig, 4);
            d.Name = "Patch";
            d.Born = CritterData.Now;
            Spawn(d);
            Hover("CC_GuineaPig");
            Run("hold");
            var inv = Run("inv");
            // The index order shows the tooltip layout: name first, then the 'Dutch · baby' line
            // (Born is now, so the critter is a baby), then the bars, then the game's own
            // description.
            int name = inv.IndexOf("Patch"), coat = inv.IndexOf("Dutch · baby"), bars = inv.IndexOf("Food <color"), desc = inv.IndexOf("A little friend");
            Assert.True(name >= 0 && name < coat && coat < bars && bars < desc, inv);
        }

        [Fact]
        public void DroppingTheCarriedCritterLetsItRunAtTheDropSpotWithItsData()
        {
            Fresh(1200);
            NamedAdult("Hop", 3);
            Hover("CC_Hamster");
            Run("hold");
            var output = Run($"drop {Slot("CC_HamsterItem")}");
            Assert.Contains("[Hand] empty", output);
            Assert.Equal(0, Slot("CC_HamsterItem"));
            var c = Nearest();
            Assert.Equal(("Hop", 3, 0L), (c.Data.Name, c.Data.Coat, c.CageId));
            // The critter lands one unit along world forward from the player.
            Assert.True(Vector3.Distance(c.transform.position, Me.transform.position + Vector3.forward) < 0.1f);
            Assert.DoesNotContain(EngineLoop.Roots, g => g.name == "CC_HamsterItem(Clone)");

            Fresh(1250);
            var cage = BuildCage();
            Run("move 1250 1"); // the drop spot is the middle of the cage
            foreach (var name in new[] { "In", "Out" })
            {
                Me.m_hovering = NamedAdult(name, 0).gameObject;
                Run("hold");
                // The first critter is dropped into the empty cage and joins it. Before the second
                // drop, three more are spawned inside, making four, so the second critter stays
                // loose with CageId 0.
                if (name == "Out") for (int i = 0; i < 3; i++) Spawn(Adult(), cage);
                Run($"drop {Slot("CC_HamsterItem")}");
                Assert.Equal(name == "In" ? cage.Id : 0L, Critter.All.Single(c => c && c.Data.Name == name).CageId);
            }
        }
    }
}
