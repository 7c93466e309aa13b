/*
 * Scales fire rate, sideways thrust, and bullet damage and speed with how much health the player
 * has lost. GetMissingHealthRatio supplies the 0 to 1 fraction used by both Update and the
 * projectile handler. Each effect is skipped while that fraction is at most 0.02, and Stacks
 * multiplies every bonus.
 */
using System;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class BerserkersGambitEffect : MonoBehaviour {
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

        private float GetMissingHealthRatio() {
            // A max health at or under 0.01 yields zero rather than dividing by it; the clamp
            // makes health above max count as nothing missing.
            if (_player == null || _player.data == null || _player.data.maxHealth <= 0.01f) {
                return 0f;
            }

            return Mathf.Clamp01(1f - _player.data.health / _player.data.maxHealth);
        }

        void Update() {
            if (_player == null || _player.data == null || _player.data.dead) {
                return;
            }

            float missingRatio = GetMissingHealthRatio();
            if (missingRatio <= 0.02f) {
                return;
            }

            // Accelerate attack speed
            if (_gun != null) {
                // Adding to sinceAttack each frame advances the gun's time since its last attack
                // faster: with 75% of health missing and one stack, it gains an extra 0.75 seconds
                // per second.
                _gun.sinceAttack += Time.deltaTime * missingRatio * Stacks;
            }

            // Apply slide thrust moving forward horizontally
            Vector3 input = _player.data.input.direction;
            if (Mathf.Abs(input.x) > 0.1f) {
                // The force is 320 × ratio × Stacks per second in the held horizontal direction,
                // scaled by frame time; x input of 0.1 or less adds none.
                float thrust = Mathf.Sign(input.x) * 320f * missingRatio * Stacks * Time.deltaTime;
                Vector2 force = new Vector2(thrust, 0f);
                _player.data.healthHandler.TakeForce(force, ForceMode2D.Force, true, true, 0f);
            }
        }

        private void OnShootProjectile(GameObject bullet) {
            if (bullet == null) {
                return;
            }

            float missingRatio = GetMissingHealthRatio();
            if (missingRatio <= 0.02f) {
                return;
            }

            // At 25 of 100 health with one stack, the ratio is 0.75, so damage becomes ×1.4875 and
            // both local force and velocity become ×1.3.
            float damageMultiplier = 1f + 0.65f * missingRatio * Stacks;

            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            if (hit != null) {
                hit.damage *= damageMultiplier;
            }

            MoveTransform move = bullet.GetComponent<MoveTransform>();
            if (move != null) {
                float speedMultiplier = 1f + 0.4f * missingRatio * Stacks;
                move.localForce *= speedMultiplier;
                move.velocity *= speedMultiplier;
            }
        }

        void OnDestroy() {
            if (_gun != null && _onShootProjectile != null) {
                _gun.ShootPojectileAction -= _onShootProjectile;
            }
        }
    }
}
