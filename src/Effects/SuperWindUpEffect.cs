/*
 * Speeds up firing while the player keeps attacking. Each attack action adds 0.35 to a spin-up
 * value capped at 1. Update uses that value to advance the gun's time since its last attack, while
 * letting the value drain over time.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class SuperWindUpEffect : MonoBehaviour {
        private Player _player;
        private Gun _gun;
        private float _spinUp = 0f;
        private Action _onAttackAction;
        public int Stacks = 1;

        void Start() {
            _player = GetComponent<Player>();
            if (_player != null && _player.data != null && _player.data.weaponHandler != null) {
                _gun = _player.data.weaponHandler.gun;
                if (_gun != null) {
                    _onAttackAction = OnAttack;
                    _gun.AddAttackAction(_onAttackAction);
                }
            }
        }

        void OnDestroy() {
            if (_gun != null && _onAttackAction != null) {
                _gun.RemoveAttackAction(_onAttackAction);
            }
        }

        private void OnAttack() {
            _spinUp = Mathf.Clamp01(_spinUp + 0.35f);
        }

        void Update() {
            if (_player == null || _player.data == null || _player.data.dead) {
                _spinUp = 0f;
                return;
            }

            if (_spinUp > 0f) {
                if (_gun != null) {
                    // At full spin-up with one stack, this adds 2.8 seconds per second. The value
                    // drains by 0.22 per second, about 4.5 seconds from full to zero, and resets
                    // when the player dies.
                    _gun.sinceAttack += Time.deltaTime * (_spinUp * 2.8f * Stacks);
                }
                _spinUp = Mathf.Max(0f, _spinUp - Time.deltaTime * 0.22f);
            }
        }
    }
}
