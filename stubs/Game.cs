// Stand-in for the game, which cannot run here: the types that the plug-in calls, in the global namespace as
// the callers name them, each doing the plain version of what its name says.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Damageable
{
    void Damage(DamageInfo info);
    GameObject GetGameObject();

    public class DamageInfo
    {
        public float amount;
        public Vector3 position, force, direction;
        public GameObject sourceObject;
        public bool hasKilled;

        public static DamageInfo CreateDamageInfo(float amount, string type, List<string> tags, object source)
            => new() { amount = amount };
    }
}

public class GameEntity : MonoBehaviour, Damageable
{
    public float health = 10f;
    // What AddForce has given it.
    public Vector3 knockback;

    public bool IsDead() => health <= 0f;

    public void Damage(Damageable.DamageInfo info)
    {
        if (IsDead()) return;
        health = Mathf.Max(0f, health - info.amount);
        info.hasKilled = IsDead();
    }

    public GameObject GetGameObject() => gameObject;

    public void AddForce(Vector3 force, string source) => knockback += force;
}

public class Denizen : GameEntity { }

public class Hitbox : MonoBehaviour
{
    public GameEntity entity;

    public GameEntity GetGameEntity() => entity;

    public void Damage(Damageable.DamageInfo info) => entity.Damage(info);
}

public class ENT_Player : GameEntity
{
    public static ENT_Player playerObject;

    public Camera cam;
    public CharacterController cCon;
    public float jumpHeight = 1f, speedMult = 1f;
    public bool hanging;
    // Game time until which falls do no damage.
    public float noFallDamageUntil;
    // Metres per physics step.
    Vector3 vel;

    void Awake() => playerObject = this;

    public void SetSpeedMult(float mult) => speedMult = mult;
    public bool IsHanging() => hanging;
    public void DropHang(float delay, float force, bool jump, string reason, bool sound) => hanging = false;
    public void AddIgnoreFallDamageTime(float seconds) => noFallDamageUntil = Mathf.Max(noFallDamageUntil, Time.time + seconds);

    void FixedUpdate() => Move();

    // Gravity, then the stored velocity through the controller; the ground stops the fall.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Move()
    {
        vel.y -= 9.81f * Time.fixedDeltaTime * Time.fixedDeltaTime;
        if ((cCon.Move(vel) & CollisionFlags.Below) != 0) vel.y = 0f;
    }
}

public class CL_GameManager : MonoBehaviour
{
    public static CL_GameManager gMan;

    public bool isPaused, lockPlayerInput;
    float unfreezeAt = -1f;

    void Awake() => gMan = this;

    // Runs the game at the given time scale for that many real seconds.
    public void FreezeForTime(float seconds, float scale)
    {
        Time.timeScale = scale;
        unfreezeAt = Time.unscaledTime + seconds;
    }

    void Update()
    {
        if (unfreezeAt < 0f || Time.unscaledTime < unfreezeAt) return;
        Time.timeScale = 1f;
        unfreezeAt = -1f;
    }
}

public class WorldLoader : MonoBehaviour
{
    public static WorldLoader instance;

    void Awake() => instance = this;
}

public static class CL_CameraControl
{
    public static Action<float> Shake;
}

public static class InputManager
{
    public class Axis
    {
        public Vector2 vector;
    }

    static float Held(KeyCode key) => Input.GetKey(key) ? 1f : 0f;

    // "Move" comes from W, A, S and D.
    public static Axis GetVector(string name)
        => new() { vector = name == "Move" ? new Vector2(Held(KeyCode.D) - Held(KeyCode.A), Held(KeyCode.W) - Held(KeyCode.S)) : Vector2.zero };
}
