// Stand-in for the Unity engine, with only the members that the plug-in calls.
using System;
using System.Collections;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine {
    public class Object {
        bool destroyed;
        public string name { get; set; }
        /// <summary>
        /// Takes effect at once here; Unity delays destruction until after the current update loop.
        /// </summary>
        public static void Destroy(Object obj) { obj.destroyed = true; }
        // As in the engine, a destroyed object equals null.
        static bool Dead(Object o) {
            return ReferenceEquals(o, null) || o.destroyed;
        }
        public static bool operator ==(Object a, Object b) {
            return Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Trilinear = 2 }

    public sealed class Texture2D : Object {
        public Texture2D(int width, int height,
            TextureFormat textureFormat, bool mipChain, bool linear) { }
        public int anisoLevel { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public static class ImageConversion {
        public static bool LoadImage(
            Texture2D tex, byte[] data, bool markNonReadable) {
            // This stub only checks that the bytes decode; Unity's LoadImage also loads the pixels
            // into the texture and resizes it.
            try { ImageResult.FromMemory(data); return true; }
            catch { return false; }
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
        public static void LogException(Exception exception) {
            Log(exception);
        }
    }

    public class MonoBehaviour : Object {
        // Runs the routine to its end; each step stands for a frame.
        public void StartCoroutine(IEnumerator routine) {
            while (routine.MoveNext()) { }
        }
    }

    public sealed class GameObject : Object {
        public GameObject(string name) { this.name = name; }
        public T AddComponent<T>() where T : MonoBehaviour, new() {
            T component = new T();
            typeof(T).GetMethod("Awake",
                BindingFlags.Instance | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }
    }
}
