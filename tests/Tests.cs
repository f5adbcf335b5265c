/*
 * Exercises StartupGuard, TextureAssetCache and the plug-in against the stubbed engine, using the
 * Png bytes as a loadable image. The first test drives the guard by hand with nested enumerators,
 * checking value order, cleanup order and the exception handed to the error handler. The second
 * checks when the cache shares an instance. The third goes through GameObject.AddComponent, which
 * in the stub calls Awake and runs the coroutine to its end, then reads the captured console.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace EngineerOrbitalArchitectPlaytest {
    public class Tests {
        static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mN" +
            "k+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        [Fact]
        public void StartupGuardRunsNestedInlineAndReportsWhyItStops() {
            List<object> log = new List<object>();
            Exception failure = null;
            // The finally block logs the name when the enumerator finishes or is disposed, so the
            // log shows cleanup order.
            IEnumerator Steps(string name, params object[] values) {
                try { foreach (object value in values) yield return value; }
                finally { log.Add(name); }
            }
            IEnumerator Run(Func<bool> expired) {
                log.Clear();
                // The inner enumerator is yielded as a value, and the expected logs never contain
                // it, so the guard is expected to run nested routines inline.
                return StartupGuard.Run(() => Steps("outer", 1,
                    Steps("inner", 2, 3), 4), expired, ex => failure = ex);
            }
            // Yielded values and finally names go into the same log, giving one interleaved order.
            object[] Drain(IEnumerator run) {
                while (run.MoveNext()) log.Add(run.Current);
                return log.ToArray();
            }
            Assert.Equal(new object[] { 1, 2, 3, "inner", 4, "outer" },
                Drain(Run(() => false)));
            Assert.Null(failure);
            int checks = 0;
            // ++checks > 3 first turns true on the fourth call, and only 1 and 2 get through.
            // Inner and outer are still closed, innermost first.
            Assert.Equal(new object[] { 1, 2, "inner", "outer" },
                Drain(Run(() => ++checks > 3)));
            Assert.IsType<TimeoutException>(failure);
            // Disposing after one step is expected to report OperationCanceledException. The
            // shared failure field is overwritten, not reset.
            IEnumerator cancelled = Run(() => false);
            cancelled.MoveNext();
            ((IDisposable)cancelled).Dispose();
            Assert.IsType<OperationCanceledException>(failure);
        }

        [Fact]
        public void TextureAssetCacheSharesByContentAndColourSpace() {
            File.WriteAllBytes("a.img", Png);
            File.WriteAllBytes("b.img", Png);
            TextureAssetCache cache = new TextureAssetCache();
            Texture2D first = cache.Load("a.img", false);
            // Same bytes under another path give the same instance. The true flag gives a separate
            // one, and after Destroy a new one is made.
            Assert.Same(first, cache.Load("b.img", false));
            Assert.NotSame(first, cache.Load("a.img", true));
            UnityEngine.Object.Destroy(first);
            Assert.NotSame(first, cache.Load("b.img", false));
            File.Delete("a.img"); File.Delete("b.img");
        }

        [Fact]
        public void PluginLogsLoadedTexturesAndTheStartupFailure() {
            // The plug-in scans its assembly's folder, which is expected to be the test's base
            // directory.
            string good = Path.Combine(AppContext.BaseDirectory, "good.png");
            string bad = Path.Combine(AppContext.BaseDirectory, "bad.png");
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try {
                File.WriteAllBytes(good, Png);
                new GameObject("Host").AddComponent<OrbitalArchitectPlugin>();
                Assert.Contains("Loaded good.png", output.ToString());
                // The second plug-in sees both files, and the decode failure is expected to reach
                // the console through Debug.LogException.
                File.WriteAllBytes(bad, new byte[] { 1, 2, 3 });
                new GameObject("Host").AddComponent<OrbitalArchitectPlugin>();
                Assert.Contains("InvalidDataException: Cannot decode bad.png",
                    output.ToString());
            } finally {
                File.Delete(good); File.Delete(bad);
            }
        }
    }
}
