/*
 * Synthesizes every sound as a float buffer at 22050 Hz mono, then turns it into a normalized
 * AudioClip through Finish. The two music pieces add plucked Note calls over a fixed chord loop
 * with a random melody walk. The hiss and hum are built directly from filtered noise and sine
 * waves. Every random source uses a fixed seed, so each clip comes out the same on every run.
 */
using System;
using UnityEngine;

namespace MinecraftMoon
{
    /// <summary>
    /// Musique et sons 100 % synthétisés (aucun asset audio externe, offline) : ambiance de jeu façon Minecraft,
    /// disque musical secret, jingle de totem, sifflement de creeper et vrombissement du portail abandonné.
    /// Tout est généré en code au premier usage et mis en cache.
    /// </summary>
    internal static class Music
    {
        const int Rate = 22050;

        static AudioClip disc, ambient, chime, hiss, hum;

        public static AudioClip Disc => disc ??= Piece("McDisc", 9, bpm: 76f, seconds: 46f, lively: true);
        public static AudioClip Ambient => ambient ??= Piece("McAmbient", 3, bpm: 58f, seconds: 64f, lively: false);
        public static AudioClip TotemChime => chime ??= Chime();
        public static AudioClip Hiss => hiss ??= MakeHiss();
        public static AudioClip PortalHum => hum ??= MakeHum();

        /// <summary>
        /// Standard MIDI-to-Hz mapping: note 69 is 440 Hz, and note 62 gives 440 × 2^(-7/12), about
        /// 293.7 Hz.
        /// </summary>
        static float Freq(int midi) => 440f * Mathf.Pow(2f, (midi - 69) / 12f);

        /// <summary>Pluck doux : enveloppe exponentielle + harmoniques légères (son façon boîte à musique).</summary>
        static void Note(float[] buf, float start, int midi, float vel, float length)
        {
            float f = Freq(midi);
            int i0 = (int)(start * Rate), n = (int)(length * Rate);
            // Low notes ring longer. Note 48 decays with a 2.4 s constant and note 84 with 0.9 s;
            // note 66 sits halfway at 1.65 s.
            float decay = Mathf.Lerp(2.4f, 0.9f, Mathf.InverseLerp(48f, 84f, midi));
            // Writing stops at the end of the buffer, so notes near the end are cut off, not out
            // of range.
            for (int s = 0; s < n && i0 + s < buf.Length; s++)
            {
                float t = s / (float)Rate;
                // An 8 ms attack ramp, then exponential decay; the last 0.25 s fades linearly to
                // zero.
                float env = Mathf.Min(1f, t / 0.008f) * Mathf.Exp(-t / decay);
                if (t > length - 0.25f) env *= Mathf.Max(0f, (length - t) / 0.25f);
                float w = 2f * Mathf.PI * f * t;
                float v = Mathf.Sin(w) + 0.38f * Mathf.Sin(2f * w) * Mathf.Exp(-t * 1.5f)
                    + 0.12f * Mathf.Sin(3f * w) * Mathf.Exp(-t * 3f) + 0.05f * Mathf.Sin(4.01f * w) * Mathf.Exp(-t * 5f);
                buf[i0 + s] += v * env * vel;
            }
        }

        static AudioClip Piece(string name, int seed, float bpm, float seconds, bool lively)
        {
            var rnd = new System.Random(seed);
            var buf = new float[(int)(seconds * Rate)];
            float step = 60f / bpm;
            // Harmonie : I - vi - IV - V (ré majeur), mélodie sur la gamme de ré.
            int[][] chords = { new[] { 50, 57, 61, 64 }, new[] { 47, 54, 57, 62 }, new[] { 43, 50, 54, 59 }, new[] { 45, 52, 57, 59 } };
            int[] melody = { 62, 64, 66, 69, 71, 74, 76, 78, 81 };
            int mIdx = 4;
            float time = 0.5f;
            int bar = 0;
            while (time < seconds - 4f)
            {
                // Bars 8–15, 24–31 and so on shift the progression by two chords. For example, bar
                // 9 uses chords[(9 + 2) % 4] = chords[3].
                int[] ch = chords[(bar + (bar / 8 % 2 == 1 ? 2 : 0)) % chords.Length];
                Note(buf, time, ch[0] - 12, 0.32f, step * 4.5f);                              // basse ronde
                // k = 0..3 picks chord tones 1, 2, 3, 1. The quiet piece drops about 35% of them.
                for (int k = 0; k < 4; k++)
                    if (lively || rnd.NextDouble() >= 0.35)
                        Note(buf, time + k * step, ch[1 + k % 3], 0.14f, step * 3f);          // nappe arpégée
                for (int s = 0; s < 4; s++)
                    if (rnd.NextDouble() >= (lively ? 0.35 : 0.6))
                    {
                        // The melody moves -2 to +2 scale steps per note and is clamped to the
                        // nine-note scale.
                        mIdx = Mathf.Clamp(mIdx + rnd.Next(-2, 3), 0, melody.Length - 1);
                        Note(buf, time + s * step + (rnd.NextDouble() < 0.2 ? step / 2f : 0f), melody[mIdx], 0.22f, step * 2.5f);
                    }
                // Each bar is four beats. Stopping 4 s before the end leaves room for the last
                // notes and the reverb to ring out.
                time += step * 4f;
                bar++;
            }
            return Finish(name, buf, peak: 0.75f, reverb: 0.35f);
        }

        static AudioClip Chime()
        {
            // 39690 samples, or 1.8 s. The fifth note starts at 0.28 s and lasts 1.6 s, so its
            // last 0.08 s is cut off.
            var buf = new float[Rate * 18 / 10];
            int[] arp = { 74, 78, 81, 86, 90 };
            for (int i = 0; i < arp.Length; i++) Note(buf, i * 0.07f, arp[i], 0.30f, 1.6f);
            return Finish("McTotemChime", buf, peak: 0.9f, reverb: 0f);
        }

        static AudioClip MakeHiss()
        {
            var rnd = new System.Random(5);
            float seconds = 1.6f;
            var buf = new float[(int)(seconds * Rate)];
            float lp = 0f, lp2 = 0f;
            for (int i = 0; i < buf.Length; i++)
            {
                float t = i / (float)Rate;
                float noise = (float)rnd.NextDouble() * 2f - 1f;
                lp += (noise - lp) * 0.55f;
                // lp is fast-smoothed noise and lp2 follows it slowly. Their difference removes
                // the low content and keeps the hiss band.
                float band = lp - lp2; lp2 += (lp - lp2) * 0.04f;             // bande défalquée : bruit aigu
                float env = Mathf.Min(1f, t / 0.25f) * (0.6f + 0.4f * t / seconds)
                    * (1f + 0.25f * Mathf.Sin(t * 38f));                      // petits souffles
                buf[i] = band * env;
            }
            return Finish("McCreeperHiss", buf, peak: 0.9f, reverb: 0f);
        }

        static AudioClip MakeHum()
        {
            float seconds = 4f;
            var buf = new float[(int)(seconds * Rate)];
            var rnd = new System.Random(11);
            float lp = 0f;
            for (int i = 0; i < buf.Length; i++)
            {
                float t = i / (float)Rate;
                // The 55 Hz and 330 Hz tones wobble by up to ±3% in frequency.
                float w = 1f + 0.03f * Mathf.Sin(Mathf.PI * t);               // souffle de fréquence
                lp += (((float)rnd.NextDouble() * 2f - 1f) - lp) * 0.02f;     // bourdonnement grave filtré
                buf[i] = 0.5f * Mathf.Sin(2f * Mathf.PI * 55f * w * t)
                    + 0.3f * Mathf.Sin(2f * Mathf.PI * 82.5f * t + Mathf.Sin(t * 3f))
                    + 0.8f * lp + 0.15f * Mathf.Sin(2f * Mathf.PI * 330f * w * t) * (0.5f + 0.5f * Mathf.Sin(Mathf.PI * t / 2f));
            }
            return Finish("McPortalHum", buf, peak: 0.7f, reverb: 0f);
        }

        static AudioClip Finish(string name, float[] buf, float peak, float reverb)
        {
            if (reverb > 0f)
            {
                // Delay lengths in samples. The wet buffer is updated in place, so each echo feeds
                // later echoes as well.
                int[] taps = { 2491, 4343, 6416 };
                var wet = (float[])buf.Clone();
                foreach (int d in taps)
                    for (int i = d; i < wet.Length; i++) wet[i] += wet[i - d] * reverb * 0.5f;
                buf = wet;
            }
            // Starting at 1e-4 avoids dividing by zero on a silent buffer. Every clip is scaled so
            // its loudest sample equals peak.
            float max = 1e-4f;
            foreach (float v in buf) max = Mathf.Max(max, Math.Abs(v));
            for (int i = 0; i < buf.Length; i++) buf[i] = buf[i] / max * peak;

            var clip = AudioClip.Create(name, buf.Length, 1, Rate, false);
            clip.SetData(buf, 0);
            clip.hideFlags |= HideFlags.HideAndDontSave;
            return clip;
        }
    }
}
