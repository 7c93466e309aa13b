/*
 * Holds the player at no more than 1 health and 1 maximum health. It checks once in Start and
 * again in LateUpdate after every frame's updates, so any raise made during that frame is cut
 * back.
 */
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class SuperGlassCannonEffect : MonoBehaviour {
        private Player _player;

        void Start() {
            _player = GetComponent<Player>();
            EnforceOneHp();
        }

        void LateUpdate() {
            EnforceOneHp();
        }

        private void EnforceOneHp() {
            if (_player == null || _player.data == null || _player.data.dead) {
                return;
            }

            if (_player.data.maxHealth > 1.0f) {
                _player.data.maxHealth = 1.0f;
            }
            if (_player.data.health > 1.0f) {
                _player.data.health = 1.0f;
            }
        }
    }
}
