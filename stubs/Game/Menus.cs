// Stand-in for the game's menus and screen texts (UIHandler, PointVisualizer, ListMenuPage,
// EscapeMenuHandler, CharacterSelectionInstance, OptionsButton, GeneralParticleSystem). Patched
// methods have plain bodies that write the texts they are given.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class UIHandler : MonoBehaviour
{
    public TextMeshProUGUI jointGameText;
    public TextMeshProUGUI gameOverText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowJoinGameText(string text, Color color) => jointGameText.text = text;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayScreenText(Color color, string text, float speed) => gameOverText.text = text;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayScreenTextLoop(string text) => gameOverText.text = text;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayScreenTextLoop(Color color, string text) => gameOverText.text = text;
}

public class PointVisualizer : MonoBehaviour
{
    public TextMeshProUGUI text;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HalfOrange() => text.text = "HALF ORANGE";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RoundOrange() => text.text = "ROUND ORANGE";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HalfBlue() => text.text = "HALF BLUE";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RoundOBlue() => text.text = "ROUND BLUE";
}

public class ListMenuPage : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Open() => gameObject.SetActive(true);
}

public class EscapeMenuHandler : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleEsc() => gameObject.SetActive(true);
}

public class CharacterSelectionInstance : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartPicking(Player pickingPlayer) => gameObject.SetActive(true);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReadyUp() { }
}

public class OptionsButton : MonoBehaviour
{
    public enum SettingsTarget { Resolution, VisualFeels }

    public SettingsTarget settingsTarget;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable() { }
}

public class GeneralParticleSystem : MonoBehaviour { }
