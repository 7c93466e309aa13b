/*
 * Gives each fired bullet a small chance to be moved behind a random living enemy and sent back at
 * them with extra damage. Start subscribes OnShootProjectile to the gun's projectile event, and
 * OnDestroy removes that same delegate. When the roll succeeds, the handler repositions and
 * rotates the bullet at once. It then attaches a BackstabBulletTracker that carries the target,
 * spawn point and direction, and the tracker's Start repeats the placement and sets the bullet's
 * velocity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class BackstabAnomalyEffect : MonoBehaviour {
        private Player _player;
        private Gun _gun;
        private Action<GameObject> _onShootProjectile;
        public int Stacks = 1;

        void Start() {
            _player = GetComponent<Player>();
            if (_player != null && _player.data != null && _player.data.weaponHandler != null) {
                _gun = _player.data.weaponHandler.gun;
                if (_gun != null) {
                    _onShootProjectile = OnShootProjectile;
                    _gun.ShootPojectileAction += _onShootProjectile;
                }
            }
        }

        private void OnShootProjectile(GameObject bullet) {
            if (bullet == null || _player == null || _player.data == null || _player.data.dead) {
                return;
            }

            // The chance is two percent per stack, capped at certainty: Stacks 3 gives 0.06, and
            // 50 or more stacks make every shot qualify.
            float chance = Mathf.Clamp01(0.02f * Stacks);
            if (UnityEngine.Random.value >= chance) {
                return;
            }

            if (PlayerManager.instance == null || PlayerManager.instance.players == null) {
                return;
            }

            // Find all enemies
            List<Player> enemies = new List<Player>();
            // Enemies are players on another team who are alive; if there are none, the bullet is
            // left untouched.
            foreach (Player p in PlayerManager.instance.players) {
                if (p != null && p.teamID != _player.teamID && p.data != null && !p.data.dead) {
                    enemies.Add(p);
                }
            }

            if (enemies.Count == 0) {
                return;
            }

            Player target = enemies[UnityEngine.Random.Range(0, enemies.Count)];

            // Direction the enemy is facing
            Vector3 shotDir = target.data.input.aimDirection;
            // When the target is not aiming anywhere, fall back to the direction from the target
            // toward the shooter, and if the two overlap, to world right.
            if (shotDir.sqrMagnitude < 0.01f) {
                shotDir = _player.transform.position - target.transform.position;
            }
            if (shotDir.sqrMagnitude < 0.01f) {
                shotDir = Vector3.right;
            }
            shotDir.z = 0;
            shotDir.Normalize();

            // Spawn 1.65 units behind the enemy to ensure it connects
            Vector3 spawnPos = target.transform.position + (-shotDir * 1.65f);
            spawnPos.z = 0;

            // With the target at (10, 2) and shotDir (1, 0), the bullet spawns at (8.35, 2) and
            // attackDir is (1, 0), pointing back through the target.
            Vector3 attackDir = (target.transform.position - spawnPos).normalized;
            attackDir.z = 0;

            bullet.transform.position = spawnPos;
            bullet.transform.rotation = Quaternion.LookRotation(attackDir, Vector3.forward);

            // Modify damage
            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            if (hit != null) {
                hit.damage *= 1.35f; // +35% damage
            }

            // Sync visual traces
            RayCastTrail[] rayTrails = bullet.GetComponentsInChildren<RayCastTrail>(true);
            foreach (RayCastTrail ray in rayTrails) {
                // MoveRay runs on every trail, including inactive children, after the move; the
                // tracker calls it again after its own placement.
                ray.MoveRay();
            }

            // The tracker's Start runs after this handler returns, so it can re-aim at wherever
            // the target is by then and set the bullet's velocity along that line.
            BackstabBulletTracker tracker = bullet.AddComponent<BackstabBulletTracker>();
            tracker.Target = target;
            tracker.SpawnPos = spawnPos;
            tracker.AttackDir = attackDir;
        }

        void OnDestroy() {
            if (_gun != null && _onShootProjectile != null) {
                _gun.ShootPojectileAction -= _onShootProjectile;
            }
        }
    }

    /// <summary>
    /// Re-places the redirected bullet once, in Start. If the target is still alive, it recomputes
    /// the direction from the stored spawn point to the target's current position, ignoring a
    /// near-zero result. It then puts the bullet back at SpawnPos and points it along that
    /// direction.
    /// </summary>
    public class BackstabBulletTracker : MonoBehaviour {
        public Player Target;
        public Vector3 SpawnPos;
        public Vector3 AttackDir;

        void Start() {
            if (Target != null && Target.data != null && !Target.data.dead) {
                Vector3 freshDir = Target.transform.position - SpawnPos;
                freshDir.z = 0;
                if (freshDir.sqrMagnitude > 0.001f) {
                    AttackDir = freshDir.normalized;
                }
            }

            transform.position = SpawnPos;
            transform.rotation = Quaternion.LookRotation(AttackDir, Vector3.forward);

            // Ensure velocity
            MoveTransform move = GetComponent<MoveTransform>();
            if (move != null) {
                // Speed comes from the current velocity, else the local force, else a fixed 25,
                // each fallback taken when the value is under 5; the bullet keeps that speed but
                // now moves along AttackDir.
                float speed = move.velocity.magnitude;
                if (speed < 5f) {
                    speed = move.localForce.magnitude;
                }
                if (speed < 5f) {
                    speed = 25f;
                }
                move.velocity = AttackDir * speed;
            }

            // Sync RayCastTrail
            RayCastTrail[] rayTrails = GetComponentsInChildren<RayCastTrail>(true);
            foreach (RayCastTrail ray in rayTrails) {
                ray.MoveRay();
            }
        }
    }
}
