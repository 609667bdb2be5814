// Stand-in for the Unity engine's Resources, AnimationCurve, Terrain/TerrainData and ScreenCapture, not the real
// engine: there is no screen and nothing on disk; Resources only knows the built-in cube and the live
// objects, and a screenshot writes nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static Mesh cube;

        /// <summary>Only "Cube.fbx" is built in: a unit cube mesh centred on the origin.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Mesh) || path != "Cube.fbx") return null;
            if (cube == null)
            {
                cube = new Mesh { name = "Cube", hideFlags = HideFlags.DontUnloadUnusedAsset };
                var v = new List<Vector3>();
                for (int i = 0; i < 8; i++) v.Add(new Vector3(i % 2 - .5f, i / 2 % 2 - .5f, i / 4 - .5f));
                cube.SetVertices(v);
                cube.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3 };
                cube.RecalculateNormals();
            }
            return cube as T;
        }

        /// <summary>Every live object of the type, active or not, assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllLive.OfType<T>().ToArray();
    }

    /// <summary>Keys of time and value.</summary>
    public class AnimationCurve
    {
        private readonly (float time, float value)[] keys;

        private AnimationCurve((float, float)[] keys)
        {
            this.keys = keys;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => new AnimationCurve(new[] { (timeStart, value), (timeEnd, value) });
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
    }

    public class TerrainData : Object
    {
        public Vector3 size;
    }

    public static class ScreenCapture
    {
        /// <summary>No renderer, so no file is written.</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
        }
    }
}
