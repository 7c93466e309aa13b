/*
 * Drives UI and effects code through the test host and checks the Russian layer. It covers card
 * names, descriptions and stat rows drawn on cards, the card bar, dev console lookups, menu and
 * screen texts, and the Cyrillic fallback font. It also covers card art replacement and the
 * effects intensity setting, which scales or suppresses shakes, aberration, grid pulses and hit
 * particles. Tests that create scene objects destroy them at the end, so later sweeps and
 * FindObjectsOfType calls do not see them.
 */
using System.Linq;
using ChaosRuPack.Cards;
using ChaosRuPack.Localization;
using ChaosRuPack.Patches;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ChaosRuPack.Tests
{
    public class UiTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so Host.Reset runs before every
        /// test here.
        /// </summary>
        public UiTests() => Host.Reset();

        /// <summary>
        /// Builds a TextMeshProUGUI on its own RectTransform object and gives it a new font asset
        /// made from a Font named GameFont. The tests later compare that font against the fallback
        /// font. The font size defaults to 36 so callers can set the base size that the card layout
        /// scales from.
        /// </summary>
        private static TextMeshProUGUI Text(string text, GameObject parent = null, float fontSize = 36f)
        {
            var t = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            if (parent != null) t.transform.SetParent(parent.transform, false);
            t.text = text;
            t.fontSize = fontSize;
            t.font = TMP_FontAsset.CreateFontAsset(new Font("GameFont"));
            return t;
        }

        /// <summary>
        /// Creates an empty UI object with a RectTransform. SetParent with worldPositionStays false
        /// keeps its local layout relative to the parent.
        /// </summary>
        private static GameObject Object(string name, GameObject parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go;
        }

        [Fact]
        public void A_drawn_card_shows_russian_name_description_and_stats_sized_from_the_unscaled_base()
        {
            var displayer = Object("Card").AddComponent<CardInfoDisplayer>();
            displayer.nameText = Text("", displayer.gameObject, 40f);
            displayer.effectText = Text("", displayer.gameObject, 30f);
            displayer.statObject = Object("StatTemplate");
            // The stat template holds two texts: the first becomes a stat's name row and the
            // second, masked one becomes its amount row.
            Text("", displayer.statObject, 20f);
            // A masked amount text takes the fallback font itself.
            Text("", displayer.statObject, 20f).gameObject.AddComponent<Mask>();
            displayer.grid = Object("Grid", displayer.gameObject);
            CardInfo tether = Host.Card<GravityTetherCard>().GetComponent<CardInfo>();

            displayer.DrawCard(tether.cardStats, tether.cardName, tether.cardDestription);
            Assert.Equal("ГРАВИ-ПРИВЯЗЬ", displayer.nameText.text);
            string[] rows = displayer.grid.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
            // Each stat gives a name row and then an amount row, so the card's three stats produce
            // six texts in grid order.
            Assert.Equal(new[] { "Притяжение", "Много", "Урон", "Немного", "Перезарядка", "+0.25с" }, rows);
            // The name text was 20 in the template and comes out at 18, a factor of 0.9 on the
            // unscaled template size.
            Assert.Equal(18f, displayer.grid.GetComponentsInChildren<TMP_Text>()[0].fontSize, 3);
            // Index 1 is the first amount text, the one under a Mask, and it is given the fallback
            // font directly rather than through a fallback table.
            Assert.Same(CyrillicFontManager.GetOrCreateFallbackFont(), displayer.grid.GetComponentsInChildren<TMP_Text>()[1].font);

            // This stat and name are not from any card here, so the second draw shows that plain
            // strings passed to DrawCard are translated too.
            var emp = new[] { new CardInfoStat { stat = "Block cooldown", amount = "+0.5s" } };
            displayer.DrawCard(emp, "EMP", "Blocking pushes enemies away");
            Assert.Equal("ЭМИ", displayer.nameText.text);
            Assert.Equal("Блок отталкивает врагов ударной волной", displayer.effectText.text);
            // The six texts from the first draw are still children of the grid, so the new stat
            // name is at index 6.
            Assert.Equal("Откат блока", displayer.grid.GetComponentsInChildren<TMP_Text>()[6].text);
            // After two draws the sizes are still 40 × 0.96 and 30 × 0.92, so each draw scales
            // from the unscaled base rather than compounding on the previous draw's reduced size.
            Assert.Equal(40f * 0.96f, displayer.nameText.fontSize, 3);
            Assert.Equal(30f * 0.92f, displayer.effectText.fontSize, 3);
        }

        [Fact]
        public void A_russian_card_name_sent_to_the_dev_console_spawns_the_english_card()
        {
            int before = FindCards("EMP");
            // The name is sent in lowercase Russian. The count of cards named EMP must rise by
            // exactly one, so the input was resolved to the English card and that card was
            // spawned.
            DevConsole.Send("эми");
            Assert.Equal(before + 1, FindCards("EMP"));
        }

        /// <summary>
        /// Counts every CardInfo in the scene whose cardName equals this English name exactly.
        /// </summary>
        private static int FindCards(string name) => UnityEngine.Object.FindObjectsOfType<CardInfo>().Count(c => c.cardName == name);

        [Fact]
        public void A_card_bar_slot_shows_two_russian_letters()
        {
            var bar = Object("CardBar").AddComponent<CardBar>();
            bar.AddCard(Host.Card<UltraLaserCard>().GetComponent<CardInfo>());
            // Only the first child slot is read: AddCard must create it under the bar with a text
            // component holding two letters.
            Assert.Equal("Ул", bar.transform.GetChild(0).GetComponentInChildren<TMP_Text>().text);
        }

        [Fact]
        public void The_periodic_sweep_translates_menu_texts_but_not_what_is_typed_and_adds_the_cyrillic_fallback()
        {
            TextMeshProUGUI menu = Text("OPTIONS");
            var input = Object("Chat").AddComponent<TMP_InputField>();
            input.textComponent = Text("OPTIONS", input.gameObject);
            // The sweep is periodic, so twenty frames are stepped to be sure it has run at least
            // once on both texts.
            Host.Frames(20);

            Assert.Equal("НАСТРОЙКИ", menu.text);
            // The input field's text component also reads OPTIONS but must stay untouched, because
            // it holds what a player types.
            Assert.Equal("OPTIONS", input.textComponent.text);
            TMP_FontAsset fallback = CyrillicFontManager.GetOrCreateFallbackFont();
            // The fallback is first in the menu font's own fallback table and is also registered
            // in the global TMP_Settings list.
            Assert.Same(fallback, menu.font.fallbackFontAssetTable[0]);
            Assert.Contains(fallback, TMP_Settings.fallbackFontAssets);
            UnityEngine.Object.Destroy(menu.gameObject);
            UnityEngine.Object.Destroy(input.gameObject);
        }

        [Fact]
        public void Join_screen_point_and_menu_texts_are_translated_and_masked_ones_get_the_font_itself()
        {
            var ui = Object("UI").AddComponent<UIHandler>();
            ui.jointGameText = Text("", ui.gameObject);
            ui.gameOverText = Text("", ui.gameObject);
            // The join text is set with a newline, and both lines are translated while the line
            // break is kept in place.
            ui.ShowJoinGameText("PRESS JUMP\nTO JOIN", Color.white);
            Assert.Equal("НАЖМИ ПРЫЖОК\nЧТОБЫ ВОЙТИ", ui.jointGameText.text);
            // Assert.Same on the font itself, not on its fallback table, shows the join text's
            // font is replaced by the fallback font.
            Assert.Same(CyrillicFontManager.GetOrCreateFallbackFont(), ui.jointGameText.font);
            ui.DisplayScreenText(Color.white, "PICK PHASE", 1f);
            Assert.Equal("ВЫБОР КАРТ", ui.gameOverText.text);
            // Both DisplayScreenTextLoop overloads, with and without a colour, are checked, so
            // each must translate the text it sets.
            ui.DisplayScreenTextLoop("BLUE WINS!");
            Assert.Equal("ПОБЕДА СИНИХ!", ui.gameOverText.text);
            ui.DisplayScreenTextLoop(Color.white, "TIE");
            Assert.Equal("НИЧЬЯ", ui.gameOverText.text);

            var points = Object("Points").AddComponent<PointVisualizer>();
            points.text = Text("", points.gameObject);
            // The points text gets a Mask and a TMP sub-mesh child, the case in which the font is
            // swapped directly.
            points.text.gameObject.AddComponent<Mask>();
            var subMesh = Object("SubMesh", points.text.gameObject).AddComponent<TMP_SubMeshUI>();
            // The sub-mesh is switched back on before each call. After every PointVisualizer
            // method the text is Russian and the sub-mesh object has been deactivated, for all
            // four methods, including RoundOBlue as the game names it.
            foreach ((System.Action show, string russian) in new (System.Action, string)[]
            {
                (points.HalfOrange, "ПОЛОВИНА — ОРАНЖЕВЫЕ"), (points.RoundOrange, "РАУНД — ОРАНЖЕВЫЕ"),
                (points.HalfBlue, "ПОЛОВИНА — СИНИЕ"), (points.RoundOBlue, "РАУНД — СИНИЕ")
            })
            {
                subMesh.gameObject.SetActive(true);
                show();
                Assert.Equal(russian, points.text.text);
                Assert.False(subMesh.gameObject.activeSelf);
            }

            var page = Object("Page").AddComponent<ListMenuPage>();
            TextMeshProUGUI quit = Text("QUIT", page.gameObject);
            // Opening a menu page, toggling the escape menu and readying up each translate the
            // texts under their own object.
            page.Open();
            var esc = Object("Esc").AddComponent<EscapeMenuHandler>();
            TextMeshProUGUI resume = Text("RESUME", esc.gameObject);
            esc.ToggleEsc();
            var select = Object("Select").AddComponent<CharacterSelectionInstance>();
            TextMeshProUGUI team = Text("Team 1", select.gameObject);
            select.ReadyUp();
            Assert.Equal(new[] { "ВЫХОД", "ПРОДОЛЖИТЬ", "Команда 1" }, new[] { quit.text, resume.text, team.text });
            // The team label is set back to English and StartPicking is called with null, which
            // shows the translation is applied again on that call, not only once.
            team.text = "Team 2";
            select.StartPicking(null);
            Assert.Equal("Команда 2", team.text);
            // Every object this test created is destroyed so the periodic sweep and later tests do
            // not find it.
            foreach (Component c in new Component[] { ui, points, page, esc, select }) UnityEngine.Object.Destroy(c.gameObject);
        }

        /// <summary>
        /// Builds a card object with a CardVisuals child and the Canvas, Front, Background, Art
        /// chain under it. The Art area is 300 by 200 and holds a Sprite child, which is returned
        /// as oldSprite so tests can check that it gets hidden.
        /// </summary>
        private static CardVisuals CardWithArtArea(string cardName, out GameObject oldSprite)
        {
            var card = Object(cardName).AddComponent<CardInfo>();
            card.cardName = cardName;
            var visuals = Object("CardBase", card.gameObject).AddComponent<CardVisuals>();
            GameObject art = Object("Art", Object("Background", Object("Front", Object("Canvas", visuals.gameObject))));
            ((RectTransform)art.transform).sizeDelta = new Vector2(300f, 200f);
            oldSprite = Object("Sprite", art);
            return visuals;
        }

        [Fact]
        public void Card_art_comes_from_the_card_art_folder_or_the_generated_picture_dimmed_when_unselected()
        {
            CardVisuals grow = CardWithArtArea("Super Grow", out GameObject oldSprite);
            CardVisuals laser = CardWithArtArea("Ultra Laser", out _);
            // One frame lets the art replacement run on the newly built CardVisuals.
            Host.Frames(1);

            RawImage image = grow.GetComponentInChildren<RawImage>();
            // Super Grow's picture is 3 by 2 pixels and Ultra Laser's is 256 wide, so the two
            // cards get their art from different sources.
            Assert.Equal((3, 2), (image.texture.width, image.texture.height));
            Assert.False(oldSprite.activeSelf);
            // An unselected card shows the image dimmed to 0.45 grey at 0.9 alpha, and
            // ChangeSelected(true) brings it back to full white.
            Assert.Equal(new Color(0.45f, 0.45f, 0.45f, 0.9f), image.color);
            grow.ChangeSelected(true);
            Assert.Equal(Color.white, image.color);
            Assert.Equal(256, laser.GetComponentInChildren<RawImage>().texture.width);
            // The parent of CardVisuals is the card object itself, so the whole card is destroyed.
            UnityEngine.Object.Destroy(grow.transform.parent.gameObject);
            UnityEngine.Object.Destroy(laser.transform.parent.gameObject);
        }

        [Fact]
        public void A_card_without_art_gets_the_art_of_its_vanilla_card()
        {
            CardVisuals drill = CardWithArtArea("Super Drill", out _);
            Host.Frames(1);
            // Super Drill has no picture of its own here, so its CardInfo takes the art the host
            // provides for the vanilla drill card.
            Assert.Same(Host.ArtOfDrill, drill.GetComponentInParent<CardInfo>().cardArt);
            UnityEngine.Object.Destroy(drill.transform.parent.gameObject);
        }

        [Fact]
        public void The_unbound_menu_slider_sets_the_intensity_kept_by_player_prefs()
        {
            // The slider is found by the name of its root object, the Russian settings menu, and
            // Single fails if there are none or several.
            Slider slider = UnityEngine.Object.FindObjectsOfType<Slider>().Single(s => s.transform.root.name == "Настройки Эффектов [CR]");
            slider.value = 40f;
            Assert.Equal(40f, VisualEffectsSettings.IntensityPercent);
            Assert.Equal(40f, PlayerPrefs.GetFloat("ChaosRuPack_EffectsIntensity"));
            // The value is also written to the host's PlayerPrefs.txt as the key, a tab and the
            // value.
            Assert.Contains("ChaosRuPack_EffectsIntensity\t40", System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "PlayerPrefs.txt")));
        }

        [Fact]
        public void The_visual_feel_option_gets_one_slider_row_that_sets_the_intensity()
        {
            VisualEffectsSettings.IntensityPercent = 40f;
            GameObject options = Object("Options");
            var button = Object("VisualFeel", options).AddComponent<OptionsButton>();
            Text("VISUAL FEEL", button.gameObject);
            Object("Slider", button.gameObject).AddComponent<Slider>();
            button.settingsTarget = OptionsButton.SettingsTarget.VisualFeels;
            // Toggling the object active twice runs its enable path twice. The two-child count
            // below shows the slider row is still added only once.
            button.gameObject.SetActive(false);
            button.gameObject.SetActive(true);
            button.gameObject.SetActive(false);
            button.gameObject.SetActive(true);
            Host.Frames(1);

            Assert.Equal(2, options.transform.childCount);
            Transform row = options.transform.GetChild(1);
            Assert.Equal("ChaosRuPack_EffectsSlider", row.name);
            // The row is a new object, not a copy carrying an OptionsButton, so clicking it does
            // not act as the original option.
            Assert.Null(row.GetComponent<OptionsButton>());
            Assert.Equal("ТРЯСКА И ЭФФЕКТЫ: 40%", row.GetComponentInChildren<TMP_Text>().text);
            Slider slider = row.GetComponentInChildren<Slider>();
            // The label shows the percent, while the slider works in 0 to 1: 40 percent reads as
            // 0.4, and setting 0.7 stores 70.
            Assert.Equal(0.4f, slider.value, 4);
            slider.value = 0.7f;
            Assert.Equal(70f, VisualEffectsSettings.IntensityPercent);
            UnityEngine.Object.Destroy(options);
        }

        [Fact]
        public void At_zero_intensity_game_feel_shakes_grid_pulses_and_hit_particles_are_skipped()
        {
            // At 0 percent every game feel entry point and effect call below is made once, and
            // none of them may record anything.
            VisualEffectsSettings.IntensityPercent = 0f;
            // The recorded force and amount are cleared first so that any write during the calls
            // would show up in the check.
            GamefeelManager.lastDirectionForce = Vector2.zero;
            GamefeelManager.lastAmount = 0f;
            var shaker = Object("Shaker").AddComponent<Screenshaker>();
            var aberration = shaker.gameObject.AddComponent<ChomaticAberrationFeeler>();
            var addShake = shaker.gameObject.AddComponent<AddShake>();
            var objectShake = shaker.gameObject.AddComponent<ObjectShake>();
            var grid = shaker.gameObject.AddComponent<GridVisualizer>();
            var particles = shaker.gameObject.AddComponent<DynamicParticles>();

            GamefeelManager.GameFeel(Vector2.right);
            GamefeelManager.AddGameFeel(Vector2.right);
            GamefeelManager.AddUIGameFeel(Vector2.right);
            GamefeelManager.AddUIGameFeelOverTime(1f, 1f);
            shaker.OnGameFeel(Vector2.right);
            shaker.OnUIGameFeel(Vector2.right);
            aberration.OnGameFeel(Vector2.right);
            aberration.OnUIGameFeel(Vector2.right);
            addShake.DoShake();
            grid.BulletCall(Vector2.zero);
            particles.PlayBulletHit(10f, new HitInfo());
            Host.Frames(1);

            Assert.Equal((Vector2.zero, 0f), (GamefeelManager.lastDirectionForce, GamefeelManager.lastAmount));
            Assert.Equal((Vector2.zero, Vector2.zero), (shaker.lastShake, aberration.lastFeel));
            Assert.Equal((0, 0, 0, 0f), (addShake.shakes, objectShake.shakes, grid.pulses, particles.lastDamage));
            // ObjectShake is never called directly here, yet its global multiplier ends at 0,
            // matching the 0 percent intensity.
            Assert.Equal(0f, objectShake.globalMultiplier);
            UnityEngine.Object.Destroy(shaker.gameObject);
        }

        [Fact]
        public void At_half_intensity_game_feel_shakes_and_hit_particles_are_halved()
        {
            // At 50 percent each input of 10 must be recorded as 5: by GameFeel,
            // AddUIGameFeelOverTime, ShakeInternal, the aberration feeler and the hit particles.
            VisualEffectsSettings.IntensityPercent = 50f;
            var shaker = Object("Shaker").AddComponent<Screenshaker>();
            var aberration = shaker.gameObject.AddComponent<ChomaticAberrationFeeler>();
            var objectShake = shaker.gameObject.AddComponent<ObjectShake>();
            var particles = shaker.gameObject.AddComponent<DynamicParticles>();

            GamefeelManager.GameFeel(new Vector2(10f, 0f));
            Assert.Equal(5f, GamefeelManager.lastDirectionForce.x, 4);
            GamefeelManager.AddUIGameFeelOverTime(10f, 1f);
            Assert.Equal(5f, GamefeelManager.lastAmount, 4);
            shaker.ShakeInternal(new Vector2(10f, 0f));
            aberration.OnGameFeel(new Vector2(10f, 0f));
            particles.PlayBulletHit(10f, new HitInfo());
            Host.Frames(1);

            Assert.Equal((5f, 5f, 5f), (shaker.lastShake.x, aberration.lastFeel.x, particles.lastDamage));
            // ObjectShake still counts one shake but carries a 0.5 global multiplier, so intensity
            // scales its shakes rather than skipping them.
            Assert.Equal((1, 0.5f), (objectShake.shakes, objectShake.globalMultiplier));
            UnityEngine.Object.Destroy(shaker.gameObject);
        }
    }
}
