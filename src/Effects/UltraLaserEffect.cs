/*
 * Turns a player's shots into a charged, merged beam. Fired bullets become orbs that gather at a
 * point in front of the player, and after a fixed charge time their damage is summed into one wide
 * beam. Update runs an idle, charging and cooldown cycle, and can start a salvo itself through
 * TryInterceptGunAttack, which fires several bullets via the gun's own attack method. Bullets the
 * gun reports through ShootPojectileAction arrive in OnShootProjectile and join the orb list. That
 * list, the charge timer, the salvo direction and the cluster centre are shared by both entry
 * points, which reset them before charging. FireMergedUltraLaser then raycasts the beam in lanes,
 * lets it squeeze through one narrow gap past a wall, and applies prop pushes, player damage and a
 * wall blast per segment.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnboundLib;

namespace ChaosRuPack.Effects
{
    /// <summary>
    /// Lives on the player's GameObject; Start looks up Player on that same object, so without one
    /// the component only builds its visuals and every salvo path returns early.
    /// </summary>
    public class UltraLaserEffect : MonoBehaviour
    {
        /// <summary>
        /// Scales the merged beam in FireMergedUltraLaser by 1 + (Stacks - 1) * 0.35, so 1 stack
        /// gives ×1, 2 give ×1.35 and 3 give ×1.7.
        /// </summary>
        public int Stacks = 1;

        // Конфискация от команд Анти Лазера
        public static bool GlobalAntiLaserActive = false;
        /// <summary>
        /// Set only by DisableAndClear within this class. While it or the static
        /// GlobalAntiLaserActive is true, TryInterceptGunAttack and OnShootProjectile return at
        /// once, and Update drops any charging orbs.
        /// </summary>
        public bool DisabledByAntiLaser = false;

        private Player _player;
        private Gun _gun;
        private GunAmmo _gunAmmo;
        /// <summary>
        /// The delegate is stored so OnDestroy removes the exact instance that Start added to
        /// ShootPojectileAction.
        /// </summary>
        private Action<GameObject> _onShootProjectile;

        /// <summary>
        /// Orbs currently charging, in arrival order; the index sets each orb's fan slot and orbit
        /// phase. Entries compare equal to null once their bullet object is destroyed, so Update
        /// and OnShootProjectile prune them before counting.
        /// </summary>
        private readonly List<UltraLaserOrbBullet> _activeOrbs = new List<UltraLaserOrbBullet>();
        /// <summary>
        /// _clusterActive is true from the first bullet or intercept until the blast or a clear.
        /// _clusterTimer counts seconds since the charge began, and _postBlastCooldown counts down
        /// after a blast, blocking new salvos until it drops to zero or below.
        /// </summary>
        private bool _clusterActive                = false;
        private float _clusterTimer                = 0f;
        private float _postBlastCooldown           = 0f;
        private Vector3 _clusterCenter             = Vector3.zero;

        // Направление залпа, фиксируемое перед каждой очередью.
        private Vector3 _salvoAimDir               = Vector3.right;

        // Геометрия визуализации заряда. Удержание строится только на первом выстреле:
        // после HoverPhaseDuration все снаряды сразу ускоряются в компактный кластер.
        private const float HoverPhaseDuration = 0.48f;      // вторая пауза после первого выстрела
        private const float AimPreviewStart = 0.18f;         // начало лазерного прицела центра сборки
        /// <summary>
        /// Update fires the beam on the first frame the timer reaches this value. The progress
        /// values in UpdateOrbsAndVisuals divide by this value minus their own start times (0.18,
        /// 0.2 or 0.48).
        /// </summary>
        private const float TotalChargeDuration = 1.55f;     // время от первого выстрела до залпа

        // Пауза после залпа.
        private const float PostBlastDelay = 0.18f;

        // Общий материал для всех линий.
        private static Material _sharedAdditiveMat;

        // Кэш рефлексии для доступа к закрытым методам и полям оружия
        private static readonly MethodInfo DoAttackMethod = typeof(Gun).GetMethod("DoAttack", 
            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        /// <summary>
        /// These lookups run once. Each use is guarded by a null check, so a member that isn't
        /// found only skips that step: the salvo loop fires nothing, the ammo count is treated as
        /// full, or the free-reload counter is left alone.
        /// </summary>
        private static readonly FieldInfo CurrentAmmoField = typeof(GunAmmo).GetField("currentAmmo", 
            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        private static readonly FieldInfo FreeReloadCounterField = typeof(GunAmmo).GetField("freeReloadCounter", 
            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        // === ВИЗУАЛИЗАЦИЯ ЗАРЯДА (ПРИЦЕЛ И КОЛЬЦА) ===
        private GameObject _visualRoot;
        /// <summary>
        /// Four renderers under _visualRoot, all sharing GetBeamMaterial. They are the aim line, a
        /// small circle at its far end, a ring around the convergence point, and a halo used only
        /// while a single orb charges.
        /// </summary>
        private LineRenderer _aimLaserLine;
        private LineRenderer _aimDotLine;
        private LineRenderer _orbitRingLine;
        private LineRenderer _secondaryHaloLine;
        
        /// <summary>
        /// Creates one material from the Sprites/Default shader on first call and keeps it across
        /// scene loads. If the shader can't be found it returns null, and the renderers are then
        /// given no material.
        /// </summary>
        public static Material GetBeamMaterial()
        {
            if (_sharedAdditiveMat == null)
            {
                Shader sh = Shader.Find("Sprites/Default");
                if (sh != null)
                {
                    _sharedAdditiveMat = new Material(sh);
                    UnityEngine.Object.DontDestroyOnLoad(_sharedAdditiveMat);
                }
            }
            return _sharedAdditiveMat;
        }

        /// <summary>
        /// Visits every loaded, active component of this type. Each one is disabled and cleared
        /// first, so its orbs and visuals go at once, and is then destroyed, which runs its
        /// OnDestroy and unhooks the gun event.
        /// </summary>
        public static void ConfiscateAllUltraLasers()
        {
            UltraLaserEffect[] allLasers = UnityEngine.Object.FindObjectsOfType<UltraLaserEffect>();
            for (int i = 0; i < allLasers.Length; i++)
            {
                if (allLasers[i] != null)
                {
                    allLasers[i].DisableAndClear();
                    UnityEngine.Object.Destroy(allLasers[i]);
                }
            }
        }

        /// <summary>
        /// Leaves the component alive but inert: the flag blocks every charging path, the orbs are
        /// consumed, and the visual root is hidden.
        /// </summary>
        public void DisableAndClear()
        {
            DisabledByAntiLaser = true;
            ClearActiveOrbs();
            if (_visualRoot != null) _visualRoot.SetActive(false);
        }

        /// <summary>
        /// The gun is hooked only when the player, its data, its weapon handler and its gun all
        /// exist; otherwise _gun stays null and both salvo paths bail out. The visuals are built in
        /// either case, so the other methods can find their renderers.
        /// </summary>
        private void Start()
        {
            _player = GetComponent<Player>();
            if (_player != null && _player.data != null && _player.data.weaponHandler != null)
            {
                _gun = _player.data.weaponHandler.gun;
                if (_gun != null)
                {
                    // The search includes inactive children. TryInterceptGunAttack repeats the
                    // search if this one returns null.
                    _gunAmmo = _gun.GetComponentInChildren<GunAmmo>(true);
                    _onShootProjectile = OnShootProjectile;
                    _gun.ShootPojectileAction += _onShootProjectile;
                }
            }
            CreateChargeVisuals();
        }

        /// <summary>
        /// Builds a child object holding four disabled LineRenderers. Sorting orders 250–252 draw
        /// the target circle above the rings, and the rings above the aim line.
        /// </summary>
        private void CreateChargeVisuals()
        {
            _visualRoot = new GameObject("UltraLaserChargeVisuals");
            _visualRoot.transform.SetParent(transform, false);

            Material beamMat = GetBeamMaterial();

            // ПРИЦЕЛ: лазерная линия вперед и красное кольцо-мишень
            GameObject aimGO = new GameObject("AimPreviewLine");
            aimGO.transform.SetParent(_visualRoot.transform, false);
            _aimLaserLine = aimGO.AddComponent<LineRenderer>();
            _aimLaserLine.material = beamMat;
            _aimLaserLine.positionCount = 2;
            _aimLaserLine.startWidth = 0.055f;
            _aimLaserLine.endWidth = 0.055f;
            // World space makes the positions set each frame absolute, so the lines don't inherit
            // the player's transform.
            _aimLaserLine.useWorldSpace = true;
            _aimLaserLine.sortingOrder = 250;
            _aimLaserLine.enabled = false;

            GameObject dotGO = new GameObject("AimTargetDot");
            dotGO.transform.SetParent(_visualRoot.transform, false);
            _aimDotLine = dotGO.AddComponent<LineRenderer>();
            _aimDotLine.material = beamMat;
            _aimDotLine.loop = true;
            // The update loops read these point counts (16 here, 28 and 24 below) back from
            // positionCount, so changing them only changes how smooth the circles look.
            _aimDotLine.positionCount = 16;
            _aimDotLine.startWidth = 0.06f;
            _aimDotLine.endWidth = 0.06f;
            _aimDotLine.useWorldSpace = true;
            _aimDotLine.sortingOrder = 252;
            _aimDotLine.enabled = false;

            // КОЛЬЦО СХОЖДЕНИЯ: вращается вокруг центра сборки
            GameObject ringGO = new GameObject("ConvergenceRing");
            ringGO.transform.SetParent(_visualRoot.transform, false);
            _orbitRingLine = ringGO.AddComponent<LineRenderer>();
            _orbitRingLine.material = beamMat;
            _orbitRingLine.loop = true;
            _orbitRingLine.positionCount = 28;
            _orbitRingLine.startWidth = 0.09f;
            _orbitRingLine.endWidth = 0.09f;
            _orbitRingLine.useWorldSpace = true;
            _orbitRingLine.sortingOrder = 251;
            _orbitRingLine.enabled = false;

            GameObject haloGO = new GameObject("SecondaryConversionHalo");
            haloGO.transform.SetParent(_visualRoot.transform, false);
            _secondaryHaloLine = haloGO.AddComponent<LineRenderer>();
            _secondaryHaloLine.material = beamMat;
            _secondaryHaloLine.loop = true;
            _secondaryHaloLine.positionCount = 24;
            _secondaryHaloLine.startWidth = 0.07f;
            _secondaryHaloLine.endWidth = 0.07f;
            _secondaryHaloLine.useWorldSpace = true;
            _secondaryHaloLine.sortingOrder = 251;
            _secondaryHaloLine.enabled = false;
        }

        /// <summary>
        /// Splits the magazine into three shares and returns the rounds left in the share that
        /// currentAmmo falls in, so a full magazine empties in three salvos. Example with maxAmmo
        /// 10: the shares are 4, 3 and 3. currentAmmo 10 returns 10 - 7 = 3, currentAmmo 7 returns
        /// 7 - 4 = 3, and currentAmmo 4 returns 4.
        /// </summary>
        private static int CalculateSalvoAmmoCount(int maxAmmo, int currentAmmo)
        {
            // The clamps keep the result between 1 and maxAmmo, even for a zero or negative
            // magazine or ammo count.
            maxAmmo = Mathf.Max(1, maxAmmo);
            currentAmmo = Mathf.Clamp(currentAmmo, 1, maxAmmo);

            // Магазин делится на три части; залп расходует патроны текущей части.
            if (maxAmmo < 3) return currentAmmo;

            // With fewer than three rounds in the magazine, the whole remaining ammo fires at
            // once. Otherwise the top share is floor(max/3), the middle share is half of the rest
            // rounded down, and the bottom share takes what is left. For max 11 that gives 3, 4
            // and 4.
            int volleys = maxAmmo / 3;
            int second = (maxAmmo - volleys) / 2;
            int first = maxAmmo - volleys - second;

            if (currentAmmo > maxAmmo - volleys) return Mathf.Max(1, currentAmmo - (maxAmmo - volleys));
            if (currentAmmo > first) return Mathf.Max(1, currentAmmo - first);
            return Mathf.Max(1, currentAmmo);
        }

        /// <summary>
        /// Starts a salvo in place of a normal attack and returns true. It returns false without
        /// side effects when disabled, dead, already charging, cooling down, reloading (unless
        /// forced) or out of ammo (unless forced). Update calls it with forceAttack false. The orbs
        /// themselves are added by OnShootProjectile when the gun raises ShootPojectileAction.
        /// </summary>
        internal bool TryInterceptGunAttack(float charge, bool forceAttack, float damageM, float recoilM, bool useAmmo)
        {
            if (DisabledByAntiLaser || GlobalAntiLaserActive) return false;
            // _player.data is checked before dead is read; a missing gun also blocks the salvo.
            if (_player == null || _player.data == null || _player.data.dead || _gun == null) return false;
            if (_clusterActive || _postBlastCooldown > 0f || (_gun.isReloading && !forceAttack)) return false;

            if (_gunAmmo == null) _gunAmmo = _gun.GetComponentInChildren<GunAmmo>(true);
            // Without a GunAmmo the magazine counts as 3 rounds and full.
            // CalculateSalvoAmmoCount(3, 3) then yields a single bullet.
            int maxAmmo = _gunAmmo != null ? Mathf.Max(1, _gunAmmo.maxAmmo) : 3;
            // Current ammo is read through reflection. If the field wasn't found, the magazine is
            // treated as full.
            int ammo = _gunAmmo != null && CurrentAmmoField != null ? (int)CurrentAmmoField.GetValue(_gunAmmo) : maxAmmo;
            if (ammo <= 0 && !forceAttack) return false;

            // A forced attack on an empty magazine still counts as 1 round, so the firing loop
            // runs at least once.
            int currentAmmo = Mathf.Max(1, ammo);
            int salvoCount = CalculateSalvoAmmoCount(maxAmmo, currentAmmo);

            // Leftover orbs are consumed first. ClearActiveOrbs sets _clusterActive to false, so
            // the flag is raised after it; the bullets that arrive during the loop then join this
            // cluster instead of opening a new one in OnShootProjectile.
            ClearActiveOrbs();
            _clusterActive = true;
            _clusterTimer = 0f;
            _salvoAimDir = GetPlayerAimDirection();
            // The centre is derived from _salvoAimDir, so the direction has to be captured on the
            // line before.
            _clusterCenter = ComputePlayerRelativeClusterCenter();

            // Временно сжимаем интервалы и очереди оружия:
            // пули летят одной плотной серией.
            float oldInterval = _gun.timeBetweenBullets;
            int oldBursts = _gun.bursts;

            // The gun's interval is zeroed and bursts is set to 1 only for the duration of the
            // loop. The finally block restores both values even if an Invoke throws.
            _gun.timeBetweenBullets = 0f;
            _gun.bursts = 1;

            try
            {
                // Per-bullet recoil is divided by the square root of the count, so 4 bullets get
                // half recoil each and 9 get a third. Each DoAttack call passes true as its second
                // argument, whatever forceAttack was.
                float salvoRecoil = recoilM / Mathf.Sqrt(Mathf.Max(1, salvoCount));
                for (int i = 0; i < salvoCount; i++)
                {
                    if (DoAttackMethod != null)
                    {
                        DoAttackMethod.Invoke(_gun, new object[] { charge, true, damageM, salvoRecoil, useAmmo });
                    }
                }
            }
            finally
            {
                _gun.timeBetweenBullets = oldInterval;
                _gun.bursts = oldBursts;
            }

            // The gun's sinceAttack is reset, and UpdateOrbsAndVisuals(0) places any orbs and
            // visuals at once without advancing the timer. If no bullet has arrived yet, the list
            // is empty and nothing is drawn.
            _gun.sinceAttack = 0f;
            UpdateOrbsAndVisuals(0f);
            return true;
        }

        /// <summary>
        /// Turns each reported projectile into an orb. Shots that didn't come through
        /// TryInterceptGunAttack open a new cluster here with a fresh direction and centre. The
        /// index passed to the orb equals its position in the list after the Add.
        /// </summary>
        private void OnShootProjectile(GameObject bullet)
        {
            if (DisabledByAntiLaser || GlobalAntiLaserActive) return;
            if (bullet == null || _player == null || _player.data == null || _player.data.dead) return;

            for (int i = _activeOrbs.Count - 1; i >= 0; i--)
            {
                if (_activeOrbs[i] == null) _activeOrbs.RemoveAt(i);
            }

            if (!_clusterActive)
            {
                _clusterActive = true;
                _clusterTimer = 0f;
                _salvoAimDir = GetPlayerAimDirection();
                _clusterCenter = ComputePlayerRelativeClusterCenter();
            }

            UltraLaserOrbBullet orb = bullet.AddComponent<UltraLaserOrbBullet>();
            orb.InitializeImmediate(this, _activeOrbs.Count);
            _activeOrbs.Add(orb);
        }

        // Динамический захват вектора направления (мышь или правый стик)
        private Vector3 GetPlayerAimDirection()
        {
            // The mouse is used only for a local player, meaning one with no network view or one
            // that owns its view, whose input is missing or whose input type isn't Either.
            // Everyone else falls through to the input's aimDirection, then the shoot point's
            // forward, then +X.
            if (_player != null && _player.data != null)
            {
                bool isLocal = (_player.data.view == null) || _player.data.view.IsMine;
                bool isHuman = (_player.data.input == null) || _player.data.input.inputType != GeneralInput.InputType.Either;

                if (isLocal && isHuman)
                {
                    if (MainCam.instance != null && MainCam.instance.cam != null)
                    {
                        Vector3 mousePos = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
                        Vector3 dir = mousePos - _player.transform.position;
                        dir.z = 0f;
                        // Vectors with a squared length under 0.001 are skipped so that
                        // normalising never gives a degenerate direction, for example when the
                        // cursor sits on the player.
                        if (dir.sqrMagnitude > 0.001f)
                        {
                            return dir.normalized;
                        }
                    }
                }

                if (_player.data.input != null)
                {
                    Vector3 stickDir = _player.data.input.aimDirection;
                    stickDir.z = 0f;
                    if (stickDir.sqrMagnitude > 0.001f)
                    {
                        return stickDir.normalized;
                    }
                }
            }

            if (_gun != null && _gun.shootPosition != null)
            {
                Vector3 fallback = _gun.shootPosition.forward;
                fallback.z = 0f;
                if (fallback.sqrMagnitude > 0.001f)
                {
                    return fallback.normalized;
                }
            }

            return Vector3.right;
        }

        /// <summary>
        /// Places the convergence point along _salvoAimDir, 0.45 short of the nearest wall found
        /// within 2.2, clamped to 0.4–1.65, at z 0. Without a player it returns the previous centre
        /// unchanged.
        /// </summary>
        private Vector3 ComputePlayerRelativeClusterCenter()
        {
            if (_player == null) return _clusterCenter;

            Vector3 playerPos = _player.transform.position;
            playerPos.z = 0f;
            Vector3 beamDir = _salvoAimDir.sqrMagnitude > 0.001f ? _salvoAimDir.normalized : Vector3.right;

            // Точка схождения ставится перед игроком по направлению залпа,
            // но не дальше ближайшей стены.
            float wallDist = FindWallDistance(playerPos, beamDir, 2.2f, out _);
            // Example: no wall within 2.2 gives 2.2 - 0.45 = 1.75, clamped to 1.65. A wall at 1.0
            // gives 0.55, and a wall at 0.6 gives 0.15, raised to 0.4.
            float desiredDist = Mathf.Clamp(wallDist - 0.45f, 0.4f, 1.65f);
            Vector3 target = playerPos + beamDir * desiredDist;
            target.z = 0f;
            return target;
        }

        /// <summary>
        /// Returns the unit direction from origin toward the beam's target and outputs that target.
        /// Local, non-Either players aim at the cursor. Otherwise, or when the cursor is within
        /// about 0.07 of origin, the target is 16 units from the player along
        /// GetPlayerAimDirection.
        /// </summary>
        private Vector3 GetBeamDirectionFrom(Vector3 origin, out Vector3 targetWorldPoint)
        {
            origin.z = 0f;

            if (_player != null && _player.data != null)
            {
                bool isLocal = (_player.data.view == null) || _player.data.view.IsMine;
                bool isHuman = (_player.data.input == null) || _player.data.input.inputType != GeneralInput.InputType.Either;

                if (isLocal && isHuman)
                {
                    if (MainCam.instance != null && MainCam.instance.cam != null)
                    {
                        Vector3 mousePos = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
                        mousePos.z = 0f;
                        targetWorldPoint = mousePos;
                        Vector3 dir = mousePos - origin;
                        dir.z = 0f;
                        if (dir.sqrMagnitude > 0.005f) return dir.normalized;
                    }
                }
            }

            Vector3 aim = GetPlayerAimDirection();
            // Measuring the fallback target from the player rather than from origin makes a beam
            // fired from the cluster point still cross the player's line of aim 16 units out. If
            // origin is that target, the raw aim is returned instead.
            Vector3 playerPos = _player != null ? _player.transform.position : origin;
            playerPos.z = 0f;
            targetWorldPoint = playerPos + aim * 16f;
            Vector3 fallbackDir = targetWorldPoint - origin;
            fallbackDir.z = 0f;
            return fallbackDir.sqrMagnitude > 0.005f ? fallbackDir.normalized : aim;
        }

        /// <summary>
        /// Runs the cycle each frame. When disabled or dead, it drops any orbs and stops. When idle
        /// with the cooldown over and no reload, it raises the gun's sinceAttack to at least 999
        /// and starts a salvo while shoot is held and the player isn't silenced; during cooldown or
        /// reload it zeroes sinceAttack. While charging, it zeroes sinceAttack and the free-reload
        /// counter, prunes orbs, animates them, and fires at TotalChargeDuration.
        /// </summary>
        private void Update()
        {
            if (DisabledByAntiLaser || GlobalAntiLaserActive)
            {
                if (_clusterActive) ClearActiveOrbs();
                return;
            }

            if (_player == null || _player.data == null || _player.data.dead)
            {
                if (_clusterActive) ClearActiveOrbs();
                return;
            }

            float dt = TimeHandler.deltaTime;
            // The cooldown isn't clamped at zero; any value at or below zero counts as finished.
            if (_postBlastCooldown > 0f) _postBlastCooldown -= dt;

            if (!_clusterActive)
            {
                if (_postBlastCooldown <= 0f && _gun != null && !_gun.isReloading)
                {
                    _gun.sinceAttack = Mathf.Max(_gun.sinceAttack, 999f);
                    if (_player.data.input != null && !_player.data.isSilenced && (_player.data.input.shootWasPressed || _player.data.input.shootIsPressed))
                    {
                        // Uses the gun's current charge with both multipliers at 1 and ammo use
                        // on. If it returns false, for example with an empty magazine, nothing
                        // else happens this frame.
                        TryInterceptGunAttack(_gun.currentCharge, false, 1f, 1f, true);
                    }
                }
                else if (_gun != null)
                {
                    _gun.sinceAttack = 0f;
                }
                return;
            }

            // В процессе залпа оружие не атакует
            if (_gun != null) _gun.sinceAttack = 0f;

            if (_gunAmmo != null && FreeReloadCounterField != null)
            {
                // Written through reflection on every charging frame, and skipped when the field
                // wasn't found.
                FreeReloadCounterField.SetValue(_gunAmmo, 0f);
            }

            for (int i = _activeOrbs.Count - 1; i >= 0; i--)
            {
                if (_activeOrbs[i] == null) _activeOrbs.RemoveAt(i);
            }

            // If every bullet is gone before the charge completes, the cluster ends without a beam
            // and without starting the cooldown.
            if (_activeOrbs.Count == 0)
            {
                ResetClusterVisuals();
                _clusterActive = false;
                return;
            }

            // The timer is advanced inside UpdateOrbsAndVisuals, so the check below sees this
            // frame's value. The blast fires on the first frame at or past 1.55 s.
            UpdateOrbsAndVisuals(dt);

            if (_clusterTimer >= TotalChargeDuration)
            {
                FireMergedUltraLaser();
            }
        }

        /// <summary>
        /// Advances the charge timer by dt and places every orb and visual for the new time.
        /// Callers ensure _player is set, since its transform is read without a check. A lone orb
        /// eases out and swells in place; several orbs fan out, then spiral into the centre. The
        /// aim preview from AimPreviewStart onward is shared by both cases.
        /// </summary>
        private void UpdateOrbsAndVisuals(float dt)
        {
            _clusterTimer += dt;

            Vector3 playerPos = _player.transform.position;
            playerPos.z = 0f;

            // Recomputed each frame so the centre follows the moving player, while the direction
            // stays fixed at the _salvoAimDir captured when the salvo started.
            _clusterCenter = ComputePlayerRelativeClusterCenter();

            int count = _activeOrbs.Count;

            if (count == 1)
            {
                // Одиночный снаряд: выходит из дула, центрируется
                // и удерживается до финального Ultra-разрыва.
                UltraLaserOrbBullet soleOrb = _activeOrbs[0];
                if (soleOrb != null)
                {
                    // This is a cubic ease-out over 0.3 s. At 0.15 s spawn01 is 0.5 and spawn is 1
                    // - 0.125 = 0.875, so the orb covers most of the way in the first half.
                    float spawn01 =
                        Mathf.Clamp01(_clusterTimer / 0.3f);
                    float spawn =
                        1f - Mathf.Pow(1f - spawn01, 3f);
                    Vector3 soleBarrel =
                        playerPos + (_salvoAimDir * 0.35f);
                    // A small wobble of up to 0.03 sideways and 0.06 vertically, scaled by spawn
                    // so it is zero while the orb is at the barrel.
                    Vector3 soleOffset =
                        new Vector3(
                            Mathf.Cos(_clusterTimer * 3.2f) * 0.03f * spawn,
                            Mathf.Sin(_clusterTimer * 4.5f) * 0.06f * spawn,
                            0f);
                    Vector3 soleAnchor =
                        Vector3.Lerp(
                            soleBarrel,
                            _clusterCenter,
                            spawn) + soleOffset;
                    // holdProgress stays 0 until 0.2 s and reaches 1 at 1.55 s. breathe grows from
                    // ×1 to ×1.55 along a smooth step, plus a ±0.1 flicker. At about 0.875 s
                    // holdProgress is 0.5, so breathe is about 1.275 before the flicker.
                    float holdProgress = Mathf.Clamp01(
                        (_clusterTimer - 0.2f) /
                        (TotalChargeDuration - 0.2f));
                    float breathe =
                        1f +
                        0.55f *
                        Mathf.SmoothStep(0f, 1f, holdProgress) +
                        0.1f *
                        Mathf.Sin(_clusterTimer * 14f);

                    // HoverAnchor gets the bare centre, while SetConvergingPosition receives the
                    // eased, wobbling position.
                    soleOrb.HoverAnchor = _clusterCenter;
                    soleOrb.SetConvergingPosition(soleAnchor, breathe);
                    UpdateSingleOrbConversionVisual(
                        soleAnchor,
                        holdProgress);
                }
            }
            else
            {
                // The halo belongs only to the single-orb look, so it is hidden here. This branch
                // also handles an empty list, where the loop draws nothing.
                if (_secondaryHaloLine != null) _secondaryHaloLine.enabled = false;

                float baseAngle = Mathf.Atan2(_salvoAimDir.y, _salvoAimDir.x);
                // The fan gives 18° per gap between orbs, kept between 28° and 95°: 2 orbs get
                // 28°, 4 get 54°, 6 get 90°, and 7 or more get 95°.
                float totalArc = Mathf.Clamp((count - 1) * 18f, 28f, 95f) * Mathf.Deg2Rad;
                // Hover points lie on a circle about the player through the cluster centre, before
                // each lane's scaling is applied.
                float hoverRadius = Vector3.Distance(playerPos, _clusterCenter);

                // Снаряды расходятся веером вокруг направления залпа: чётные получают
                // внешнюю дорожку, нечётные — внутреннюю, чтобы они не сливались в одну точку.
                Vector3 spawnOrigin = playerPos + (_salvoAimDir * 0.35f);
                float spawnProgress = Mathf.Clamp01(_clusterTimer / 0.26f);
                float spawnEase = 1f - Mathf.Pow(1f - spawnProgress, 3f);

                for (int i = 0; i < count; i++)
                {
                    UltraLaserOrbBullet orb = _activeOrbs[i];
                    if (orb == null) continue;

                    // t runs from -0.5 to 0.5 across the list. With 3 orbs the values are -0.5, 0
                    // and 0.5, so the middle orb sits on the aim line and the others sit half the
                    // arc to either side.
                    float t = (count <= 1) ? 0f : (i / (count - 1f)) - 0.5f;
                    float offsetAngle = baseAngle + t * totalArc;
                    // Even indices use radius ×1.06 and odd indices ×0.78, never below 0.4.
                    // Neighbouring orbs therefore alternate between an outer and an inner lane.
                    float laneScale = 0.92f + 0.14f * ((i % 2 == 0) ? 1f : -1f);
                    float laneRadius = Mathf.Max(0.4f, hoverRadius * laneScale);
                    Vector3 hoverPointOffset = new Vector3(Mathf.Cos(offsetAngle), Mathf.Sin(offsetAngle), 0f) * laneRadius;
                    Vector3 targetHoverPos = playerPos + hoverPointOffset;
                    targetHoverPos.z = 0f;
                    orb.HoverAnchor = targetHoverPos;

                    if (_clusterTimer < HoverPhaseDuration)
                    {
                        // Каждый снаряд плавно выходит из дула к своей точке удержания.
                        Vector3 spawnPos = Vector3.Lerp(spawnOrigin, targetHoverPos, spawnEase);
                        orb.SetConvergingPosition(spawnPos, 1f);
                    }
                    else
                    {
                        // После паузы снаряды закручиваются по сужающейся орбите
                        // и стягиваются к центру сборки до момента залпа.
                        float convProgress =
                            Mathf.Clamp01(
                                (_clusterTimer - HoverPhaseDuration) /
                                (TotalChargeDuration - HoverPhaseDuration)
                            );
                        // The orbit angle is the timer times a speed that rises from 520 to 1340
                        // degrees per second as convergence progresses.
                        float orbitSpeed =
                            520f + convProgress * 820f;
                        float orbitAngle = _clusterTimer *
                            orbitSpeed * Mathf.Deg2Rad;
                        // The orbit radius shrinks quadratically from 0.78 to 0.02. Each orb's
                        // phase is offset by 2π/count, so they stay evenly spaced around the
                        // centre.
                        float dynamicOrbitRadius =
                            Mathf.Lerp(0.78f, 0.02f, convProgress * convProgress);
                        float relativeOrbitAngle =
                            orbitAngle +
                            i * Mathf.PI * 2f / count;
                        Vector3 smallOrbitOffset =
                            new Vector3(
                                Mathf.Cos(relativeOrbitAngle),
                                Mathf.Sin(relativeOrbitAngle),
                                0f) *
                            dynamicOrbitRadius;
                        // The blend from hover point to orbit reaches full weight at convProgress
                        // 1/1.8 ≈ 0.56, about 1.07 s into the charge. After that the orbs only
                        // circle the tightening orbit.
                        Vector3 finalOrbitPos =
                            Vector3.Lerp(
                                targetHoverPos,
                                _clusterCenter + smallOrbitOffset,
                                Mathf.SmoothStep(0f, 1f,
                                    Mathf.Clamp01(convProgress * 1.8f)));

                        // Orb scale shrinks from 1.05 to 0.7 as they converge.
                        orb.SetConvergingPosition(
                            finalOrbitPos,
                            Mathf.Lerp(1.05f, 0.7f, convProgress));
                    }
                }

                if (_clusterTimer >= HoverPhaseDuration)
                {
                    float convProgress =
                        Mathf.Clamp01((_clusterTimer - HoverPhaseDuration) /
                        (TotalChargeDuration - HoverPhaseDuration));
                    // The ring radius shrinks from 0.92 to 0.16, and its colour intensity follows
                    // the same progress. Before 0.48 s the ring stays hidden.
                    UpdateConvergenceRingVisual(
                        _clusterCenter,
                        Mathf.Lerp(0.92f, 0.16f, convProgress),
                        convProgress);
                }
                else
                {
                    if (_orbitRingLine != null) _orbitRingLine.enabled = false;
                }
            }

            // ПРИЦЕЛ: красная линия от центра сборки до мишени
            if (_clusterTimer >= AimPreviewStart && _aimLaserLine != null)
            {
                // Only a single ray from the centre is tested. The preview ends at the first wall
                // within 80, or 80 units out when FindWallDistance finds none.
                Vector3 beamDir = GetBeamDirectionFrom(_clusterCenter, out Vector3 targetPoint);
                float dist = FindWallDistance(_clusterCenter, beamDir, 80f, out RaycastHit2D wallHit);
                Vector3 previewTarget = _clusterCenter + (beamDir * dist);

                float aimProgress = Mathf.Clamp01((_clusterTimer - AimPreviewStart) / (TotalChargeDuration - AimPreviewStart));
                // Alpha pulses between 0.4 and 1.0. The pulse frequency rises from 18 to 63 rad/s
                // as the charge nears the blast.
                float pulse = 0.7f + 0.3f * Mathf.Sin(_clusterTimer * (18f + aimProgress * 45f));

                _aimLaserLine.enabled = true;
                _aimLaserLine.SetPosition(0, _clusterCenter);
                _aimLaserLine.SetPosition(1, previewTarget);
                _aimLaserLine.startWidth = Mathf.Lerp(0.045f, 0.085f, aimProgress);
                _aimLaserLine.endWidth = _aimLaserLine.startWidth * 0.85f;

                Color laserCol = new Color(1f, 0.08f, 0.12f, pulse);
                _aimLaserLine.startColor = laserCol;
                _aimLaserLine.endColor = new Color(1f, 0.05f, 0.08f, pulse * 0.75f);

                if (_aimDotLine != null)
                {
                    _aimDotLine.enabled = true;
                    _aimDotLine.startColor = new Color(1f, 0.15f, 0.15f, 0.95f);
                    _aimDotLine.endColor = _aimDotLine.startColor;

                    // The target circle shrinks from radius 0.22 to 0.1 around the preview end
                    // point. Because loop is on, the segs points close into a ring.
                    float dotScale = Mathf.Lerp(0.22f, 0.1f, aimProgress);
                    int segs = _aimDotLine.positionCount;
                    for (int i = 0; i < segs; i++)
                    {
                        float ang = ((float)i / segs) * Mathf.PI * 2f;
                        Vector3 offset = new Vector3(Mathf.Cos(ang) * dotScale, Mathf.Sin(ang) * dotScale, 0f);
                        _aimDotLine.SetPosition(i, previewTarget + offset);
                    }
                }
            }
            else
            {
                if (_aimLaserLine != null) _aimLaserLine.enabled = false;
                if (_aimDotLine != null) _aimDotLine.enabled = false;
            }
        }

        // Визуальное преображение одиночного снаряда до выстрела:
        // оранжевое кольцо стартовой конденсации сжимается и становится розовым,
        // а вокруг снаряда раскрывается вторая корона.
        private void UpdateSingleOrbConversionVisual(
            Vector3 center,
            float convT)
        {
            // convT is holdProgress from the single-orb branch. The ring radius goes from 1.05 to
            // 0.18 on a smooth step, each point wobbles ±6% in a four-lobed pattern, and the loop
            // turns at 2.2 rad/s toward decreasing angle.
            if (_orbitRingLine != null)
            {
                _orbitRingLine.enabled = true;

                float r = Mathf.Lerp(
                    1.05f,
                    0.18f,
                    Mathf.SmoothStep(0f, 1f, convT));
                Color ringCol = Color.Lerp(
                    new Color(1f, 0.85f, 0.3f, 0.65f),
                    new Color(1f, 0.3f, 0.55f, 0.95f),
                    convT);
                _orbitRingLine.startColor = ringCol;
                _orbitRingLine.endColor = ringCol;
                _orbitRingLine.startWidth =
                    Mathf.Lerp(0.05f, 0.13f, convT);
                _orbitRingLine.endWidth = _orbitRingLine.startWidth;

                for (int i = 0; i < _orbitRingLine.positionCount; i++)
                {
                    float a = ((float)i /
                        _orbitRingLine.positionCount) * Mathf.PI * 2f -
                        _clusterTimer * 2.2f;
                    float pulse =
                        1f + 0.06f * Mathf.Cos(a * 4f);
                    float rr = r * pulse;
                    _orbitRingLine.SetPosition(
                        i,
                        center + new Vector3(
                            Mathf.Cos(a) * rr,
                            Mathf.Sin(a) * rr,
                            0f));
                }
            }

            if (_secondaryHaloLine != null)
            {
                _secondaryHaloLine.enabled = true;

                // The halo radius follows sin(π·convT): 0.32 at the start and end of the charge,
                // peaking at 0.58 midway. It turns at 2.8 rad/s, opposite to the ring.
                float rr = Mathf.Lerp(
                    0.32f,
                    0.58f,
                    Mathf.Sin(convT * Mathf.PI));
                Color haloCol = Color.Lerp(
                    new Color(0.25f, 0.95f, 1f, 0.6f),
                    new Color(1f, 0.95f, 0.8f, 0.95f),
                    convT);
                _secondaryHaloLine.startColor = haloCol;
                _secondaryHaloLine.endColor = haloCol;
                _secondaryHaloLine.startWidth = Mathf.Lerp(
                    0.04f,
                    0.09f,
                    convT);
                _secondaryHaloLine.endWidth =
                    _secondaryHaloLine.startWidth;

                for (int i = 0; i < _secondaryHaloLine.positionCount; i++)
                {
                    float a = ((float)i /
                        _secondaryHaloLine.positionCount) *
                        Mathf.PI * 2f +
                        _clusterTimer * 2.8f;
                    _secondaryHaloLine.SetPosition(
                        i,
                        center + new Vector3(
                            Mathf.Cos(a) * rr,
                            Mathf.Sin(a) * rr,
                            0f));
                }
            }
        }

        /// <summary>
        /// Draws the multi-orb ring. Its colour moves from cyan to red with intensity and its width
        /// from 0.06 to 0.16. It spins at 6 rad/s, with a three-lobed ±8% ripple that travels at 12
        /// rad/s.
        /// </summary>
        private void UpdateConvergenceRingVisual(Vector3 center, float radius, float intensity)
        {
            if (_orbitRingLine == null) return;
            _orbitRingLine.enabled = true;

            Color ringCol = Color.Lerp(new Color(0.15f, 0.85f, 1f, 0.55f), new Color(1f, 0.25f, 0.3f, 0.95f), intensity);
            _orbitRingLine.startColor = ringCol;
            _orbitRingLine.endColor = ringCol;
            _orbitRingLine.startWidth = Mathf.Lerp(0.06f, 0.16f, intensity);
            _orbitRingLine.endWidth = _orbitRingLine.startWidth;

            for (int i = 0; i < _orbitRingLine.positionCount; i++)
            {
                float a = ((float)i / _orbitRingLine.positionCount) * Mathf.PI * 2f + _clusterTimer * 6f;
                float pulse = 1f + 0.08f * Mathf.Sin(a * 3f + _clusterTimer * 12f);
                float rr = radius * pulse;
                _orbitRingLine.SetPosition(i, center + new Vector3(Mathf.Cos(a) * rr, Mathf.Sin(a) * rr, 0f));
            }
        }

        /// <summary>
        /// Ends the charge. It sums each live orb's damage, consumes the orbs, closes the cluster,
        /// starts the 0.18 s cooldown and hides the visuals before any early return. The sum is
        /// scaled by Stacks; a further ×15 is used only to size the beam, while the segments
        /// receive the stack-scaled sum without it.
        /// </summary>
        private void FireMergedUltraLaser()
        {
            // Финальный выход: снаряды поглощаются, их урон суммируется
            // и выпускается одним Ultra-лучом из центра сборки.
            Vector3 beamOrigin = ComputePlayerRelativeClusterCenter();
            Vector3 beamDir = GetBeamDirectionFrom(beamOrigin, out Vector3 targetWorldPoint);

            float accumulatedDamage = 0f;
            int orbCount = 0;

            for (int i = 0; i < _activeOrbs.Count; i++)
            {
                UltraLaserOrbBullet orb = _activeOrbs[i];
                if (orb != null)
                {
                    accumulatedDamage += orb.GetCurrentInternalDamage();
                    orbCount++;
                    orb.ConsumeOrb();
                }
            }

            _activeOrbs.Clear();
            _clusterActive = false;
            _postBlastCooldown = PostBlastDelay;
            ResetClusterVisuals();

            // No beam is fired when no orb survived or their damage sums to almost nothing. State
            // has already been reset above.
            if (orbCount == 0 || accumulatedDamage <= 0.001f) return;

            float finalScaleModifier = 1f + (Stacks - 1) * 0.35f;
            accumulatedDamage *= finalScaleModifier;

            const float mergedBeamDamageMultiplier = 15f;

            float combinedDamage = accumulatedDamage * mergedBeamDamageMultiplier;

            // Width = 0.08 + 0.12·√D + 0.014·D, where D is the ×15 damage, with a minimum of 0.2.
            // Summed damage 1 gives D = 15 and a width of 0.08 + 0.465 + 0.21 ≈ 0.755.
            float finalBeamWidth = Mathf.Max(
                0.2f,
                0.08f + (0.12f * Mathf.Sqrt(
                    Mathf.Max(1f, combinedDamage))) +
                (0.014f * combinedDamage)
            );

            // Both beam segments share these sets, so each player is beam-hit at most once and
            // each prop pushed at most once per blast. The wall blast reads the player set to
            // lower damage for those already hit.
            HashSet<int> hitPlayerIds = new HashSet<int>();
            HashSet<int> pushedBoxIds = new HashSet<int>();

            FireBeamWithSingleGapSqueeze(
                beamOrigin,
                beamDir,
                finalBeamWidth,
                accumulatedDamage,
                hitPlayerIds,
                pushedBoxIds);

            // Screen kick is 6 + 5.2·width, clamped to 6–45; the 0.755 example gives about 9.9.
            float finalKickback = Mathf.Clamp(6f + (finalBeamWidth * 5.2f), 6f, 45f);
            GamefeelManager.GameFeel(new Vector2(beamDir.x, beamDir.y) * finalKickback);
        }

        /// <summary>
        /// Casts parallel rays across the beam width to see where walls stop it, and fires a
        /// full-width segment up to a shared stopping distance. If that stop is within range, it
        /// then looks for one narrower run of lanes that reach further, and fires a thinner second
        /// segment through that gap from the stopping line.
        /// </summary>
        private void FireBeamWithSingleGapSqueeze(Vector3 origin, Vector3 aimDir, float beamWidth, float totalInternalDamage,
            HashSet<int> hitPlayerIds, HashSet<int> pushedBoxIds)
        {
            Vector3 perp = new Vector3(-aimDir.y, aimDir.x, 0f);
            // The lane count is width/0.2 rounded up, kept within 11–45, and made odd so there is
            // a true centre lane. A 0.755 beam gets 11 lanes, each 0.0686 wide.
            int laneCount = Mathf.Clamp(Mathf.CeilToInt(beamWidth / 0.2f), 11, 45);
            if (laneCount % 2 == 0) laneCount++;

            float laneStep = beamWidth / laneCount;
            float[] lanePerp = new float[laneCount];
            float[] laneDist = new float[laneCount];
            bool[] laneHitWall = new bool[laneCount];

            for (int i = 0; i < laneCount; i++)
            {
                // Each lane sits at the centre of its slice; with 11 lanes the offsets run from
                // -5/11 to +5/11 of the width.
                float t = (i + 0.5f) / laneCount;
                lanePerp[i] = (t - 0.5f) * beamWidth;

                Vector3 laneOrigin = origin + (perp * lanePerp[i]);
                // 90 is the search limit, so a lane that hits nothing reports exactly 90 and has
                // no collider in its hit.
                laneDist[i] = FindWallDistance(laneOrigin, aimDir, 90f, out RaycastHit2D hit);
                laneHitWall[i] = hit.collider != null;
            }

            int centerLane = laneCount / 2;

            float[] sortedDists = (float[])laneDist.Clone();
            Array.Sort(sortedDists);

            // Picks the distance at about the 35th percentile; for 11 lanes floor(3.85) = 3, the
            // fourth-shortest. The first segment stops at the shorter of that and the centre
            // lane's distance. Up to three short edge lanes out of 11 leave it uncut, but a
            // blocked centre lane always shortens it.
            int safeZoneIndex = Mathf.Clamp(
                Mathf.FloorToInt(laneCount * 0.35f),
                1,
                laneCount - 1);

            float safeZoneDistance = sortedDists[safeZoneIndex];
            float buildingDist = Mathf.Min(
                laneDist[centerLane],
                safeZoneDistance);

            buildingDist = Mathf.Max(0.25f, buildingDist);

            // A stop under 89.5 means some lane hit a wall within range. Only then is the first
            // segment given a wall blast and a gap searched for.
            bool hasOverhangingWall =
                buildingDist < 89.5f;

            Vector3 segment1End =
                origin + aimDir * buildingDist;

            ExecuteBeamSegment(
                origin,
                segment1End,
                aimDir,
                beamWidth,
                totalInternalDamage,
                hasOverhangingWall,
                hitPlayerIds,
                pushedBoxIds);

            if (!hasOverhangingWall)
            {
                return;
            }

            // The scan groups consecutive lanes that reach more than 1.6 past the stop into runs.
            // Runs wider than 78% of the beam are ignored. Of the rest, the run whose middle is
            // nearest the centre lane wins, and the earlier run wins a tie. Example: lanes 4–6 of
            // 11 reaching 10 past a stop of 3 form a 0.206-wide run centred on lane 5.
            int exitStart = -1;
            int exitEnd = -1;
            float bestExitMiddleDist =
                float.MaxValue;

            int scanLane = 0;

            while (scanLane < laneCount)
            {
                if (laneDist[scanLane] <=
                    buildingDist + 1.6f)
                {
                    scanLane++;
                    continue;
                }

                int candidateStart =
                    scanLane;

                while (
                    scanLane < laneCount &&
                    laneDist[scanLane] >
                    buildingDist + 1.6f)
                {
                    scanLane++;
                }

                int candidateEnd =
                    scanLane - 1;

                float candidateWidth =
                    (candidateEnd -
                    candidateStart +
                    1) * laneStep;

                if (candidateWidth <=
                    beamWidth * 0.78f)
                {
                    float middle =
                        (candidateStart +
                        candidateEnd) *
                        0.5f;

                    float middleGap =
                        Mathf.Abs(
                            middle - centerLane);

                    if (middleGap < bestExitMiddleDist)
                    {
                        bestExitMiddleDist =
                            middleGap;
                        exitStart =
                            candidateStart;
                        exitEnd =
                            candidateEnd;
                    }
                }
            }

            if (exitStart >= 0 && exitEnd >= exitStart)
            {
                // The gap width is clamped to 0.14 up to 75% of the beam. The second segment is
                // centred sideways on the run and runs from the stopping line to the middle lane's
                // own distance. It gets a wall blast only if that lane actually hit something.
                float exitWidth = Mathf.Clamp(
                    (exitEnd - exitStart + 1) * laneStep,
                    0.14f,
                    beamWidth * 0.75f);

                float exitMiddlePerp =
                    0.5f * (lanePerp[exitStart] +
                    lanePerp[exitEnd]);

                int middleLane = (exitStart + exitEnd) / 2;
                float exitDist = laneDist[middleLane];
                bool exitHitWall = laneHitWall[middleLane];

                if (exitDist > buildingDist + 1.6f)
                {
                    Vector3 segment2Origin = origin + (perp * exitMiddlePerp) + (aimDir * buildingDist);
                    Vector3 segment2End = origin + (perp * exitMiddlePerp) + (aimDir * exitDist);

                    // Damage scales with gap width over beam width, kept within 45–100%. A 0.206
                    // gap in a 0.755 beam gives 0.27, which is raised to 0.45.
                    float exitCoreMultiplier = Mathf.Clamp(exitWidth / Mathf.Max(0.2f, beamWidth), 0.45f, 1f);

                    ExecuteBeamSegment(segment2Origin, segment2End, aimDir, exitWidth,
                        totalInternalDamage * exitCoreMultiplier, exitHitWall, hitPlayerIds, pushedBoxIds);
                }
            }
        }

        /// <summary>
        /// Applies one segment in a fixed order: pushing props, damaging players, then a wall blast
        /// if hitWall, then the visual. The player pass runs before the blast so
        /// TriggerWallExplosion can see who the beam already hit. The blast radius is 2.15 × width,
        /// kept within 1.15–22, and is 0 without a wall.
        /// </summary>
        private void ExecuteBeamSegment(Vector3 start, Vector3 end, Vector3 aimDir, float segmentWidth, float segmentInternalDamage, bool hitWall, HashSet<int> hitPlayerIds, HashSet<int> pushedBoxIds)
        {
            SweepBoxesInCorridor(start, end, aimDir, segmentWidth, segmentInternalDamage, pushedBoxIds);
            HitPlayersInBeam(start, end, aimDir, segmentWidth, segmentInternalDamage, hitPlayerIds);

            float wallExplosionRadius = hitWall ? Mathf.Clamp(segmentWidth * 2.15f, 1.15f, 22f) : 0f;
            if (hitWall) TriggerWallExplosion(end, aimDir, wallExplosionRadius, segmentInternalDamage, hitPlayerIds);

            UltraLaserBeamVisual.Spawn(start, end, segmentWidth, hitWall, wallExplosionRadius);
        }

        /// <summary>
        /// True for colliders under any of the four listed map-object components, or with a
        /// non-static Rigidbody2D of their own or on a parent. FindWallDistance skips such props,
        /// and SweepBoxesInCorridor pushes them.
        /// </summary>
        private static bool IsMovableBoxOrProp(Collider2D col)
        {
            if (col == null) return false;

            if (col.GetComponentInParent<NetworkPhysicsObject>() != null ||
                col.GetComponentInParent<PhotonMapObject>() != null ||
                col.GetComponentInParent<Damagable>() != null ||
                col.GetComponentInParent<MapObjet_Rope>() != null)
            {
                return true;
            }

            Rigidbody2D rb = col.attachedRigidbody != null
                ? col.attachedRigidbody
                : col.GetComponentInParent<Rigidbody2D>();

            if (rb != null && rb.bodyType != RigidbodyType2D.Static) return true;
            return false;
        }

        /// <summary>
        /// Returns the distance to the nearest solid hit along dir within maxDistance. It skips
        /// triggers, players, projectiles, movable props and hits closer than 0.05, so a collider
        /// at the origin doesn't stop the ray. With no wall it returns maxDistance and leaves the
        /// out hit at its default, whose collider is null; callers use that to tell the two cases
        /// apart.
        /// </summary>
        internal float FindWallDistance(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit2D closestWallHit)
        {
            closestWallHit = default(RaycastHit2D);
            float closestDist = maxDistance;

            RaycastHit2D[] hits = Physics2D.RaycastAll(origin, dir, maxDistance);

            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider == null || hit.collider.isTrigger) continue;
                if (hit.collider.GetComponentInParent<Player>() != null) continue;
                if (hit.collider.GetComponentInParent<ProjectileHit>() != null) continue;
                if (IsMovableBoxOrProp(hit.collider)) continue;

                if (hit.distance > 0.05f && hit.distance < closestDist)
                {
                    closestDist = hit.distance;
                    closestWallHit = hit;
                }
            }

            return closestDist;
        }

        /// <summary>
        /// Overlaps a rotated box covering the segment plus 0.4 past each end and 0.3 to each side.
        /// Each movable, non-player prop not yet pushed in this blast takes damage if it has a
        /// Damagable, gets a network push, and, when its body is dynamic, an impulse and spin.
        /// Segments of 0.05 or shorter are skipped.
        /// </summary>
        private void SweepBoxesInCorridor(Vector3 start, Vector3 end, Vector3 aimDir, float beamWidth, float internalDamage, HashSet<int> pushedBoxIds)
        {
            Vector3 center = (start + end) * 0.5f;
            float length = Vector3.Distance(start, end);
            if (length <= 0.05f) return;

            float angle = Mathf.Atan2(aimDir.y, aimDir.x) * Mathf.Rad2Deg;
            Vector2 boxSize = new Vector2(length + 0.8f, beamWidth + 0.6f);

            Collider2D[] cols = Physics2D.OverlapBoxAll(center, boxSize, angle);
            GameObject attackerObj = _gun != null ? _gun.gameObject : gameObject;

            for (int c = 0; c < cols.Length; c++)
            {
                Collider2D col = cols[c];
                if (col == null) continue;
                if (col.GetComponentInParent<Player>() != null) continue;

                if (!IsMovableBoxOrProp(col)) continue;

                Rigidbody2D rb = col.attachedRigidbody != null ? col.attachedRigidbody : col.GetComponentInParent<Rigidbody2D>();
                GameObject targetObj = rb != null ? rb.gameObject : col.gameObject;
                // Props are identified by their rigidbody's object when there is one, so a body
                // with several colliders is pushed only once.
                int objId = targetObj.GetInstanceID();

                if (pushedBoxIds.Add(objId))
                {
                    Vector3 targetWorldPos = targetObj.transform.position;

                    Vector3 relativePos = targetWorldPos - start;
                    relativePos.z = 0f;
                    float projLength = Vector3.Dot(relativePos, aimDir);
                    Vector3 closestPointOnAxis = start + aimDir * Mathf.Clamp(projLength, 0f, length);

                    Vector3 sideOffset = targetWorldPos - closestPointOnAxis;
                    sideOffset.z = 0f;

                    // Вместо взрыва выталкиваем предмет в сторону и по лучу
                    Vector3 pushDirection = (aimDir * 1.15f) + (sideOffset.normalized * 0.65f);
                    pushDirection = pushDirection.normalized;

                    Damagable dmgComp = col.GetComponentInParent<Damagable>();
                    if (dmgComp != null)
                    {
                        Vector2 dmgForce = pushDirection * (internalDamage * 55f);
                        dmgComp.CallTakeDamage(dmgForce, targetWorldPos, attackerObj, _player, true);
                    }

                    // Force is damage × 14500, kept within 450–180000; damage 1 gives 14500.
                    float forceMagnitude = Mathf.Clamp(internalDamage * 14500f, 450f, 180000f);
                    Vector2 vectorForce = pushDirection * forceMagnitude;

                    NetworkPhysicsObject netPhys = col.GetComponentInParent<NetworkPhysicsObject>();
                    if (netPhys != null && _player != null && _player.data != null)
                    {
                        netPhys.BulletPush(vectorForce, Vector2.zero, _player.data);
                    }

                    if (rb != null && rb.bodyType == RigidbodyType2D.Dynamic)
                    {
                        rb.AddForce(vectorForce, ForceMode2D.Impulse);
                        // The spin direction follows which side of the axis the prop sits on. Its
                        // magnitude is damage × 1800, kept within 80–25000.
                        float sideTorqueDirection = Vector3.Cross(aimDir, sideOffset).z >= 0f ? 1f : -1f;
                        rb.AddTorque(sideTorqueDirection * Mathf.Clamp(internalDamage * 1800f, 80f, 25000f), ForceMode2D.Impulse);
                    }
                }
            }
        }

        /// <summary>
        /// Treats the segment as a capsule. A living enemy not yet beam-hit in this blast takes
        /// damage once if its position is within half the width plus 0.45 of the axis, and between
        /// 0.4 behind the start and 0.5 past the end. The team check also excludes the shooter.
        /// </summary>
        private void HitPlayersInBeam(Vector3 start, Vector3 end, Vector3 aimDir, float beamWidth, float totalInternalDamage, HashSet<int> hitPlayerIds)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return;

            // A 0.755-wide beam gives a hit radius of 0.8275.
            float hitboxRadius = (beamWidth * 0.5f) + 0.45f;
            float totalDist = Vector3.Distance(start, end);

            for (int i = 0; i < PlayerManager.instance.players.Count; i++)
            {
                Player target = PlayerManager.instance.players[i];
                if (target == null || target.data == null || target.data.dead) continue;
                if (target.teamID == _player.teamID) continue;
                if (hitPlayerIds.Contains(target.playerID)) continue;

                Vector3 targetPos = target.transform.position;
                Vector3 directionToTarget = targetPos - start;
                directionToTarget.z = 0f;

                float alongAxisDist = Vector3.Dot(directionToTarget, aimDir);
                if (alongAxisDist < -0.4f || alongAxisDist > totalDist + 0.5f) continue;

                Vector3 closestAxisPoint = start + (aimDir * Mathf.Clamp(alongAxisDist, 0f, totalDist));
                float distFromAxis = Vector2.Distance(closestAxisPoint, targetPos);

                if (distFromAxis <= hitboxRadius)
                {
                    hitPlayerIds.Add(target.playerID);
                    ApplyLaserDamageToPlayer(target, aimDir, totalInternalDamage, 1.0f);
                }
            }
        }

        /// <summary>
        /// First pushes dynamic, non-player bodies outward from the impact point with damage ×
        /// 6500, kept within 500–95000, and pushes back along the beam when a body sits almost on
        /// the point. It then damages living enemies within radius + 0.4.
        /// </summary>
        private void TriggerWallExplosion(Vector3 impactPoint, Vector3 beamDir, float explosionRadius, float totalInternalDamage, HashSet<int> alreadyHitPlayers)
        {
            Collider2D[] allNearbyCollider2Ds = Physics2D.OverlapCircleAll(impactPoint, explosionRadius);
            for (int i = 0; i < allNearbyCollider2Ds.Length; i++)
            {
                Collider2D col = allNearbyCollider2Ds[i];
                if (col == null) continue;
                Rigidbody2D rb = col.attachedRigidbody != null ? col.attachedRigidbody : col.GetComponentInParent<Rigidbody2D>();

                if (rb != null && rb.bodyType == RigidbodyType2D.Dynamic)
                {
                    if (col.GetComponentInParent<Player>() == null)
                    {
                        Vector2 explosionDir = (Vector2)col.transform.position - (Vector2)impactPoint;
                        if (explosionDir.sqrMagnitude < 0.01f) explosionDir = -((Vector2)beamDir);

                        rb.AddForce(explosionDir.normalized * Mathf.Clamp(totalInternalDamage * 6500f, 500f, 95000f), ForceMode2D.Impulse);
                    }
                }
            }

            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return;

            for (int i = 0; i < PlayerManager.instance.players.Count; i++)
            {
                Player target = PlayerManager.instance.players[i];
                if (target == null || target.data == null || target.data.dead) continue;
                if (target.teamID == _player.teamID) continue;

                float dist = Vector2.Distance(impactPoint, target.transform.position);
                if (dist <= explosionRadius + 0.4f)
                {
                    Vector3 blastDir = target.transform.position - impactPoint;
                    blastDir.z = 0f;
                    if (blastDir.sqrMagnitude < 0.01f) blastDir = -beamDir;
                    blastDir = blastDir.normalized;

                    // Closeness is 1 - dist/(radius + 0.8), kept within 0.35–1. It is then
                    // multiplied by 0.75 for players the beam missed and by 0.35 for players it
                    // hit. With radius 1.62 and an enemy at 1.0, closeness is 0.587, giving 0.44
                    // of the damage for a miss and 0.205 for a hit.
                    float blastProximity = Mathf.Clamp(1f - (dist / (explosionRadius + 0.8f)), 0.35f, 1f);
                    float proximityMultiplier = alreadyHitPlayers.Contains(target.playerID) ? (0.35f * blastProximity) : (0.75f * blastProximity);
                    ApplyLaserDamageToPlayer(target, blastDir, totalInternalDamage * proximityMultiplier, 1.35f);
                }
            }
        }

        /// <summary>
        /// Calls CallTakeDamage at the target's own position with a force vector of damage × 55
        /// along dir. It then adds the gun's slow when that is above zero, and an impulse of damage
        /// × 1800 × forceMultiplier kept within 1200–32000. Beam hits pass a multiplier of 1 and
        /// wall blasts 1.35.
        /// </summary>
        private void ApplyLaserDamageToPlayer(Player target, Vector3 dir, float internalDamage, float forceMultiplier)
        {
            if (target == null || target.data == null || target.data.healthHandler == null) return;

            Vector2 dmgForce = dir.normalized * (internalDamage * 55f);
            Vector2 damagePos = target.transform.position;
            GameObject attackerObj = _gun != null ? _gun.gameObject : gameObject;

            target.data.healthHandler.CallTakeDamage(dmgForce, damagePos, attackerObj, _player, true);

            if (_gun != null && _gun.slow > 0f && target.data.stats != null)
            {
                target.data.stats.AddSlowAddative(_gun.slow, 2f, false);
            }

            // Example: damage 1 from a beam gives 1800, and from a blast 2430; anything under 1200
            // is raised to 1200.
            float forceMagnitude = Mathf.Clamp(internalDamage * 1800f * forceMultiplier, 1200f, 32000f);
            target.data.healthHandler.CallTakeForce(dir.normalized * forceMagnitude, ForceMode2D.Impulse, false, false, 0.25f);
        }

        /// <summary>
        /// Consumes every live orb, empties the list, ends the cluster and hides the charge
        /// visuals. The timer and cooldown are left as they are; the timer is reset when the next
        /// cluster opens.
        /// </summary>
        private void ClearActiveOrbs()
        {
            for (int i = 0; i < _activeOrbs.Count; i++)
            {
                if (_activeOrbs[i] != null) _activeOrbs[i].ConsumeOrb();
            }
            _activeOrbs.Clear();
            _clusterActive = false;
            ResetClusterVisuals();
        }

        /// <summary>
        /// Only disables the renderers; their positions are rewritten before they are shown again.
        /// </summary>
        private void ResetClusterVisuals()
        {
            if (_aimLaserLine != null) _aimLaserLine.enabled = false;
            if (_aimDotLine != null) _aimDotLine.enabled = false;
            if (_orbitRingLine != null) _orbitRingLine.enabled = false;
            if (_secondaryHaloLine != null) _secondaryHaloLine.enabled = false;
        }

        /// <summary>
        /// Unhooks the same delegate instance Start added, consumes any orbs still charging, and
        /// destroys the visual root that was parented to this object.
        /// </summary>
        private void OnDestroy()
        {
            if (_gun != null && _onShootProjectile != null)
            {
                _gun.ShootPojectileAction -= _onShootProjectile;
            }
            ClearActiveOrbs();
            if (_visualRoot != null) Destroy(_visualRoot);
        }
    }
}
