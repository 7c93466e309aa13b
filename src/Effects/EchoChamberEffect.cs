/*
 * Repeats each gun attack once per stack, a quarter second apart. Start registers OnAttack as an
 * attack action and OnDestroy removes it. OnAttack starts FireEchoRoutine, which calls the gun's
 * Attack again for every echo. Each real attack starts its own routine, so routines can overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ChaosRuPack.Effects {
    public class EchoChamberEffect : MonoBehaviour {
        private Player _player;
        private Gun _gun;
        private bool _isEchoFiring = false;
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
            if (_isEchoFiring || _player == null || _player.data == null || _player.data.dead) {
                return;
            }
            StartCoroutine(FireEchoRoutine(Stacks));
        }

        private IEnumerator FireEchoRoutine(int count) {
            for (int i = 0; i < count; i++) {
                yield return new WaitForSeconds(0.25f);

                if (_player == null || _player.data == null || _player.data.dead || _gun == null) {
                    yield break;
                }

                // The flag is set around the echo's Attack call, so if the gun raises its attack
                // actions during that call, OnAttack ignores them and echoes spawn no further
                // echoes; the finally block resets it even if Attack throws.
                _isEchoFiring = true;
                try {
                    // Passes forceAttack true, damageM 0.5, recoilM 0.2 and useAmmo false.
                    _gun.Attack(0f, true, 0.5f, 0.2f, false);
                } finally {
                    _isEchoFiring = false;
                }
            }
        }
    }
}
