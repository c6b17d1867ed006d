// Stand-in for the BepInEx mod loader's plugin API, and the PatchAll(Type) that the loader's own Harmony build
// offers and Lib.Harmony lacks.
using System;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public readonly string GUID;
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public sealed class PluginInfo { public BepInPlugin Metadata; }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public PluginInfo Info => new() { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
