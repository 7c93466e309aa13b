/*
 * Turns each block into a short teleport followed by a knockback burst. Start subscribes
 * OnBlockTriggered to the block's event and OnDestroy removes it. The handler picks a direction
 * and shortens the jump at the first solid non-player collider along the ray. It then clamps the
 * result to fixed bounds, moves the player there, and pushes away every living enemy inside the
 * blast radius.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class PhaseBlinkEffect : MonoBehaviour {
        private Player _player;
        private Block _block;
        private Action<BlockTrigger.BlockTriggerType> _onBlockAction;
        public int Stacks = 1;

        void Start() {
            _player = GetComponent<Player>();
            if (_player != null && _player.data != null) {
                _block = _player.data.block;
                if (_block != null) {
                    _onBlockAction = OnBlockTriggered;
                    _block.BlockAction += _onBlockAction;
                }
            }
        }

        private void OnBlockTriggered(BlockTrigger.BlockTriggerType triggerType) {
            if (_player == null || _player.data == null || _player.data.dead) {
                return;
            }

            // 1. Blink 4.2 + 1.8 per stack instantly in aim direction
            Vector3 aimDir = _player.data.input.aimDirection;
            // The direction falls back from aim to movement input to straight up, so a block with
            // no input still blinks upward.
            if (aimDir.sqrMagnitude < 0.01f) {
                aimDir = _player.data.input.direction;
            }
            if (aimDir.sqrMagnitude < 0.01f) {
                aimDir = Vector3.up;
            }
            aimDir.Normalize();

            // Stacks 2 gives a 6.0 blink, a 7.5 blast radius and a 3200 blast force.
            float dist = 4.2f + (Stacks - 1) * 1.8f;
            Vector3 currentPos = _player.transform.position;
            Vector3 targetPos = currentPos + aimDir * dist;

            // Simple obstacle scan: if wall is in the path, clamp teleport distance
            RaycastHit2D[] hits = Physics2D.RaycastAll(currentPos, aimDir, dist);
            foreach (RaycastHit2D hit in hits) {
                // Triggers, the player's own colliders and any player's colliders are skipped. The
                // first other hit in the returned array stops the jump 0.65 short of it, so a wall
                // at 3 gives 2.35, and a wall within 0.65 leaves the player in place.
                if (hit.collider == null || hit.collider.isTrigger) {
                    continue;
                }
                if (hit.transform.root == _player.transform.root) {
                    continue;
                }
                if (hit.collider.GetComponentInParent<Player>() != null) {
                    continue;
                }
                // Found a wall
                float allowedDist = Mathf.Max(0f, hit.distance - 0.65f);
                targetPos = currentPos + aimDir * allowedDist;
                break;
            }

            // Keep teleport safely inside board bounds
            targetPos.x = Mathf.Clamp(targetPos.x, -32f, 32f);
            targetPos.y = Mathf.Clamp(targetPos.y, -18f, 20f);

            _player.transform.position = targetPos;

            // 2. Radial explosion of force at target location
            if (PlayerManager.instance != null && PlayerManager.instance.players != null) {
                float blastRadius = 6.0f + (Stacks - 1) * 1.5f;
                float blastForce = 1600f * Stacks;

                foreach (Player p in PlayerManager.instance.players) {
                    if (p == null || p.teamID == _player.teamID || p.data == null || p.data.dead) {
                        continue;
                    }

                    Vector2 diff = p.transform.position - targetPos;
                    float dist2d = diff.magnitude;
                    if (dist2d < blastRadius) {
                        Vector2 dir = dist2d > 0.05f ? diff.normalized : (Vector2)aimDir;
                        // Falloff goes from 1 at the centre to 0.5 at the radius edge, so an enemy
                        // 3 away in a radius of 6 gets 0.75 of the force; an enemy on the centre
                        // is pushed along the aim direction.
                        float falloff = 1f - (dist2d / blastRadius) * 0.5f;
                        p.data.healthHandler.CallTakeForce(dir * (blastForce * falloff), ForceMode2D.Impulse, false, true, 0.2f);
                    }
                }
            }
        }

        void OnDestroy() {
            if (_block != null && _onBlockAction != null) {
                _block.BlockAction -= _onBlockAction;
            }
        }
    }
}
