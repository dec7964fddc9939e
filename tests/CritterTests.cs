/*
 * Covers the gift box from crafting through opening to a new adult critter, and how a spawned
 * critter answers hover, petting, hand feeding and renaming. Tests send commands through Run and
 * find objects in EngineLoop.Roots or with Nearest. They read state through Data, and the feeding
 * test writes the critter's stored ZDO values directly to set hunger and mood.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static CozyCritters.Tests.Play;

namespace CozyCritters.Tests
{
    /// <summary>Gift boxes and what a critter does when looked at, petted, fed and named.</summary>
    public class CritterTests
    {
        [Fact]
        public void GiftBoxIsCraftedFromCoinsWithoutAStation()
        {
            Fresh(100);
            // 49 coins are one short of the 50 the recipe needs. One more coin crafts the box with
            // no station and uses up every coin.
            Assert.Contains("Not enough Coins: 50 needed", Run("give Coins 49", "craft CC_GiftBox"));
            Assert.Equal(0, Slot("CC_GiftBox"));
            Assert.Contains("Crafted 1 Gift box", Run("give Coins 1", "craft CC_GiftBox"));
            Assert.NotEqual(0, Slot("CC_GiftBox"));
            Assert.Equal(0, Me.GetInventory().CountItems("Coins"));
            // Critter items themselves have no recipe.
            Assert.Contains("No recipe for CC_HamsterItem", Run("craft CC_HamsterItem"));
        }

        [Fact]
        public void OpeningAGiftBoxShakesPopsAndLeavesAnAdultCritterWhereItStood()
        {
            Fresh(200);
            Run("give Coins 50", "craft CC_GiftBox");
            // Using the box spends it and leaves an open box near the player, and that box's
            // position marks where the critter appears.
            Assert.Contains("[Sound] box_shake volume 0.64", Run($"use {Slot("CC_GiftBox")}"));
            Assert.Equal(0, Slot("CC_GiftBox"));
            var box = EngineLoop.Roots.Single(g => g.name == "CC_GiftBoxOpen(Clone)" && Vector3.Distance(g.transform.position, Me.transform.position) < 2f);
            var at = box.transform.position;
            // The pop is heard within 2.6 seconds, but the critter appears only by 2.9 seconds,
            // and the open box lingers for one more second.
            Assert.Contains("[Sound] box_pop", Run("wait 2.6"));
            Assert.Null(Nearest(c => Vector3.Distance(c.transform.position, at) < 0.5f));
            Run("wait 0.3");
            var critter = Nearest(c => Vector3.Distance(c.transform.position, at) < 0.5f);
            Assert.True(critter.Data.IsAdult(CritterData.Now));
            Assert.True(critter.Data.Coat >= 0 && critter.Data.Coat < Coats.For(critter.Species).Length);
            Assert.True(box);
            Run("wait 1");
            Assert.False(box);

            // Past the edge of the ground there is no spot to open the box, so the use is refused
            // and the box stays in the inventory.
            Fresh(3000); // past the edge of the ground
            Run("give Coins 50", "craft CC_GiftBox");
            Assert.Contains("[Center] No room to open the box here", Run($"use {Slot("CC_GiftBox")}"));
            Assert.NotEqual(0, Slot("CC_GiftBox"));
        }

        [Fact]
        public void TheOpenerNamesTheNewFriendTrimmedAndCut()
        {
            Fresh(300);
            Run("give Coins 50", "craft CC_GiftBox");
            Run($"use {Slot("CC_GiftBox")}");
            Assert.Contains("[Prompt] Name your new friend", Run("wait 3"));
            // Leading spaces are trimmed and the name is cut to 13 characters, which gives 'Sir
            // Fluffingt'.
            Run("type    Sir Fluffington the Third");
            Assert.Equal("Sir Fluffingt", Nearest().Data.Name);
        }

        [Fact]
        public void HoverTextShowsNameSpeciesCoatStarsBabyBarsHungerAndKeys()
        {
            Fresh(400);
            // Coat 9 and Born set to now make a baby, and Fed set 3000 seconds back is enough for
            // the Hungry! line to show.
            Spawn(new CritterData { Species = Species.GuineaPig, Coat = 9, Name = "Moony", Born = CritterData.Now, Fed = CritterData.Now - 3000, Happy = 50f });
            var text = Hover("CC_GuineaPig");
            foreach (var part in new[] { "Moony", "Guinea pig · Moonlight <color=#C9A8FF>★</color> · baby", "Food", "Mood", "Hungry!",
                "[<color=yellow><b>E</b></color>] Pet", "[<color=yellow><b>Hold E</b></color>] Pick up",
                "[<color=yellow><b>Left Shift + E</b></color>] Rename", "Feed (berries, carrots, seeds, greens)" })
                Assert.Contains(part, text);
        }

        [Fact]
        public void PettingRaisesMoodAtMostOnceIn20SecondsWithAHopHeartAndHappySound()
        {
            Fresh(500);
            var c = Spawn(Adult());
            Hover("CC_Hamster");
            // A pet raises mood to about 83. A second pet sent at once changes nothing, and one
            // sent after 20 seconds lifts mood to about 90.
            Assert.Contains("[Sound] hamster_happy volume 0.60", Run("e"));
            Assert.True(EmoteOver(c, "Heart"));
            Assert.InRange(c.Data.Happy, 82.5f, 83.5f);
            Run("e");
            Assert.InRange(c.Data.Happy, 82.5f, 83.5f);
            Run("wait 20", "e");
            Assert.InRange(c.Data.Happy, 89.5f, 91.5f);

            // A model whose body and head rest turned and scaled keeps that pose under the hop.
            var anim = c.GetComponentInChildren<CritterAnim>();
            Transform body = anim.transform.Find("Body"), head = anim.transform.Find("Head");
            var turned = Quaternion.Euler(0f, 90f, 0f);
            body.localScale = Vector3.one * 2f;
            body.localRotation = head.localRotation = turned;
            // Rebuild makes the animator take the changed scale and rotations as the rest pose.
            // The body must then stay within one degree of that pose during the hop, while the
            // head may swing up to 45 degrees.
            anim.Rebuild();
            Run("wait 0.2");
            Assert.InRange(body.localScale.y, 1.9f, 2.1f);
            Assert.True(Quaternion.Angle(body.localRotation, turned) < 1f);
            Assert.True(Quaternion.Angle(head.localRotation, turned) < 45f);
        }

        [Fact]
        public void FeedingByHandTakesOnlyItsFoodsWhenHungryAndFavouritesPleaseMore()
        {
            Fresh(600);
            var c = Spawn(Adult());
            // Mood is set to 40 directly in the stored data. The critter starts out not hungry, so
            // the first carrot is refused and kept.
            Zdo(c).Set(CritterData.KHappy, 40f);
            Run("give Carrot 2", "give BeechSeeds 1", "give Wood 1");
            Hover("CC_Hamster");
            Assert.Contains("[Center] Hamster is not hungry right now", Run($"use {Slot("Carrot")}"));
            Assert.Equal(2, Me.GetInventory().CountItems("Carrot"));

            // Setting Fed 600 seconds back makes the critter hungry. A carrot then fills it to 1
            // and adds about 12 mood, taking it from 40 to 52.
            Zdo(c).Set(CritterData.KFed, CritterData.Now - 600);
            Assert.Contains("[Sound] eat_crunch volume 0.64", Run($"use {Slot("Carrot")}"));
            Assert.Equal(1, Me.GetInventory().CountItems("Carrot"));
            Assert.Equal(1f, c.Data.Fullness(CritterData.Now), 2);
            Assert.InRange(c.Data.Happy, 51.5f, 52.5f);

            Zdo(c).Set(CritterData.KFed, CritterData.Now - 600);
            // Seeds, a favourite food, add about 20 mood, from 52 to 72. Wood is not a food, so it
            // is kept and fullness stays below 0.9.
            Run($"use {Slot("BeechSeeds")}");
            Assert.InRange(c.Data.Happy, 71.5f, 72.5f);

            Zdo(c).Set(CritterData.KFed, CritterData.Now - 600);
            Run($"use {Slot("Wood")}");
            Assert.Equal(1, Me.GetInventory().CountItems("Wood"));
            Assert.True(c.Data.Fullness(CritterData.Now) < 0.9f);
        }

        [Fact]
        public void RenamingTakesTheTypedName()
        {
            Fresh(700);
            var c = Spawn(Adult());
            Hover("CC_Hamster");
            Assert.Contains("[Prompt] Rename", Run("alt"));
            Run("type Pip");
            Assert.Equal("Pip", c.Data.Name);
            // The new name leads the hover text in its own colour.
            Assert.StartsWith("<color=#FFD38A>Pip</color>", Hover("CC_Hamster"));
        }
    }
}
