/*
 * Drives the Ultra Laser card through the test host. A player holding the card presses shoot, and
 * the tests check the rounds each salvo takes, the orbs it spawns and the beam they merge into.
 * They also check damage and knockback on enemies and physics objects, walls that stop or narrow
 * the beam, and Anti Laser removing the effect from every holder.
 */
using System.Linq;
using System.Reflection;
using ChaosRuPack.Cards;
using ChaosRuPack.Effects;
using ChaosRuPack.Patches;
using UnityEngine;
using Xunit;

namespace ChaosRuPack.Tests
{
    public class UltraLaserTests
    {
        /// <summary>
        /// GunAmmo keeps currentAmmo non-public, so it is read by reflection, and the field is
        /// looked up once for the whole class.
        /// </summary>
        private static readonly FieldInfo CurrentAmmo = typeof(GunAmmo).GetField("currentAmmo", BindingFlags.NonPublic | BindingFlags.Instance);

        public UltraLaserTests()
        {
            Host.Reset();
            // Intensity is set to 100 percent so the game feel force checked at the end is not
            // scaled down.
            VisualEffectsSettings.IntensityPercent = 100f;
        }

        /// <summary>
        /// Makes player 0 at the origin with the given magazine, gives it Ultra Laser and sets the
        /// mouse position the shot aims at.
        /// </summary>
        private static Player Laser(int maxAmmo, Vector3 aimAt)
        {
            Player p = Host.MakePlayer(0, Vector3.zero, maxAmmo);
            Host.Give<UltraLaserCard>(p);
            Input.mousePosition = aimAt;
            return p;
        }

        /// <summary>
        /// Reads the ammo count from the gun's GunAmmo child; the true argument also finds it when
        /// it is inactive.
        /// </summary>
        private static int Ammo(Player p) => (int)CurrentAmmo.GetValue(p.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>(true));

        /// <summary>
        /// Holds shoot for exactly one frame so the press is seen once, then releases it.
        /// </summary>
        private static void PressShoot(Player p)
        {
            p.data.input.shootWasPressed = true;
            Host.Frames(1);
            p.data.input.shootWasPressed = false;
        }

        private static BoxCollider2D Box(Vector3 position, Vector2 size)
        {
            var box = new GameObject("Box").AddComponent<BoxCollider2D>();
            box.transform.position = position;
            box.size = size;
            return box;
        }

        [Fact]
        public void A_shot_charges_a_third_of_the_magazine_into_orbs_that_merge_into_a_beam_hitting_enemies_only()
        {
            Player p = Laser(9, new Vector3(10f, 0f, 0f));
            Player enemy = Host.MakePlayer(1, new Vector3(10f, 0f, 0f));
            enemy.data.health = 500f;
            Player mate = Host.MakePlayer(0, new Vector3(6f, 0f, 0f));
            BoxCollider2D crate = Box(new Vector3(4f, -0.3f, 0f), new Vector2(0.5f, 0.5f));
            Rigidbody2D body = crate.gameObject.AddComponent<Rigidbody2D>();
            var damagable = crate.gameObject.AddComponent<Damagable>();
            var physics = crate.gameObject.AddComponent<NetworkPhysicsObject>();
            GamefeelManager.lastDirectionForce = Vector2.zero;

            PressShoot(p);
            UltraLaserEffect laser = p.GetComponent<UltraLaserEffect>();
            UltraLaserOrbBullet[] orbs = Object.FindObjectsOfType<UltraLaserOrbBullet>().Where(o => o.OwnerEffect == laser).ToArray();
            // With 9 rounds one salvo takes a third, 3 rounds, making 3 orbs and leaving 6.
            Assert.Equal(3, orbs.Length);
            Assert.Equal(6, Ammo(p));
            // Orbs that hit the enemy directly do no damage: health stays at 500 while the aim
            // preview line is shown.
            foreach (UltraLaserOrbBullet orb in orbs) orb.GetComponent<ProjectileHit>().Hit(new HitInfo { transform = enemy.transform });
            Host.Frames(60);
            Assert.Equal(500f, enemy.data.health);
            Assert.Contains(Object.FindObjectsOfType<LineRenderer>(), l => l.name == "AimPreviewLine" && l.enabled);

            // After 20 more frames the orbs are gone and the beam deals 55 per orb, 3 × 55 = 165.
            // The teammate standing on the same line at x 6 takes no damage and no push.
            Host.Frames(20);
            Assert.True(orbs.All(o => o == null));
            Assert.Equal(500f - 3 * 55f, enemy.data.health, 2);
            Assert.True(enemy.data.healthHandler.velocity.x > 1000f);
            Assert.Equal(100f, mate.data.health);
            Assert.Equal(Vector2.zero, mate.data.healthHandler.velocity);
            // The crate lies just below the beam at y −0.3, and its Damagable,
            // NetworkPhysicsObject and Rigidbody2D are all pushed along +x.
            Assert.True(damagable.lastDamage.x > 0f);
            Assert.True(physics.lastPush.x > 0f);
            Assert.True(body.velocity.x > 0f && body.angularVelocity != 0f);
            Assert.Contains(Object.FindObjectsOfType<LineRenderer>(), l => l.name == "InnerCore");
            // A full beam at 100 percent intensity records a game feel force of at least 6.
            Assert.True(GamefeelManager.lastDirectionForce.x >= 6f);
        }

        [Fact]
        public void A_wall_in_the_beams_path_stops_it_with_an_explosion()
        {
            Player p = Laser(9, new Vector3(20f, 0f, 0f));
            Player enemy = Host.MakePlayer(1, new Vector3(20f, 0f, 0f));
            // The 1 by 10 wall at x 8 blocks the line to the enemy at x 20. The beam ends there
            // with a shockwave ring, pushes the prop above it upward, and the enemy keeps full
            // health.
            Box(new Vector3(8f, 0f, 0f), new Vector2(1f, 10f));
            BoxCollider2D prop = Box(new Vector3(7f, 2f, 0f), new Vector2(1f, 1f));
            Rigidbody2D body = prop.gameObject.AddComponent<Rigidbody2D>();

            PressShoot(p);
            Host.Frames(80);

            Assert.Contains(Object.FindObjectsOfType<LineRenderer>(), l => l.name == "WallShockwaveRing");
            Assert.True(body.velocity.y > 0f);
            Assert.Equal(100f, enemy.data.health);
        }

        [Fact]
        public void The_beam_squeezes_a_thinner_segment_through_a_gap_in_a_wall()
        {
            Player p = Laser(9, new Vector3(20f, 0f, 0f));
            Player enemy = Host.MakePlayer(1, new Vector3(20f, 0f, 0f));
            // Each wall is centred 2.625 from the axis with half height 2.375, so the edges sit at
            // ±0.25 and leave a gap 0.5 high around the beam's line.
            Box(new Vector3(8f, 2.625f, 0f), new Vector2(1f, 4.75f));
            Box(new Vector3(8f, -2.625f, 0f), new Vector2(1f, 4.75f));

            PressShoot(p);
            Host.Frames(80);

            // Three orbs of damage at the 45% floor of the squeezed segment.
            Assert.Equal(100f - 3 * 55f * 0.45f, enemy.data.health, 2);
        }

        [Fact]
        public void Each_salvo_takes_the_rounds_above_the_next_third_of_the_magazine()
        {
            Player p = Laser(10, new Vector3(10f, 0f, 0f));
            // With 10 rounds the thirds fall at about 6.67 and 3.33, so the salvos leave 7, 4 and
            // 0, and the last salvo takes 4 rounds rather than 3.
            int[] expectedLeft = { 7, 4, 0 };
            foreach (int left in expectedLeft)
            {
                PressShoot(p);
                Assert.Equal(left, Ammo(p));
                // The 100 frames let each salvo finish before the next press.
                Host.Frames(100);
            }
        }

        [Fact]
        public void Anti_laser_picked_by_anyone_removes_every_ultra_laser()
        {
            Player p = Laser(9, new Vector3(10f, 0f, 0f));
            Player other = Host.MakePlayer(1, new Vector3(10f, 0f, 0f));
            Host.Give<UltraLaserCard>(other);
            Player picker = Host.MakePlayer(1, new Vector3(-10f, 0f, 0f));

            // Anti Laser is given to a third player who holds no laser, yet both laser holders
            // lose the effect.
            Host.Give<AntiLaserCard>(picker);

            Assert.Null(p.GetComponent<UltraLaserEffect>());
            Assert.Null(other.GetComponent<UltraLaserEffect>());
            // The next shot is an ordinary damaging bullet that uses one round, taking the
            // magazine from 9 to 8.
            GameObject bullet = Host.Shoot(p);
            Assert.Null(bullet.GetComponent<UltraLaserOrbBullet>());
            Assert.True(bullet.GetComponent<ProjectileHit>().bulletCanDealDeamage);
            Assert.Equal(8, Ammo(p));
        }
    }
}
