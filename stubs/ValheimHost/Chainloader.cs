// Stand-in for BepInEx's chainloader (the mod loader, a host program, not rebuilt here): loads
// every DLL in BepInEx/plugins and puts each [BepInPlugin] BaseUnityPlugin on one GameObject.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace ValheimHost
{
    public static class Chainloader
    {
        private static GameObject manager;

        public static void LoadPlugins(string pluginPath)
        {
            foreach (string dll in Directory.GetFiles(pluginPath, "*.dll"))
            {
                Assembly assembly;
                try { assembly = Assembly.LoadFrom(dll); }
                catch (BadImageFormatException) { continue; }
                foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                    LoadPlugin(type);
            }
        }

        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            var info = pluginType.GetCustomAttribute<BepInPlugin>();
            if (info == null) return null;
            System.Console.WriteLine($"[Info   :   BepInEx] Loading [{info.Name} {info.Version}]");
            if (manager == null) manager = new GameObject("BepInEx_Manager");
            return (BaseUnityPlugin)manager.AddComponent(pluginType);
        }
    }
}
