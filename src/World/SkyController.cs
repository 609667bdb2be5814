using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace MinecraftMoon.World
{
    /// <summary>
    /// The moon's sky: a square sun crossing it with the day, drifting block clouds, and a global
    /// volume holding the exposure and the fog distance.
    /// </summary>
    internal class SkyController : MonoBehaviour
    {
        /// <summary>Exposure used instead of Visuel.SkyExposure while set (the auto-test's shots).</summary>
        internal static float? ExposureOverride;
        /// <summary>1 by day, 0 at night: 1 until 0.6 of the day, down to 0 at 0.85.</summary>
        internal static float DayFactor = 1f;

        Transform sun;
        Transform[] clouds;
        float[] cloudX;
        Exposure exposure;
        Fog fog;

        void Start()
        {
            var buf = new MeshBuffer();
            buf.Quad(new Vector3(-.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0), new Vector3(.5f, -.5f, 0), Vector3.back, new Rect(0, 0, 1, 1), true);
            var quad = buf.ToMesh("McSun");
            MatLib.Keep(quad);
            sun = Part("Sun", quad, MatLib.Lit("MC_Sun", Textures.Sun(), false, true, true, 4f, 0f)).transform;
            sun.localScale = Vector3.one * 40f;

            // Nuages : des pavés plats, posés au hasard (même graine que le monde).
            var rnd = new System.Random(Plugin.WorldSeed.Value);
            var block = new MaterialPropertyBlock();
            block.SetColor("_EmissiveColor", Color.white * Plugin.CloudGlow.Value);
            clouds = new Transform[14];
            cloudX = new float[clouds.Length];
            for (int i = 0; i < clouds.Length; i++)
            {
                var size = new Vector3(rnd.Next(10, 32), 3, rnd.Next(8, 22));
                var mesh = Decorations.Box(size, T.Cloud, Vector3.zero);
                MatLib.Keep(mesh);
                var go = Part("Cloud" + i, mesh, MatLib.Cloud);
                go.GetComponent<MeshRenderer>().SetPropertyBlock(block);
                cloudX[i] = rnd.Next(-200, 200);
                clouds[i] = go.transform;
                clouds[i].localPosition = new Vector3(cloudX[i], 85 + rnd.Next(0, 12), rnd.Next(-190, 190));
            }

            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            exposure = profile.Add<Exposure>(true);
            exposure.mode.value = ExposureMode.Fixed;
            fog = profile.Add<Fog>(true);
            fog.enabled.value = true;
            var volume = gameObject.AddComponent<Volume>();
            volume.isGlobal = true;
            volume.priority = 100f;
            volume.sharedProfile = profile;
        }

        void Update()
        {
            var tod = TimeOfDay.Instance;
            // Sans horloge du jeu, c'est le milieu de la matinée.
            float t = tod != null && tod.totalTime > 0f ? tod.globalTime / tod.totalTime : 0.3f;
            DayFactor = 1f - Mathf.Clamp01((t - 0.6f) / 0.25f);

            // Le soleil se lève à l'est au début du jour et se couche à l'ouest vers 0,85.
            float a = t / 0.85f * Mathf.PI;
            Vector3 dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), -0.3f).normalized;
            sun.localPosition = dir * 320f;
            sun.rotation = Quaternion.LookRotation(-dir);

            for (int i = 0; i < clouds.Length; i++)
            {
                Vector3 p = clouds[i].localPosition;
                clouds[i].localPosition = new Vector3(Mathf.Repeat(cloudX[i] + Time.time * 0.8f + 200f, 400f) - 200f, p.y, p.z);
            }

            exposure.fixedExposure.value = ExposureOverride ?? Plugin.SkyExposure.Value;
            fog.meanFreePath.value = Plugin.FogDistance.Value;
        }

        GameObject Part(string name, Mesh mesh, Material mat)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = mat;
            return go;
        }
    }
}
