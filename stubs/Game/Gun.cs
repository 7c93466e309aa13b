// Stand-in for the game's gun and bullets (Gun, GunAmmo, MoveTransform, ProjectileHit, HitInfo,
// RayCastTrail, RayHitDrill, RemoveAfterSeconds) and the props a beam pushes (Damagable,
// NetworkPhysicsObject, PhotonMapObject, MapObjet_Rope).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Gun : MonoBehaviour
{
    public Player player;
    public Transform shootPosition;
    public float damage = 1f;
    public float projectileSpeed = 1f;
    public float attackSpeed = 0.3f;
    public float reloadTimeAdd;
    public int ammo;
    public int reflects;
    public float dmgMOnBounce = 1f;
    public float speedMOnBounce = 1f;
    public float slow;
    public float timeBetweenBullets;
    public int bursts;
    public float currentCharge;
    public float sinceAttack;
    public bool isReloading;
    public Action<GameObject> ShootPojectileAction;
    private Action _attackAction;

    private void Update() => sinceAttack += Time.deltaTime;

    public void AddAttackAction(Action action) => _attackAction += action;

    public void RemoveAttackAction(Action action) => _attackAction -= action;

    /// <summary>
    /// Refuses while reloading, cooling down or empty unless forced; otherwise runs the attack
    /// actions and fires.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Attack(float charge, bool forceAttack = false, float damageM = 1f, float recoilM = 1f, bool useAmmo = true)
    {
        GunAmmo gunAmmo = GetComponentInChildren<GunAmmo>(true);
        if (!forceAttack && (isReloading || sinceAttack < attackSpeed || (gunAmmo != null && gunAmmo.Empty))) return false;
        sinceAttack = 0f;
        _attackAction?.Invoke();
        DoAttack(charge, forceAttack, damageM, recoilM, useAmmo);
        return true;
    }

    // Fires one bullet along the player's aim.
    private void DoAttack(float charge, bool forceAttack, float damageM, float recoilM, bool useAmmo)
    {
        Transform from = shootPosition != null ? shootPosition : transform;
        Vector3 aim = player != null && player.data != null && player.data.input != null ? player.data.input.aimDirection : Vector3.zero;
        aim = aim.sqrMagnitude > 0.001f ? aim.normalized : from.forward;
        // This stub makes a single local bullet and ignores charge, recoilM, bursts and
        // timeBetweenBullets, whereas the game's Gun fires its bursts of projectiles through the
        // network.
        var bullet = new GameObject("Bullet");
        bullet.transform.position = from.position;
        bullet.transform.rotation = Quaternion.LookRotation(aim, Vector3.forward);
        var move = bullet.AddComponent<MoveTransform>();
        move.localForce = move.velocity = aim * (40f * projectileSpeed);
        bullet.AddComponent<ProjectileHit>().damage = 55f * damage * damageM;
        bullet.AddComponent<RayCastTrail>();
        bullet.AddComponent<RemoveAfterSeconds>();
        if (useAmmo) GetComponentInChildren<GunAmmo>(true)?.Spend();
        ShootPojectileAction?.Invoke(bullet);
    }
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    private int currentAmmo;
    private float freeReloadCounter;

    internal bool Empty => currentAmmo <= 0;
    /// <summary>
    /// This stub never refills or reloads the magazine, unlike the game's GunAmmo, so after maxAmmo
    /// shots Attack refuses unless forced.
    /// </summary>
    internal void Spend() => currentAmmo--;

    // The magazine starts full.
    private void Start() => currentAmmo = maxAmmo;
}

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
    public Vector3 localForce;
    public Vector3 worldForce;
    public bool DontRunStart;
    public int simulateGravity;
    public float gravity = 30f;
    public float distanceTravelled;

    private void Update()
    {
        // Only velocity moves the object here. Gravity, simulateGravity and the force fields are
        // ignored, whereas the game's MoveTransform pulls bullets down with gravity.
        transform.position += velocity * Time.deltaTime;
        distanceTravelled += velocity.magnitude * Time.deltaTime;
    }
}

public class HitInfo
{
    public Transform transform;
}

public class ProjectileHit : MonoBehaviour
{
    public float damage = 55f;
    public float dealDamageMultiplierr = 1f;
    public bool bulletCanDealDeamage = true;
    private readonly List<Action<HitInfo>> _hitActions = new List<Action<HitInfo>>();

    public void AddHitActionWithData(Action<HitInfo> action) => _hitActions.Add(action);

    /// <summary>
    /// The host's call when the bullet touches something: a player touched takes the damage, then
    /// the hit actions run.
    /// </summary>
    public void Hit(HitInfo hit)
    {
        Player target = hit.transform != null ? hit.transform.GetComponentInParent<Player>() : null;
        if (bulletCanDealDeamage && target != null && target.data != null)
        {
            target.data.healthHandler.CallTakeDamage(Vector2.up * (damage * dealDamageMultiplierr), hit.transform.position, gameObject);
        }
        foreach (Action<HitInfo> action in _hitActions.ToArray()) action(hit);
    }
}

public class RayCastTrail : MonoBehaviour
{
    public int mask = 1;
    public int ignoreWallsMask = 2;
    public float extraSize;
    public Vector3 lastPos;

    // Starts the ray again from where the bullet is now.
    public void MoveRay() => lastPos = transform.position;
}

public class RayHitDrill : MonoBehaviour
{
    public float metersOfDrilling = 1f;
}

public class RemoveAfterSeconds : MonoBehaviour
{
    public float seconds = 5f;
    private float _elapsed;

    private void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed >= seconds) Destroy(gameObject);
    }
}

public class Damagable : MonoBehaviour
{
    public Vector2 lastDamage;

    public void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        lastDamage = damage;
    }
}

public class NetworkPhysicsObject : MonoBehaviour
{
    public Vector2 lastPush;

    public void BulletPush(Vector2 force, Vector2 localPoint, CharacterData asker) => lastPush = force;
}

public class PhotonMapObject : MonoBehaviour { }

public class MapObjet_Rope : MonoBehaviour { }
