using System.Collections.Generic;
using UnityEngine;

namespace MinecraftMoon.World
{
    /// <summary>
    /// The plug-in's materials, on the engine's HDRP/Lit shader. The shared ones are made on first
    /// use and kept; the atlas already has point filtering.
    /// </summary>
    internal static class MatLib
    {
        static Material opaque, cutout, water, emissive, planet, torchFlame, cloud;
        static readonly List<Mesh> kept = new List<Mesh>();

        /// <summary>Plain blocks, torch sticks and block items.</summary>
        public static Material Opaque => opaque ?? (opaque = Lit("MC_Opaque", Textures.Atlas, false, false, false));
        /// <summary>Leaves, glass, ice, the spawner and plants: clear pixels cut out.</summary>
        public static Material Cutout => cutout ?? (cutout = Lit("MC_Cutout", Textures.Atlas, false, true, false));
        /// <summary>Water: blended by the tile's alpha, seen from below too.</summary>
        public static Material Water => water ?? (water = Lit("MC_Water", Textures.Atlas, true, false, true));
        /// <summary>Glowing blocks and the planet's platform, glowing by Visuel.EmissiveIntensity.</summary>
        public static Material Emissive => emissive ?? (emissive = Lit("MC_Emissive", Textures.Atlas, false, false, false, Plugin.EmissiveIntensity.Value));
        /// <summary>The planet cube, faintly self-lit so that its dark side still reads.</summary>
        public static Material Planet => planet ?? (planet = Lit("MC_Planet", Textures.Atlas, false, false, false, 0.3f));
        /// <summary>Torch flames and totem particles: the flame tile cut out and glowing.</summary>
        public static Material TorchFlame => torchFlame ?? (torchFlame = Lit("MC_TorchFlame", Textures.Atlas, false, true, false, Plugin.EmissiveIntensity.Value));
        /// <summary>Plain white, untextured: the creeper's puff and the sky's clouds.</summary>
        public static Material Cloud => cloud ?? (cloud = Lit("MC_Cloud", null, false, false, false));

        /// <summary>
        /// An HDRP/Lit material on tex. emissive is the glow strength (0 = none), metal the
        /// metallic value, which is also its smoothness so that plain blocks stay matte.
        /// </summary>
        public static Material Lit(string name, Texture tex, bool transparent, bool cutout, bool doubleSided, float emissive = 0f, float metal = 0f)
        {
            Material m = new Material(Shader.Find("HDRP/Lit")) { name = name, hideFlags = HideFlags.DontUnloadUnusedAsset };
            m.SetTexture("_BaseColorMap", tex);
            m.SetColor("_BaseColor", Color.white);
            m.SetFloat("_Metallic", metal);
            m.SetFloat("_Smoothness", metal);
            if (transparent)
            {
                // Alpha blending (SrcAlpha, OneMinusSrcAlpha) without depth writes.
                m.SetFloat("_SurfaceType", 1);
                m.SetFloat("_SrcBlend", 5);
                m.SetFloat("_DstBlend", 10);
                m.SetFloat("_ZWrite", 0);
                m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                m.renderQueue = 3000;
            }
            if (cutout)
            {
                m.SetFloat("_AlphaCutoffEnable", 1);
                m.SetFloat("_AlphaCutoff", 0.5f);
                m.EnableKeyword("_ALPHATEST_ON");
                m.renderQueue = 2450;
            }
            if (doubleSided)
            {
                m.SetFloat("_DoubleSidedEnable", 1);
                m.SetFloat("_CullMode", 0);
                m.EnableKeyword("_DOUBLESIDED_ON");
            }
            if (emissive > 0f)
            {
                m.SetTexture("_EmissiveColorMap", tex);
                m.SetColor("_EmissiveColor", Color.white * emissive);
                m.EnableKeyword("_EMISSIVE_COLOR_MAP");
            }
            return m;
        }

        /// <summary>
        /// Keeps a mesh made at run time from being unloaded when no scene object uses it, as
        /// Textures keeps its atlas.
        /// </summary>
        public static void Keep(Mesh m)
        {
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            kept.Add(m);
        }
    }
}
