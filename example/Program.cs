// Starts the mod as BepInEx and Unity would: the plugin goes on a GameObject (Awake runs), and the
// first frames run its Start.
using ChaosRuPack;
using UnityEngine;

var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<ChaosRuPackPlugin>();
for (int i = 0; i < 3; i++)
{
    Time.RunFrame(0.02f);
}
