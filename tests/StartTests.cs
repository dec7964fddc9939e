/*
 * Checks the plug-in's start-up: the loaded world's start log, the default settings file it
 * writes, its English and Russian words, its prefabs, the gift box recipe, the cage in the
 * hammer's piece table and its Harmony patches on four game methods. A second test starts a
 * process without the asset bundle and expects an error and nothing else set up.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using Xunit;
using static CozyCritters.Tests.Play;

namespace CozyCritters.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoaderStartsThePlugInWithItsSettingsTextsPatchesAndPrefabs()
        {
            Assert.Contains("Loading [Cozy Critters 0.1.1]", World.StartLog);
            Assert.EndsWith("Cozy Critters prefabs registered.", World.StartLog.Trim());
            // The settings file holds the defaults that SettingsTests overrides.
            var cfg = File.ReadAllText(Path.Combine(Dir, "BepInEx", "config", "example.cozycritters.cfg"));
            foreach (var key in new[] { "Coins = 50", "Hamster chance = 0.5", "Breeding = true", "Roam radius = 4", "Volume = 0.8", "Offset = 0,0,0", "Rotation = 0,0,0" })
                Assert.Contains(key, cfg);
            Assert.Equal("Hamster", Localization.instance.GetWords("English")["cc_hamster"]);
            Assert.Equal("Хомячок", Localization.instance.GetWords("Russian")["cc_hamster"]);
            foreach (var prefab in new[] { "CC_Hamster", "CC_GuineaPig", "CC_GiftBoxOpen" })
                Assert.NotNull(ZNetScene.instance.GetPrefab(prefab));
            foreach (var item in new[] { "CC_HamsterItem", "CC_GuineaPigItem", "CC_GiftBox" })
                Assert.NotNull(ObjectDB.instance.GetItemPrefab(item));
            var recipe = Assert.Single(ObjectDB.instance.m_recipes, r => r.m_item.name == "CC_GiftBox");
            Assert.Equal(("Coins", 50), (recipe.m_resources.Single().m_resItem.name, recipe.m_resources.Single().m_amount));
            Assert.Contains(PrefabManager.Cache.GetPrefab<PieceTable>("_HammerPieceTable").m_pieces, p => p.name == "CC_Cage");
            // Each patched method must list the plug-in's Harmony id among its patch owners.
            foreach (var (type, method) in new[] { (typeof(Humanoid), "StartAttack"), (typeof(ItemDrop.ItemData), "GetTooltip"),
                (typeof(VisEquipment), "AttachItem"), (typeof(Player), "ConsumeItem") })
                Assert.Contains("example.cozycritters", Harmony.GetPatchInfo(AccessTools.Method(type, method)).Owners);
        }

        [Fact]
        public void WithoutTheBundleAnErrorIsLoggedAndNothingElseIsSetUp()
        {
            // With the bundle missing, crafting fails because no gift box recipe was added.
            var output = RunProcess(null, false, "give Coins 50", "craft CC_GiftBox");
            Assert.Contains("Asset bundle not found", output);
            Assert.DoesNotContain("loaded.", output);
            Assert.DoesNotContain("prefabs registered", output);
            Assert.Contains("No recipe for CC_GiftBox", output);
        }
    }
}
