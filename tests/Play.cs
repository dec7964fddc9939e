using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CozyCritters;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CozyCritters.Tests
{
    /// <summary>The add-on keeps global state, so one world, loaded as the host loads it, serves every
    /// test; each test plays in its own spot of it, far from the others.</summary>
    public static class Play
    {
        public static readonly string Dir = Directory.CreateTempSubdirectory("cozy").FullName;
        static World s_world;

        public static World World
        {
            get
            {
                if (s_world != null) return s_world;
                Directory.SetCurrentDirectory(Dir);
                return s_world = World.Start();
            }
        }

        public static Player Me => World.Player;

        /// <summary>Runs the commands and returns what they printed.</summary>
        public static string Run(params string[] lines) => string.Concat(lines.Select(World.Run));

        /// <summary>An empty inventory, no prompt, English, at (x, z) and in daylight.</summary>
        public static void Fresh(float x, float z = 0f)
        {
            var inv = Me.GetInventory();
            foreach (var item in inv.GetAllItems()) { Me.UnequipItem(item); inv.RemoveItem(item); }
            TextInput.instance.Cancel();
            Me.m_hovering = null;
            Run("lang English", $"move {x} {z}");
            while (EnvMan.IsNight()) World.Wait(10f);
        }

        /// <summary>Looks at the nearest object of that prefab and returns its hover text.</summary>
        public static string Hover(string prefab)
        {
            var m = Regex.Match(Run("near"), @"^(\d+)\. " + prefab + @"[ ""]", RegexOptions.Multiline);
            Assert.True(m.Success, prefab + " is not near");
            return Run("hover " + m.Groups[1].Value);
        }

        public static int Slot(string prefab)
        {
            for (int i = 0; i < 32; i++)
                if (Me.GetInventory().GetItemAt(i % 8, i / 8)?.m_dropPrefab.name == prefab) return i + 1;
            return 0;
        }

        public static Critter Nearest(Func<Critter, bool> which = null) =>
            Critter.All.Where(c => c && (which == null || which(c)))
                .OrderBy(c => Vector3.Distance(c.transform.position, Me.transform.position)).FirstOrDefault();

        /// <summary>A critter made the way the add-on makes them: inside the cage, or a step ahead of
        /// the player.</summary>
        public static Critter Spawn(CritterData d, Cage cage = null)
        {
            var pos = cage != null ? cage.RandomInside() : Me.transform.position + Vector3.forward;
            var c = Critter.Spawn(d, pos, Quaternion.identity, cage != null ? cage.Id : 0L, 0L);
            World.Wait(0.1f);
            return c;
        }

        public static Cage BuildCage()
        {
            Run("give Wood 10", "give Resin 2", "build CC_Cage");
            return Cage.All.Where(c => c).OrderBy(c => Vector3.Distance(c.transform.position, Me.transform.position)).First();
        }

        /// <summary>Runs the world frame by frame until the condition holds or the time is up.</summary>
        public static bool Within(float seconds, Func<bool> condition)
        {
            for (float t = 0f; t <= seconds; t += World.Frame)
            {
                if (condition()) return true;
                World.Wait(World.Frame);
            }
            return false;
        }

        public static bool EmoteOver(Critter c, string kind) => EngineLoop.Roots.Any(g => g.name == "cc_emote_" + kind + "(Clone)" &&
            Vector3.Distance(g.transform.position, c.transform.position) < 1f);

        public static ZDO Zdo(Critter c) => c.NView.GetZDO();

        /// <summary>Crafts a gift box, opens it and returns the critter that comes out.</summary>
        public static Critter OpenBox()
        {
            Run("give Coins 50", "craft CC_GiftBox");
            Run($"use {Slot("CC_GiftBox")}", "wait 3");
            return Nearest();
        }

        public static CritterData Adult(Species s = Species.Hamster, int coat = 0) => new CritterData
        {
            Species = s, Coat = coat, Born = CritterData.Now - 3000, Fed = CritterData.Now, Happy = 75f, HappyT = CritterData.Now,
            Bred = CritterData.Now // no babies in the middle of a test
        };

        /// <summary>Runs the host in its own process, in a folder of its own holding the given config
        /// file, and returns what it printed.</summary>
        public static string RunProcess(string config, bool bundle, params string[] lines)
        {
            var dir = Directory.CreateTempSubdirectory("cozyrun").FullName;
            foreach (var f in Directory.GetFiles(AppContext.BaseDirectory))
                if (bundle || Path.GetFileName(f) != "cozycritters") File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            if (config != null)
            {
                Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
                File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "example.cozycritters.cfg"), config);
            }
            var psi = new ProcessStartInfo("dotnet", "Host.dll")
            {
                WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
            };
            using var p = Process.Start(psi);
            p.StandardInput.Write(string.Join("\n", lines) + "\n");
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output;
        }
    }
}
