// Stand-in for the game's characters: creatures and the player, their motion, the tame's AI and its commands.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> characters = new List<Character>();

    public string m_name = "";
    public float m_walkSpeed = 2f;
    public float m_health = 10f;
    public bool m_tamed;
    /// <summary>Where the character walks, set by its AI or the player's controls.</summary>
    public Vector3 m_moveDir;

    private Rigidbody m_body;
    private ZSyncAnimation m_zanim;
    private CapsuleCollider m_collider;

    protected virtual void Awake()
    {
        m_body = GetComponent<Rigidbody>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_collider = GetComponent<CapsuleCollider>();
        characters.Add(this);
    }

    public static List<Character> GetAllCharacters() => characters;

    public CapsuleCollider GetCollider() => m_collider;
    public virtual bool IsPlayer() => false;
    public bool IsTamed() => m_tamed;
    public bool IsDead() => m_health <= 0f;
    public Vector3 GetCenterPoint() => m_collider.bounds.center;
    public float GetRadius() => m_collider.bounds.extents.x;
    public Vector3 GetVelocity() => m_body.linearVelocity;
    public BaseAI GetBaseAI() => GetComponent<BaseAI>();
    public string GetHoverName() => Localization.instance.Localize(m_name);

    /// <summary>The name line and, for a tame, the pet line.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() =>
        GetHoverName() + (IsTamed() ? Localization.instance.Localize("\n[<color=yellow><b>$KEY_Use</b></color>] $hud_pet") : "");

    protected virtual void FixedUpdate() => UpdateMotion(Time.fixedDeltaTime);

    /// <summary>Walks the body along the move direction; the vertical speed is left to gravity.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMotion(float dt)
    {
        Vector3 velocity = m_moveDir * m_walkSpeed;
        velocity.y = m_body.linearVelocity.y;
        m_body.linearVelocity = velocity;
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    public float m_maxInteractDistance = 5f;
    public GameObject m_hovering;
    public Vector3 m_lookDir = Vector3.forward;
    public bool m_attached;

    private bool m_useWasDown, m_attack, m_block, m_teleporting;

    public override bool IsPlayer() => true;
    public Vector3 GetEyePoint() => transform.position + Vector3.up * 1.6f;
    public Vector3 GetLookDir() => m_lookDir;
    public bool IsAttached() => m_attached;
    public bool IsTeleporting() => m_teleporting;
    public bool InAttack() => m_attack;
    public bool IsBlocking() => m_block;

    /// <summary>The use key interacts with the hovered object: hold is false on the press, true while it stays down.</summary>
    private void Update()
    {
        bool use = ZInput.GetButton("Use");
        if (use && m_hovering != null) Interact(m_hovering, m_useWasDown, false);
        m_useWasDown = use;
    }

    protected override void FixedUpdate()
    {
        m_teleporting = false;
        base.FixedUpdate();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Interact(GameObject go, bool hold, bool alt) => go.GetComponentInParent<Interactable>()?.Interact(this, hold, alt);

    /// <summary>This frame's input: the walking direction, attacks and blocks.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold, bool block, bool blockHold)
    {
        m_moveDir = movedir;
        m_attack = attack || attackHold || secondaryAttack || secondaryAttackHold;
        m_block = block || blockHold;
    }

    /// <summary>Moves the player there; the teleport lasts until the next physics step.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TeleportTo(Vector3 pos)
    {
        transform.position = pos;
        m_teleporting = true;
        return true;
    }
}

public class BaseAI : MonoBehaviour
{
    private void FixedUpdate() => UpdateAI(Time.fixedDeltaTime);

    /// <summary>A following tame walks toward the player it follows until it is within 3 m.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UpdateAI(float dt)
    {
        string follow = GetComponent<ZNetView>().GetZDO().GetString(ZDOVars.s_follow);
        Character owner = follow == "" ? null : Character.GetAllCharacters().Find(c => c.IsPlayer() && c.m_name == follow);
        Vector3 toOwner = owner == null ? Vector3.zero : owner.transform.position - transform.position;
        toOwner.y = 0f;
        GetComponent<Character>().m_moveDir = toOwner.magnitude > 3f ? toOwner.normalized : Vector3.zero;
        return true;
    }
}

public interface Interactable
{
    bool Interact(Player user, bool hold, bool alt);
}

public class Tameable : MonoBehaviour, Interactable
{
    public bool m_commandable = true;
    public Player m_rider;

    public bool HaveRider() => m_rider != null;

    /// <summary>A press makes a commandable tame follow the user, or stay when it already follows.</summary>
    public bool Interact(Player user, bool hold, bool alt)
    {
        if (hold || alt) return false;
        if (!m_commandable) return true;
        ZDO zdo = GetComponent<ZNetView>().GetZDO();
        zdo.Set(ZDOVars.s_follow, zdo.GetString(ZDOVars.s_follow) == "" ? user.m_name : "");
        return true;
    }
}
