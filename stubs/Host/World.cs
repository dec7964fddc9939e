// Plays the game's part, and no more: makes a small world (clock, day and night, prefab registry,
// item database, flat ground above the water, a local player), loads the plug-ins from this
// program's folder with the chainloader the way BepInEx does, and takes the game's controls as
// typed commands. It prints what the game would show: HUD messages, prompts, sounds and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Audio;

namespace Host
{
    public class World
    {
        public const float Frame = 0.05f, GroundY = 30.25f;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public Player Player { get; private set; }
        public bool Quit { get; private set; }
        public string StartLog { get; private set; }
        List<GameObject> m_near = new List<GameObject>();
        Transform m_handShown;

        public static void Main()
        {
            var world = Start();
            string line;
            while (!world.Quit && (line = Console.ReadLine()) != null) world.Run(line);
        }

        /// <summary>Makes the world, loads the plug-ins and tells them the game's prefabs exist.</summary>
        public static World Start()
        {
            var w = new World();
            w.StartLog = Capture(w.Make);
            return w;
        }

        void Make()
        {
            var main = new GameObject("_GameMain");
            main.AddComponent<ZNet>();
            main.AddComponent<ZNetScene>();
            main.AddComponent<ObjectDB>();
            main.AddComponent<EnvMan>();
            main.AddComponent<ZoneSystem>();
            main.AddComponent<MessageHud>();
            main.AddComponent<TextInput>();
            // A new world starts in the morning.
            ZNet.instance.m_netTime = EnvMan.instance.m_dayLengthSec * 0.3;

            var holder = new GameObject("_GamePrefabs");
            holder.SetActive(false);
            foreach (var (name, shown, food) in new[]
            {
                ("Raspberry", "Raspberries", 7f), ("Blueberries", "Blueberries", 8f), ("Cloudberry", "Cloudberries", 13f),
                ("Vineberry", "Vineberry cluster", 30f), ("Carrot", "Carrot", 0f), ("Turnip", "Turnip", 0f),
                ("Dandelion", "Dandelion", 0f), ("Thistle", "Thistle", 0f), ("Fiddleheadfern", "Fiddlehead", 0f),
                ("Barley", "Barley", 0f), ("Flax", "Flax", 0f), ("BeechSeeds", "Beech seeds", 0f), ("Acorn", "Acorn", 0f),
                ("BirchSeeds", "Birch seeds", 0f), ("CarrotSeeds", "Carrot seeds", 0f), ("TurnipSeeds", "Turnip seeds", 0f),
                ("OnionSeeds", "Onion seeds", 0f), ("Coins", "Coins", 0f), ("Wood", "Wood", 0f), ("Resin", "Resin", 0f),
            })
            {
                var item = new GameObject(name) { layer = LayerMask.NameToLayer("item") };
                item.transform.SetParent(holder.transform, false);
                item.AddComponent<ZNetView>();
                var shared = item.AddComponent<ItemDrop>().m_itemData.m_shared;
                shared.m_name = shown;
                shared.m_description = shown + ".";
                shared.m_food = food;
                shared.m_itemType = food > 0f ? ItemDrop.ItemData.ItemType.Consumable : ItemDrop.ItemData.ItemType.Material;
                shared.m_maxStackSize = name == "Coins" ? 999 : 50;
                shared.m_weight = name == "Coins" ? 0f : 0.5f;
                item.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
                var model = new GameObject("model");
                model.transform.SetParent(item.transform, false);
                model.AddComponent<MeshRenderer>();
                ObjectDB.instance.m_items.Add(item);
                ZNetScene.instance.AddPrefab(item);
            }
            var hammer = new GameObject("_HammerPieceTable");
            hammer.transform.SetParent(holder.transform, false);
            hammer.AddComponent<PieceTable>();
            ZNetScene.instance.AddPrefab(hammer);
            var sfx = new GameObject("sfx_build_hammer_wood");
            sfx.transform.SetParent(holder.transform, false);
            sfx.AddComponent<AudioSource>().outputAudioMixerGroup = new AudioMixerGroup { name = "SFX" };
            ZNetScene.instance.AddPrefab(sfx);

            var ground = new GameObject("Terrain") { layer = LayerMask.NameToLayer("terrain") };
            ground.transform.position = new Vector3(0f, GroundY, 0f);
            var box = ground.AddComponent<BoxCollider>();
            box.size = new Vector3(4000f, 1f, 4000f);
            box.center = new Vector3(0f, -0.5f, 0f);

            var player = new GameObject("Player");
            player.transform.position = new Vector3(0f, GroundY, 0f);
            var hand = new GameObject("RightHand");
            hand.transform.SetParent(player.transform, false);
            hand.transform.localPosition = new Vector3(0.3f, 1.2f, 0.3f);
            var camera = new GameObject("Main Camera");
            camera.transform.SetParent(player.transform, false);
            camera.transform.localPosition = new Vector3(0f, 2f, -3f);
            camera.AddComponent<GameCamera>();
            camera.AddComponent<AudioListener>();
            player.AddComponent<VisEquipment>().m_rightHand = hand.transform;
            Player = player.AddComponent<Player>();

            Chainloader.LoadPlugins(AppContext.BaseDirectory, new GameObject("BepInEx_Manager"));
            PrefabManager.InvokeVanillaPrefabsAvailable();
            EngineLoop.EndFrame();
        }

        static string Capture(Action a)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { a(); }
            catch (Exception e) { Console.WriteLine("[Exception] " + e); }
            finally { Console.SetOut(old); }
            old.Write(sw.ToString());
            return sw.ToString();
        }

        /// <summary>Handles one command within a frame and returns what it printed.</summary>
        public string Run(string line) => Capture(() =>
        {
            Execute(line);
            // The hand is shown again whenever what it holds changes.
            var held = HandChildren(Player.GetComponent<VisEquipment>().m_rightHand).FirstOrDefault();
            if (ReferenceEquals(held, m_handShown)) return;
            m_handShown = held;
            if (held) PrintHand(); else Console.WriteLine("[Hand] empty");
        });

        public void Wait(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Frame); i > 0; i--) EngineLoop.Step(Frame);
        }

        void Execute(string line)
        {
            var w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            string arg = w.Length > 1 ? w[1].Trim() : "";
            var inv = Player.GetInventory();
            switch (w[0])
            {
                case "give": Give(arg); break;
                case "inv": ListInventory(); break;
                case "craft": Craft(arg); break;
                case "build": Build(arg); break;
                case "near": Near(); break;
                case "hover": Hover(arg); break;
                case "e": Interact(false); break;
                case "alt": Interact(true); break;
                case "remove": Remove(); break;
                case "hold": Hold(); return;
                case "use": if (Slot(arg) is ItemDrop.ItemData used) Player.UseItem(inv, used, false); break;
                case "drop":
                    if (Slot(arg) is ItemDrop.ItemData dropped) { Player.DropItem(inv, dropped, dropped.m_stack); Console.WriteLine("Dropped " + Shown(dropped)); }
                    break;
                case "attack": Console.WriteLine(Player.StartAttack(null, false) ? "Attack started" : "No attack"); break;
                case "type":
                    // The text is taken as typed after "type ", spaces and all.
                    var typed = line.TrimStart();
                    if (TextInput.IsVisible()) TextInput.instance.Answer(typed.Length > 5 ? typed.Substring(5) : ""); else Console.WriteLine("No prompt is open");
                    break;
                case "cancel": TextInput.instance.Cancel(); break;
                case "move": Move(arg); break;
                case "wait":
                    Wait(float.Parse(arg, Inv));
                    var t = ZNet.instance.GetTimeSeconds();
                    Console.WriteLine(string.Format(Inv, "World time {0:0} s, {1}", t, EnvMan.IsNight() ? "night" : "day"));
                    return;
                case "lang": Localization.instance.SetLanguage(arg); Console.WriteLine("Language: " + arg); break;
                case "quit": Quit = true; return;
                default: Console.WriteLine("Unknown command: " + w[0]); return;
            }
            // Unlike the game, whose world runs frame after frame on its own, time here moves only
            // with commands: most take one 0.05 s frame. Quit, unknown commands and an empty line
            // take none, and wait and hold step their own frames.
            EngineLoop.Step(Frame);
        }

        static string Shown(ItemDrop.ItemData item) => Localization.instance.Localize(item.m_shared.m_name);

        ItemDrop.ItemData Slot(string arg)
        {
            var inv = Player.GetInventory();
            if (!int.TryParse(arg, out int n) || n < 1 || n > Inventory.Width * Inventory.Height) { Console.WriteLine("No such slot: " + arg); return null; }
            var item = inv.GetItemAt((n - 1) % Inventory.Width, (n - 1) / Inventory.Width);
            if (item == null) Console.WriteLine($"Slot {n} is empty");
            return item;
        }

        void Give(string arg)
        {
            var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int n = a.Length > 1 ? int.Parse(a[1], Inv) : 1;
            if (a.Length == 0 || !ObjectDB.instance.GetItemPrefab(a[0])) { Console.WriteLine("Unknown item: " + arg); return; }
            var item = Player.GetInventory().AddItem(a[0], n, 1, 0, 0L, "", false, false);
            Console.WriteLine(item == null ? $"No room for {n} {a[0]}" : $"Added {n} {Shown(item)}");
        }

        void ListInventory()
        {
            var inv = Player.GetInventory();
            for (int i = 0; i < Inventory.Width * Inventory.Height; i++)
            {
                var item = inv.GetItemAt(i % Inventory.Width, i / Inventory.Width);
                if (item == null) continue;
                Console.WriteLine($"{i + 1}. {Shown(item)} x{item.m_stack}{(item.m_equipped ? " (equipped)" : "")}");
                Console.WriteLine("   " + ItemDrop.ItemData.GetTooltip(item, item.m_quality, false, 1f, -1, false).Replace("\n", "\n   "));
            }
        }

        /// <summary>True when the inventory holds every requirement; otherwise it says what is missing.</summary>
        bool Pay(Piece.Requirement[] resources)
        {
            var inv = Player.GetInventory();
            var missing = resources.Where(r => inv.CountItems(r.m_resItem.name) < r.m_amount).ToList();
            foreach (var r in missing) Console.WriteLine($"Not enough {Shown(r.m_resItem.m_itemData)}: {r.m_amount} needed");
            if (missing.Count > 0) return false;
            foreach (var r in resources) inv.RemoveItem(r.m_resItem.name, r.m_amount);
            return true;
        }

        void Craft(string name)
        {
            var recipe = ObjectDB.instance.m_recipes.FirstOrDefault(r => r.m_item.name == name);
            if (recipe == null) { Console.WriteLine("No recipe for " + name); return; }
            // The recipe's crafting station is not checked here, whereas the game crafts a recipe
            // that names a station only near that station.
            if (!Pay(recipe.m_resources)) return;
            var item = Player.GetInventory().AddItem(name, recipe.m_amount, 1, 0, 0L, "", false, false);
            Console.WriteLine(item == null ? "No room for " + name : $"Crafted {recipe.m_amount} {Shown(item)}");
        }

        void Build(string name)
        {
            var table = ZNetScene.instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>();
            var prefab = table.m_pieces.FirstOrDefault(p => p.name == name);
            if (!prefab) { Console.WriteLine("No piece " + name + " in the Hammer table"); return; }
            var piece = prefab.GetComponent<Piece>();
            if (!Pay(piece.m_resources)) return;
            var t = Player.transform;
            // The piece is set 2 m in front of the player with no placement check, whereas in the
            // game the build ghost must stand on valid ground.
            UnityEngine.Object.Instantiate(prefab, t.position + t.forward * 2f, t.rotation);
            Console.WriteLine($"Built {Localization.instance.Localize(piece.m_name)}" +
                (piece.m_craftingStation != "" ? $" (needs {piece.m_craftingStation}; this world has no stations to check)" : ""));
        }

        void Near()
        {
            var p = Player.transform.position;
            m_near = EngineLoop.Roots.Where(g => g.activeInHierarchy && g != Player.gameObject &&
                    (g.GetComponent<ZNetView>() || g.GetComponentInChildren<Renderer>()) && Vector3.Distance(g.transform.position, p) <= 30f)
                .OrderBy(g => Vector3.Distance(g.transform.position, p)).ToList();
            for (int i = 0; i < m_near.Count; i++)
            {
                var g = m_near[i];
                var hover = g.GetComponent<Hoverable>();
                Console.WriteLine(string.Format(Inv, "{0}. {1}{2} at {3} scale {4:0.00}", i + 1, ZNetScene.GetPrefabName(g),
                    hover != null ? " \"" + hover.GetHoverName() + "\"" : "", g.transform.position, g.transform.localScale.x));
            }
        }

        void Hover(string arg)
        {
            if (!int.TryParse(arg, out int n) || n < 1 || n > m_near.Count || !m_near[n - 1]) { Console.WriteLine("No such object: " + arg + " (see near)"); return; }
            // The hovered object is picked from the numbered near list, whereas the game takes
            // whatever the player's aim points at.
            Player.m_hovering = m_near[n - 1];
            var hover = Player.m_hovering.GetComponent<Hoverable>();
            Console.WriteLine(hover != null ? hover.GetHoverText() : ZNetScene.GetPrefabName(Player.m_hovering));
        }

        void Interact(bool alt)
        {
            if (!Player.m_hovering) { Console.WriteLine("Nothing to use: hover an object first"); return; }
            Player.Interact(Player.m_hovering, false, alt);
        }

        /// <summary>The Hammer's remove: the hovered piece is taken away, nothing given back.</summary>
        void Remove()
        {
            var piece = Player.m_hovering ? Player.m_hovering.GetComponent<Piece>() : null;
            if (!piece) { Console.WriteLine("Nothing to remove: hover a piece first"); return; }
            var name = Localization.instance.Localize(piece.m_name);
            ZNetScene.instance.Destroy(piece.gameObject);
            Console.WriteLine("Removed " + name);
        }

        /// <summary>The use key held for a second: a press, then a hold every 0.2 s while the object lasts.</summary>
        void Hold()
        {
            if (!Player.m_hovering) { Console.WriteLine("Nothing to use: hover an object first"); return; }
            Interact(false);
            for (int f = 1; f <= 20; f++)
            {
                EngineLoop.Step(Frame);
                if (f % 4 == 0 && Player.m_hovering) Player.Interact(Player.m_hovering, true, false);
            }
            EngineLoop.Step(Frame);
        }


        /// <summary>What the hand shows: each model in it, where it sits and its colours.</summary>
        void PrintHand()
        {
            foreach (Transform attached in HandChildren(Player.GetComponent<VisEquipment>().m_rightHand))
                foreach (var model in HandChildren(attached))
                {
                    var colours = model.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials)
                        .Where(m => m).Select(m => m.color.ToString()).Distinct();
                    Console.WriteLine($"[Hand] {model.name} at {model.localPosition} turned {model.localRotation.eulerAngles.ToString("F1")}, colours {string.Join(" ", colours)}");
                }
        }

        static IEnumerable<Transform> HandChildren(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(c => c);

        void Move(string arg)
        {
            var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, Inv)).ToArray();
            var pos = new Vector3(a[0], 1000f, a[1]);
            pos.y = Physics.Raycast(pos, Vector3.down, out var hit, 2000f, LayerMask.GetMask("terrain")) ? hit.point.y : GroundY;
            Player.transform.position = pos;
            Console.WriteLine("Player at " + pos);
        }
    }
}
