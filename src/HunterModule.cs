using System;
using System.Collections.Generic;
using ItemAPI;
using MonoMod.RuntimeDetour;

namespace HunterPirateMod
{
    /// <summary>
    /// The mod's start, called by ETGMod: hooks the game's goop effect so that OnGoopTouched is
    /// raised, and registers the parrot gun.
    /// </summary>
    public class HunterModule : ETGModule
    {
        public static event Action<DeadlyDeadlyGoopManager, GameActor, IntVector2> OnGoopTouched;

        public override void Init() { }

        public override void Start()
        {
            new Hook(typeof(DeadlyDeadlyGoopManager).GetMethod(nameof(DeadlyDeadlyGoopManager.DoGoopEffect)), typeof(HunterModule).GetMethod(nameof(DoGoopEffectHook)));
            Gun gun = ETGMod.Databases.Items.NewGun("Pirate Parrot", "pirate_parrot");
            // The gun fires its own copy of a game projectile, so the game's stays untouched.
            Projectile projectile = FakePrefab.Clone(((Gun)ETGMod.Databases.Items[56]).DefaultModule.projectiles[0].gameObject).GetComponent<Projectile>();
            projectile.gameObject.AddComponent<Mod.PirateParrot>();
            gun.DefaultModule.projectiles = new List<Projectile> { projectile };
            ETGMod.Databases.Items.Add(gun);
        }

        public override void Exit() { }

        public static void DoGoopEffectHook(Action<DeadlyDeadlyGoopManager, GameActor, IntVector2> orig, DeadlyDeadlyGoopManager self, GameActor actor, IntVector2 goopPosition)
        {
            orig(self, actor, goopPosition);
            OnGoopTouched?.Invoke(self, actor, goopPosition);
        }

        public static void Log(string text, string color = "#FFFFFF")
        {
            ETGModConsole.Log($"<color={color}>{text}</color>");
        }
    }
}
