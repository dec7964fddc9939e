/*
 * Plugin entry point: Awake binds the settings, loads the asset bundle, registers texts, applies
 * every Harmony patch in the assembly and waits for Jotunn's vanilla prefabs before building the
 * mod's prefabs. If the bundle fails to load, Awake returns early, so nothing after it is
 * registered or patched. Other classes reach the log, the settings and the parsed hand offsets
 * through the static members.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace CozyCritters
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "example.cozycritters";
        public const string ModName = "Cozy Critters";
        public const string ModVersion = "0.1.1";

        internal static Plugin Instance;
        internal static ManualLogSource Log;

        internal static ConfigEntry<int> BoxCost;
        internal static ConfigEntry<float> HamsterChance;

        internal static ConfigEntry<bool> Breeding;
        internal static ConfigEntry<float> RoamRadius;
        internal static ConfigEntry<float> Volume;
        internal static ConfigEntry<string> HeldOffsetCfg;
        internal static ConfigEntry<string> HeldRotationCfg;

        /// <summary>
        /// Parsed anew on each read, so a changed config value is picked up without a restart.
        /// </summary>
        internal static Vector3 HeldOffset => ParseVec(HeldOffsetCfg.Value);
        internal static Vector3 HeldRotation => ParseVec(HeldRotationCfg.Value);

        void Awake()
        {
            Instance = this;
            Log = Logger;

            BoxCost = Config.Bind("Gift box", "Coins", 50, "How many coins a gift box costs (needs a restart).");
            HamsterChance = Config.Bind("Gift box", "Hamster chance", 0.5f,
                "Chance that a gift box holds a hamster rather than a guinea pig (0..1).");

            Breeding = Config.Bind("Critters", "Breeding", true,
                "Happy, fed adults of the same kind in one cage can have babies.");
            RoamRadius = Config.Bind("Critters", "Roam radius", 4f,
                "How far (m) a critter outside a cage wanders from where it was let out.");
            Volume = Config.Bind("Critters", "Volume", 0.8f, "Volume of critter sounds (0..1).");
            HeldOffsetCfg = Config.Bind("Hand", "Offset", "0,0,0",
                "Position of the carried critter relative to the hand (x,y,z metres).");
            HeldRotationCfg = Config.Bind("Hand", "Rotation", "0,0,0",
                "Rotation of the carried critter in the hand (x,y,z degrees).");

            if (!Prefabs.LoadBundle(System.IO.Path.GetDirectoryName(Info.Location)))
                return;

            Texts.Register();

            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;

            new Harmony(ModGuid).PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo($"{ModName} {ModVersion} loaded.");
        }

        void OnVanillaPrefabsAvailable()
        {
            // Unsubscribes first so the prefabs are built only once even if the event fires again;
            // a build failure is logged rather than thrown out of the event.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
            try { Prefabs.Build(); }
            catch (Exception e) { Log.LogError($"Building prefabs failed: {e}"); }
        }

        /// <summary>
        /// Reads up to three comma-separated floats with invariant culture, so the decimal point is
        /// always a dot; missing or unparsable parts become 0 and extra parts are ignored. "0.1,
        /// 0.2" gives (0.1, 0.2, 0), and null gives all zeros.
        /// </summary>
        static Vector3 ParseVec(string s)
        {
            var p = (s ?? "").Split(',');
            float F(int i) => (i < p.Length && float.TryParse(p[i].Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var v)) ? v : 0f;
            return new Vector3(F(0), F(1), F(2));
        }
    }
}
