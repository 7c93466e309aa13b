using System.Linq;
using ChaosRuPack;
using Photon.Pun;
using UnboundLib.Cards;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChaosRuPack.Tests
{
    /// <summary>
    /// Does the host's part, as the game and BepInEx would: a scene with the game's managers and
    /// vanilla cards, the plugin started once for the whole run, and players built and handed
    /// cards.
    /// </summary>
    internal static class Host
    {
        public static readonly ChaosRuPackPlugin Plugin;
        public static readonly GameObject ArtOfEmp = new GameObject("EMP art");
        public static readonly GameObject ArtOfDrill = new GameObject("DRILL AMMO art");

        static Host()
        {
            new GameObject("PlayerManager").AddComponent<PlayerManager>();
            new GameObject("MainCamera").AddComponent<MainCam>().cam = new GameObject("Camera").AddComponent<Camera>();
            var choice = new GameObject("CardChoice").AddComponent<CardChoice>();
            choice.cards = new[] { VanillaCard("EMP", ArtOfEmp), VanillaCard("DRILL AMMO", ArtOfDrill) };
            Plugin = new GameObject("BepInEx_Manager").AddComponent<ChaosRuPackPlugin>();
            // A second of play, so the level-load grace periods of the menu patches are over.
            Frames(50);
        }

        private static CardInfo VanillaCard(string name, GameObject art)
        {
            var card = new GameObject(name).AddComponent<CardInfo>();
            card.cardName = name;
            card.cardArt = art;
            return card;
        }

        /// <summary>
        /// The default step is 0.02 s, one physics step; count × seconds of play pass in all.
        /// </summary>
        public static void Frames(int count, float seconds = 0.02f)
        {
            for (int i = 0; i < count; i++) Time.RunFrame(seconds);
        }

        /// <summary>
        /// Removes the players and walls of earlier tests, so each test starts with none.
        /// </summary>
        public static void Reset()
        {
            foreach (Player p in PlayerManager.instance.players) Object.Destroy(p.gameObject);
            // Every box collider goes, not only walls.
            foreach (BoxCollider2D wall in Object.FindObjectsOfType<BoxCollider2D>()) Object.Destroy(wall.gameObject);
            PlayerManager.instance.players.Clear();
            // A frame lets the destroyed objects leave the scene before the next test builds its
            // own.
            Frames(1);
        }

        public static Player MakePlayer(int team, Vector3 position, int maxAmmo = 3)
        {
            var go = new GameObject("Player " + team);
            go.transform.position = position;
            var data = go.AddComponent<CharacterData>();
            var player = go.AddComponent<Player>();
            player.data = data;
            player.teamID = team;
            // IDs follow the list length; Reset clears the list, so each test numbers from 0.
            player.playerID = PlayerManager.instance.players.Count;
            data.healthHandler = go.AddComponent<HealthHandler>();
            data.stats = go.AddComponent<CharacterStatModifiers>();
            data.block = go.AddComponent<Block>();
            data.input = go.AddComponent<GeneralInput>();
            data.view = go.AddComponent<PhotonView>();
            go.AddComponent<Gravity>();
            data.weaponHandler = go.AddComponent<WeaponHandler>();
            var gunObject = new GameObject("Gun");
            gunObject.transform.SetParent(go.transform, false);
            var gun = gunObject.AddComponent<Gun>();
            gun.player = player;
            data.weaponHandler.gun = gun;
            var ammo = new GameObject("Ammo");
            ammo.transform.SetParent(gunObject.transform, false);
            // Ammo sits below the gun; Give and Take find it with inactive objects included.
            ammo.AddComponent<GunAmmo>().maxAmmo = maxAmmo;
            PlayerManager.instance.players.Add(player);
            return player;
        }

        /// <summary>
        /// Single throws unless exactly one card of type T is in the scene.
        /// </summary>
        public static T Card<T>() where T : CustomCard => Object.FindObjectsOfType<T>().Single();

        public static void Give<T>(Player p) where T : CustomCard
        {
            Gun gun = p.data.weaponHandler.gun;
            Card<T>().OnAddCard(p, gun, gun.GetComponentInChildren<GunAmmo>(true), p.data, p.data.healthHandler, p.GetComponent<Gravity>(), p.data.block, p.data.stats);
            // A frame lets the card's effects set up before the test goes on.
            Frames(1);
        }

        public static void Take<T>(Player p) where T : CustomCard
        {
            Gun gun = p.data.weaponHandler.gun;
            Card<T>().OnRemoveCard(p, gun, gun.GetComponentInChildren<GunAmmo>(true), p.data, p.data.healthHandler, p.GetComponent<Gravity>(), p.data.block, p.data.stats);
            Frames(1);
        }

        /// <summary>
        /// Fires the player's gun and returns the bullet it made.
        /// </summary>
        public static GameObject Shoot(Player p, bool forceAttack = true)
        {
            GameObject bullet = null;
            Gun gun = p.data.weaponHandler.gun;
            System.Action<GameObject> grab = b => bullet = b;
            gun.ShootPojectileAction += grab;
            gun.Attack(0f, forceAttack);
            // Unsubscribed at once, so later shots don't overwrite this result; the result is null
            // when no bullet is made and the last one when several are.
            gun.ShootPojectileAction -= grab;
            return bullet;
        }
    }
}
