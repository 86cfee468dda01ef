// Stand-in for playing Valheim (the game, not rebuilt here): typed commands press keys and mouse
// buttons, click IMGUI buttons, let game time pass and show what the game would show.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ValheimHost
{
    public static class Commands
    {
        public const string Usage = "commands: key <KeyCode> | mouse <0|1> | click <N> | wait <seconds> | screen | status | "
            + "spawn <prefab> [metres] | setkey <key> | craft <item> | build [piece] | login <name> | quit";

        private static void Print(string text) => System.Console.WriteLine(text);

        /// <summary>Runs one command line; false once the game has quit.</summary>
        public static bool Run(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            string arg = words.Length > 1 ? words[1].Trim() : "";
            Player player = Player.m_localPlayer;
            if (player == null && (verb == "status" || verb == "spawn" || verb == "craft" || verb == "build"))
            {
                Print("no local player: login <name>");
                return true;
            }
            switch (verb)
            {
                case "key" when Enum.TryParse(arg, true, out KeyCode key) && key != KeyCode.None:
                    Input.PressKey(key);
                    World.Run(0f);
                    return true;
                case "mouse" when arg == "0" || arg == "1":
                    Input.PressMouseButton(int.Parse(arg));
                    World.Run(0f);
                    return true;
                case "click" when int.TryParse(arg, out int button):
                    GUI.Click(button);
                    World.Run(0f);
                    return true;
                case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                    World.Run(seconds);
                    return true;
                case "screen":
                    foreach (string text in GUI.LastFrame) Print(text);
                    return true;
                case "status":
                    Status(player);
                    return true;
                case "spawn" when ZNetScene.instance.GetPrefab(arg.Split(' ')[0]) is GameObject prefab:
                    Spawn(player, prefab, arg.Split(' '));
                    return true;
                case "setkey" when arg.Length > 0:
                    ZoneSystem.instance.SetGlobalKey(arg);
                    Print("[setkey] " + arg);
                    return true;
                case "craft" when ObjectDB.instance.m_recipes.Find(r => r.m_item.name == arg) is Recipe recipe:
                    InventoryGui.instance.m_craftRecipe = recipe;
                    InventoryGui.instance.DoCrafting(player);
                    return true;
                case "build" when ZNetScene.instance.GetPrefab(arg.Length > 0 ? arg : "wood_wall")?.GetComponent<Piece>() is Piece piece:
                    player.PlacePiece(piece);
                    return true;
                case "login" when arg.Length > 0:
                    World.Login(arg);
                    World.Run(0f);
                    return true;
                case "quit":
                    EngineLoop.Reset();
                    Print("bye");
                    return false;
                default:
                    Print(Usage);
                    return true;
            }
        }

        private static void Spawn(Player player, GameObject prefab, string[] args)
        {
            float metres = args.Length > 1 && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float m) ? m : 5f;
            Vector3 pos = player.transform.position + player.transform.forward * metres;
            ZoneSystem.instance.GetGroundHeight(pos, out pos.y);
            GameObject spawned = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.LookRotation(-player.transform.forward));
            spawned.SetActive(true);
            var character = spawned.GetComponent<Character>();
            Print($"[spawn] {args[0]} {metres:0.#} m ahead" + (character != null ? $" ({character.GetHealth():0.#} hp)" : ""));
        }

        private static string Damages(HitData.DamageTypes damages)
            => string.Join(" ", typeof(HitData.DamageTypes).GetFields()
                .Select(f => (name: f.Name.Substring(2), value: (float)f.GetValue(damages)))
                .Where(d => d.value != 0f).Select(d => $"{d.name} {d.value:0.#}"));

        private static void Status(Player p)
        {
            Print($"{p.GetPlayerName()}: health {p.GetHealth():0.#}/{p.GetMaxHealth():0.#}  stamina {p.GetStamina():0.#}/{p.GetMaxStamina():0.#}  "
                + $"eitr {p.GetEitr():0.#}  carry {p.m_maxCarryWeight:0.#}  armor {p.GetBodyArmor():0.#}  "
                + $"cursor {ZCursor.LockState} {(ZCursor.Visible ? "shown" : "hidden")}");
            var hand = p.RightItem;
            Print("hand: " + (hand == null ? "nothing" : $"{hand.m_shared.m_name} ({Damages(hand.m_shared.m_damages)})"));
            Print("inventory:");
            foreach (var item in p.GetInventory().GetAllItems())
                Print($"  {item.m_dropPrefab.name} x{item.m_stack}  {item.m_shared.m_name}" + (item.m_equipped ? "  [equipped]" : "")
                    + string.Concat(item.m_customData.Keys.Select(k => $"  [{k}]")));
        }
    }
}
