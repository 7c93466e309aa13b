// Stand-in for the game's player classes (Player, PlayerManager, CharacterData, HealthHandler,
// CharacterStatModifiers, GeneralInput, Block, WeaponHandler, Gravity, MainCam, TimeHandler).
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public CharacterData data;
    public int teamID;
    public int playerID;
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    private void Awake() => instance = this;
}

public class CharacterData : MonoBehaviour
{
    public WeaponHandler weaponHandler;
    public HealthHandler healthHandler;
    public CharacterStatModifiers stats;
    public Block block;
    public GeneralInput input;
    public PhotonView view;
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public bool isGrounded = true;
    public bool isSilenced;
}

public class HealthHandler : MonoBehaviour
{
    // The player's velocity as forces leave it.
    public Vector2 velocity;

    private CharacterData Data => GetComponent<CharacterData>();

    /// <summary>
    /// Takes the damage vector's length off health; at 0 the player dies.
    /// </summary>
    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        CharacterData data = Data;
        if (data == null || data.dead) return;
        data.health = Mathf.Max(0f, data.health - damage.magnitude);
        if (data.health <= 0f) data.dead = true;
    }

    public void TakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Force, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        velocity += force;
    }

    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Force, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        TakeForce(force, forceMode, forceIgnoreMass, ignoreBlock, setFlying);
    }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f;
    public float movementSpeed = 1f;
    public float lifeSteal;
    public float slow;

    public void AddSlowAddative(float slowToAdd, float maxValue = 1f, bool isFastSlow = false)
    {
        if (slow < maxValue) slow = Mathf.Min(slow + slowToAdd, maxValue);
    }
}

public class GeneralInput : MonoBehaviour
{
    public enum InputType { Keyboard, Either }

    public InputType inputType;
    public Vector3 direction;
    public Vector3 aimDirection;
    public bool shootWasPressed;
    public bool shootIsPressed;
}

public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType { Default }
}

public class Block : MonoBehaviour
{
    // Invoked by the host when the player blocks.
    public Action<BlockTrigger.BlockTriggerType> BlockAction;
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class Gravity : MonoBehaviour { }

public class ApplyCardStats : MonoBehaviour { }

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera cam;

    private void Awake() => instance = this;
}

public static class TimeHandler
{
    public static float deltaTime => Time.deltaTime;
}
