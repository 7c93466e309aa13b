// Stand-in for the game's game-feel and shake parts (GamefeelManager, Screenshaker,
// ChomaticAberrationFeeler, AddShake, ObjectShake, GridVisualizer, DynamicParticles): each keeps
// the force, amount or damage it was given.
using System.Runtime.CompilerServices;
using UnityEngine;

public class GamefeelManager : MonoBehaviour
{
    public static Vector2 lastDirectionForce;
    public static float lastAmount;

    /// <summary>
    /// The game's manager hands each feel on to its registered feelers, such as Screenshaker; these
    /// statics only store the last vector and forward nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void GameFeel(Vector2 directionForce) => lastDirectionForce = directionForce;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddGameFeel(Vector2 directionForce) => lastDirectionForce = directionForce;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddUIGameFeel(Vector2 directionForce) => lastDirectionForce = directionForce;

    /// <summary>
    /// The time argument is ignored, so nothing is spread over time.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddUIGameFeelOverTime(float amount, float time) => lastAmount = amount;
}

public class Screenshaker : MonoBehaviour
{
    public Vector2 lastShake;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGameFeel(Vector2 feelDirection) => lastShake = feelDirection;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnUIGameFeel(Vector2 feelDirection) => lastShake = feelDirection;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShakeInternal(Vector2 direction) => lastShake = direction;
}

public class ChomaticAberrationFeeler : MonoBehaviour
{
    public Vector2 lastFeel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGameFeel(Vector2 feelDirection) => lastFeel = feelDirection;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnUIGameFeel(Vector2 feelDirection) => lastFeel = feelDirection;
}

public class AddShake : MonoBehaviour
{
    public int shakes;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoShake() => shakes++;
}

public class ObjectShake : MonoBehaviour
{
    public float globalMultiplier = 1f;
    public int shakes;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() => shakes++;
}

public class GridVisualizer : MonoBehaviour
{
    public int pulses;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletCall(Vector2 position) => pulses++;
}

public class DynamicParticles : MonoBehaviour
{
    public float lastDamage;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayBulletHit(float damage, HitInfo hit) => lastDamage = damage;
}
