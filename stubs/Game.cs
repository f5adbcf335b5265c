// Stand-in for the game's and its modding API's namespaces and the mod loader (BepInEx).
using System;

namespace RoR2 { }
namespace R2API { }

namespace BepInEx {
    public sealed class BepInPlugin : Attribute {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
}
