/*
 * On Awake, starts a guarded coroutine that loads every PNG file in the folder of the plug-in's
 * own assembly through a texture cache and logs each texture's name. StartupGuard.Run receives the
 * loading routine, a deadline check and Debug.LogException as the error handler. The check
 * compares a stopwatch started in Awake against 30 seconds.
 */
using System.Collections;
using System.IO;
using BepInEx;
using UnityEngine;

namespace EngineerOrbitalArchitectPlaytest {
    [BepInPlugin("EngineerOrbitalArchitectPlaytest",
        "Orbital Architect Playtest", "0.1.0")]
    public sealed class OrbitalArchitectPlugin : BaseUnityPlugin {
        const double DeadlineSeconds = 30;
        readonly TextureAssetCache textures = new TextureAssetCache();

        void Awake() {
            System.Diagnostics.Stopwatch clock =
                System.Diagnostics.Stopwatch.StartNew();
            StartCoroutine(StartupGuard.Run(LoadTextures,
                () => clock.Elapsed.TotalSeconds > DeadlineSeconds,
                Debug.LogException));
        }

        IEnumerator LoadTextures() {
            string folder =
                Path.GetDirectoryName(GetType().Assembly.Location);
            foreach (string path in Directory.GetFiles(folder, "*.png")) {
                Texture2D texture = textures.Load(path, false);
                Debug.Log("Loaded " + texture.name);
                // Yields after each file, so the guard gets one step per file and can check the
                // deadline between loads.
                yield return null;
            }
        }
    }
}
