/*
 * Base class for the game tests. Each instance boots the host in a fresh temporary folder and
 * sends console output into a buffer, so each helper returns only what was printed during its own
 * call. Dispose quits the game, restores the console and deletes the folder. Tests call Start
 * before Run, Spawn or Item, because those helpers use the local player. Parallel test runs are
 * turned off for the whole assembly, since the console, the local player and the plugin's statics
 * are shared global state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using ValheimHost;
using ValheimSpaceMarineMod;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimSpaceMarineMod.Tests
{
    /// <summary>Starts the game as the host does, with the plugin loaded as BepInEx loads it.</summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// A unique folder per test keeps config and progress files from carrying over between
        /// tests.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "wh40k-tests-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter previousOut = System.Console.Out;

        protected GameTest()
        {
            // Invariant culture keeps number formatting, such as the spawn distance below, the
            // same on every machine locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            System.Console.SetOut(output);
        }

        protected static Player Me => Player.m_localPlayer;
        protected static ProgressionData Progress => SpaceMarinePlugin.Progression.data;
        protected string ConfigFile => Path.Combine(Root, "BepInEx", "config", "com.antigravity.valheimspacemarine.cfg");
        protected string ProgressFile(string name) => Path.Combine(Root, "BepInEx", "config", "WarhammerProgress", name + ".json");

        /// <summary>Starts the game; returns what it printed.</summary>
        protected string Start(string name = "Tester")
        {
            // Clearing the buffer first means the returned text holds only the boot output.
            output.GetStringBuilder().Clear();
            World.Boot(Root);
            Chainloader.LoadPlugin(typeof(SpaceMarinePlugin));
            World.Create();
            World.Login(name);
            World.Run(0f);
            return output.ToString();
        }

        /// <summary>Writes a character's progress file before the game starts.</summary>
        protected void WriteProgress(string name, string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProgressFile(name)));
            File.WriteAllText(ProgressFile(name), json);
        }

        /// <summary>Runs host commands; returns what the game printed meanwhile.</summary>
        protected string Run(params string[] commands)
        {
            output.GetStringBuilder().Clear();
            foreach (string command in commands) Commands.Run(command);
            return output.ToString();
        }

        protected string Screen() => string.Join("\n", UnityEngine.GUI.LastFrame);

        /// <summary>Spawns a creature with the host's command and returns it.</summary>
        protected Character Spawn(string prefab, float metres)
        {
            Run($"spawn {prefab} {metres.ToString(CultureInfo.InvariantCulture)}");
            // Works out where the spawn command is expected to put the creature: the given number
            // of metres along the player's facing, and one metre up.
            Vector3 at = Me.transform.position + Me.transform.forward * metres + Vector3.up;
            // GetComponentInParent also finds creatures whose colliders sit on child objects. Last
            // takes the final match in the overlap results, which the tests treat as the fresh
            // spawn when several creatures share the spot.
            return Physics.OverlapSphere(at, 0.1f).Select(c => c.GetComponentInParent<Character>()).Last(c => c != null);
        }

        protected ItemDrop.ItemData Item(string prefab) => Me.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == prefab);

        public void Dispose()
        {
            // The game is quit before the folder is deleted, because the running game writes its
            // config and progress files under Root.
            Commands.Run("quit");
            System.Console.SetOut(previousOut);
            Directory.Delete(Root, true);
        }
    }
}
