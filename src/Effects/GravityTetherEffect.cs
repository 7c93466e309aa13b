/*
 * Makes bullets tether the enemy players they hit, adding a downward pull for 2.5 seconds and a
 * movement slow. The shooter's OnShootProjectile attaches a hit callback to each bullet, and
 * OnBulletHit narrows the hit down to a living enemy player. A GravityTetherVictimEffect on that
 * player, added on the first hit and reused after, applies the pull every physics step until its
 * timer runs out.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class GravityTetherEffect : MonoBehaviour {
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

            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            if (hit != null) {
                // Capture stacks
                int currentStacks = Stacks;
                // The lambda uses this copy, so a later change to Stacks does not alter bullets
                // already in flight.
                hit.AddHitActionWithData((HitInfo info) => OnBulletHit(info, currentStacks));
            }
        }

        private void OnBulletHit(HitInfo hit, int stacks) {
            if (hit == null || hit.transform == null) {
                return;
            }

            // Identify hit player
            Player targetPlayer = hit.transform.GetComponentInParent<Player>();
            // The hit player is found through the hit transform's parents, so hits on child
            // colliders still count; hits on non-players, teammates and dead players do nothing.
            if (targetPlayer == null || _player == null) {
                return;
            }

            if (targetPlayer.teamID == _player.teamID) {
                return;
            }

            if (targetPlayer.data == null || targetPlayer.data.dead) {
                return;
            }

            // Apply tether (downward force for 2.5s) + 35% slow
            GravityTetherVictimEffect victimEffect = targetPlayer.gameObject.GetComponent<GravityTetherVictimEffect>();
            if (victimEffect == null) {
                victimEffect = targetPlayer.gameObject.AddComponent<GravityTetherVictimEffect>();
            }
            // After the tether, the slow call passes 0.35 per stack with 0.7 as its cap argument,
            // so a two-stack hit alone reaches that cap.
            victimEffect.ApplyTether(2.5f, stacks);

            // Slow component stacking to max 0.7
            targetPlayer.data.stats.AddSlowAddative(0.35f * stacks, 0.7f, false);
        }

        void OnDestroy() {
            if (_gun != null && _onShootProjectile != null) {
                _gun.ShootPojectileAction -= _onShootProjectile;
            }
        }
    }

    /// <summary>
    /// Lives on the victim and holds one tether at a time. ApplyTether sets or extends its timer,
    /// and FixedUpdate counts the timer down, pulling the victim down while it runs. The tether
    /// stops early if the victim dies or goes missing.
    /// </summary>
    public class GravityTetherVictimEffect : MonoBehaviour {
        private Player _victim;
        private float _remainingTime = 0f;
        private int _intensity = 1;

        void Awake() {
            _victim = GetComponent<Player>();
        }

        public void ApplyTether(float duration, int stacks) {
            // Taking the maximum means a new hit can extend or strengthen an active tether but
            // never shorten or weaken it; an ended tether starts again from the new stacks.
            if (_remainingTime <= 0f) _intensity = stacks;
            // With 1 second left at intensity 2, a one-stack hit leaves 2.5 seconds at intensity
            // 2.
            _remainingTime = Mathf.Max(_remainingTime, duration);
            _intensity = Mathf.Max(_intensity, stacks);
        }

        void FixedUpdate() {
            if (_remainingTime <= 0f) {
                return;
            }

            _remainingTime -= Time.fixedDeltaTime;

            if (_victim == null || _victim.data == null || _victim.data.dead) {
                _remainingTime = 0f;
                return;
            }

            // Apply downward constant force without replacing existing velocity
            Vector2 force = Vector2.down * (650f * _intensity);
            // The force of 650 per intensity is multiplied by the fixed step, so at a 0.02 step
            // one intensity pushes 13 per step.
            _victim.data.healthHandler.TakeForce(force * Time.fixedDeltaTime, ForceMode2D.Force, true, true, 0f);
        }
    }
}
