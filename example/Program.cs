// The host's part: loads the mod as ETGMod does and plays a scene file on the stand-in host,
// printing a report after each wait. The scene format is in README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Set after the first call so that later calls to Play reuse the loaded modules; running Start
    /// again would hook DoGoopEffect a second time and register a second parrot gun.
    /// </summary>
    static bool loaded;
    /// <summary>
    /// Every object made by Body, in creation order. Report walks this list, so a destroyed body
    /// still gets a "gone" line. Its count also numbers new enemies and barrels across all bodies:
    /// after a player and one barrel, the next enemy is "enemy 3".
    /// </summary>
    public static readonly List<GameObject> Bodies = new();

    public static void Main(string[] args) => Play(File.ReadAllLines(args[0]));

    public static void Play(params string[] lines)
    {
        if (!loaded)
        {
            loaded = true;
            // Each ETGModule subclass in the mod's assembly is built with its parameterless
            // constructor and gets Init and then Start, as ETGMod would call them.
            foreach (var type in typeof(HunterPirateMod.HunterModule).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ETGModule))))
            {
                var module = (ETGModule)Activator.CreateInstance(type);
                module.Init();
                module.Start();
            }
        }
        Scene.Reset();
        Bodies.Clear();
        for (int n = 0; n < lines.Length; n++)
        {
            var words = lines[n].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # are skipped without a message.
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                // Parses with the invariant culture so that "1.5" reads the same in every locale.
                // A missing word throws, and the catch below reports the line.
                float X(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
                Vector2 At() => new Vector2(X(1), X(2));
                var game = GameManager.Instance;
                switch (words[0])
                {
                    case "player": game.PrimaryPlayer = Player("player", At()); break;
                    case "player2": game.SecondaryPlayer = Player("player2", At()); break;
                    case "enemy":
                        var enemy = Body("enemy " + (Bodies.Count + 1), At(), 1);
                        var health = enemy.AddComponent<HealthHaver>();
                        // An optional fourth word "boss" gives 1000 health; any other enemy gets
                        // 100.
                        health.IsBoss = words.Length > 3 && words[3] == "boss";
                        health.health = health.IsBoss ? 1000 : 100;
                        enemy.AddComponent<BehaviorSpeculator>();
                        enemy.AddComponent<AIActor>();
                        break;
                    case "barrel": Body("barrel " + (Bodies.Count + 1), At(), 1).AddComponent<MajorBreakable>(); break;
                    case "door": Body("door", At(), 1).AddComponent<DungeonDoorController>(); break;
                    // A wall fills the one-unit tile at the floor of the given point, so "wall 3.7
                    // -0.2" blocks tile (3, -1).
                    case "wall": PhysicsEngine.Walls.Add(IntVector2.Floor(At())); break;
                    case "synergy":
                        // The name key is everything after the keyword: "synergy Foo Bar" trims to
                        // "Foo Bar", and its inner spaces are kept.
                        game.SynergyManager.synergies.Add(new AdvancedSynergyEntry { NameKey = lines[n].Trim().Substring(8).Trim() });
                        // Activates the entry just appended, by its index, which is what
                        // SynergyChecker looks up.
                        game.PrimaryPlayer.ActiveExtraSynergies.Add(game.SynergyManager.synergies.Count - 1);
                        break;
                    case "fire": Fire(game.PrimaryPlayer, At()); break;
                    case "fire2": Fire(game.SecondaryPlayer, At()); break;
                    case "wait":
                        // Seconds are turned into 60 steps a second and rounded: "wait 0.5" runs
                        // 30 steps, while "wait 0.005" runs none but still reports.
                        for (int frame = (int)Math.Round(X(1) / BraveTime.DeltaTime); frame > 0; frame--) Scene.Step();
                        Report();
                        break;
                    default: throw new FormatException();
                }
            }
            catch (Exception)
            {
                // Any failure is reported with its 1-based line number, and play goes on with the
                // next line.
                Console.WriteLine($"line {n + 1} not read: {lines[n]}");
            }
        }
    }

    static GameObject Body(string name, Vector2 center, float size)
    {
        var o = new GameObject(name);
        // The position is the body's lower-left corner. Its collider is size×16 pixels, which is
        // size units, so UnitCenter gives back the center passed in.
        o.transform.position = center - new Vector2(size, size) / 2;
        o.AddComponent<SpeculativeRigidbody>().PixelColliders.Add(new PixelCollider { ManualWidth = (int)(size * 16), ManualHeight = (int)(size * 16) });
        var sprite = o.AddComponent<tk2dSprite>();
        sprite.size = new Vector2(size, size);
        sprite.spriteName = name;
        Bodies.Add(o);
        return o;
    }

    static PlayerController Player(string name, Vector2 center)
    {
        var o = Body(name, center, 1);
        o.AddComponent<HealthHaver>();
        o.AddComponent<KnockbackDoer>();
        var player = o.AddComponent<PlayerController>();
        player.CurrentRoom = new Dungeonator.RoomHandler();
        // Each player holds its own copy of the registered parrot gun, found by its short name.
        player.CurrentGun = UnityEngine.Object.Instantiate((Gun)ETGMod.Databases.Items["pirate_parrot"]);
        return player;
    }

    // The player aims at the target and fires the gun; the shot lands there unless it hits something.
    public static Projectile Fire(GameActor shooter, Vector2 target)
    {
        Vector2 from = shooter.CenterPosition, aim = target - from;
        // Degrees counterclockwise from +x: a target straight above the shooter gives 90, and one
        // to the left gives 180.
        float angle = MathF.Atan2(aim.y, aim.x) * 180 / MathF.PI;
        // A shooter that is not a player fires the registered gun itself, with no copy made.
        var gun = (shooter as PlayerController)?.CurrentGun ?? (Gun)ETGMod.Databases.Items["pirate_parrot"];
        gun.CurrentAngle = angle;
        var shot = SpawnManager.SpawnProjectile(gun.DefaultModule.projectiles[0].gameObject, from, Quaternion.Euler(0, 0, angle)).GetComponent<Projectile>();
        shot.Owner = shooter;
        shot.Shooter = shooter.specRigidbody;
        // The range is the distance to the target, so Projectile.Update stops the shot there.
        shot.baseData.range = aim.magnitude;
        return shot;
    }

    static void Report()
    {
        Console.WriteLine($"t={Scene.Time:0.00}s");
        foreach (var o in Bodies)
        {
            // Unity's bool test on an object is false after Destroy, so killed or broken bodies
            // print as "gone".
            var line = $"  {o.name}: " + (o ? $"at {o.GetComponent<SpeculativeRigidbody>().UnitCenter}" : "gone");
            if (o && o.GetComponent<HealthHaver>() is HealthHaver h) line += $", health {h.health}" + (h.IsVulnerable ? "" : ", invulnerable");
            if (o && o.GetComponent<MajorBreakable>() is MajorBreakable b) line += $", health {b.HitPoints}";
            if (o && o.GetComponent<BehaviorSpeculator>()?.IsStunned == true) line += ", stunned";
            if (o && o.GetComponent<PlayerController>() is PlayerController p)
                line += string.Concat(p.InputOverrides.Select(i => ", input overridden by " + i)) + (p.ImmuneToPits.Value ? ", pit-immune" : "");
            Console.WriteLine(line);
        }
        foreach (var m in DeadlyDeadlyGoopManager.Managers.Values.Where(m => m.Cells.Count > 0)) Console.WriteLine($"  goop {m.goopDefinition.baseColor32}: {m.Cells.Count} wet cells");
        Console.WriteLine($"  projectiles spawned: {SpawnManager.Spawned}; sounds: {string.Join(", ", AkSoundEngine.Posted.Select(s => $"{s.Key} x{s.Value}"))}");
        // Only sprites whose renderer is enabled are listed. An animator's current frame is shown
        // in place of the sprite name.
        foreach (var s in UnityEngine.Object.FindObjectsOfType<tk2dBaseSprite>().Where(s => s.renderer.enabled))
            Console.WriteLine($"  sprite {s.name} at {s.WorldCenter} shows {s.GetComponent<tk2dSpriteAnimator>()?.CurrentFrame ?? s.spriteName}" + (s.FlipX ? ", FlipX" : "") + (s.FlipY ? ", FlipY" : ""));
    }
}
