/*
 * Checks two pieces of critter logic that need no world updates: Bars, which draws food and mood
 * as five filled or empty symbols each, and the item string that carries CritterData through
 * Serialize and Parse.
 */
using Xunit;

namespace CozyCritters.Tests
{
    /// <summary>The bars shown for food and mood, and critter data carried in an item.</summary>
    public class RuleTests
    {
        public RuleTests() => _ = Play.World; // the add-on logs through its loaded plug-in

        [Fact]
        public void BarsRoundUpToFifthsWithoutCountingExactMultiplesTwice()
        {
            // Food of 0.6 fills exactly three fifths and mood of 40 exactly two. Values of 0.61
            // and 41 round up to four and three, and zeros leave the filled part empty.
            Assert.Equal("$cc_food <color=#E9B872>●●●</color><color=#5A5048>●●</color>   $cc_mood <color=#FF6F91>♥♥</color><color=#5A5048>♥♥♥</color>",
                Critter.Bars(0.6f, 40f));
            Assert.Contains("<color=#E9B872>●●●●</color><color=#5A5048>●</color>", Critter.Bars(0.61f, 41f));
            Assert.Contains("<color=#FF6F91>♥♥♥</color>", Critter.Bars(0.61f, 41f));
            Assert.Contains("<color=#E9B872></color><color=#5A5048>●●●●●</color>", Critter.Bars(0f, 0f));
            Assert.Contains("<color=#FF6F91></color><color=#5A5048>♥♥♥♥♥</color>", Critter.Bars(0f, 0f));
        }

        [Fact]
        public void DataSurvivesTheItemStringAndABrokenStringKeepsWhatItRead()
        {
            var d = new CritterData { Species = Species.GuineaPig, Coat = 7, Name = "A|b%c é", Born = -5, Fed = 12, Happy = 66.5f, HappyT = 13, Bred = 14 };
            var back = CritterData.Parse(d.Serialize());
            Assert.Equal((d.Species, d.Coat, d.Name, d.Born, d.Fed, d.Happy, d.HappyT, d.Bred),
                (back.Species, back.Coat, back.Name, back.Born, back.Fed, back.Happy, back.HappyT, back.Bred));
            // Parsing stops at the unreadable field but keeps the species and coat already read.
            // The rest default to 0 born, 70 mood and an empty name, and a null string also gives
            // 70 mood.
            var part = CritterData.Parse("1|1|3|x");
            Assert.Equal((Species.GuineaPig, 3, 0L, 70f, ""), (part.Species, part.Coat, part.Born, part.Happy, part.Name));
            Assert.Equal(70f, CritterData.Parse(null).Happy);
        }
    }
}
