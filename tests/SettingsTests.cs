/*
 * Starts a separate game process with a hand-written settings file and a command script, then
 * looks in its log for each setting's effect. It also checks that English and Russian carry the
 * same cc_ text keys, and that hover text and messages switch to Russian.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static CozyCritters.Tests.Play;

namespace CozyCritters.Tests
{
    /// <summary>The settings file and the two languages.</summary>
    public class SettingsTests
    {
        [Fact]
        public void EachSettingEditedInTheFileChangesWhatReadsIt()
        {
            // Each value differs from its default so its effect shows: 7 coins per box, only
            // hamsters, no breeding, a 25 metre roam radius, half volume, and a hand offset and
            // rotation.
            const string cfg = "[Gift box]\nCoins = 7\nHamster chance = 1\n[Critters]\nBreeding = false\nRoam radius = 25\nVolume = 0.5\n" +
                               "[Hand]\nOffset = 0.1,0.2,0.3\nRotation = 10,20,30\n";
            var output = RunProcess(cfg, true, new[]
            {
                "give Coins 14", "craft CC_GiftBox", "craft CC_GiftBox",
                "use 2", "wait 6", "cancel", "near", "hover 1", "hold",
                "use 2", "wait 6", "cancel", "near", "hover 1", "hold",
                "give Wood 10", "give Resin 2", "build CC_Cage", "near", "hover 1", "e", "use 1",
                "give Carrot 20", "use 1", "use 1", "use 1", "use 1", "wait 6000", "near", "alt",
            }.Concat(Enumerable.Repeat(new[] { "wait 100", "near" }, 6).SelectMany(x => x)).ToArray());

            // Fourteen coins make exactly two boxes at 7 each.
            Assert.Equal(2, Regex.Matches(output, "Crafted 1 Gift box").Count);
            // The shake plays at 0.8 of the volume setting: 0.5 gives 0.40, just as the default
            // 0.8 gives 0.64.
            Assert.Contains("[Sound] box_shake volume 0.40", output);
            Assert.Equal(2, Regex.Matches(output, @"\[Center\] You picked up Hamster").Count);
            Assert.DoesNotContain("CC_GuineaPig", output);
            Assert.Contains("[Hand] handmodel at (0.10, 0.20, 0.30) turned (10.0, 20.0, 30.0)", output);
            var afterDays = output.Substring(output.IndexOf("World time 6"));
            // Between 'World time 6' and the first 'scurry out', only the two hamsters are listed,
            // so no baby appeared during the long wait.
            Assert.Equal(2, Regex.Matches(afterDays.Substring(0, afterDays.IndexOf("scurry out")), "CC_Hamster").Count);
            Assert.DoesNotContain("had a baby", output);
            // Measures each hamster position listed after the wait from x 0, z 2.62. The farthest
            // must exceed the default radius of 4 plus 1.8, which shows the 25 metre setting took
            // effect.
            var far = Regex.Matches(afterDays, @"CC_Hamster .* at \(([-\d.]+), [-\d.]+, ([-\d.]+)\)").Select(m =>
                Math.Sqrt(Math.Pow(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), 2) +
                          Math.Pow(double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) - 2.62, 2))).Max();
            Assert.True(far > 4f + 1.8f, "farthest " + far);
        }

        [Fact]
        public void TheGameShowsTheTextsInItsLanguage()
        {
            var english = Localization.instance.GetWords("English").Keys.Where(k => k.StartsWith("cc_"));
            Assert.Equal(english.OrderBy(k => k), Localization.instance.GetWords("Russian").Keys.Where(k => k.StartsWith("cc_")).OrderBy(k => k));
            Fresh(-2600);
            Spawn(Adult());
            Run("give Carrot 1", "lang Russian");
            var text = Hover("CC_Hamster");
            Assert.Contains("Хомячок · Золотистый", text);
            Assert.Contains("[<color=yellow><b>E</b></color>] Погладить", text);
            Assert.Contains("Переименовать", text);
            Assert.Contains("[Center] Хомячок пока не голоден", Run("use 1"));
        }
    }
}
