// Stand-in for UnboundLib: CustomCard and its BuildCard, the settings menu registry (Unbound) and
// MenuHandler's text and slider builders.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnboundLib
{
    public static class Unbound
    {
        /// <summary>
        /// Makes the menu's GameObject and builds its contents with guiAction.
        /// </summary>
        public static void RegisterMenu(string name, UnityAction buttonAction, Action<GameObject> guiAction, GameObject parentForMenu = null, bool showInPauseMenu = false)
        {
            // buttonAction and showInPauseMenu are ignored and guiAction runs at once on a bare
            // GameObject, where UnboundLib lists the menu under a button in its mod options.
            var menu = new GameObject(name, typeof(RectTransform));
            if (parentForMenu != null) menu.transform.SetParent(parentForMenu.transform, false);
            guiAction(menu);
        }
    }
}

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }
        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);
        public abstract void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract GameObject GetCardArt();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        public virtual string GetModName() => "";

        /// <summary>
        /// Builds the card's template GameObject, lets the card set it up, fills its CardInfo and
        /// adds it to the cards the game deals.
        /// </summary>
        public static void BuildCard<T>() where T : CustomCard
        {
            var go = new GameObject(typeof(T).Name);
            var cardInfo = go.AddComponent<CardInfo>();
            var gun = go.AddComponent<Gun>();
            var cardStats = go.AddComponent<ApplyCardStats>();
            var statModifiers = go.AddComponent<CharacterStatModifiers>();
            var block = go.AddComponent<Block>();
            CustomCard card = go.AddComponent<T>();
            card.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            cardInfo.cardName = card.GetTitle();
            cardInfo.cardDestription = card.GetDescription();
            cardInfo.cardStats = card.GetStats();
            cardInfo.rarity = card.GetRarity();
            cardInfo.colorTheme = card.GetTheme();
            cardInfo.cardArt = card.GetCardArt();
            DontDestroyOnLoad(go);
            // With no CardChoice.instance the card joins no deck; UnboundLib instead copies the
            // game's card template and registers the card through its card manager.
            if (CardChoice.instance != null) CardChoice.instance.cards = CardChoice.instance.cards.Append(cardInfo).ToArray();
        }
    }
}

namespace UnboundLib.Utils.UI
{
    public static class MenuHandler
    {
        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uGUI, int fontSize = 60, bool forceUpper = true)
        {
            var go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            uGUI = go.AddComponent<TextMeshProUGUI>();
            uGUI.text = forceUpper ? text.ToUpper() : text;
            uGUI.fontSize = fontSize;
            return go;
        }

        /// <summary>
        /// A labelled slider; each change of its value reaches onValueChangedAction.
        /// </summary>
        public static GameObject CreateSlider(string text, GameObject parent, int fontSize, float minValue, float maxValue, float defaultValue, UnityAction<float> onValueChangedAction, out Slider slider, bool wholeNumbers = false)
        {
            var go = new GameObject("Slider", typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            CreateText(text, go, out TextMeshProUGUI _, fontSize, false);
            slider = new GameObject("Slider", typeof(RectTransform)).AddComponent<Slider>();
            slider.transform.SetParent(go.transform, false);
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.wholeNumbers = wholeNumbers;
            slider.value = defaultValue;
            slider.onValueChanged.AddListener(onValueChangedAction);
            return go;
        }
    }
}
