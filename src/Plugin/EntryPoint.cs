/*
 * Starts the plugin: Load registers its component types with IL2CPP, then applies its Harmony
 * patches, registers four network events and hooks race setup to level entry. Types carrying the
 * RegisterTypeInIl2Cpp attribute are found by reflection, and three more are registered by name.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GTFO.API;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using System.Reflection;

namespace LockoutThree
{
    [BepInPlugin("LockoutThree", "Lockout Three", "1.0.0")]
    [BepInDependency("dev.gtfomodding.gtfo-api")]
    public class EntryPoint : BasePlugin
    {
        public override void Load()
        {
            foreach (var type in typeof(EntryPoint).Assembly.GetTypes().Where(x => x.IsDefined(typeof(RegisterTypeInIl2Cpp))))
            {
                // KartDamage hands itself to the game as an IDamageable
                var interfaces = type == typeof(KartDamage) ? new[] { typeof(IDamageable) } : Array.Empty<Type>();
                ClassInjector.RegisterTypeInIl2Cpp(type, new RegisterTypeOptions { Interfaces = interfaces });
            }
            ClassInjector.RegisterTypeInIl2Cpp<KartKontroller>();
            ClassInjector.RegisterTypeInIl2Cpp<CheckPoint>();
            ClassInjector.RegisterTypeInIl2Cpp<SentryGunTimer>();

            new Harmony("LockoutThree").PatchAll();

            // Each event's name is its handler's method name, so renaming a handler also renames
            // the event that every peer must agree on.
            NetworkAPI.RegisterEvent<pKartPos>(nameof(NetworkManager.SyncKartPos), NetworkManager.SyncKartPos);
            NetworkAPI.RegisterEvent<pImpulse>(nameof(NetworkManager.SyncKartImpulse), NetworkManager.SyncKartImpulse);
            NetworkAPI.RegisterEvent<int>(nameof(NetworkManager.SyncRequestItemRNG), NetworkManager.SyncRequestItemRNG);
            NetworkAPI.RegisterEvent<pScoreData>(nameof(NetworkManager.SyncEndRace), NetworkManager.SyncEndRace);

            // SetupRace then runs on each level entry, after all the registration above.
            LevelAPI.OnEnterLevel += KartKontroller.SetupRace;
        }
    }
}
