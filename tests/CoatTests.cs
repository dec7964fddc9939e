/*
 * Checks coat colours on a spawned critter's body and head materials, the hover line, and the
 * emotes for a legendary or unhappy critter, as well as the random rules in Coats for rolling and
 * mixing coat indices. The random tests use a seeded System.Random, so their counts are repeatable
 * and can be held to tight ranges.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static CozyCritters.Tests.Play;

namespace CozyCritters.Tests
{
    /// <summary>Coats: how they look, and the rules that roll and mix them.</summary>
    public class CoatTests
    {
        public CoatTests() => _ = Play.World; // the add-on logs through its loaded plug-in

        /// <summary>
        /// Returns the shared materials of the named child renderer: Body holds fur then belly, and
        /// Head holds the patch colour in slot 1.
        /// </summary>
        static Material[] Materials(Critter c, string part) =>
            c.GetComponentsInChildren<Transform>().First(t => t.name == part).GetComponent<Renderer>().sharedMaterials;

        [Fact]
        public void ACritterWearsItsCoatAndRareShinyOrSadOnesShowIt()
        {
            Fresh(1300);
            var gold = Spawn(Adult(Species.Hamster, 10));
            Assert.Equal(Coats.Hamster[10].Fur, Materials(gold, "Body")[0].color);
            Assert.Equal(Coats.Hamster[10].Belly, Materials(gold, "Body")[1].color);
            Assert.Equal(Coats.Hamster[10].Patch, Materials(gold, "Head")[1].color);
            Assert.Contains("Hamster · Odin's Gold <color=#FFD54A>★★</color>", Hover("CC_Hamster"));
            Assert.True(Within(30f, () => EmoteOver(gold, "Star")));
            // The guinea pig item carries one icon per coat.
            Assert.Equal(Coats.GuineaPig.Length, ObjectDB.instance.GetItemPrefab("CC_GuineaPigItem").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons.Length);

            Fresh(1320);
            var sad = Adult(Species.GuineaPig, 1);
            // A mood of 20 is low enough for the Cloud emote to appear.
            sad.Happy = 20f;
            var c = Spawn(sad);
            Assert.Equal(Coats.GuineaPig[1].Fur, Materials(c, "Body")[0].color);
            Assert.True(Within(30f, () => EmoteOver(c, "Cloud")));
        }

        [Fact]
        public void RollsFollowTheRarityWeights()
        {
            var rng = new System.Random(7);
            var counts = new int[Coats.Hamster.Length];
            // Runs 65050 seeded rolls. The asserted ranges centre on about 10000 for each of coats
            // 0 to 4, 4000 for coat 5, 1300 for coat 8 and 450 for coat 10.
            for (int i = 0; i < 65050; i++) counts[Coats.Roll(Species.Hamster, rng)]++;
            Assert.All(Enumerable.Range(0, 5), i => Assert.InRange(counts[i], 9300, 10700));
            Assert.InRange(counts[5], 3500, 4500);
            Assert.InRange(counts[8], 1050, 1550);
            Assert.InRange(counts[10], 330, 580);
        }

        [Fact]
        public void MixesTakeAParentMostlyAndBlendsNeverInventALegendary()
        {
            var rng = new System.Random(11);
            var counts = new int[Coats.Hamster.Length];
            // Mixing coats 1 and 8 gives each parent about 8100 times in 20000 and their blend
            // about 3100 times. A blend of any two coats from 0 to 9 never gives 10; only two 10s
            // do.
            for (int i = 0; i < 20000; i++) counts[Coats.Mix(Species.Hamster, 1, 8, rng)]++;
            Assert.InRange(counts[1], 7600, 8600);
            Assert.InRange(counts[8], 7600, 8600);
            int blend = Coats.Blend(Species.Hamster, 1, 8);
            Assert.InRange(counts[blend], 2700, 3500);
            for (int a = 0; a < 10; a++)
                for (int b = 0; b < 10; b++)
                    Assert.NotEqual(10, Coats.Blend(Species.Hamster, a, b));
            Assert.Equal(10, Coats.Blend(Species.Hamster, 10, 10));
            // Get clamps indices that are out of range: 99 gives the last coat and -1 the first.
            Assert.Same(Coats.Hamster[10], Coats.Get(Species.Hamster, 99));
            Assert.Same(Coats.Hamster[0], Coats.Get(Species.Hamster, -1));
        }
    }
}
