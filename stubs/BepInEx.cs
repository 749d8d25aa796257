// Stand-in for BepInEx's IL2CPP loader with Il2CppInterop, and for HarmonyX's HarmonyWrapSafe, which Lib.Harmony lacks:
// only the members that Lockout Three calls. The host's part loads the plugin as BepInEx does.
using System.Collections;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid) { }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }
}

namespace BepInEx.Unity.IL2CPP.Utils.Collections
{
    public static class CollectionExtensions
    {
        public static IEnumerator WrapToIl2Cpp(this IEnumerator routine) => routine;
    }
}

namespace Il2CppInterop.Runtime.Attributes
{
    public class HideFromIl2CppAttribute : Attribute { }
}

namespace Il2CppInterop.Runtime.Injection
{
    public class RegisterTypeOptions
    {
        public Type[] Interfaces = Array.Empty<Type>();
    }

    public static class ClassInjector
    {
        // Each type registered in IL2CPP, with the game's interfaces that it implements there.
        public static readonly Dictionary<Type, Type[]> Registered = new();
        public static void RegisterTypeInIl2Cpp<T>() => RegisterTypeInIl2Cpp(typeof(T), new());
        public static void RegisterTypeInIl2Cpp(Type type, RegisterTypeOptions options) => Registered[type] = options.Interfaces;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppReferenceArray<T>
    {
        public readonly long Length;
        public Il2CppReferenceArray(long length) => Length = length;
    }
}

namespace Il2CppSystem
{
    public class Action
    {
        System.Action m_Action;
        public void Invoke() => m_Action?.Invoke();
        public static implicit operator Action(System.Action action) => new() { m_Action = action };
        public static Action operator +(Action a, Action b) => new() { m_Action = a?.m_Action + b.m_Action };
    }
}

namespace HarmonyLib
{
    public class HarmonyWrapSafe : Attribute { }
}
