// Stand-in for Enter the Gungeon's own types: actors, projectiles, physics, goop, explosions, sound,
// synergies and game data, with the few rules of the game that the mod relies on. Its few lines of
// trace stand in for the renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Dungeonator;
using UnityEngine;

/// <summary>
/// Fixed at one sixtieth of a second here, whereas the game's delta time follows the real frame
/// time.
/// </summary>
public static class BraveTime { public static float DeltaTime => 1 / 60f; }

public record struct IntVector2(int x, int y)
{
    public static IntVector2 Floor(Vector2 v) => new IntVector2((int)MathF.Floor(v.x), (int)MathF.Floor(v.y));
}

public static class Vector2Extensions
{
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        var (sin, cos) = MathF.SinCos(degrees * MathF.PI / 180);
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }
    public static Vector3 Quantize(this Vector3 v, float step) => new Vector3(MathF.Round(v.x / step) * step, MathF.Round(v.y / step) * step, v.z);
    public static T GetOrAddComponent<T>(this GameObject o) where T : Component => o.GetComponent<T>() ?? o.AddComponent<T>();
}

public class BraveBehaviour : MonoBehaviour
{
    public tk2dBaseSprite sprite => GetComponent<tk2dBaseSprite>();
    public SpeculativeRigidbody specRigidbody => GetComponent<SpeculativeRigidbody>();
    public HealthHaver healthHaver => GetComponent<HealthHaver>();
    public MajorBreakable majorBreakable => GetComponent<MajorBreakable>();
    public KnockbackDoer knockbackDoer => GetComponent<KnockbackDoer>();
    public BehaviorSpeculator behaviorSpeculator => GetComponent<BehaviorSpeculator>();
}

public class GameManager : MonoBehaviour
{
    static GameManager instance;
    public static GameManager Instance => instance ??= MakeInstance();
    public PlayerController PrimaryPlayer, SecondaryPlayer;
    public AdvancedSynergyDatabase SynergyManager = new();
    static GameManager MakeInstance()
    {
        var o = new GameObject("GameManager");
        DontDestroyOnLoad(o);
        return o.AddComponent<GameManager>();
    }
}
public class AdvancedSynergyDatabase { public List<AdvancedSynergyEntry> synergies = new(); }
public class AdvancedSynergyEntry { public string NameKey; }

public class GameActor : BraveBehaviour { public Vector2 CenterPosition => specRigidbody.UnitCenter; }

public class PlayerController : GameActor
{
    public Gun CurrentGun;
    public RoomHandler CurrentRoom;
    public PlayerStats stats = new();
    public OverridableBool ImmuneToPits = new();
    public bool FallingProhibited;
    public List<int> ActiveExtraSynergies = new();
    public HashSet<string> InputOverrides = new();
    public void SetInputOverride(string reason) => InputOverrides.Add(reason);
    public void ClearInputOverride(string reason) => InputOverrides.Remove(reason);
}
public class PlayerStats
{
    public enum StatType { Damage }
    /// <summary>
    /// Always 1 here, whereas the game's stat value changes with the player's items and effects.
    /// </summary>
    public float GetStatValue(StatType stat) => 1;
}
public class OverridableBool
{
    readonly Dictionary<string, bool> overrides = new();
    public bool Value => overrides.ContainsValue(true);
    /// <summary>
    /// The duration is ignored, so an override stays until RemoveOverride, whereas in the game a
    /// timed override lapses on its own.
    /// </summary>
    public void SetOverride(string key, bool value, float? duration = null) => overrides[key] = value;
    public void RemoveOverride(string key) => overrides.Remove(key);
}

public class AIActor : GameActor
{
    public void EraseFromExistenceWithRewards(bool suppressDeath = false)
    {
        Console.WriteLine($"  {name} erased");
        Destroy(gameObject);
    }
}
public class BehaviorSpeculator : BraveBehaviour
{
    public float StunnedUntil = -1;
    public bool IsStunned => Scene.Time < StunnedUntil;
    public void Stun(float duration, bool createVFX = true)
    {
        // The createVFX argument is ignored here; the game shows a stun effect when it is true.
        Console.WriteLine($"  {name} stunned");
        StunnedUntil = Scene.Time + duration;
    }
}
public class HealthHaver : BraveBehaviour
{
    public float health = 100;
    public bool IsVulnerable = true, IsBoss;
    public void ApplyDamage(float damage)
    {
        if (!IsVulnerable || health <= 0) return;
        health -= damage;
        if (health > 0) return;
        Console.WriteLine($"  {name} killed");
        Destroy(gameObject);
    }
}
public class MajorBreakable : BraveBehaviour
{
    public float HitPoints = 100;
    public void ApplyDamage(float damage, Vector2 direction)
    {
        if ((HitPoints -= damage) > 0) return;
        Console.WriteLine($"  {name} broken");
        Destroy(gameObject);
    }
}
public class KnockbackDoer : BraveBehaviour
{
    public void ApplyKnockback(Vector2 direction, float force, bool isWeakKnockback = false) => transform.position += (Vector3)(direction.normalized * force * BraveTime.DeltaTime);
}
public class DungeonDoorController : BraveBehaviour { }

public class PickupObject : BraveBehaviour { public int PickupObjectId; }
public class Gun : PickupObject
{
    public float CurrentAngle;
    public ProjectileModule DefaultModule = new();
}
[Serializable]
public class ProjectileModule
{
    public List<Projectile> projectiles = new();
    public List<ChargeProjectile> chargeProjectiles = new();
    [Serializable]
    public class ChargeProjectile { public Projectile Projectile; }
}
[Serializable]
public class ProjectileData { public float damage = 10, speed = 20, range = 30; }

public class Projectile : BraveBehaviour
{
    public ProjectileData baseData = new();
    public GameActor Owner;
    public SpeculativeRigidbody Shooter;
    public bool ignoreDamageCaps;
    public Vector2 Direction;
    public Color? Tint;
    float flown;
    public event Action<Projectile> OnDestruction;
    /// <summary>
    /// The tint takes effect at once, and priority and lerpTime are ignored; the game fades the
    /// tint over lerpTime.
    /// </summary>
    public void AdjustPlayerProjectileTint(Color targetTintColor, int priority, float lerpTime = 0) => Tint = targetTintColor;
    void Update()
    {
        // A projectile that has flown its range dies in the air before it moves.
        if (flown >= baseData.range) { Die(); return; }
        float step = Mathf.Min(baseData.speed * BraveTime.DeltaTime, baseData.range - flown);
        specRigidbody.Velocity = Direction.normalized * (step / BraveTime.DeltaTime);
        flown += step;
    }
    internal void Hit(SpeculativeRigidbody body)
    {
        if (body.healthHaver) body.healthHaver.ApplyDamage(baseData.damage);
        if (body && body.majorBreakable) body.majorBreakable.ApplyDamage(baseData.damage, Direction);
        Die();
    }
    // Dying fires OnDestruction, then despawns the object: inactive, as the game's pool does.
    internal void Die()
    {
        OnDestruction?.Invoke(this);
        gameObject.SetActive(false);
    }
}

public class HomingModifier : BraveBehaviour
{
    public float HomingRadius = 2, AngularVelocity = 180;
    void Update()
    {
        var p = GetComponent<Projectile>();
        var to = FindObjectsOfType<AIActor>().Select(e => e.CenterPosition - p.specRigidbody.UnitCenter).Where(d => d.magnitude <= HomingRadius).OrderBy(d => d.magnitude).FirstOrDefault();
        float turn = (MathF.Atan2(to.y, to.x) - MathF.Atan2(p.Direction.y, p.Direction.x)) * 180 / MathF.PI, most = AngularVelocity * BraveTime.DeltaTime;
        if (to.magnitude > 0) p.Direction = p.Direction.Rotate(Mathf.Clamp((turn % 360 + 540) % 360 - 180, -most, most));
    }
}

public static class SpawnManager
{
    public static int Spawned;
    /// <summary>
    /// ignoresPools is ignored and every call instantiates a new copy, whereas the game reuses
    /// pooled projectiles unless pooling is turned off.
    /// </summary>
    public static GameObject SpawnProjectile(GameObject prefab, Vector3 position, Quaternion rotation, bool ignoresPools = true)
    {
        var o = UnityEngine.Object.Instantiate(prefab, position, rotation);
        var body = o.GetComponent<SpeculativeRigidbody>();
        o.transform.position = position - (Vector3)(body.UnitCenter - (Vector2)o.transform.position);
        o.GetComponent<Projectile>().Direction = new Vector2(1, 0).Rotate(rotation.eulerAngles.z);
        Spawned++;
        return o;
    }
}

[Serializable]
public class ProjectileInterface
{
    public bool UseCurrentGunProjectile = true;
    public Projectile SpecifiedProjectile;
}
[Serializable]
public class RadialBurstInterface
{
    public bool SpiralWaves;
    public int NumberWaves = 1, MaxToSpawnPerWave = 10;
    public ProjectileInterface ProjectileInterface = new();
    public Action<Projectile> CustomPostProcessProjectile;
    public void DoBurst(PlayerController source, Vector2? overridePosition = null, Vector2? overrideCenter = null)
    {
        var prefab = ProjectileInterface.UseCurrentGunProjectile ? source.CurrentGun.DefaultModule.projectiles[0] : ProjectileInterface.SpecifiedProjectile;
        Vector2 at = overridePosition ?? source.CenterPosition;
        Console.WriteLine($"  burst of {NumberWaves} x {MaxToSpawnPerWave} at {at}");
        for (int wave = 0; wave < NumberWaves; wave++)
        {
            for (int i = 0; i < MaxToSpawnPerWave; i++)
            {
                float angle = 360f * i / MaxToSpawnPerWave + (SpiralWaves ? 360f * wave / MaxToSpawnPerWave / NumberWaves : 0);
                var p = SpawnManager.SpawnProjectile(prefab.gameObject, at, Quaternion.Euler(0, 0, angle)).GetComponent<Projectile>();
                p.Owner = source;
                p.Shooter = source.specRigidbody;
                CustomPostProcessProjectile?.Invoke(p);
            }
        }
    }
}

[Serializable]
public class ExplosionData
{
    public bool doScreenShake, doExplosionRing, preventPlayerForce;
    public float damageRadius, damageToPlayer, force, pushRadius, damage;
}
public class ExplosiveModifier : BraveBehaviour
{
    public ExplosionData explosionData = new();
    public bool IgnoreQueues;
}
public enum CoreDamageTypes { None }
public static class Exploder
{
    /// <summary>
    /// Only applies damage to health holders within damageRadius. The data's force, push radius and
    /// effect flags and the other arguments are ignored, whereas the game's explosions also push
    /// bodies and play effects.
    /// </summary>
    public static void Explode(Vector3 position, ExplosionData data, Vector2 sourceNormal, Action onExplosionBegin = null, bool ignoreQueues = false, CoreDamageTypes damageTypes = CoreDamageTypes.None, bool ignoreDamageCaps = false)
    {
        Console.WriteLine($"  explosion at {(Vector2)position}, radius {data.damageRadius}, damage {data.damage}");
        foreach (var h in UnityEngine.Object.FindObjectsOfType<HealthHaver>().Where(h => Vector2.Distance(h.specRigidbody.UnitCenter, position) <= data.damageRadius))
            h.ApplyDamage(h.GetComponent<PlayerController>() ? data.damageToPlayer : data.damage);
    }
}

public static class AkSoundEngine
{
    public static Dictionary<string, int> Posted = new();
    /// <summary>
    /// Only counts the event and plays nothing. The 0 it returns is the value Wwise uses for a
    /// failed post, not a playing id.
    /// </summary>
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        Posted[eventName] = Posted.GetValueOrDefault(eventName) + 1;
        return 0;
    }
}

public enum CollisionLayer { EnemyCollider, HighObstacle }
public static class CollisionMask { public static int LayerToMask(CollisionLayer layer) => 1 << (int)layer; }
[Serializable]
public class PixelCollider
{
    public enum PixelColliderGeneration { Manual }
    public PixelColliderGeneration ColliderGenerationMode;
    public CollisionLayer CollisionLayer;
    public int ManualWidth, ManualHeight, CollisionLayerCollidableOverride;
}

public class SpeculativeRigidbody : BraveBehaviour
{
    public List<PixelCollider> PixelColliders = new();
    public Vector2 Velocity;
    public Action<SpeculativeRigidbody, PixelCollider, SpeculativeRigidbody, PixelCollider> OnPreRigidbodyCollision;
    public Action<SpeculativeRigidbody, PixelCollider, PhysicsEngine.Tile, PixelCollider> OnPreTileCollision;
    public PixelCollider HitboxPixelCollider => PixelColliders.LastOrDefault();
    public Vector2 Size => PixelColliders.Count == 0 ? Vector2.zero : new Vector2(PixelColliders[0].ManualWidth, PixelColliders[0].ManualHeight) / 16;
    public Vector2 UnitCenter => (Vector2)transform.position + Size / 2;
}

public class PhysicsEngine
{
    public class Tile { public IntVector2 Position; }
    public static bool SkipCollision;
    public static HashSet<IntVector2> Walls = new();

    // Each body moves by Velocity x dt unless what it would overlap blocks it.
    internal static void Step()
    {
        var bodies = UnityEngine.Object.FindObjectsOfType<SpeculativeRigidbody>();
        foreach (var body in bodies)
        {
            if (body && body.GetComponent<PlayerController>() is PlayerController player && player.InputOverrides.Count == 0) body.Velocity = Vector2.zero;
            if (!body || body.Velocity.x == 0 && body.Velocity.y == 0) continue;
            Vector2 to = (Vector2)body.transform.position + body.Velocity * BraveTime.DeltaTime;
            if (!Blocked(body, to, bodies)) body.transform.position = to;
        }
    }
    static bool Blocked(SpeculativeRigidbody body, Vector2 to, List<SpeculativeRigidbody> bodies)
    {
        var projectile = body.GetComponent<Projectile>();
        foreach (var other in bodies)
        {
            // A projectile passes its owner, and projectiles pass each other.
            if (!body || other == body || !other || !Overlap(to, body.Size, other.transform.position, other.Size) || other.GetComponent<Projectile>() || projectile && projectile.Owner && projectile.Owner.gameObject == other.gameObject) continue;
            SkipCollision = false;
            body.OnPreRigidbodyCollision?.Invoke(body, body.HitboxPixelCollider, other, other.HitboxPixelCollider);
            other.OnPreRigidbodyCollision?.Invoke(other, other.HitboxPixelCollider, body, body.HitboxPixelCollider);
            if (SkipCollision) continue;
            if (projectile) projectile.Hit(other);
            return true;
        }
        foreach (var wall in Walls.Where(w => Overlap(to, body.Size, new Vector2(w.x, w.y), Vector2.one)))
        {
            SkipCollision = false;
            body.OnPreTileCollision?.Invoke(body, body.HitboxPixelCollider, new Tile { Position = wall }, null);
            if (SkipCollision) continue;
            if (projectile) projectile.Die();
            return true;
        }
        return false;
    }
    static bool Overlap(Vector2 a, Vector2 aSize, Vector2 b, Vector2 bSize) => a.x < b.x + bSize.x && b.x < a.x + aSize.x && a.y < b.y + bSize.y && b.y < a.y + aSize.y;
}

public class GoopDefinition : UnityEngine.Object
{
    public Color32 baseColor32 = new Color32(0, 128, 255, 255);
    public float lifespan = 5;
}

public class DeadlyDeadlyGoopManager
{
    public static Dictionary<GoopDefinition, DeadlyDeadlyGoopManager> Managers = new();
    public GoopDefinition goopDefinition;
    public Dictionary<IntVector2, float> Cells = new();

    public static DeadlyDeadlyGoopManager GetGoopManagerForGoopType(GoopDefinition goop) => Managers.TryGetValue(goop, out var m) ? m : Managers[goop] = new DeadlyDeadlyGoopManager { goopDefinition = goop };
    public void TimedAddGoopLine(Vector2 p1, Vector2 p2, float radius, float duration) => Lay(p1, p2, radius);
    public void TimedAddGoopCircle(Vector2 center, float radius, float duration = 0.5f, bool suppressSplashes = false) => Lay(center, center, radius);
    // The game's effect of goop on an actor; the mod hooks it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoGoopEffect(GameActor actor, IntVector2 goopPosition) { }

    // Wets the 1-unit cells whose centres lie within radius of the segment from a to b.
    void Lay(Vector2 a, Vector2 b, float radius)
    {
        int added = 0;
        for (int x = (int)MathF.Floor(MathF.Min(a.x, b.x) - radius); x <= MathF.Max(a.x, b.x) + radius; x++)
        {
            for (int y = (int)MathF.Floor(MathF.Min(a.y, b.y) - radius); y <= MathF.Max(a.y, b.y) + radius; y++)
            {
                Vector2 c = new Vector2(x + 0.5f, y + 0.5f) - a, ab = b - a;
                float along = Math.Clamp((c.x * ab.x + c.y * ab.y) / MathF.Max(ab.x * ab.x + ab.y * ab.y, 1e-6f), 0, 1);
                if (Vector2.Distance(c, ab * along) > radius) continue;
                added += Cells.TryAdd(new IntVector2(x, y), 0) ? 1 : 0;
                Cells[new IntVector2(x, y)] = Scene.Time + goopDefinition.lifespan;
            }
        }
        if (added > 0) Console.WriteLine($"  goop {goopDefinition.baseColor32} laid on {added} cells");
    }
    // Dries expired cells, then calls DoGoopEffect for each live actor standing on a wet cell.
    internal static void Step()
    {
        var actors = UnityEngine.Object.FindObjectsOfType<GameActor>();
        foreach (var m in Managers.Values.ToList())
        {
            foreach (var cell in m.Cells.Where(c => c.Value <= Scene.Time).ToList()) m.Cells.Remove(cell.Key);
            foreach (var actor in actors.Where(a => a))
                if (m.Cells.ContainsKey(IntVector2.Floor(actor.CenterPosition))) m.DoGoopEffect(actor, IntVector2.Floor(actor.CenterPosition));
        }
    }
}

/// <summary>
/// Returns a new empty bundle whatever the path, with nothing loaded from disk.
/// </summary>
public static class ResourceManager { public static AssetBundle LoadAssetBundle(string path) => new AssetBundle(); }
public static class ResourceCache
{
    static readonly Dictionary<string, GameObject> cache = new();
    public static UnityEngine.Object Acquire(string path)
    {
        if (cache.TryGetValue(path, out var o)) return o;
        o = cache[path] = new GameObject(path);
        var sprite = o.AddComponent<tk2dSprite>();
        sprite.size = Vector2.one;
        sprite.spriteName = path;
        ItemAPI.FakePrefab.MarkAsFakePrefab(o);
        o.SetActive(false);
        return o;
    }
}

public class tk2dBaseSprite : BraveBehaviour
{
    public enum Anchor { LowerCenter }
    public Vector2 size;
    public string spriteName;
    public bool FlipX, FlipY;
    public float HeightOffGround;
    public Renderer renderer = new();
    public Vector2 WorldCenter => (Vector2)transform.position + size / 2;
    public Vector2 WorldBottomCenter => (Vector2)transform.position + new Vector2(size.x / 2, 0);
    public void PlaceAtLocalPositionByAnchor(Vector3 position, Anchor anchor) => transform.localPosition = position - (Vector3)new Vector2(size.x / 2, 0);
    /// <summary>
    /// Does nothing here, whereas the game recomputes the sprite's depth.
    /// </summary>
    public void UpdateZDepth() { }
}
public class tk2dSprite : tk2dBaseSprite { }

[Serializable]
public class tk2dSpriteAnimationClip
{
    public enum WrapMode { Loop, Once }
    public string name;
    public List<string> frames = new();
    public float fps;
    public WrapMode wrapMode;
}
public class tk2dSpriteAnimator : BraveBehaviour
{
    public List<tk2dSpriteAnimationClip> clips = new();
    tk2dSpriteAnimationClip playing;
    float startedAt;
    public void Play(string name) { playing = clips.Find(c => c.name == name); startedAt = Scene.Time; }
    public bool IsPlaying(string name) => playing?.name == name && (playing.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop || Scene.Time - startedAt < playing.frames.Count / playing.fps);
    public string CurrentFrame => playing?.frames[IsPlaying(playing.name) ? (int)((Scene.Time - startedAt) * playing.fps) % playing.frames.Count : ^1];
}
public class DirectionalAnimation
{
    public enum DirectionType { None }
    public enum FlipType { None }
}

namespace Dungeonator
{
    public class RoomHandler
    {
        public enum ActiveEnemyType { All }
        // One room: its live enemies are the scene's.
        public List<AIActor> GetActiveEnemies(ActiveEnemyType type) => UnityEngine.Object.FindObjectsOfType<AIActor>();
    }
}
