// Stand-in for starting Valheim with BepInEx (the game and the loader, not rebuilt here):
//   ValheimHost [game folder] [character name]
// loads BepInEx/plugins, sets up the world, logs the character in and reads commands.
using System.Globalization;
using BepInEx;
using ValheimHost;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
World.Boot(args.Length > 0 ? args[0] : "game");
Chainloader.LoadPlugins(Paths.PluginPath);
World.Create();
World.Login(args.Length > 1 ? args[1] : "Viking");
World.Run(0f);
System.Console.WriteLine(Commands.Usage);
string line;
while ((line = System.Console.ReadLine()) != null && Commands.Run(line)) { }
if (line == null) Commands.Run("quit");
