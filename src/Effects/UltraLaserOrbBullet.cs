/*
 * Turns a fired projectile into a stationary glowing orb. InitializeImmediate finds the
 * projectile's movement, hit and trail components on the object or its children, records its
 * damage, then switches off damage dealing, the trail, timed removal and movement. While the orb
 * exists, Update raises the recorded damage whenever the hit component reports more, and redraws
 * two rings whose size follows that damage. SetConvergingPosition moves and rescales the orb,
 * ConsumeOrb destroys it, and Start runs the setup itself if no caller did first.
 */
using UnityEngine;
using Photon.Pun;

namespace ChaosRuPack.Effects
{
    public class UltraLaserOrbBullet : MonoBehaviour
    {
        /// <summary>
        /// Stored here; this class reads OwnerEffect and OrbIndex only to pass them back into
        /// InitializeImmediate from Start.
        /// </summary>
        public UltraLaserEffect OwnerEffect;
        public int OrbIndex;
        
        private MoveTransform _move;
        private ProjectileHit _hit;
        private RayCastTrail _rayTrail;
        private bool _initialized = false;

        /// <summary>
        /// Damage in the scale returned by ReadHitInternalDamage. It only ever rises, because each
        /// refresh keeps the larger of this value and the live reading.
        /// </summary>
        public float CapturedInternalDamage = 1.0f;
        
        public Vector3 HoverAnchor;

        /// <summary>
        /// Speed used to advance distanceTravelled by hand while movement is disabled;
        /// InitializeImmediate derives it from the launch force.
        /// </summary>
        private float _simulatedFlightSpeed = 28f;
        private float _visualScaleMultiplier = 1f;

        private LineRenderer _orbGlowRing;
        private LineRenderer _orbCoreRing;

        public void InitializeImmediate(UltraLaserEffect owner, int index)
        {
            // This guard makes the setup run at most once, whether it is reached from a caller or
            // from Start.
            if (_initialized) return;
            _initialized = true;
            OwnerEffect = owner;
            OrbIndex = index;

            _move = GetComponent<MoveTransform>();
            if (_move == null) _move = GetComponentInChildren<MoveTransform>();

            _hit = GetComponent<ProjectileHit>();
            if (_hit == null) _hit = GetComponentInChildren<ProjectileHit>();

            _rayTrail = GetComponent<RayCastTrail>();
            if (_rayTrail == null) _rayTrail = GetComponentInChildren<RayCastTrail>();

            if (_hit != null)
            {
                CapturedInternalDamage = ReadHitInternalDamage(_hit);
                // Damage is read before dealing is switched off, so the recorded value reflects
                // the projectile as it was spawned.
                _hit.bulletCanDealDeamage = false;
            }

            if (_rayTrail != null)
            {
                _rayTrail.enabled = false;
            }

            RemoveAfterSeconds removeAfter = GetComponent<RemoveAfterSeconds>();
            // With timed removal off, the orb stays alive until ConsumeOrb destroys it.
            if (removeAfter != null) removeAfter.enabled = false;

            if (_move != null)
            {
                float initialMag = _move.localForce.magnitude;
                // The launch force magnitude becomes the speed, held between 22 and 65; a
                // magnitude of 1 or less falls back to 28. For example, 80 gives 65, 40 stays 40,
                // and 0.5 gives 28.
                _simulatedFlightSpeed = Mathf.Clamp(initialMag > 1f ? initialMag : 28f, 22f, 65f);

                // All forces, velocity and gravity are zeroed and the component is disabled, so
                // the projectile stays at its spawn point.
                _move.DontRunStart = true;
                _move.localForce = Vector3.zero;
                _move.worldForce = Vector3.zero;
                _move.velocity = Vector3.zero;
                _move.simulateGravity = 0;
                _move.gravity = 0f;
                _move.enabled = false;
            }

            // The anchor is the spawn point flattened to z = 0; this class writes it but never
            // reads it.
            HoverAnchor = transform.position;
            HoverAnchor.z = 0f;
            
            CreateOrbVisuals();
            UpdateOrbVisuals();
        }

        private void Start()
        {
            // Fallback setup that uses whatever OwnerEffect and OrbIndex were assigned before
            // Start.
            if (!_initialized) InitializeImmediate(OwnerEffect, OrbIndex);
        }

        private void CreateOrbVisuals()
        {
            Material blueMat = UltraLaserEffect.GetBeamMaterial();

            GameObject glowObj = new GameObject("OrbPlasmaGlow");
            glowObj.transform.SetParent(transform, false);
            _orbGlowRing = glowObj.AddComponent<LineRenderer>();
            _orbGlowRing.material = blueMat;
            _orbGlowRing.loop = true;
            _orbGlowRing.useWorldSpace = true;
            _orbGlowRing.positionCount = 18;
            // Sorting orders 254 and 255 put the core over the glow and both under the blast
            // beams, which use 260 and up.
            _orbGlowRing.sortingOrder = 254;

            GameObject coreObj = new GameObject("OrbPlasmaCore");
            coreObj.transform.SetParent(transform, false);
            _orbCoreRing = coreObj.AddComponent<LineRenderer>();
            _orbCoreRing.material = blueMat;
            _orbCoreRing.loop = true;
            _orbCoreRing.useWorldSpace = true;
            _orbCoreRing.positionCount = 14;
            _orbCoreRing.sortingOrder = 255;
        }

        private static float ReadHitInternalDamage(ProjectileHit hit)
        {
            if (hit == null) return 1f;
            // A multiplier of zero or below counts as 1. Products of 8 or less are kept with a
            // floor of 0.25, and larger ones are divided by 55. For example, damage 55 gives 1,
            // 110 gives 2, 4 stays 4, and 0.1 becomes 0.25.
            float multiplier = hit.dealDamageMultiplierr > 0f ? hit.dealDamageMultiplierr : 1f;
            float resolvedValue = hit.damage * multiplier;
            if (resolvedValue <= 8f) return Mathf.Max(0.25f, resolvedValue);
            return resolvedValue / 55f;
        }

        public float GetCurrentInternalDamage()
        {
            // Refreshes the upward-only value before returning it, so callers see the largest
            // reading so far.
            if (_hit != null)
            {
                float live = ReadHitInternalDamage(_hit);
                if (live > CapturedInternalDamage) CapturedInternalDamage = live;
            }
            return CapturedInternalDamage;
        }

        private void Update()
        {
            float dt = TimeHandler.deltaTime;
            
            if (_move != null)
            {
                // Movement is disabled, so distanceTravelled is advanced here at the simulated
                // speed as if the projectile were still flying.
                _move.distanceTravelled += _simulatedFlightSpeed * dt;
            }

            if (_hit != null)
            {
                float live = ReadHitInternalDamage(_hit);
                if (live > CapturedInternalDamage) CapturedInternalDamage = live;
            }
            
            UpdateOrbVisuals();
        }

        private void UpdateOrbVisuals()
        {
            Vector3 pos = transform.position;
            pos.z = 0f;

            float internalDmg = GetCurrentInternalDamage();
            // Damage is scaled by 15 and floored at 1. The radius is then 0.09 + 0.045·√(that),
            // clamped to 0.12–1.25 and multiplied by the converging scale. Damage 1 gives √15 ≈
            // 3.87 and a radius of about 0.264; damage 0.25 gives about 0.177.
            float equivalentMultiplier = Mathf.Max(1f, internalDmg * 15f);

            float radius = Mathf.Clamp(0.09f + 0.045f * Mathf.Sqrt(equivalentMultiplier), 0.12f, 1.25f) * _visualScaleMultiplier;

            if (_orbGlowRing != null)
            {
                _orbGlowRing.startWidth = radius * 0.85f;
                _orbGlowRing.endWidth = _orbGlowRing.startWidth;
                Color glowColor = new Color(1f, 0.78f, 0.22f, 0.75f);
                _orbGlowRing.startColor = glowColor;
                _orbGlowRing.endColor = glowColor;
                
                int segments = _orbGlowRing.positionCount;
                // Glow ring: a stroke 0.85 of the radius wide, drawn on a circle 0.55 of the
                // radius across 18 points.
                float ringRadius = radius * 0.55f;
                for (int i = 0; i < segments; i++)
                {
                    float angle = ((float)i / segments) * Mathf.PI * 2f;
                    _orbGlowRing.SetPosition(i, pos + new Vector3(Mathf.Cos(angle) * ringRadius, Mathf.Sin(angle) * ringRadius, 0f));
                }
            }

            if (_orbCoreRing != null)
            {
                _orbCoreRing.startWidth = radius * 0.50f;
                _orbCoreRing.endWidth = _orbCoreRing.startWidth;
                Color coreColor = new Color(1f, 0.98f, 0.90f, 0.95f);
                _orbCoreRing.startColor = coreColor;
                _orbCoreRing.endColor = coreColor;
                
                int coreSegments = _orbCoreRing.positionCount;
                // Core ring: a thinner stroke on a circle 0.22 of the radius across 14 points,
                // drawn over the glow.
                float coreRingRadius = radius * 0.22f;
                for (int i = 0; i < coreSegments; i++)
                {
                    float angle = ((float)i / coreSegments) * Mathf.PI * 2f;
                    _orbCoreRing.SetPosition(i, pos + new Vector3(Mathf.Cos(angle) * coreRingRadius, Mathf.Sin(angle) * coreRingRadius, 0f));
                }
            }
        }

        public void SetConvergingPosition(Vector3 worldPos, float scaleMultiplier = 1f)
        {
            // The scale persists, so every later redraw applies it, including those from Update.
            _visualScaleMultiplier = scaleMultiplier;

            // Repeat calls skip this once movement and trail are already off.
            if (_move != null && _move.enabled)
            {
                _move.velocity = Vector3.zero;
                _move.enabled = false;
            }
            
            if (_rayTrail != null && _rayTrail.enabled)
            {
                _rayTrail.enabled = false;
            }

            // Flattened to z = 0, matching the anchor and the ring points.
            worldPos.z = 0f;
            transform.position = worldPos;

            UpdateOrbVisuals();
        }

        public void ConsumeOrb()
        {
            if (gameObject != null)
            {
                // Destroys the whole projectile object, including the ring children.
                Destroy(gameObject);
            }
        }
    }
}
