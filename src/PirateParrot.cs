/*
 * Turns a fired projectile into a pirate-ship charge. While the projectile flies it carries a
 * parrot sprite, and when it is destroyed it lays a water-goop trail back to the shooter and
 * drives that player along it in an invulnerable ship that ends in an explosion. ProcessProjectile
 * runs on destruction and sets the sail length, then hands off to Effect and the HandleDash
 * coroutine, which steers the player each frame, collects enemies passed within 4 units for
 * Eatem's homing shots, and calls Synergyhandler for crates and cannon bursts. The static prefabs
 * are built on the first Start and shared by every instance, as are the two per-player dashing
 * flags that refuse a second dash while one runs. With the Kaliber's Trench synergy the trail is a
 * recoloured goop, and enemies that touch it are marked for a tentacle that removes them.
 */
using System;
using Gungeon;
using ItemAPI;
using Dungeonator;
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Brave.BulletScript;
using dungeonplaceablevfx;
using MultiplayerBasicExample;
using MonoMod.RuntimeDetour;
using HutongGames.PlayMaker.Actions;
using HunterCustomGungeonAPI;

namespace Mod
{
    class PirateParrot : MonoBehaviour
    {
        /// <summary>
        /// Subscribes first so the destruction handler is in place, then builds any missing static
        /// prefab, attaches a parrot and keeps the firing gun, whose angle HandleDash later reads
        /// for the ship's facing.
        /// </summary>
        private void Start()
        {
            this.gameObject.GetComponent<Projectile>().OnDestruction += this.ProcessProjectile;
            if (SplashyPrefab == null) { BuildSplashyPrefab(); }
            if (ShipPrefab == null) { BuildShipPrefab(); }
            if (ParrotPrefab == null) { BuildParrotPrefab(); }
            if (CratePrefab == null) { BuildCratePrefab(); }
            // The parrot is parented to the projectile's transform, so it moves with the shot.
            ExtantParrot = Instantiate(ParrotPrefab, gameObject.transform);
            PlayerController owner = gameObject.GetComponent<Projectile>().Owner as PlayerController;
            gun = owner.CurrentGun;
            ExtantParrot.GetComponent<tk2dSpriteAnimator>().Play("idle");
            // Angles above 90 or below -90 mean the gun points left, and for those shots the
            // parrot is flipped vertically.
            if (owner.CurrentGun.CurrentAngle > 90 || owner.CurrentGun.CurrentAngle < -90)
            {
                ExtantParrot.GetComponent<tk2dSprite>().sprite.FlipY = true;
            }
        }
        /// <summary>
        /// Ship sprite template: it is kept across scene loads, marked as a fake prefab and
        /// deactivated, so only the clones that HandleDash makes for each dash appear.
        /// </summary>
        public static void BuildShipPrefab()
        {
            GameObject shippy = SpriteBuilder.SpriteFromResource("HunterPirateMod/Resources/pirateshit1");
            UnityEngine.Object.DontDestroyOnLoad(shippy);
            FakePrefab.MarkAsFakePrefab(shippy);
            shippy.SetActive(false);
            PirateParrot.ShipPrefab = shippy;
        }

        /// <summary>
        /// Same base sprite with a one-shot splash clip; the Once wrap mode matters because
        /// HandleDash watches IsPlaying("idle") turn false to know that the splash is over.
        /// </summary>
        public static void BuildSplashyPrefab()
        {
            GameObject Splashy = SpriteBuilder.SpriteFromResource("HunterPirateMod/Resources/pirateshit1");
            NPCBuilder.AddAnimation(Splashy, "idle", "HunterPirateMod/Resources/Splashy", 15, NPCBuilder.AnimationType.Idle, DirectionalAnimation.DirectionType.None, DirectionalAnimation.FlipType.None, tk2dSpriteAnimationClip.WrapMode.Once);
            UnityEngine.Object.DontDestroyOnLoad(Splashy);
            FakePrefab.MarkAsFakePrefab(Splashy);
            Splashy.SetActive(false);
            PirateParrot.SplashyPrefab = Splashy;
        }

        public static void BuildParrotPrefab()
        {
            GameObject Parrot = SpriteBuilder.SpriteFromResource("HunterPirateMod/Resources/pirateshit1");
            NPCBuilder.AddAnimation(Parrot, "idle", "HunterPirateMod/Resources/ParrotProjectile", 15, NPCBuilder.AnimationType.Idle, DirectionalAnimation.DirectionType.None, DirectionalAnimation.FlipType.None, tk2dSpriteAnimationClip.WrapMode.Loop);
            UnityEngine.Object.DontDestroyOnLoad(Parrot);
            FakePrefab.MarkAsFakePrefab(Parrot);
            Parrot.SetActive(false);
            PirateParrot.ParrotPrefab = Parrot;
        }

        /// <summary>
        /// The crate template carries TeaCrateBehaviour, so every crate that Synergyhandler spawns
        /// runs its own goop, burst and explosion cycle.
        /// </summary>
        public static void BuildCratePrefab()
        {
            GameObject Crate = SpriteBuilder.SpriteFromResource("HunterPirateMod/Resources/pirateshit1");
            NPCBuilder.AddAnimation(Crate, "idle", "HunterPirateMod/Resources/teacrate", 5, NPCBuilder.AnimationType.Idle, DirectionalAnimation.DirectionType.None, DirectionalAnimation.FlipType.None, tk2dSpriteAnimationClip.WrapMode.Loop);
            UnityEngine.Object.DontDestroyOnLoad(Crate);
            Crate.AddComponent<TeaCrateBehaviour>();
            FakePrefab.MarkAsFakePrefab(Crate);
            Crate.SetActive(false);
            PirateParrot.CratePrefab = Crate;
        }
        /// <summary>
        /// Bound to OnDestruction in Start; the owner is read again at destruction time, and the
        /// whole body is wrapped so that a failure is logged instead of leaving the destruction
        /// event.
        /// </summary>
        public void ProcessProjectile(Projectile projectile)
        {
            try
            {
                // Both the owner and its sprite are needed below, because the sprite centre sets
                // the sail length.
                if (this.gameObject.GetComponent<Projectile>().Owner != null && this.gameObject.GetComponent<Projectile>().Owner.sprite != null)
                {
                    PlayerController owner = this.gameObject.GetComponent<Projectile>().Owner as PlayerController;
                    // Water goop is loaded from the shared bundle on each call; its manager lays
                    // the trail unless the synergy branch swaps it.
                    AssetBundle assetBundle = ResourceManager.LoadAssetBundle("shared_auto_001");
                    GoopDefinition goop = assetBundle.LoadAsset<GoopDefinition>("assets/data/goops/water goop.asset");
                    DeadlyDeadlyGoopManager manager = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(goop);
                    this.gun = owner.CurrentGun;
                    Vector2 point = projectile.specRigidbody.UnitCenter;
                    // Under Kaliber's Trench the goop is cloned before it is changed, so the
                    // shared water goop keeps its colour and lifespan; the clone gets its own
                    // manager, which ReleaseTheKracken uses to tell this trail apart.
                    if (HunterPirateMod.SynergyChecker.PlayerHasActiveSynergy(owner, "Kaliber's Trench"))
                    {
                        if (this.Swallowed == null)
                        {
                            this.Swallowed = new List<AIActor>();
                        }
                        goop = UnityEngine.Object.Instantiate(goop);
                        goop.baseColor32 = new Color32(30, 0, 255, 255);
                        // Doubles how long the dark trail lasts; DrainTheTrench is given this
                        // doubled value.
                        goop.lifespan *= 2;
                        // Subscribes for each projectile that lands with the synergy; DrainTheTrench
                        // removes the handler once the trail, laid over 0.5 seconds, has dried.
                        HunterPirateMod.HunterModule.OnGoopTouched += ReleaseTheKracken;
                        ETGMod.StartGlobalCoroutine(DrainTheTrench(goop.lifespan + 0.5f));
                        this.DarkGoopManager = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(goop);
                        manager = this.DarkGoopManager;
                    }
                    // The trail runs from the player's centre to the impact point and is laid over
                    // 0.5 seconds.
                    manager.TimedAddGoopLine(owner.CenterPosition, point, 3.5f, 0.5f);
                    // Sail length is the distance from the player's sprite centre to the impact
                    // point, less 1.5 so the ship stops short of the landing spot, and no less than
                    // zero so a near landing never sails away from it.
                    this.dashDistance = Mathf.Max(0f, Vector2.Distance(point, owner.sprite.WorldCenter) - 1.5f);
                    // Example: for an impact 9.5 units from the sprite centre, dashDistance is 8,
                    // so at a dashSpeed of 10 HandleDash sails for about 0.8 seconds.
                    this.Effect(owner, point);
                }
            }
            catch (Exception e)
            {
                // Logs the exception text, source and failing method in white through the mod's
                // logger.
                HunterPirateMod.HunterModule.Log($"{e} {e.Message} {e.Source} {e.TargetSite}", "#FFFFFF");
            }
        }
        /// <summary>
        /// Handler on the mod's global goop-touch event; touches on any other goop manager are
        /// ignored by the first check.
        /// </summary>
        private void ReleaseTheKracken(DeadlyDeadlyGoopManager manager, GameActor actor, IntVector2 goopPosition)
        {
            if (manager == this.DarkGoopManager)
            {
                // Bosses are exempt, and Swallowed stops an enemy from being queued twice while it
                // keeps standing in the trail.
                if (actor is AIActor && actor != null && !actor.healthHaver.IsBoss && !Swallowed.Contains(actor as AIActor))
                {
                    AIActor target = actor as AIActor;
                    Swallowed.Add(target);
                    Execute(target);
                }
            }
        }
        private IEnumerator DrainTheTrench(float lifespan)
        {
            yield return new WaitForSeconds(lifespan);
            HunterPirateMod.HunterModule.OnGoopTouched -= ReleaseTheKracken;
        }
        /// <summary>
        /// Only enemies that have a health component get the tentacle sequence.
        /// </summary>
        private void Execute(AIActor ai)
        {
            if (ai.healthHaver != null)
            {
                ETGMod.StartGlobalCoroutine(Tentacler(ai));
            }
        }
        /// <summary>
        /// Two one-second waits: after the first, the enemy is stunned and the tentacle effect is
        /// placed; after the second, the enemy is erased with its rewards.
        /// </summary>
        private IEnumerator Tentacler(AIActor ai)
        {
            yield return new WaitForSeconds(1f);
            ai.behaviorSpeculator.Stun(1);
            this.TelefragVFXPrefab = (GameObject)ResourceCache.Acquire("Global VFX/VFX_Tentacleport");
            GameObject consume = UnityEngine.Object.Instantiate<GameObject>(this.TelefragVFXPrefab);
            consume.GetComponent<tk2dBaseSprite>().PlaceAtLocalPositionByAnchor(ai.specRigidbody.UnitCenter, tk2dBaseSprite.Anchor.LowerCenter);
            // Snaps the effect's position to multiples of 0.0625 units before its depth is
            // re-sorted.
            consume.transform.position = consume.transform.position.Quantize(0.0625f);
            consume.GetComponent<tk2dBaseSprite>().UpdateZDepth();
            yield return new WaitForSeconds(1f);
            ai.EraseFromExistenceWithRewards();
        }
        /// <summary>
        /// One branch for each player, each gated by that player's dashing flag, so a player who is
        /// already sailing ignores new impacts; a user matching neither player starts nothing.
        /// </summary>
        private void Effect(PlayerController user, Vector2 target)
        {
            if (user == GameManager.Instance.PrimaryPlayer)
            {
                if (!m_isDashing)
                {
                    Vector2 dir = target - user.specRigidbody.UnitCenter;
                    // A zero direction would normalise to a zero velocity, so an impact exactly at
                    // the player's centre starts no dash.
                    if (dir.x != 0f || dir.y != 0f)
                    {
                        ETGMod.StartGlobalCoroutine(this.HandleDash(user, dir));
                    }
                }
            }
            if (GameManager.Instance.SecondaryPlayer && user == GameManager.Instance.SecondaryPlayer)
            {
                if (!secondaryplayer_isDashing)
                {
                    Vector2 dir2 = target - user.specRigidbody.UnitCenter;
                    if (dir2.x != 0f || dir2.y != 0f)
                    {
                        ETGMod.StartGlobalCoroutine(this.HandleDash(user, dir2));
                    }
                }
            }
        }
        /// <summary>
        /// Runs in three phases: a splash lead-in, the steered sail, and a wind-down with
        /// explosion, homing shots and delayed removal of pit immunity. The dashing flag stays set
        /// from here until after the 0.4-second wind-down, and that flag is what Effect checks.
        /// </summary>
        public IEnumerator HandleDash(PlayerController user, Vector2 dashDirection)
        {
            // Reset so that a tile or door hit from an earlier dash does not end this one at once.
            doorcollide = false;
            if (user == GameManager.Instance.PrimaryPlayer)
            {
                m_isDashing = true;
            }
            if (GameManager.Instance.SecondaryPlayer && user == GameManager.Instance.SecondaryPlayer)
            {
                secondaryplayer_isDashing = true;
            }
            this.EnemiesPassedBy = new List<AIActor>();
            // A fresh GUID key keeps this dash's pit immunity apart from overlapping ones, so
            // removing it later cannot clear another dash's override.
            string overrideKey = "pirateship" + Guid.NewGuid().ToString();
            user.ImmuneToPits.SetOverride(overrideKey, true, null);
            // The ship is a hidden child of the player and the splash is a child of the ship, so
            // both follow the player.
            GameObject ship = UnityEngine.Object.Instantiate<GameObject>(PirateParrot.ShipPrefab, user.transform);
            ship.GetComponent<tk2dSprite>().renderer.enabled = false;
            GameObject splashes = UnityEngine.Object.Instantiate<GameObject>(PirateParrot.SplashyPrefab, ship.transform);
            // Offsets depend on facing: when aiming left the ship is flipped and shifted right of
            // the player, otherwise it is shifted to the left.
            if (gun.CurrentAngle > 90 || gun.CurrentAngle < -90)
            {
                ship.GetComponent<tk2dSprite>().sprite.FlipX = true;
                ship.transform.localPosition += new Vector3(3.5f, -0.8f, 0);
                splashes.transform.localPosition += new Vector3(-3.5f, -1.5f, 0);
            }
            else
            {
                ship.GetComponent<tk2dSprite>().sprite.FlipX = false;
                ship.transform.localPosition -= new Vector3(2.5f, 0.8f, 0);
                splashes.transform.localPosition -= new Vector3(1f, 1.5f, 0);
            }
            splashes.GetComponent<tk2dSpriteAnimator>().Play("idle");
            int splashactivate = 0;
            // Waits at most seven frames, or until the splash clip ends, before sailing; the ship
            // is shown on the seventh frame.
            while (splashes.GetComponent<tk2dSpriteAnimator>().IsPlaying("idle") && splashactivate < 7)
            {
                splashactivate++;
                if (splashactivate == 7)
                {
                    ship.GetComponent<tk2dSprite>().renderer.enabled = true;
                }
                yield return null;
            }
            GameManager.Instance.StartCoroutine(SeaSounds());
            ship.GetComponent<tk2dSprite>().sprite.HeightOffGround = user.sprite.HeightOffGround - 5f;
            ship.GetComponent<tk2dSprite>().sprite.UpdateZDepth();
            Vector2 startPosition = user.sprite.WorldCenter;
            // From here the player cannot steer, cannot be hurt and cannot fall; each of these is
            // undone during the wind-down below.
            user.SetInputOverride("pirateship");
            user.healthHaver.IsVulnerable = false;
            user.FallingProhibited = true;
            PixelCollider playerHitbox = user.specRigidbody.HitboxPixelCollider;
            // Adds enemy colliders to what the hitbox meets, so enemy contacts reach PreCollision,
            // which skips them instead of stopping the ship.
            playerHitbox.CollisionLayerCollidableOverride |= CollisionMask.LayerToMask(CollisionLayer.EnemyCollider);
            SpeculativeRigidbody specRigidbody = user.specRigidbody;
            specRigidbody.OnPreRigidbodyCollision += this.PreCollision;
            specRigidbody.OnPreTileCollision += this.PreTileCollision;
            // Example: 8 units at speed 10 gives 0.8 seconds; a zero distance still gets the
            // 0.1-second floor, and no sail lasts past 10 seconds.
            float duration = Mathf.Clamp(dashDistance / dashSpeed, 0.1f, 10f);
            float elapsed = 0;
            while (elapsed < duration && !doorcollide)
            {
                if (!splashes.GetComponent<tk2dSpriteAnimator>().IsPlaying("idle"))
                {
                    splashes.GetComponent<tk2dSprite>().renderer.enabled = false;
                }
                // Each live enemy within 4 units of the player on any frame is recorded once, for
                // Eatem.
                if (user.CurrentRoom != null && user.CurrentRoom.GetActiveEnemies(RoomHandler.ActiveEnemyType.All) != null && user.CurrentRoom.GetActiveEnemies(RoomHandler.ActiveEnemyType.All).Count > 0)
                {
                    foreach (AIActor enemy in user.CurrentRoom.GetActiveEnemies(RoomHandler.ActiveEnemyType.All))
                    {
                        if (enemy != null && Vector2.Distance(enemy.CenterPosition, user.CenterPosition) < 4f)
                        {
                            if (!EnemiesPassedBy.Contains(enemy))
                            {
                                this.EnemiesPassedBy.Add(enemy);
                            }
                        }
                    }
                }
                // Runs every frame; each synergy throttles itself with its own cooldown flag.
                this.Synergyhandler(user, dashDirection);
                // Vulnerability is held false on every frame of the sail, not only once before it.
                user.healthHaver.IsVulnerable = false;
                elapsed += BraveTime.DeltaTime;
                // Caps the speed by dashDistance per frame: with a dashDistance of 0.1 and a
                // 0.016-second frame the speed is 6.25 instead of 10, while longer dashes keep the
                // full 10.
                float adjSpeed = Mathf.Min(dashSpeed, dashDistance / BraveTime.DeltaTime);
                user.specRigidbody.Velocity = dashDirection.normalized * adjSpeed;
                yield return null;
            }
            // The splash is detached and replayed, so it plays at the landing point instead of
            // following the player.
            splashes.GetComponent<tk2dSprite>().renderer.enabled = true;
            ship.GetComponent<tk2dSprite>().renderer.enabled = false;
            splashes.GetComponent<tk2dSprite>().transform.parent = null;
            splashes.GetComponent<tk2dSpriteAnimator>().Play("idle");
            // Explosion settings come from a clone of the projectile of the gun at database index
            // 129; damage is 35 times the player's damage stat, for example 42 at a stat of 1.2,
            // with no damage or push to players.
            Projectile Boomprojectile = FakePrefab.Clone(((Gun)ETGMod.Databases.Items[129]).DefaultModule.projectiles[0].gameObject).GetComponent<Projectile>();
            ExplosiveModifier boomer = Boomprojectile.GetComponent<ExplosiveModifier>();
            boomer.explosionData.doScreenShake = false;
            boomer.explosionData.damageRadius = 4.5f;
            boomer.explosionData.doExplosionRing = true;
            boomer.explosionData.damageToPlayer = 0f;
            boomer.explosionData.force = 90f;
            boomer.explosionData.preventPlayerForce = true;
            boomer.explosionData.pushRadius = boomer.explosionData.damageRadius;
            boomer.explosionData.damage = 35f * user.stats.GetStatValue(PlayerStats.StatType.Damage);
            boomer.IgnoreQueues = true;
            Exploder.Explode(user.transform.position, boomer.explosionData, Vector2.zero, null, false, CoreDamageTypes.None, false);
            // Undoes the enemy-layer override, the collision handlers and the input and falling
            // locks, while the player stays invulnerable for another 0.4 seconds.
            playerHitbox.CollisionLayerCollidableOverride &= ~CollisionMask.LayerToMask(CollisionLayer.EnemyCollider);
            specRigidbody.OnPreRigidbodyCollision -= this.PreCollision;
            specRigidbody.OnPreTileCollision -= this.PreTileCollision;
            user.FallingProhibited = false;
            user.ClearInputOverride("pirateship");
            yield return new WaitForSeconds(0.4f);
            UnityEngine.Object.Destroy(splashes);
            UnityEngine.Object.Destroy(ship);
            user.healthHaver.IsVulnerable = true;
            if (user == GameManager.Instance.PrimaryPlayer)
            {
                m_isDashing = false;
            }
            if (GameManager.Instance.SecondaryPlayer && user == GameManager.Instance.SecondaryPlayer)
            {
                secondaryplayer_isDashing = false;
            }
            // Homing shots start only after the dashing flags clear, and the pit override is kept
            // for 2.3 seconds more.
            GameManager.Instance.StartCoroutine(Eatem(user));
            yield return new WaitForSeconds(2.3f);
            user.ImmuneToPits.RemoveOverride(overrideKey);
        }
        /// <summary>
        /// The float that is yielded is a plain value, so each pass waits one frame; the primary
        /// player's loop runs first, then the secondary one.
        /// </summary>
        private IEnumerator SeaSounds()
        {
            while (m_isDashing)
            {
                AkSoundEngine.PostEvent("Play_Wave", this.gameObject);
                yield return 0.009f;
            }
            while (secondaryplayer_isDashing)
            {
                AkSoundEngine.PostEvent("Play_Wave", this.gameObject);
                yield return 0.009f;
            }
        }
        /// <summary>
        /// Any tile contact ends the sail loop, keeps the collision and knocks the player back
        /// opposite to their velocity with force 30.
        /// </summary>
        private void PreTileCollision(SpeculativeRigidbody myRigidbody, PixelCollider myPixelCollider, PhysicsEngine.Tile tile, PixelCollider tilePixelCollider)
        {
            doorcollide = true;
            PhysicsEngine.SkipCollision = false;
            myRigidbody.knockbackDoer.ApplyKnockback(Vector2Extensions.Rotate(myRigidbody.Velocity, 180), 30, false);
        }
        /// <summary>
        /// Walks the list by index: each live enemy gets a hidden projectile spawned at its centre
        /// with a 0.35-second gap before the next, null entries cost a single frame, and the list
        /// is cleared at the end.
        /// </summary>
        private IEnumerator Eatem(PlayerController user)
        {
            int i = 0;
            while (i < EnemiesPassedBy.Count)
            {
                if (EnemiesPassedBy[i] != null)
                {
                    // Uses the charge projectile of the gun at database index 359.
                    Projectile projectile = ((Gun)ETGMod.Databases.Items[359]).DefaultModule.chargeProjectiles[0].Projectile;
                    GameObject f = SpawnManager.SpawnProjectile(projectile.gameObject, EnemiesPassedBy[i].specRigidbody.UnitCenter, Quaternion.identity, true);
                    Projectile component = f.GetComponent<Projectile>();
                    if (component != null)
                    {
                        component.sprite.renderer.enabled = false;
                        // The very large angular velocity lets the shot turn onto a target within
                        // 3 units almost at once; the owner is set to the player, damage is
                        // doubled and speed is 10.
                        HomingModifier homing = component.gameObject.AddComponent<HomingModifier>();
                        homing.AngularVelocity = 10000000;
                        homing.HomingRadius = 3;
                        component.Owner = user;
                        component.baseData.damage *= 2;
                        component.Shooter = user.specRigidbody;
                        component.baseData.speed = 10;
                        component.ignoreDamageCaps = false;
                    }
                    yield return new WaitForSeconds(0.35f);
                }
                i++;
                yield return null;
            }
            EnemiesPassedBy.Clear();
        }
        /// <summary>
        /// Called on every sail frame; both synergies can fire on the same frame, each limited by
        /// its own cooldown.
        /// </summary>
        private void Synergyhandler(PlayerController user, Vector2 dir)
        {
            if (HunterPirateMod.SynergyChecker.PlayerHasActiveSynergy(user, "Sons Of Liberty") && !TeaCooldown)
            {
                TeaCooldown = true;
                GameManager.Instance.StartCoroutine(TeaCold());
                // The crate is dropped one unit behind the player along the sail direction, with a
                // random vertical offset of up to one unit.
                UnityEngine.Object.Instantiate<GameObject>(CratePrefab, new Vector2(user.CenterPosition.x - dir.normalized.x, user.CenterPosition.y + UnityEngine.Random.Range(-1f, 1f)), Quaternion.identity);
            }
            if (HunterPirateMod.SynergyChecker.PlayerHasActiveSynergy(user, "Cannon Crew") && !CannonCooldown)
            {
                CannonCooldown = true;
                GameManager.Instance.StartCoroutine(CannonCold());
                // A single non-spiral wave of up to six projectiles from the player's feet, using
                // the projectile of the gun at index 675 instead of the current gun's.
                RadialBurstSettings.SpiralWaves = false;
                RadialBurstSettings.NumberWaves = 1;
                RadialBurstSettings.MaxToSpawnPerWave = 6;
                Projectile projectile = ((Gun)ETGMod.Databases.Items[675]).DefaultModule.projectiles[0];
                RadialBurstSettings.ProjectileInterface.UseCurrentGunProjectile = false;
                RadialBurstSettings.ProjectileInterface.SpecifiedProjectile = projectile;
                RadialBurstSettings.DoBurst(user, user.sprite.WorldBottomCenter, null);
            }
        }
        /// <summary>
        /// Clears the crate cooldown after 0.15 seconds, so a long sail drops a crate roughly that
        /// often.
        /// </summary>
        private IEnumerator TeaCold()
        {
            yield return new WaitForSeconds(0.15f);
            TeaCooldown = false;
        }
        /// <summary>
        /// Clears the cannon cooldown after 0.6 seconds, which spaces out the Cannon Crew bursts.
        /// </summary>
        private IEnumerator CannonCold()
        {
            yield return new WaitForSeconds(0.6f);
            CannonCooldown = false;
        }
        /// <summary>
        /// Every body the ship touches is skipped by default, and a major breakable also takes 100
        /// damage.
        /// </summary>
        private void PreCollision(SpeculativeRigidbody myRigidbody, PixelCollider myPixelCollider, SpeculativeRigidbody otherRigidbody, PixelCollider otherPixelCollider)
        {
            PhysicsEngine.SkipCollision = true;
            if (otherRigidbody.majorBreakable != null)
            {
                PhysicsEngine.SkipCollision = true;
                otherRigidbody.majorBreakable.ApplyDamage(100, Vector2.one);
            }
            // Doors on the other body, its parents or its children are the exception: the
            // collision is kept, the sail stops and the player is knocked back.
            if (otherRigidbody.gameObject.GetComponent<DungeonDoorController>() != null || otherRigidbody.gameObject.GetComponentInParent<DungeonDoorController>() != null || otherRigidbody.gameObject.GetComponentInChildren<DungeonDoorController>() != null)
            {
                PhysicsEngine.SkipCollision = false;
                doorcollide = true;
                myRigidbody.knockbackDoer.ApplyKnockback(Vector2Extensions.Rotate(myRigidbody.Velocity, 180), 30, false);
            }
        }
        public static GameObject ShipPrefab;
        public static GameObject SplashyPrefab;
        private Gun gun;
        public static GameObject ParrotPrefab;
        public GameObject ExtantParrot;
        private static GameObject CratePrefab;
        /// <summary>
        /// Static, so it is shared by every PirateParrot: each player has only one dash at a time
        /// across all projectiles.
        /// </summary>
        private static bool m_isDashing;
        /// <summary>
        /// Filled during the sail and emptied by Eatem; as an instance field, each projectile's
        /// dash keeps its own list.
        /// </summary>
        private List<AIActor> EnemiesPassedBy;
        /// <summary>
        /// Set on destruction from the impact distance, and read by HandleDash for the duration and
        /// the speed cap.
        /// </summary>
        private float dashDistance;
        /// <summary>
        /// Sail speed in units per second.
        /// </summary>
        private float dashSpeed = 10f;
        private bool TeaCooldown;
        private bool CannonCooldown;
        /// <summary>
        /// Burst settings for Cannon Crew; Synergyhandler overwrites the wave count, wave size and
        /// projectile before each burst.
        /// </summary>
        public RadialBurstInterface RadialBurstSettings;
        /// <summary>
        /// Set by a tile or door contact to end the current sail early, and reset at the start of
        /// each dash.
        /// </summary>
        private bool doorcollide;
        /// <summary>
        /// Manager of this projectile's dark goop clone, compared in ReleaseTheKracken.
        /// </summary>
        private DeadlyDeadlyGoopManager DarkGoopManager;
        private GameObject TelefragVFXPrefab;
        /// <summary>
        /// Enemies already marked by the dark trail; the list is created on the first synergy
        /// impact.
        /// </summary>
        private List<AIActor> Swallowed;
        /// <summary>
        /// Second player's counterpart of m_isDashing, also static.
        /// </summary>
        private static bool secondaryplayer_isDashing;
        /// <summary>
        /// Crate spawned by Sons Of Liberty: it leaks water goop until it has been struck twice,
        /// then fires a burst of tinted projectiles and explodes.
        /// </summary>
        private class TeaCrateBehaviour : MonoBehaviour
        {
            private void Start()
            {
                // A 19 by 19 pixel collider; each pre-collision on it counts as one hit.
                SetUpRigidbody(gameObject, new IntVector2(19, 19)).OnPreRigidbodyCollision += this.CrateDamaged;
                this.Sprite = gameObject.GetComponent<tk2dSprite>();
                gameObject.GetComponent<tk2dSpriteAnimator>().Play("idle");
                GameManager.Instance.StartCoroutine(HandleCrate());
                this.CrateHits = 0;
            }
            private void CrateDamaged(SpeculativeRigidbody myRigidbody, PixelCollider myPixelCollider, SpeculativeRigidbody otherRigidbody, PixelCollider otherPixelCollider)
            {
                this.CrateHits++;
            }
            private IEnumerator HandleCrate()
            {
                // Every 0.05 seconds a water circle of radius 1.75 is laid at the crate until two
                // hits have been counted.
                while (gameObject != null && CrateHits < 2)
                {
                    AssetBundle assetBundle = ResourceManager.LoadAssetBundle("shared_auto_001");
                    GoopDefinition goop = assetBundle.LoadAsset<GoopDefinition>("assets/data/goops/water goop.asset");
                    DeadlyDeadlyGoopManager manager = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(goop);
                    manager.TimedAddGoopCircle(this.Sprite.WorldCenter, 1.75f, 0.5f, false);
                    yield return new WaitForSeconds(0.05f);
                }
                Destroy(gameObject.GetComponent<SpeculativeRigidbody>());
                // Two non-spiral waves of the charge projectile of the gun at index 620, fired as
                // if by the primary player; TeaLeaves adjusts each one.
                this.RadialBurstSettings.SpiralWaves = false;
                this.RadialBurstSettings.NumberWaves = 2;
                Projectile projectile = ((Gun)ETGMod.Databases.Items[620]).DefaultModule.chargeProjectiles[0].Projectile;
                this.RadialBurstSettings.ProjectileInterface.UseCurrentGunProjectile = false;
                this.RadialBurstSettings.ProjectileInterface.SpecifiedProjectile = projectile;
                this.RadialBurstSettings.CustomPostProcessProjectile += TeaLeaves;
                this.RadialBurstSettings.DoBurst(GameManager.Instance.PrimaryPlayer, this.Sprite.WorldCenter, null);
                // Same explosion settings as the end of the dash, but the damage is a flat 35 that
                // no player stat scales.
                Projectile Boomprojectile = FakePrefab.Clone(((Gun)ETGMod.Databases.Items[129]).DefaultModule.projectiles[0].gameObject).GetComponent<Projectile>();
                ExplosiveModifier boomer = Boomprojectile.GetComponent<ExplosiveModifier>();
                boomer.explosionData.doScreenShake = false;
                boomer.explosionData.damageRadius = 4.5f;
                boomer.explosionData.doExplosionRing = true;
                boomer.explosionData.damageToPlayer = 0f;
                boomer.explosionData.force = 90f;
                boomer.explosionData.preventPlayerForce = true;
                boomer.explosionData.pushRadius = boomer.explosionData.damageRadius;
                boomer.explosionData.damage = 35f;
                boomer.IgnoreQueues = true;
                Exploder.Explode(this.Sprite.WorldCenter, boomer.explosionData, Vector2.zero, null, false, CoreDamageTypes.None, false);
                Destroy(gameObject);
            }
            private void TeaLeaves(Projectile obj)
            {
                // The range becomes 3 to 6 units and the speed is scaled by 0.5 to 1, each picked
                // at random for each projectile.
                obj.baseData.range = 6f * UnityEngine.Random.Range(0.5f, 1f);
                obj.baseData.speed *= UnityEngine.Random.Range(0.5f, 1f);
                // The hue is drawn between 30 and 90 degrees, and the tint is applied at full
                // strength.
                Color color = Color.HSVToRGB(UnityEngine.Random.Range(30f, 90f) / 360f, 1f, 3f);
                obj.AdjustPlayerProjectileTint(color, 100, 0f);
            }

            /// <summary>
            /// Adds a rigidbody if none exists and replaces its colliders with one manual collider
            /// of the given pixel size on the HighObstacle layer.
            /// </summary>
            public static SpeculativeRigidbody SetUpRigidbody(GameObject Ob, IntVector2 dimensions)
            {
                SpeculativeRigidbody component = Ob.GetOrAddComponent<SpeculativeRigidbody>();
                PixelCollider pixelCollider = new PixelCollider();
                pixelCollider.ColliderGenerationMode = PixelCollider.PixelColliderGeneration.Manual;
                pixelCollider.CollisionLayer = CollisionLayer.HighObstacle;
                pixelCollider.ManualWidth = dimensions.x;
                pixelCollider.ManualHeight = dimensions.y;
                component.PixelColliders = new List<PixelCollider>
                {
                    pixelCollider
                };
                return component;
            }
            private int CrateHits;
            private tk2dSprite Sprite;
            public RadialBurstInterface RadialBurstSettings;
        }
    }
}
