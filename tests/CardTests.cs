using System.Collections.Generic;
using ChaosRuPack.Cards;
using ChaosRuPack.Effects;
using UnityEngine;
using Xunit;

namespace ChaosRuPack.Tests
{
    public class CardTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a cleared scene.
        /// </summary>
        public CardTests() => Host.Reset();

        private static Player Shooter(Vector3 aim)
        {
            Player p = Host.MakePlayer(0, Vector3.zero);
            p.data.input.aimDirection = aim;
            return p;
        }

        [Fact]
        public void Ricochet_surge_gives_bounces_that_raise_damage_and_speed()
        {
            Gun template = Host.Card<RicochetSurgeCard>().GetComponent<Gun>();
            Assert.Equal(3, template.reflects);
            Assert.True(template.dmgMOnBounce > 1f);
            Assert.True(template.speedMOnBounce > 1f);
        }

        [Fact]
        public void Phase_blink_moves_along_the_aim_and_pushes_enemies_from_the_landing_point()
        {
            Player p = Shooter(Vector3.right);
            Player enemy = Host.MakePlayer(1, new Vector3(5f, 0f, 0f));
            Player mate = Host.MakePlayer(0, new Vector3(4f, 1f, 0f));
            Host.Give<PhaseBlinkCard>(p);

            p.data.block.BlockAction(BlockTrigger.BlockTriggerType.Default);

            // A blink covers 4.2 units along the aim from x = 0.
            Assert.Equal(4.2f, p.transform.position.x, 3);
            Assert.True(enemy.data.healthHandler.velocity.x > 0f);
            // The teammate at (4, 1) is closer to the landing point than the enemy, yet gets no
            // push.
            Assert.Equal(Vector2.zero, mate.data.healthHandler.velocity);
        }

        [Fact]
        public void Phase_blink_stops_short_of_a_wall_and_inside_the_board()
        {
            Player p = Shooter(Vector3.right);
            var wall = new GameObject("Wall").AddComponent<BoxCollider2D>();
            wall.transform.position = new Vector3(3f, 0f, 0f);
            wall.size = new Vector2(1f, 4f);
            Host.Give<PhaseBlinkCard>(p);

            p.data.block.BlockAction(BlockTrigger.BlockTriggerType.Default);
            // The wall's left face is at 3 - 1/2 = 2.5; the blink stops 0.65 short of it.
            Assert.Equal(2.5f - 0.65f, p.transform.position.x, 3);

            Object.Destroy(wall.gameObject);
            // A frame passes so the destroyed wall is gone before the next blink.
            Host.Frames(1);
            p.transform.position = new Vector3(30f, 0f, 0f);
            p.data.block.BlockAction(BlockTrigger.BlockTriggerType.Default);
            // From 30 a full blink would reach 34.2; the board edge holds it at 32.
            Assert.Equal(32f, p.transform.position.x, 3);
        }

        [Fact]
        public void Gravity_tether_pulls_a_hit_enemy_down_for_two_and_a_half_seconds_and_slows_it()
        {
            Player p = Shooter(Vector3.right);
            Player enemy = Host.MakePlayer(1, new Vector3(5f, 0f, 0f));
            Player mate = Host.MakePlayer(0, new Vector3(2f, 0f, 0f));
            Host.Give<GravityTetherCard>(p);

            GameObject bullet = Host.Shoot(p);
            // The teammate is hit first and must get neither slow nor pull.
            bullet.GetComponent<ProjectileHit>().Hit(new HitInfo { transform = mate.transform });
            bullet.GetComponent<ProjectileHit>().Hit(new HitInfo { transform = enemy.transform });
            Host.Frames(50);

            Assert.Equal(0.35f, enemy.data.stats.slow, 3);
            // A pull of 650 per second squared over 50 steps of 0.02 s gives -650.
            Assert.Equal(-650f * 0.02f * 50, enemy.data.healthHandler.velocity.y, 1);
            Assert.Equal(0f, mate.data.stats.slow);
            Assert.Equal(Vector2.zero, mate.data.healthHandler.velocity);
            // The tether ends after 2.5 s: 125 physics steps, one more where float rounding leaves
            // a sliver of time.
            Host.Frames(150);
            Assert.InRange(enemy.data.healthHandler.velocity.y, -13f * 126 - 0.1f, -13f * 125 + 0.1f);
        }

        [Fact]
        public void Berserkers_gambit_scales_cooldown_thrust_and_bullets_with_missing_health()
        {
            Player p = Shooter(Vector3.right);
            Gun gun = p.data.weaponHandler.gun;
            p.data.input.direction = Vector3.right;
            Host.Give<BerserkersGambitCard>(p);

            // With 99 health nothing changes: normal cooldown, no thrust, base damage 55.
            p.data.health = 99f;
            gun.sinceAttack = 0f;
            Time.RunFrame(0.1f);
            Assert.Equal(0.1f, gun.sinceAttack, 4);
            Assert.Equal(Vector2.zero, p.data.healthHandler.velocity);
            Assert.Equal(55f, Host.Shoot(p).GetComponent<ProjectileHit>().damage, 3);

            p.data.health = 50f;
            gun.sinceAttack = 0f;
            Time.RunFrame(0.1f);
            // At 50 health the cooldown runs 1.5 times as fast: 0.15 in 0.1 s.
            Assert.Equal(0.15f, gun.sinceAttack, 4);
            // A thrust of 320 × 0.5 per second along the input direction, for 0.1 s, gives 16.
            Assert.Equal(320f * 0.5f * 0.1f, p.data.healthHandler.velocity.x, 3);
            GameObject bullet = Host.Shoot(p);
            Assert.Equal(55f * 1.325f, bullet.GetComponent<ProjectileHit>().damage, 3);
            Assert.Equal(40f * 1.2f, bullet.GetComponent<MoveTransform>().velocity.x, 3);
        }

        [Fact]
        public void Kinetic_charger_spends_the_charge_built_in_flight_on_the_next_shot()
        {
            Player p = Shooter(Vector3.right);
            Host.Give<KineticChargerCard>(p);
            // Airborne, moving one unit in each 0.02 s step for five steps.
            p.data.isGrounded = false;
            for (int i = 0; i < 5; i++)
            {
                p.transform.position += Vector3.right;
                Time.RunFrame(0.02f);
            }

            GameObject charged = Host.Shoot(p);
            // A charge of 0.9 lifts damage by 0.6 × 0.9, so 55 × 1.54 = 84.7, and speed by 0.54 ×
            // 0.85, so 40 × 1.459 = 58.36.
            Assert.Equal(55f * (1f + 0.6f * 0.9f), charged.GetComponent<ProjectileHit>().damage, 2);
            Assert.Equal(40f * (1f + 0.54f * 0.85f), charged.GetComponent<MoveTransform>().velocity.x, 2);
            // The charge was spent, so the next shot is plain.
            Assert.Equal(55f, Host.Shoot(p).GetComponent<ProjectileHit>().damage, 3);
        }

        [Fact]
        public void Kinetic_charger_keeps_a_charge_of_005_or_less_for_later()
        {
            Player p = Shooter(Vector3.right);
            Host.Give<KineticChargerCard>(p);
            p.transform.position += new Vector3(0.2f, 0f, 0f);
            Time.RunFrame(0.02f);
            // This charge is 0.05 or less, so the shot leaves it in place.
            Assert.Equal(55f, Host.Shoot(p).GetComponent<ProjectileHit>().damage, 3);

            p.transform.position += new Vector3(0.3f, 0f, 0f);
            Time.RunFrame(0.02f);
            // After the second move the kept charge reaches 0.06: 55 × 1.036 = 56.98.
            Assert.Equal(55f * (1f + 0.6f * 0.06f), Host.Shoot(p).GetComponent<ProjectileHit>().damage, 2);
        }

        [Fact]
        public void Echo_chamber_follows_an_attack_with_stacks_half_damage_echoes_and_no_echoes_of_echoes()
        {
            Player p = Shooter(Vector3.right);
            Host.Give<EchoChamberCard>(p);
            Host.Give<EchoChamberCard>(p);
            var shots = new List<(float time, float damage)>();
            p.data.weaponHandler.gun.ShootPojectileAction += b => shots.Add((Time.time, b.GetComponent<ProjectileHit>().damage));
            float start = Time.time;

            p.data.weaponHandler.gun.Attack(0f, true);
            Host.Frames(40, 0.05f);

            // The original plus two echoes for two copies; if echoes made echoes of their own, the
            // count would be higher.
            Assert.Equal(3, shots.Count);
            Assert.Equal(55f, shots[0].damage, 3);
            Assert.Equal(27.5f, shots[1].damage, 3);
            // Echoes follow 0.25 s apart at half damage.
            Assert.Equal(0.25f, shots[1].time - start, 2);
            Assert.Equal(0.5f, shots[2].time - start, 2);

            // Once the last copy is removed, an attack fires alone.
            Host.Take<EchoChamberCard>(p);
            Host.Take<EchoChamberCard>(p);
            p.data.weaponHandler.gun.Attack(0f, true);
            Host.Frames(40, 0.05f);
            Assert.Equal(4, shots.Count);
        }

        [Fact]
        public void Backstab_anomaly_moves_shots_behind_a_living_enemy_aimed_at_it()
        {
            Player p = Shooter(Vector3.right);
            Player enemy = Host.MakePlayer(1, new Vector3(10f, 0f, 0f));
            enemy.data.input.aimDirection = Vector3.left;
            // 50 stacks make the 2% per stack chance certain.
            for (int i = 0; i < 50; i++) Host.Give<BackstabAnomalyCard>(p);

            GameObject bullet = Host.Shoot(p);
            // The enemy at x = 10 faces left, so behind it lies 1.65 further right, at 11.65.
            Assert.Equal(11.65f, bullet.transform.position.x, 3);
            Assert.Equal(55f * 1.35f, bullet.GetComponent<ProjectileHit>().damage, 3);
            Host.Frames(1);
            // After a frame the moved shot flies back toward the enemy.
            Assert.True(bullet.GetComponent<MoveTransform>().velocity.x < -5f);

            enemy.data.dead = true;
            GameObject plain = Host.Shoot(p);
            // A dead enemy leaves the shot at the player's position with base damage.
            Assert.Equal(0f, plain.transform.position.x, 3);
            Assert.Equal(55f, plain.GetComponent<ProjectileHit>().damage, 3);
        }

        [Fact]
        public void Super_grow_bullets_grow_in_size_damage_and_trail_with_distance()
        {
            Player p = Shooter(Vector3.right);
            Host.Give<SuperGrowCard>(p);
            GameObject bullet = Host.Shoot(p);
            TrailRenderer trail = new GameObject("Trail").AddComponent<TrailRenderer>();
            trail.transform.SetParent(bullet.transform);
            Host.Frames(5, 0.05f);

            float distance = bullet.GetComponent<MoveTransform>().distanceTravelled;
            // Five steps of 0.05 s at 40 units per second make 10 units.
            Assert.Equal(10f, distance, 2);
            // 55 × (1 + 0.18 × 10) = 154; scale and trail width are 1 + 0.14 × 10 = 2.4.
            Assert.Equal(55f * (1f + 0.18f * distance), bullet.GetComponent<ProjectileHit>().damage, 2);
            Assert.Equal(1f + 0.14f * distance, bullet.transform.localScale.x, 3);
            Assert.Equal(1f + 0.14f * distance, trail.widthMultiplier, 3);
        }

        [Fact]
        public void Super_drill_bullets_ignore_walls_and_live_at_least_12_seconds()
        {
            Player p = Shooter(Vector3.right);
            Host.Give<SuperDrillCard>(p);
            GameObject bullet = Host.Shoot(p);

            RayCastTrail trail = bullet.GetComponent<RayCastTrail>();
            Assert.Equal(trail.ignoreWallsMask, trail.mask);
            // Alive after 11 s and gone by 13 s.
            Host.Frames(11, 1f);
            // The == check counts a destroyed object as null, so this tests for destruction.
            Assert.True(bullet != null);
            Host.Frames(2, 1f);
            Assert.True(bullet == null);
        }

        [Fact]
        public void Super_glass_cannon_holds_health_at_1_until_removed()
        {
            Player p = Shooter(Vector3.right);
            Host.Give<SuperGlassCannonCard>(p);
            Assert.Equal(1f, p.data.maxHealth);
            Assert.Equal(1f, p.data.health);
            p.data.maxHealth = p.data.health = 50f;
            // One frame puts both back to 1.
            Host.Frames(1);
            Assert.Equal((1f, 1f), (p.data.maxHealth, p.data.health));

            Host.Take<SuperGlassCannonCard>(p);
            p.data.maxHealth = p.data.health = 100f;
            Host.Frames(1);
            Assert.Equal(100f, p.data.health);
        }

        [Fact]
        public void Super_wind_up_shots_spin_the_cooldown_up()
        {
            Player p = Shooter(Vector3.right);
            Gun gun = p.data.weaponHandler.gun;
            Host.Give<SuperWindUpCard>(p);
            for (int i = 0; i < 3; i++) Host.Shoot(p);

            gun.sinceAttack = 0f;
            Time.RunFrame(0.1f);
            // After three shots, 0.1 s adds 0.1 plus 2.8 × 0.1, which is 0.38.
            Assert.Equal(0.1f + 0.1f * 2.8f, gun.sinceAttack, 3);
        }

        [Fact]
        public void A_second_copy_raises_stacks_and_removal_takes_them_off_one_by_one()
        {
            Player p = Shooter(Vector3.right);
            Host.Give<GravityTetherCard>(p);
            Host.Give<GravityTetherCard>(p);
            Assert.Equal(2, p.GetComponent<GravityTetherEffect>().Stacks);

            Host.Take<GravityTetherCard>(p);
            Assert.Equal(1, p.GetComponent<GravityTetherEffect>().Stacks);
            Host.Take<GravityTetherCard>(p);
            // The last removal takes the effect component off.
            Assert.Null(p.GetComponent<GravityTetherEffect>());
        }
    }
}
