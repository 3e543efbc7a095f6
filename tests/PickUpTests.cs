/*
 * Exercises the tame pick-up plugin end to end against a single shared player at the origin, with
 * the plugin loaded once by the static constructor. Each test spawns tames in front of the player,
 * presses or releases the use key, sets movement and attack through SetControls, and advances time
 * in fixed 0.02 s frames. It then reads the results from the tame's ZDO, its Rigidbody, its
 * collision state, its hover text or console output. Dispose runs after every test: it releases
 * all input and untames leftover creatures so that listings in later tests contain only their own
 * tames.
 */
using System;
using System.IO;
using System.Linq;
using Jotunn.Managers;
using PickUpTames;
using UnityEngine;
using Xunit;

// The plugin's state and its patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plugin once as the start does, then drives the game through the use key, SetControls and frames.</summary>
public class PickUpTests : IDisposable
{
    /// <summary>
    /// Deleted before the plugin loads, so the plugin writes default settings for the first test to
    /// read back.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/Zenverel.PickUpTames.cfg";
    /// <summary>
    /// The holder entry stores the session ID of whoever carries the tame. The heartbeat stores
    /// ZNet time in ticks.
    /// </summary>
    private static readonly int HolderKey = "Zenverel.PickUpTames.Holder".GetStableHashCode();
    private static readonly int HeartbeatKey = "Zenverel.PickUpTames.Heartbeat".GetStableHashCode();
    private static readonly long Me = ZDOMan.GetSessionID();
    /// <summary>
    /// Any session ID other than Me stands for a second client.
    /// </summary>
    private const long Other = 42L;
    private static readonly Player player;

    /// <summary>
    /// The player, the local-player reference and the camera are all created before the Plugin
    /// component is added.
    /// </summary>
    static PickUpTests()
    {
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        player = Prefabs.SpawnPlayer(Vector3.zero);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>Takes this test's tames out of the next one's world.</summary>
    public void Dispose()
    {
        LetGo();
        foreach (Character c in Character.GetAllCharacters().Where(c => !c.IsPlayer())) c.m_tamed = false;
    }

    /// <summary>Lets go of every key and menu, and puts the player back at the origin.</summary>
    private static void LetGo()
    {
        // The release and the closed menu need a few frames (0.1 s is 5) for the plugin to see
        // them and drop any held tame before the player is moved back.
        Use(false);
        InventoryGui.m_visible = false;
        Controls();
        Frames(0.1f);
        player.transform.position = Vector3.zero;
        // Undoes the 60 m/s speed set by the outrun case.
        player.m_walkSpeed = 4f;
    }

    private static void Frames(float seconds)
    {
        // One frame is 0.02 s. Rounding turns 0.04 into 2 frames and 0.4 into 20, even when the
        // float division lands just below a whole number.
        for (int i = 0; i < Math.Round(seconds / 0.02f); i++) Frame.Run(0.02f);
    }

    private static void Use(bool down) => ZInput.SetButton("Use", down);

    private static void Controls(Vector3 move = default, bool attack = false, bool attackHold = false) =>
        player.SetControls(move, attack, attackHold, false, false, false, false);

    /// <summary>
    /// The tame stands on the z axis in front of the player, with its centre at half its height.
    /// Both the look direction and the hover target point at it, so the use key acts on it.
    /// </summary>
    private static Character Tame(float z, float height = 1f)
    {
        Character tame = Prefabs.SpawnTame("Boar", new Vector3(0f, 0f, z), height);
        player.m_lookDir = (tame.GetCenterPoint() - player.GetEyePoint()).normalized;
        player.m_hovering = tame.gameObject;
        return tame;
    }

    /// <summary>Holds E on the tame past the hold time; true when it is picked up.</summary>
    private static bool Hold(Character tame)
    {
        // Re-targets, so Hold also works on a tame that was not the last one spawned. 0.4 s is 20
        // frames, past the 0.3 s default hold time. The key stays down until the caller releases
        // it.
        player.m_hovering = tame.gameObject;
        Use(true);
        Frames(0.4f);
        return TameCarry.IsHolding;
    }

    private static ZDO Zdo(Character c) => c.GetComponent<ZNetView>().GetZDO();
    /// <summary>
    /// An empty string means the tame is not following anyone.
    /// </summary>
    private static string Follow(Character c) => Zdo(c).GetString(ZDOVars.s_follow);
    /// <summary>
    /// True while physics collisions between the tame's collider and the player's are switched off.
    /// </summary>
    private static bool Ignored(Character c) => Physics.GetIgnoreCollision(c.GetCollider(), player.GetCollider());

    /// <summary>1 for a body standing upright, less as it leans.</summary>
    private static float Upright(Character c) => Vector3.Dot(c.transform.rotation * Vector3.up, Vector3.up);

    /// <summary>
    /// `Console` here is the game console, while System.Console.Out is swapped to capture its text.
    /// The finally block restores stdout even when the command throws.
    /// </summary>
    private static string ConsoleOutput(string line)
    {
        var output = new StringWriter();
        TextWriter stdout = System.Console.Out;
        System.Console.SetOut(output);
        try { Console.instance.TryRunCommand(line); }
        finally { System.Console.SetOut(stdout); }
        return output.ToString();
    }

    [Fact]
    public void LoadingBindsSettingsTranslationsAndCommand()
    {
        string config = File.ReadAllText(ConfigPath);
        Assert.Contains("HoldToPickUpSeconds = 0.3", config);
        Assert.Contains("LogPickUps = false", config);
        Assert.Equal("Hold, Pick up, Follow, Stay",
            Localization.instance.Localize("$pickuptames_hold, $pickuptames_pickup, $pickuptames_follow, $pickuptames_stay"));
        Assert.Contains(CommandManager.Instance.CustomCommands, c => c.Name == "pickuptames");
    }

    [Fact]
    public void TapIsReplayedAsTheGamesInteraction()
    {
        Character tame = Tame(2f);
        // 0.1 s is under the hold time, so nothing has happened yet. The game's interaction only
        // takes effect two frames after the release.
        Use(true);
        Frames(0.1f);
        Assert.Equal("", Follow(tame));
        Use(false);
        Frames(0.04f);
        Assert.Equal(player.m_name, Follow(tame));
        Assert.False(TameCarry.IsHolding);
    }

    [Fact]
    public void HoldPicksUp()
    {
        Character tame = Tame(2f);
        // Ownership starts with the other client; the pick-up has to take it over.
        Zdo(tame).SetOwner(Other);
        Assert.True(Hold(tame));
        Assert.Equal(Me, Zdo(tame).GetLong(HolderKey));
        Assert.Equal(Me, Zdo(tame).GetOwner());
        Assert.False(tame.GetComponent<Rigidbody>().useGravity);
        Assert.True(Ignored(tame));
        Assert.Equal("", Follow(tame));
    }

    [Fact]
    public void CarriedTameFollowsTheLookAndTheWalkWithoutItsAI()
    {
        Character tame = Tame(2f);
        // Following is set before the pick-up and cleared by it.
        Zdo(tame).Set(ZDOVars.s_follow, player.m_name);
        Hold(tame);
        long grabbed = Zdo(tame).GetLong(HeartbeatKey);
        Frames(1.5f);
        Vector3 ahead = tame.GetCenterPoint() - player.GetEyePoint();
        ahead.y = 0f;
        // A dot product above 1 means the tame is carried more than 1 m ahead along the horizontal
        // look direction.
        Assert.True(Vector3.Dot(ahead, player.GetLookDir()) > 1f);
        Assert.True(tame.transform.position.y > player.transform.position.y + 0.45f);
        // After 1.5 s of frames, the heartbeat must have advanced by at least 1 s, so it is
        // refreshed while held.
        Assert.True(Zdo(tame).GetLong(HeartbeatKey) >= grabbed + TimeSpan.FromSeconds(1).Ticks);
        Assert.False(tame.GetBaseAI().UpdateAI(0.02f));

        // Walking at 4 m/s for 1.5 s moves the player about 6 m along x. The tame must keep this
        // same x offset within 0.05 m.
        float behind = player.transform.position.x - tame.transform.position.x;
        Controls(new Vector3(1f, 0f, 0f));
        Frames(1.5f);
        Assert.True(player.transform.position.x > 5f);
        Assert.InRange(player.transform.position.x - tame.transform.position.x - behind, -0.05f, 0.05f);
        Assert.True(TameCarry.IsHolding);
    }

    [Fact]
    public void ReleasePutsTheTameDownUpright()
    {
        Character tame = Tame(2f);
        Hold(tame);
        Controls(new Vector3(1f, 0f, 0f));
        Frames(0.2f);
        // Walking while carried tilts the tame. After release it has to land at y = 0 and stand
        // upright again.
        Assert.True(Upright(tame) < 0.99f);
        Use(false);
        Controls();
        Frames(1f);
        Assert.False(TameCarry.IsHolding);
        Assert.Equal(0L, Zdo(tame).GetLong(HolderKey));
        Assert.True(tame.GetComponent<Rigidbody>().useGravity);
        Assert.Equal(0f, tame.transform.position.y);
        Assert.True(Upright(tame) > 0.9999f);
        Assert.False(Ignored(tame));
    }

    [Fact]
    public void HoverTextOffersThePickUp()
    {
        Character tame = Tame(2f);
        string[] lines = tame.GetHoverText().Split('\n');
        // While not following, the tap offers Follow. Once following, it offers Stay. While held,
        // there is no hover text at all.
        Assert.Equal(new[] { "Boar", "[<color=yellow><b>E</b></color>] Pet + Follow", "[<color=yellow><b>Hold E</b></color>] Pick up" }, lines);
        Zdo(tame).Set(ZDOVars.s_follow, player.m_name);
        Assert.EndsWith("Pet + Stay", tame.GetHoverText().Split('\n')[1]);
        Hold(tame);
        Assert.Equal("", tame.GetHoverText());
    }

    [Fact]
    public void ConsoleCommandDescribesHoldTimeHeldAndNearbyTames()
    {
        Character held = Tame(2f);
        Hold(held);
        // The 30 m tame is absent from the expected listing. The 10 m tame of size 2 is listed as
        // in range but too far to lift.
        Tame(10f, 2f);
        Tame(30f);
        Character ridden = Tame(4f);
        ridden.GetComponent<Tameable>().m_rider = player;
        Character other = Tame(5f);
        Zdo(other).SetOwner(Other);
        Zdo(other).Set(HolderKey, Other);
        Zdo(other).Set(HeartbeatKey, ZNet.instance.GetTime().Ticks);

        // Blank lines are dropped, so only the text lines are compared.
        string[] lines = ConsoleOutput("pickuptames").Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[]
        {
            "PickUpTames 1.0.0",
            "Hold time: 0.3 s",
            "   Holding Boar (size 1 m)",
            $"   Boar, size 1 m, {Vector3.Distance(held.transform.position, player.transform.position):0.#} m away - held by you",
            "   Boar, size 2 m, 10 m away - in range, too far",
            "   Boar, size 1 m, 4 m away - ridden",
            "   Boar, size 1 m, 5 m away - held by someone else",
        }, lines);
    }

    [Fact]
    public void RefusedWhenOutOfReachRiddenBusyOrHeldByAnother()
    {
        // At 9 m the tame is out of reach.
        Assert.False(Hold(Tame(9f)));
        LetGo();

        Character ridden = Tame(2f);
        ridden.GetComponent<Tameable>().m_rider = player;
        Assert.False(Hold(ridden));
        LetGo();

        // Holding attack while pressing use blocks the pick-up.
        Controls(attack: true);
        Assert.False(Hold(Tame(2f)));
        LetGo();

        Character other = Tame(2f);
        Zdo(other).SetOwner(Other);
        Zdo(other).Set(HolderKey, Other);
        Zdo(other).Set(HeartbeatKey, ZNet.instance.GetTime().Ticks);
        Assert.False(Hold(other));
        LetGo();

        // A holder whose heartbeat is older than 3 s no longer counts.
        Zdo(other).Set(HeartbeatKey, ZNet.instance.GetTime().Ticks - TimeSpan.FromSeconds(3.5).Ticks);
        // With a heartbeat 3.5 s old, the other client's claim no longer counts.
        Assert.True(Hold(other));
    }

    [Fact]
    public void AttackTeleportMenuSnagAndLostOwnershipDrop()
    {
        Hold(Tame(2f));
        // The attack that drops the tame is swallowed. A held attack is swallowed too. Only a
        // fresh press, after a frame with no attack input, starts an attack.
        Controls(attack: true);
        Assert.False(TameCarry.IsHolding);
        Assert.False(player.InAttack());
        Controls(attackHold: true);
        Assert.False(player.InAttack());
        Controls();
        Controls(attack: true);
        Assert.True(player.InAttack());
        LetGo();

        Character teleported = Tame(2f);
        Hold(teleported);
        // Teleporting drops the tame at once and gives back its gravity.
        player.TeleportTo(new Vector3(50f, 0f, 0f));
        Assert.False(TameCarry.IsHolding);
        Assert.True(teleported.GetComponent<Rigidbody>().useGravity);
        LetGo();

        Hold(Tame(2f));
        // Opening the inventory drops the tame within two frames.
        InventoryGui.m_visible = true;
        Frames(0.04f);
        Assert.False(TameCarry.IsHolding);
        LetGo();

        // The player outruns the tame's top speed, so it trails more than 3 m behind.
        Hold(Tame(2f));
        player.m_walkSpeed = 60f;
        Controls(new Vector3(1f, 0f, 0f));
        // After 0.4 s the tame is still held; another 0.4 s puts it past the drop distance.
        Frames(0.4f);
        Assert.True(TameCarry.IsHolding);
        Frames(0.4f);
        Assert.False(TameCarry.IsHolding);
        LetGo();

        Character lost = Tame(2f);
        Hold(lost);
        // Losing ownership drops the tame locally and restores collisions, but the holder entry
        // still names this session.
        Zdo(lost).SetOwner(Other);
        Frames(0.04f);
        Assert.False(TameCarry.IsHolding);
        Assert.Equal(Me, Zdo(lost).GetLong(HolderKey));
        Assert.False(Ignored(lost));
    }

    [Fact]
    public void MenuOpenedDuringAPressCancelsIt()
    {
        Character tame = Tame(2f);
        Use(true);
        Frames(0.1f);
        // A menu opened mid-press cancels that press. Neither keeping the key down past the hold
        // time nor releasing it afterwards does anything.
        InventoryGui.m_visible = true;
        Frames(0.04f);
        InventoryGui.m_visible = false;
        Frames(0.4f);
        Assert.False(TameCarry.IsHolding);
        Use(false);
        Frames(0.04f);
        Assert.Equal("", Follow(tame));
    }
}
