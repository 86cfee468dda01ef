// Stand-in for UnityEngine's audio, asset bundles and JsonUtility (the engine cannot be had here):
// an AudioClip keeps its samples and playing one prints its name; the host loads a bundle by
// constructing it; JsonUtility hands on to Newtonsoft.Json (public fields, lists replaced).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, data = new float[lengthSamples * channels] };

        public bool SetData(float[] samples, int offsetSamples)
        {
            Array.Copy(samples, 0, data, offsetSamples, Math.Min(samples.Length, data.Length - offsetSamples));
            return true;
        }

        public bool GetData(float[] samples, int offsetSamples)
        {
            Array.Copy(data, offsetSamples, samples, 0, Math.Min(samples.Length, data.Length - offsetSamples));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
            => System.Console.WriteLine("[sound] " + clip.name + " at " + position);
    }

    public class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private readonly string[] assetNames;
        private readonly Object[] assets;

        /// <summary>Host: a bundle loaded with these assets.</summary>
        public AssetBundle(string[] assetNames, Object[] assets)
        {
            this.assetNames = assetNames;
            this.assets = assets;
            loaded.Add(this);
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToList();
        public string[] GetAllAssetNames() => assetNames;
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj, bool prettyPrint)
            => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }
}
