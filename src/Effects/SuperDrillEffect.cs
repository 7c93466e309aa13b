/*
 * Makes every fired bullet pass through walls and last longer. The projectile handler, subscribed
 * in Start and removed in OnDestroy, raises the drilling distance of any drill components on the
 * bullet. Only when there are none does it switch the bullet's trail mask to its wall-ignoring
 * mask. It then stretches a short positive lifetime to 12 seconds.
 */
using System;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class SuperDrillEffect : MonoBehaviour {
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
            if (bullet == null) {
                return;
            }

            RayHitDrill[] drills = bullet.GetComponentsInChildren<RayHitDrill>(true);
            if (drills != null && drills.Length > 0) {
                foreach (var d in drills) {
                    if (d != null) {
                        d.metersOfDrilling = 99999f;
                    }
                }
            } else {
                // If not drill already, enable RayCastTrail ignore walls mask directly
                RayCastTrail trail = bullet.GetComponent<RayCastTrail>();
                if (trail != null) {
                    // This branch changes only a RayCastTrail on the bullet object itself, not one
                    // on its children.
                    trail.mask = trail.ignoreWallsMask;
                }
            }

            // Extend lifetime
            RemoveAfterSeconds rm = bullet.GetComponent<RemoveAfterSeconds>();
            // Lifetimes of zero or below, and those already 12 or more, are left as they are.
            if (rm != null && rm.seconds > 0f && rm.seconds < 12f) {
                rm.seconds = 12f;
            }
        }

        void OnDestroy() {
            if (_gun != null && _onShootProjectile != null) {
                _gun.ShootPojectileAction -= _onShootProjectile;
            }
        }
    }
}
