/*
 * Makes bullets grow in size and damage the farther they travel. The shooter's projectile handler
 * attaches a SuperGrowBulletTracker carrying the current Stacks. The tracker records the bullet's
 * starting scale, damage, trail extra size and trail widths in Start. Each Update then rescales
 * all of them from those saved values by the distance moved.
 */
using System;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class SuperGrowEffect : MonoBehaviour {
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

            SuperGrowBulletTracker tracker = bullet.AddComponent<SuperGrowBulletTracker>();
            // Copied at fire time, so a bullet keeps the stacks it was shot with.
            tracker.Stacks = Stacks;
        }

        void OnDestroy() {
            if (_gun != null && _onShootProjectile != null) {
                _gun.ShootPojectileAction -= _onShootProjectile;
            }
        }
    }

    public class SuperGrowBulletTracker : MonoBehaviour {
        private MoveTransform _move;
        private ProjectileHit _hit;
        private RayCastTrail _rayTrail;
        private TrailRenderer[] _trails;

        public int Stacks = 1;
        private Vector3 _baseScale;
        private float _baseDamage;
        private float _baseExtraSize;
        private float[] _baseTrailWidths;

        private bool _initialized = false;

        void Start() {
            _move = GetComponent<MoveTransform>();
            _hit = GetComponent<ProjectileHit>();
            _rayTrail = GetComponent<RayCastTrail>();
            _trails = GetComponentsInChildren<TrailRenderer>(true);

            _baseScale = transform.localScale;
            // A near-zero scale is replaced by one, so multiplying it still shows growth.
            if (_baseScale.sqrMagnitude < 0.001f) {
                _baseScale = Vector3.one;
            }

            if (_hit != null) {
                _baseDamage = _hit.damage;
            }

            if (_rayTrail != null) {
                _baseExtraSize = _rayTrail.extraSize;
            }

            if (_trails != null && _trails.Length > 0) {
                _baseTrailWidths = new float[_trails.Length];
                for (int i = 0; i < _trails.Length; i++) {
                    // A null trail gets a placeholder width of 1, so the indices stay aligned with
                    // _trails.
                    _baseTrailWidths[i] = _trails[i] != null ? _trails[i].widthMultiplier : 1f;
                }
            }

            _initialized = true;
        }

        void Update() {
            if (!_initialized || _move == null) {
                return;
            }

            // The factors are recomputed from the saved base values each frame instead of
            // compounding. At 10 units travelled with one stack, size is ×2.4 and damage ×2.8.
            // With one stack, size reaches its cap of 7 near 43 units and damage reaches its cap
            // of 10 at 50.
            float distance = _move.distanceTravelled;
            if (distance <= 0.05f) {
                return;
            }

            // Increase size visually (+14% per meter, max 7x limit per stack)
            float sizeFactor = Mathf.Clamp(1f + distance * 0.14f * Stacks, 1f, 7f * Stacks);
            // Increase damage (+18% per meter)
            float damageFactor = Mathf.Clamp(1f + distance * 0.18f * Stacks, 1f, 10f * Stacks);

            transform.localScale = _baseScale * sizeFactor;

            if (_hit != null) {
                _hit.damage = _baseDamage * damageFactor;
            }

            if (_rayTrail != null) {
                // The trail's extra size grows by a quarter of the added scale, so at ×2.4 it sits
                // 0.35 above its base.
                _rayTrail.extraSize = _baseExtraSize + (sizeFactor - 1f) * 0.25f;
            }

            if (_trails != null && _baseTrailWidths != null) {
                for (int i = 0; i < _trails.Length; i++) {
                    if (_trails[i] != null) {
                        _trails[i].widthMultiplier = _baseTrailWidths[i] * sizeFactor;
                    }
                }
            }
        }
    }
}
