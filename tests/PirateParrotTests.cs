/*
 * Tests the parrot gun by playing text scripts through Program.Play, the way users drive the
 * example, then checking player, enemy, goop, sound and sprite state along with captured console
 * output. Capture swaps Console.Out so each script's log can be searched. Wait advances the shared
 * Scene by whole frames. Test parallelization is turned off because every test works on the same
 * host state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HunterPirateMod;
using Mod;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Scenes are played through the example, as its users do; the host's state is shared, so each
// scene plays until every sail has ended.
public class PirateParrotTests
{
    /// <summary>
    /// Console.Out is restored in the finally block even when the script throws, so a failing test
    /// cannot leave later tests writing into a dead StringWriter.
    /// </summary>
    static string Capture(Action run)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { run(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }
    static string Play(params string[] lines) => Capture(() => Program.Play(lines));
    /// <summary>
    /// Steps at 60 frames per second, with the count rounded. For example, 0.7 s is 42 steps and
    /// 0.1 s is 6.
    /// </summary>
    static string Wait(float seconds) => Capture(() => { for (int i = 0; i < Math.Round(seconds * 60); i++) Scene.Step(); });
    static PlayerController P1 => GameManager.Instance.PrimaryPlayer;
    /// <summary>
    /// Single throws unless exactly one body has that name, so a mistyped or duplicated name fails
    /// the test instead of reading the wrong health.
    /// </summary>
    static float Health(string name) => Program.Bodies.Single(b => b.name == name).GetComponent<HealthHaver>().health;
    // Within a frame's move of where the sail should end.
    static void Near(Vector2 expected, GameActor actor) => Assert.True(Vector2.Distance(expected, actor.CenterPosition) < 0.2f, $"{actor.CenterPosition}");
    /// <summary>
    /// Counts non-overlapping occurrences. Splitting "a x a" on "a" gives three pieces, so the
    /// result is 2.
    /// </summary>
    static int Count(string text, string part) => text.Split(part).Length - 1;
    /// <summary>
    /// Matches animators by the prefix of their current frame name. An animator with no current
    /// frame gives null, fails the == true check and is skipped.
    /// </summary>
    static tk2dSpriteAnimator[] Showing(string frames) => UnityEngine.Object.FindObjectsOfType<tk2dSpriteAnimator>().Where(a => a.CurrentFrame?.StartsWith(frames) == true).ToArray();

    [Fact]
    public void Load_RegistersParrotGunAndGoopHook()
    {
        Play();
        // The registered gun's first projectile prefab must carry the PirateParrot component,
        // because that component is what turns a shot into a sail.
        Assert.NotNull(((Gun)ETGMod.Databases.Items["pirate_parrot"]).DefaultModule.projectiles[0].GetComponent<PirateParrot>());
        var manager = new DeadlyDeadlyGoopManager();
        int touched = 0;
        // The handler counts only calls for the manager made here, so goop touched by other scenes
        // cannot change the count.
        HunterModule.OnGoopTouched += (m, a, c) => touched += m == manager ? 1 : 0;
        manager.DoGoopEffect(null, default);
        Assert.Equal(1, touched);
    }

    [Fact]
    public void Fire_ShotCarriesIdleParrotFacingTheAim_PrefabsBuiltOnce()
    {
        Play("player 2 5", "fire 10 5", "wait 0.1");
        var prefab = PirateParrot.ParrotPrefab;
        // The first play above builds the prefab. This second play must reuse the same instance.
        Play("player 2 5", "fire 10 5", "wait 0.1", "fire -6 5", "wait 0.1");
        var parrots = Showing("ParrotProjectile").OrderBy(p => p.transform.position.x).ToArray();
        Assert.All(parrots, p => Assert.True(p.IsPlaying("idle") && p.transform.parent.GetComponent<PirateParrot>()));
        // Sorted by x, the leftmost parrot belongs to the shot aimed at -6. It is the only one
        // flipped.
        Assert.Equal(new[] { true, false }, parrots.Select(p => p.sprite.FlipY));
        Assert.Same(prefab, PirateParrot.ParrotPrefab);
    }

    [Fact]
    public void Sail_CarriesPlayerToLandingAndRestores()
    {
        // At 0.7 s the player is still sailing, so the test checks invulnerability, the input
        // override, pit immunity, the ship sprite on the player, the wake goop and the wave sound.
        Play("player 2 5", "enemy 13 7", "fire 12 5", "wait 0.7");
        Assert.True(!P1.healthHaver.IsVulnerable && P1.InputOverrides.Contains("pirateship") && P1.ImmuneToPits.Value && P1.FallingProhibited);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<tk2dSprite>(), s => s.spriteName == "pirateshit1" && s.renderer.enabled && s.transform.parent == P1.transform);
        Assert.Contains(new IntVector2(11, 5), DeadlyDeadlyGoopManager.Managers.Values.Single().Cells.Keys);
        Assert.True(AkSoundEngine.Posted["Play_Wave"] > 0);
        Wait(0.9f);
        Near(new Vector2(10.5f, 5), P1);
        Assert.True(P1.InputOverrides.Count == 0 && !P1.healthHaver.IsVulnerable && P1.healthHaver.health == 100);
        Assert.Equal(65, Health("enemy 2"));
        // Vulnerability returns 0.4 s after landing, while pit immunity lasts until the later
        // wait.
        Wait(0.4f);
        Assert.True(P1.healthHaver.IsVulnerable && P1.ImmuneToPits.Value);
        Wait(2.3f);
        Assert.False(P1.ImmuneToPits.Value);
    }

    [Fact]
    public void Strike_HitsEachEnemyPassedWithinFourUnits_PlainSailHasNoSynergyEffects()
    {
        Play("player 2 5", "enemy 6 8.5", "enemy 7 9.5", "fire 12 5", "wait 3");
        // The path runs along y 5. The enemy at y 8.5 is 3.5 units away and is struck. The one at
        // y 9.5 is 4.5 units away and is untouched.
        Assert.Equal((80f, 100f), (Health("enemy 2"), Health("enemy 3")));
        Assert.Equal(2, SpawnManager.Spawned);
        Assert.Empty(Showing("teacrate"));
    }

    [Fact]
    public void Sail_LengthIsClampedToTenSeconds_AndASecondLandingStartsNoSecondSail()
    {
        // Aimed 200 units away, the ship still stops at x 100.
        Play("player 0 5", "fire 200 5", "wait 21");
        Near(new Vector2(100, 5), P1);
        // The second shot lands while the first sail is running. The player still ends at the
        // first landing.
        Play("player 2 5", "fire 12 5", "wait 0.8", "fire 8 9", "wait 3");
        Near(new Vector2(10.5f, 5), P1);
    }

    [Fact]
    public void Sail_PassesEnemiesBreaksBarrels_DoorOrWallStopsItWithKnockback()
    {
        Play("player 2 5", "fire 12 5", "wait 0.5", "enemy 5 5", "barrel 7 5.5", "wait 3");
        Near(new Vector2(10.5f, 5), P1);
        // A destroyed Unity object converts to false, so this shows the barrel broke.
        Assert.False(Program.Bodies.Single(b => b.name == "barrel 3"));
        // Knocked back half a unit from where the door's or the wall's edge stopped the ship.
        Play("player 2 5", "fire 12 5", "wait 0.5", "door 8 5", "wait 3");
        Near(new Vector2(6.5f, 5), P1);
        Play("player 2 5", "fire 12 5", "wait 0.5", "wall 8 5", "wait 3");
        Near(new Vector2(7, 5), P1);
    }

    [Fact]
    public void CoOp_SecondPlayerSailsAlongsideTheFirst()
    {
        Play("player 2 5", "player2 2 12", "fire 12 5", "fire2 8 12", "wait 3");
        Near(new Vector2(10.5f, 5), P1);
        Near(new Vector2(6.5f, 12), GameManager.Instance.SecondaryPlayer);
    }

    [Fact]
    public void Faults_FailureWhileLandingIsLogged_ShotOnOwnCentreStartsNoSail_NearShotNeverSailsAway()
    {
        Play("player 2 5", "enemy 2 9", "wait 0.1");
        // An enemy fires the parrot shot. The landing that follows fails, and the failure is
        // logged rather than thrown.
        Program.Fire(Program.Bodies[1].GetComponent<AIActor>(), new Vector2(6, 9));
        var output = Wait(1) + Play("player 2 5", "fire 2 5", "wait 1");
        Assert.Contains("<color=#FFFFFF>System.NullReferenceException", output);
        Assert.NotEmpty(DeadlyDeadlyGoopManager.Managers.Values.Single().Cells);
        Assert.Equal(0, AkSoundEngine.Posted.Count);
        // A shot on the player's own centre leaves the player exactly where it was.
        Assert.Equal(new Vector2(2, 5), P1.CenterPosition);
        // A shot one unit away never moves the player more than the Near tolerance.
        Play("player 2 5", "fire 3 5", "wait 1");
        Near(new Vector2(2, 5), P1);
    }

    [Fact]
    public void KalibersTrench_DarkTrailSwallowsEachEnemyOnceButSparesBosses()
    {
        var output = Play("player 2 5", "enemy 6 6.3", "enemy 9 3.5 boss", "synergy Kaliber's Trench", "fire 12 5", "wait 2");
        var trail = DeadlyDeadlyGoopManager.Managers.Values.Single(m => m.Cells.Count > 0).goopDefinition;
        // The synergy trail is a blue goop that lasts ten seconds.
        Assert.Equal((30, 0, 255, 10f), (trail.baseColor32.r, trail.baseColor32.g, trail.baseColor32.b, trail.lifespan));
        Assert.True(Program.Bodies[1].GetComponent<BehaviorSpeculator>().IsStunned);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<tk2dSprite>(), s => s.spriteName == "Global VFX/VFX_Tentacleport");
        output += Wait(1);
        // The swallowed enemy is destroyed a second later. The boss at index 2 remains.
        Assert.False(Program.Bodies[1]);
        Assert.True(Program.Bodies[2]);
        // The "2 stunned" log line appears once, so the enemy is swallowed only once even though
        // the trail keeps touching it.
        Assert.Equal(1, Count(output, "2 stunned"));
        // Once the trail has dried, its handler is gone.
        Wait(9);
        // Reads the private static field behind the event through reflection. It holds null once
        // no handler is left, hence the empty fallback.
        var touched = (Delegate)typeof(HunterModule).GetField("OnGoopTouched", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.DoesNotContain(touched?.GetInvocationList() ?? [], d => d.Target is PirateParrot);
    }

    [Fact]
    public void SonsOfLiberty_CrateEachFifteenthOfASecond_HitTwiceBurstsIntoTeaAndBlast()
    {
        // Sailing left, the ship leaves each crate behind untouched; the test shoots each twice.
        Play("player 14 5", "synergy Sons Of Liberty", "fire 4 5", "wait 2.5");
        var crates = Showing("teacrate");
        Assert.Equal(6, crates.Length);
        // Each crate keeps the water under it fresh, where the trail's dries in 3 s.
        Assert.All(crates, c => Assert.True(DeadlyDeadlyGoopManager.Managers.Values.Single().Cells[IntVector2.Floor(c.sprite.WorldCenter)] > Scene.Time + 4.9f));
        var bullet = ETGMod.Databases.Items[1].GetComponent<Gun>().DefaultModule.projectiles[0].gameObject;
        // Concat lists every crate twice, so each crate is shot twice.
        foreach (var crate in crates.Concat(crates))
            SpawnManager.SpawnProjectile(bullet, crate.specRigidbody.UnitCenter, Quaternion.identity).GetComponent<Projectile>().Owner = P1;
        var output = Wait(0.1f);
        // Each of the six crates produces one burst and one 35-damage blast.
        Assert.Equal((6, 6), (Count(output, "burst of 2 x 10"), Count(output, "damage 35")));
        var leaves = UnityEngine.Object.FindObjectsOfType<Projectile>().Where(p => p.name == "charge projectile 620").ToList();
        Assert.NotEmpty(leaves);
        // Every tea leaf flies between 3 and 6 units and is tinted.
        Assert.All(leaves, p => Assert.True(p.baseData.range >= 3 && p.baseData.range <= 6 && p.Tint.HasValue));
    }

    [Fact]
    public void CannonCrew_BurstOfSixEachSixTenthsOfASecond()
    {
        var output = Play("player 2 5", "synergy Cannon Crew", "fire 12 5", "wait 3");
        // Over the sail the Cannon Crew synergy fires two bursts of six.
        Assert.Equal(2, Count(output, "burst of 1 x 6"));
        Assert.Equal(13, SpawnManager.Spawned);
    }
}
