// Stand-in for ETGMod (Mod the Gungeon): modules, the console, global coroutines and the item
// database. Any game id gives a plain stand-in gun, one per id, made on first use.
using System;
using System.Collections;
using System.Collections.Generic;
using ItemAPI;
using UnityEngine;

public abstract class ETGModule
{
    public abstract void Init();
    public abstract void Start();
    public abstract void Exit();
}

public static class ETGModConsole
{
    /// <summary>
    /// The text goes to standard output and debuglog is ignored, while ETGMod shows it in the
    /// game's own console.
    /// </summary>
    public static void Log(string text, bool debuglog = false) => Console.WriteLine(text);
}

public static class ETGMod
{
    public static void StartGlobalCoroutine(IEnumerator routine) => GameManager.Instance.StartCoroutine(routine);

    public static class Databases { public static readonly ItemDB Items = new(); }

    public class ItemDB
    {
        readonly Dictionary<int, PickupObject> byId = new();
        readonly Dictionary<string, PickupObject> byName = new();
        public PickupObject this[int id] => byId.TryGetValue(id, out var item) ? item : byId[id] = GameGun(id);
        public PickupObject this[string consoleName] => byName.GetValueOrDefault(consoleName);

        public Gun NewGun(string gunName, string gunNameShort) => Prefab(gunNameShort).AddComponent<Gun>();
        public int Add(PickupObject item)
        {
            item.PickupObjectId = 10000 + byName.Count;
            byName[item.name] = byId[item.PickupObjectId] = item;
            return item.PickupObjectId;
        }

        static Gun GameGun(int id)
        {
            var gun = Prefab("gun_" + id).AddComponent<Gun>();
            gun.PickupObjectId = id;
            gun.DefaultModule.projectiles.Add(GameProjectile("projectile " + id));
            gun.DefaultModule.chargeProjectiles.Add(new ProjectileModule.ChargeProjectile { Projectile = GameProjectile("charge projectile " + id) });
            return gun;
        }
        static Projectile GameProjectile(string name)
        {
            var o = Prefab(name);
            o.AddComponent<SpeculativeRigidbody>().PixelColliders.Add(new PixelCollider { ManualWidth = 8, ManualHeight = 8 });
            var sprite = o.AddComponent<tk2dSprite>();
            sprite.size = new Vector2(0.5f, 0.5f);
            sprite.spriteName = name;
            o.AddComponent<ExplosiveModifier>();
            return o.AddComponent<Projectile>();
        }
        // An inactive fake prefab that outlives a scene load, as items are.
        static GameObject Prefab(string name)
        {
            var o = new GameObject(name);
            FakePrefab.MarkAsFakePrefab(o);
            UnityEngine.Object.DontDestroyOnLoad(o);
            o.SetActive(false);
            return o;
        }
    }
}
