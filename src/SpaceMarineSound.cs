/*
 * Builds two short percussive sounds in code and caches them, each mixing decaying white noise
 * with a decaying sine tone. Each property generates its clip on first access and returns the
 * cached clip afterwards.
 */
using System;
using UnityEngine;

namespace ValheimSpaceMarineMod
{
    /// <summary>
    /// Synthesises impact sounds at runtime (no audio asset files needed):
    ///  - Bolter shot: sharp crack + pressure wave.
    ///  - Bolt detonation: low boom.
    /// </summary>
    public static class SpaceMarineSound
    {
        private static AudioClip bolterShot;
        private static AudioClip boltExplode;

        public static AudioClip BolterShotClip
        {
            get
            {
                // Unity's null comparison is also true for a destroyed clip, so a destroyed clip
                // is generated again.
                if (bolterShot == null)
                    bolterShot = Generate("BolterReport", 0.22f, 22f, 190f, 0.70f, 0.90f, 40000, 22f);
                return bolterShot;
            }
        }

        public static AudioClip BoltExplodeClip
        {
            get
            {
                if (boltExplode == null)
                    boltExplode = Generate("BoltDetonation", 0.80f, 6.5f, 130f, 0.75f, 0.80f, 40001, 4f);
                return boltExplode;
            }
        }

        private static AudioClip Generate(string name, float seconds, float noiseDecay, float toneHz,
                                          float noiseGain, float toneGain, int seed, float toneDecay)
        {
            int rate = 44100;
            int count = (int)(rate * seconds);
            var samples = new float[count];
            // A fixed seed gives the same noise sequence every time, so each clip sounds the same
            // on every run.
            var rnd = new System.Random(seed);
            // Example: the shot clip lasts 0.22 s at 44100 Hz, which is 9702 samples. Each sample
            // is noise times e^(−t·noiseDecay) plus a sine at toneHz times e^(−t·toneDecay), each
            // with its gain, clamped to [−1, 1].
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)rate;
                float noise = ((float)(rnd.NextDouble() * 2 - 1)) * Mathf.Exp(-t * noiseDecay);
                float tone = Mathf.Sin(2f * Mathf.PI * toneHz * t) * Mathf.Exp(-t * toneDecay);
                samples[i] = Mathf.Clamp(noise * noiseGain + tone * toneGain, -1f, 1f);
            }

            var clip = AudioClip.Create(name, count, 1, rate, false);
            // AudioClip.SetData(float[],int) is called through reflection; if it is not
            // found, the clip stays silent.
            var setData = typeof(AudioClip).GetMethod("SetData", new Type[] { typeof(float[]), typeof(int) });
            if (setData != null) setData.Invoke(clip, new object[] { samples, 0 });
            return clip;
        }
    }
}
