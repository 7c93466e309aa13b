/*
 * Builds a charge from 0 to 1 as the player moves, faster in the air, and spends all of it on the
 * next bullet as extra damage and speed. Update compares positions between frames to grow or decay
 * the charge. OnShootProjectile, subscribed in Start and removed in OnDestroy, reads the charge
 * and resets it.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class KineticChargerEffect : MonoBehaviour {
        private Player _player;
        private Gun _gun;
        private float _charge = 0f;
        private Vector3 _lastPos;
        private Action<GameObject> _onShootProjectile;
        public int Stacks = 1;

        void Start() {
            _player = GetComponent<Player>();
            if (_player != null) {
                _lastPos = _player.transform.position;
                if (_player.data != null && _player.data.weaponHandler != null) {
                    _gun = _player.data.weaponHandler.gun;
                    if (_gun != null) {
                        _onShootProjectile = OnShootProjectile;
                        _gun.ShootPojectileAction += _onShootProjectile;
                    }
                }
            }
        }

        void Update() {
            if (_player == null || _player.data == null || _player.data.dead) {
                _charge = 0f;
                return;
            }

            Vector3 pos = _player.transform.position;
            float dist = Vector3.Distance(pos, _lastPos);
            _lastPos = pos;

            // A move of 3 or more units in one frame counts as standing still, so a teleport adds
            // no charge; moving 0.1 units in the air adds 0.018.
            if (dist > 0.005f && dist < 3f) {
                // Accumulate charge based on movement distance
                float airMult = _player.data.isGrounded ? 1.0f : 1.5f;
                _charge = Mathf.Clamp01(_charge + dist * 0.12f * airMult);
            } else {
                // Charge keeps building in the air and decays slowly on the ground
                if (!_player.data.isGrounded) {
                    _charge = Mathf.Clamp01(_charge + Time.deltaTime * 0.35f);
                } else {
                    // On the ground the charge loses 0.25 per second, so a full charge empties in
                    // four seconds.
                    _charge = Mathf.Max(0f, _charge - Time.deltaTime * 0.25f);
                }
            }
        }

        private void OnShootProjectile(GameObject bullet) {
            if (bullet == null || _charge <= 0.05f) {
                return;
            }

            // At full charge with one stack, the multiplier is 0.6, giving damage ×1.6 and speed
            // ×1.51; a charge of 0.05 or less is kept and the shot is unchanged.
            float multiplier = 0.6f * Stacks * _charge;
            _charge = 0f;

            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            if (hit != null) {
                hit.damage *= (1f + multiplier);
            }

            MoveTransform move = bullet.GetComponent<MoveTransform>();
            if (move != null) {
                float speedMult = 1f + multiplier * 0.85f;
                move.localForce *= speedMult;
                move.velocity *= speedMult;
            }
        }

        void OnDestroy() {
            if (_gun != null && _onShootProjectile != null) {
                _gun.ShootPojectileAction -= _onShootProjectile;
            }
        }
    }
}
