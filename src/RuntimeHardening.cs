/*
 * Runs startup coroutines under a deadline and loads image files as textures through a
 * content-keyed cache. StartupGuard flattens nested enumerators into one sequence for a Unity
 * coroutine, stops at the first exception or timeout, and reports that failure once;
 * TextureAssetCache decodes files and reuses textures for repeated bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using R2API;
using RoR2;
using UnityEngine;

namespace EngineerOrbitalArchitectPlaytest {
    internal static class StartupGuard {
        internal static IEnumerator Run(
            Func<IEnumerator> create, Func<bool> expired,
            Action<Exception> failed) {
            // The top of the stack is the enumerator being advanced, so a yielded IEnumerator
            // finishes before its parent resumes.
            Stack<IEnumerator> pending =
                new Stack<IEnumerator>();
            Exception failure = null;
            try { pending.Push(create()); }
            catch (Exception ex) { failure = ex; }
            try {
                while (failure == null && pending.Count > 0) {
                    bool moved = false; object yielded = null;
                    try {
                        // The deadline is checked before every step, so a timeout becomes the
                        // recorded failure like any other exception.
                        if (expired())
                            throw new TimeoutException(
                                "Orbital Architect startup deadline " +
                                "exceeded.");
                        IEnumerator current = pending.Peek();
                        moved = current.MoveNext();
                        if (moved) yielded = current.Current;
                        else {
                            pending.Pop();
                            (current as IDisposable)?.Dispose();
                        }
                    } catch (Exception ex) { failure = ex; }
                    if (failure != null) break;
                    if (moved) {
                        // Nested enumerators run inline; every other value, including null, is
                        // passed up as one frame.
                        if (yielded is IEnumerator nested)
                            pending.Push(nested);
                        else yield return yielded;
                    }
                }
            } finally {
                // Frames left with no error means the caller stopped iterating early, which is
                // reported as cancellation.
                if (pending.Count > 0 && failure == null)
                    failure = new OperationCanceledException(
                        "Orbital Architect startup iterator was cancelled.");
                while (pending.Count > 0) {
                    try { (pending.Pop() as IDisposable)?.Dispose(); }
                    catch (Exception ex) {
                        if (failure == null) failure = ex;
                    }
                }
                if (failure != null) {
                    // A throwing callback is ignored so it cannot escape the cleanup.
                    try { failed(failure); } catch { }
                }
            }
        }
    }

    internal sealed class TextureAssetCache {
        readonly Dictionary<string, Texture2D> values =
            new Dictionary<string, Texture2D>();

        internal Texture2D Load(string path, bool linear) {
            byte[] bytes = File.ReadAllBytes(path);
            string key;
            using (SHA256 sha = SHA256.Create())
                key = (linear ? "linear:" : "srgb:") +
                    Convert.ToBase64String(sha.ComputeHash(bytes));
            // A cached texture destroyed elsewhere compares equal to null in Unity, so it is
            // decoded again.
            if (values.TryGetValue(key, out Texture2D cached) &&
                cached != null)
                return cached;

            // The 2x2 size is a placeholder that LoadImage replaces with the image's dimensions.
            Texture2D texture = new Texture2D(
                2, 2, TextureFormat.RGBA32, true, linear)
                    {
                        name = Path.GetFileName(path),
                        anisoLevel = 4,
                        filterMode = FilterMode.Trilinear
                    };
            try {
                if (!ImageConversion.LoadImage(texture, bytes, true))
                    throw new InvalidDataException("Cannot decode " +
                        Path.GetFileName(path));
                values[key] = texture; return texture;
            } catch {
                // Destroying the unused texture leaves neither a cache entry nor a leaked object
                // after a failed decode.
                UnityEngine.Object.Destroy(texture);
                throw;
            }
        }
    }
}
