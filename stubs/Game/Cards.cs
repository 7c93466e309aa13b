// Stand-in for the game's cards and their UI (CardInfo, CardInfoStat, CardThemeColor, CardChoice,
// CardInfoDisplayer, CardBar, CardVisuals, DevConsole). Patched methods have plain bodies that
// show the patched arguments.
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }

    public string cardName = "";
    public string cardDestription = "";
    public CardInfoStat[] cardStats = new CardInfoStat[0];
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public GameObject cardArt;
    public bool allowMultiple;
}

public class CardInfoStat
{
    public enum SimpleAmount { notAssigned, aLittleBitOf, Some, aLotOf, aHugeAmountOf }

    public bool positive;
    public string stat = "";
    public string amount = "";
    public SimpleAmount simepleAmount;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetSimpleAmount()
    {
        switch (simepleAmount)
        {
            case SimpleAmount.aLittleBitOf: return "A little bit of";
            case SimpleAmount.Some: return "Some";
            case SimpleAmount.aLotOf: return "A lot of";
            case SimpleAmount.aHugeAmountOf: return "A huge amount of";
            default: return "";
        }
    }
}

public class CardThemeColor
{
    public enum CardThemeColorType { DestructiveRed, FirepowerYellow, DefensiveBlue, TechWhite, EvilPurple, PoisonGreen, MagicPink, ColdBlue }
}

public class CardChoice : MonoBehaviour
{
    public static CardChoice instance;
    public CardInfo[] cards = new CardInfo[0];

    private void Awake() => instance = this;
}

public class CardInfoDisplayer : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI effectText;
    // The template of a stat row: its first text shows the stat, its second the amount.
    public GameObject statObject;
    public GameObject grid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrawCard(CardInfoStat[] stats, string cardName, string description)
    {
        nameText.text = cardName;
        effectText.text = description;
        foreach (CardInfoStat stat in stats)
        {
            TMP_Text[] texts = Instantiate(statObject, grid.transform).GetComponentsInChildren<TMP_Text>(true);
            texts[0].text = stat.stat;
            texts[1].text = stat.simepleAmount != CardInfoStat.SimpleAmount.notAssigned ? stat.GetSimpleAmount() : stat.amount;
        }
    }
}

public class CardBar : MonoBehaviour
{
    // Adds a slot titled with the card's first two letters.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddCard(CardInfo card)
    {
        var slot = new GameObject("CardBarButton");
        slot.transform.SetParent(transform, false);
        var title = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        title.transform.SetParent(slot.transform, false);
        title.text = new string(card.cardName.Take(2).ToArray()).ToUpper();
    }
}

public class CardVisuals : MonoBehaviour
{
    public bool isSelected;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeSelected(bool setSelected) => isSelected = setSelected;
}

public static class DevConsole
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Send(string message) => SpawnCard(message);

    /// <summary>
    /// Spawns a copy of the dealt card of that name, when there is one.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SpawnCard(string message)
    {
        CardInfo card = CardChoice.instance?.cards.FirstOrDefault(c => string.Equals(c.cardName, message.Trim(), System.StringComparison.OrdinalIgnoreCase));
        if (card != null) Object.Instantiate(card.gameObject);
    }
}
