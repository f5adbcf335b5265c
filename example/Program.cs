using EngineerOrbitalArchitectPlaytest;
using UnityEngine;

// Does the mod loader's part: adds the plug-in to a game object.
new GameObject("BepInEx").AddComponent<OrbitalArchitectPlugin>();
