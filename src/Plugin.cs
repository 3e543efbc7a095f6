using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace PickUpTames
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "Zenverel.PickUpTames";
        public const string PluginName = "PickUpTames";
        public const string PluginVersion = "1.0.0";

        internal static ManualLogSource Log;

        private static ConfigEntry<float> holdSeconds;
        private static ConfigEntry<bool> logPickUps;

        /// <summary>Seconds the use key must be held on a tame to pick it up.</summary>
        internal static float HoldSeconds => holdSeconds.Value;

        internal static bool LogPickUps => logPickUps.Value;

        private void Awake()
        {
            Log = Logger;
            holdSeconds = Config.Bind("Controls", "HoldToPickUpSeconds", 0.3f, new ConfigDescription(
                "How long you need to hold E (use/interact) to pick up a tame. [Not synced with Server]",
                new AcceptableValueRange<float>(0.1f, 1f),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));
            logPickUps = Config.Bind("Debug", "LogPickUps", false,
                "Logs every pick-up and drop, with the reason. [Not synced with Server]");

            // Translations for the hover text.
            LocalizationManager.Instance.GetLocalization().AddTranslation("English", new Dictionary<string, string>
            {
                { "pickuptames_hold", "Hold" },
                { "pickuptames_pickup", "Pick up" },
                { "pickuptames_follow", "Follow" },
                { "pickuptames_stay", "Stay" },
            });

            CommandManager.Instance.AddConsoleCommand(new StatusCommand());

            // Patches every [HarmonyPatch] class in this assembly, including the hooks at the
            // bottom of this file.
            new Harmony(PluginGuid).PatchAll();
        }

        private void Update()
        {
            // Runs every frame to follow the use key for presses and carries.
            TameCarry.Update();
        }
    }

    internal class StatusCommand : ConsoleCommand
    {
        public override string Name => "pickuptames";

        public override string Help => "Show PickUpTames settings, what you're holding, and nearby tames with their size";

        public override void Run(string[] args, Terminal context)
        {
            if (context == null) return;

            context.AddString(Plugin.PluginName + " " + Plugin.PluginVersion);
            context.AddString($"Hold time: {Plugin.HoldSeconds:0.##} s");
            foreach (string line in TameCarry.DescribeNearby(20f))
            {
                context.AddString(line);
            }
        }
    }

    /// <summary>
    /// Carrying rules and log text live here; the Harmony hooks are at the bottom of the file.
    ///
    /// A carried tame keeps its own local physics turned off (AI returns early, gravity off) while the carrier
    /// claims ownership and drives the body: each motion update adds a spring that pulls it toward the hold
    /// point, and the acceleration leans the body forward.
    /// The carrier's session and a heartbeat are written into the ZDO, so the other client leaves the tame alone.
    /// </summary>
    internal static class TameCarry
    {
        // ---- replicated state ------------------------------------------------------------------------
        private static readonly int HolderKey = "Zenverel.PickUpTames.Holder".GetStableHashCode();
        private static readonly int HeartbeatKey = "Zenverel.PickUpTames.Heartbeat".GetStableHashCode();

        /// <summary>The heartbeat must be at most this old for another client to consider someone holds the tame.</summary>
        private const float HeartbeatTimeoutSeconds = 3f;
        private const float HeartbeatSeconds = 1f;

        // ---- motion tuning ---------------------------------------------------------------------------
        /// <summary>How fast a carried tame chases its spot in front of the carrier's look point.</summary>
        private const float SpringFrequency = 9f;
        private const float SpringDamping = 0.35f;
        /// <summary>Hard cap on the speed while carried.</summary>
        private const float MaxSpeed = 25f;

        /// <summary>Body tilt, in degrees, per metre per second of speed relative to the carrier.</summary>
        private const float SwingDegreesPerSpeed = 9f;
        /// <summary>Body tilt is capped while carried.</summary>
        private const float MaxSwingDegrees = 30f;
        /// <summary>How quickly the body settles into its swing, in 1/seconds.</summary>
        private const float TurnSharpness = 8f;

        /// <summary>Cleared space between the carrier's surface and the tame's.</summary>
        private const float HoldGap = 0.35f;
        /// <summary>The tame's bottom is kept at least this far above the carrier's feet.</summary>
        private const float MinClearance = 0.5f;
        /// <summary>Scales the leg animation speed while carried.</summary>
        private const float PaddleSpeedFactor = 0.7f;

        /// <summary>Distance from the hold point beyond which the tame counts as snagged.</summary>
        private const float SnagDistance = 3f;
        /// <summary>How long the tame may stay snagged before it is dropped.</summary>
        private const float SnagSeconds = 0.5f;
        /// <summary>Extra reach for picking up, on top of the interact distance and half the tame's size.</summary>
        private const float GrabReachSlack = 1.5f;

        /// <summary>
        /// These fields are private to Character, so they are read through Harmony field
        /// references.
        /// </summary>
        private static readonly AccessTools.FieldRef<Character, Rigidbody> BodyRef = AccessTools.FieldRefAccess<Character, Rigidbody>("m_body");
        private static readonly AccessTools.FieldRef<Character, ZSyncAnimation> AnimRef = AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");
        private static readonly int ForwardSpeed = ZSyncAnimation.GetHash("forward_speed");
        private static readonly int OnGround = ZSyncAnimation.GetHash("onGround");

        /// <summary>Used to replay a short press as a normal interaction.</summary>
        private static readonly System.Reflection.MethodInfo PlayerInteract =
            AccessTools.Method(typeof(Player), "Interact");

        /// <summary>Tame colliders that ignore the carrier's collider for this carry, restored on drop.</summary>
        private static readonly List<Collider> ignoredColliders = new List<Collider>();

        // ---- local client state ----------------------------------------------------------------------
        private static GameObject pressHover;
        private static Character pressTame;
        private static float pressTime;

        // while carrying:
        private static Character held;
        private static ZNetView heldView;
        private static BaseAI heldAI;
        /// <summary>Yaw offset between the carrier's look direction and where the tame's nose points (held in place, no twisting).</summary>
        private static float yawOffset;
        private static float halfHeight;
        private static float snagTimer;
        private static float nextHeartbeat;
        private static Collider playerCollider;

        /// <summary>A short press is being replayed as a normal interaction, so the interact hook lets it through.</summary>
        private static bool bypassInteract;
        /// <summary>Swallow combat input until the player lets go of all of it.</summary>
        private static bool suppressCombat;

        internal static bool IsHolding => held != null;

        /// <summary>True for the AI of the tame this client is currently carrying - BaseAI.UpdateAI goes through the patch below.</summary>
        internal static bool IsHeldAI(BaseAI ai) => ai == heldAI && ai != null;

        /// <summary>World-space extent of a creature's collider.</summary>
        internal static float GetSize(Character c)
        {
            CapsuleCollider col = c.GetCollider();
            // With no collider the size is float.MaxValue, so any reach or clearance built from it
            // becomes unbounded.
            if (col == null) return float.MaxValue;
            Vector3 s = col.transform.lossyScale;
            // Uses the largest scale axis. Example: height 1, radius 0.4 and scale 2 give max(1,
            // 0.8) × 2 = 2 m.
            return Mathf.Max(col.height, col.radius * 2f) * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
        }

        private static bool IsCarryable(Character c)
        {
            if (c == null || c.IsPlayer() || !c.IsTamed() || c.IsDead()) return false;
            return true;
        }

        /// <summary>Why this tame can't be picked up right now, or null if it can.</summary>
        private static string WhyNotGrabbable(Player player, Character c)
        {
            ZNetView view = c.GetComponent<ZNetView>();
            if (view == null || !view.IsValid()) return "not loaded";

            Tameable tamed = c.GetComponent<Tameable>();
            if (tamed != null && tamed.HaveRider()) return "being ridden";

            if (IsHeldByOther(view.GetZDO())) return "held by someone else";

            if (player.IsDead() || player.InAttack() || player.IsBlocking() || player.IsAttached() || player.IsTeleporting()) return "you're busy";

            return null;
        }

        private static bool IsHeldByOther(ZDO zdo)
        {
            long holder = zdo.GetLong(HolderKey, 0L);
            // Another client's hold counts only while that client also owns the ZDO. An unset
            // holder, our own session or a holder who lost ownership all read as free.
            if (holder == 0L || holder == ZDOMan.GetSessionID() || zdo.GetOwner() != holder) return false;

            // Both sides are ZNet time in ticks, so the 3 s timeout is 30,000,000 ticks. A holder
            // whose heartbeat stopped stops blocking others after that.
            return ZNet.instance.GetTime().Ticks - zdo.GetLong(HeartbeatKey, 0L) < TimeSpan.FromSeconds(HeartbeatTimeoutSeconds).Ticks;
        }

        // ---- pick-up / put-down handling -------------------------------------------------------------

        /// <summary>Tames are never interacted with directly: a press starts the hold-to-pick-up timer instead.</summary>
        internal static bool OnInteract(Player player, GameObject go, bool hold, bool alt)
        {
            // The replayed short press and other players' interactions always pass through to the
            // game.
            if (bypassInteract || player != Player.m_localPlayer) return true;

            // While carrying, every interaction is swallowed. Releasing the key is what puts the
            // tame down.
            if (held != null) return false; // put-down is handled in Update

            if (alt) return true; // let the vanilla alt function (keys / name) run

            Interactable hovered = go.GetComponentInParent<Interactable>();
            // A hovered Tameable yields its Character. Any other Interactable yields none, so that
            // object keeps its own behaviour.
            Character c = (hovered as Tameable)?.GetComponent<Character>() ?? (hovered == null ? go.GetComponentInParent<Character>() : null);
            if (!IsCarryable(c)) return true;

            // Only the first press starts the timer. The repeated hold calls are still swallowed
            // so nothing else fires.
            if (!hold)
            {
                pressHover = go;
                pressTame = c;
                pressTime = Time.time;
            }
            return false;
        }

        internal static void Update()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                // Without a local player nothing can carry, so any hold and pending press are
                // cleared.
                if (held != null) Drop("player gone");
                pressTame = null;
                return;
            }

            // Keyboard and gamepad use both count as holding.
            bool useHeld = ZInput.GetButton("Use") || ZInput.GetButton("JoyUse");

            if (pressTame != null) UpdatePress(player, useHeld);

            if (held != null) UpdateHeld(player, useHeld);
        }

        private static void UpdatePress(Player player, bool useHeld)
        {
            // Opening a menu cancels a pending press without replaying it.
            if (InMenu())
            {
                pressTame = null;
                return;
            }

            // Released before the hold time ran out: the press is replayed as a plain, non-alt
            // interaction, so commands and pets still work on a tap.
            if (!useHeld)
            {
                pressTame = null;
                if (pressHover == null) return;

                // try/finally so an exception in the game's Interact cannot leave the bypass
                // switched on.
                bypassInteract = true;
                try { PlayerInteract.Invoke(player, new object[] { pressHover, false, false }); }
                finally { bypassInteract = false; }
                return;
            }

            // The key must stay down for the whole configured time, 0.1–1 s.
            if (Time.time - pressTime < Plugin.HoldSeconds) return;

            Character c = pressTame;
            // Cleared before the checks, so a refused grab is not retried until a new press.
            pressTame = null;
            if (!IsCarryable(c)) return;

            string why = WhyNotGrabbable(player, c);
            // Example: an interact distance of 5 and a tame of size 2 give 5 + 1 + 1.5 = 7.5 m.
            // Only checked when nothing else already rules the grab out.
            float reach = player.m_maxInteractDistance + GetSize(c) * 0.5f + GrabReachSlack;
            if (why == null && Vector3.Distance(player.GetEyePoint(), c.GetCenterPoint()) > reach) why = "out of reach";

            if (why == null)
            {
                Grab(player, c);
            }
            else if (Plugin.LogPickUps)
            {
                Plugin.Log.LogInfo("Can't pick up " + NameOf(c) + ": " + why);
            }
        }

        private static void UpdateHeld(Player player, bool useHeld)
        {
            string lostReason = null;
            // Release is checked first, so letting go is always reported as such, even when other
            // reasons also apply.
            if (!useHeld) lostReason = "released";
            else if (held == null || heldView == null || !heldView.IsValid() || held.IsDead()) lostReason = "tame gone";
            else if (!heldView.IsOwner()) lostReason = "lost ownership";
            else if (player.IsDead() || player.IsTeleporting() || player.IsAttached() || InMenu()) lostReason = "player busy";
            else if (snagTimer > SnagSeconds) lostReason = "snagged";

            if (lostReason != null)
            {
                Drop(lostReason);
                return;
            }

            // A beat every 1 s against a 3 s timeout lets about two beats go missing before others
            // treat the tame as free.
            if (Time.time >= nextHeartbeat)
            {
                nextHeartbeat = Time.time + HeartbeatSeconds;
                heldView.GetZDO().Set(HeartbeatKey, ZNet.instance.GetTime().Ticks);
            }
        }

        private static void Grab(Player player, Character c)
        {
            ZNetView view = c.GetComponent<ZNetView>();
            // Ownership is claimed before the holder is written, because IsHeldByOther on other
            // clients requires the owner to match the holder.
            view.ClaimOwnership();

            ZDO zdo = view.GetZDO();
            zdo.Set(HolderKey, ZDOMan.GetSessionID());
            zdo.Set(HeartbeatKey, ZNet.instance.GetTime().Ticks);
            nextHeartbeat = Time.time + HeartbeatSeconds;

            held = c;
            heldView = view;
            heldAI = c.GetBaseAI();
            // DeltaAngle keeps the offset in −180..180. Example: looking at 90° with the tame
            // facing 120° stores 30°, so the tame keeps that angle as the carrier turns.
            yawOffset = Mathf.DeltaAngle(LookYaw(player), c.transform.eulerAngles.y);
            // Measured once at grab and reused for the whole carry.
            halfHeight = c.GetCollider().bounds.extents.y;
            snagTimer = 0f;

            playerCollider = player.GetCollider();
            // Without this the tame's colliders would shove the carrier while held in front of
            // them. Each one is recorded so Drop can undo it.
            foreach (Collider col in c.GetComponentsInChildren<Collider>())
            {
                Physics.IgnoreCollision(col, playerCollider, true);
                ignoredColliders.Add(col);
            }

            // Gravity off so the spring alone decides height and does not sag against a constant
            // pull.
            BodyRef(c).useGravity = false;

            if (Plugin.LogPickUps)
            {
                Plugin.Log.LogInfo($"Picked up {NameOf(c)} (size {GetSize(c):0.##} m)");
            }
        }

        /// <summary>Put the tame back down, restoring its own physics and clearing the shared holder in the ZDO.</summary>
        internal static void Drop(string reason)
        {
            Character c = held;
            string what = c != null ? NameOf(c) : "tame";

            // The ZDO and body are only written while we still own the tame. After ownership moved
            // away, the new owner's state is left as it is.
            if (c != null && heldView != null && heldView.IsValid() && heldView.IsOwner())
            {
                heldView.GetZDO().Set(HolderKey, 0L);

                Rigidbody body = BodyRef(c);
                body.useGravity = true;
                body.angularVelocity = Vector3.zero;
                // Keeps only the yaw, removing the carry tilt so the tame lands upright.
                body.rotation = Quaternion.Euler(0f, c.transform.eulerAngles.y, 0f);

                AnimRef(c).SetFloat(ForwardSpeed, 0f);
            }

            // Collision restore runs even when ownership was lost, since the ignore pairs are
            // local to this client.
            foreach (Collider col in ignoredColliders)
            {
                if (col != null && playerCollider != null) Physics.IgnoreCollision(col, playerCollider, false);
            }
            ignoredColliders.Clear();
            playerCollider = null;

            held = null;
            heldView = null;
            heldAI = null;

            if (Plugin.LogPickUps) Plugin.Log.LogInfo("Dropped " + what + ": " + reason);
        }

        /// <summary>Called from Character.UpdateMotion: leaves the tame's own physics off and drives its body instead.</summary>
        internal static bool OnUpdateMotion(Character c, float dt)
        {
            // Every other character, and this one on other clients, moves normally.
            if (c != held) return true;

            Player player = Player.m_localPlayer;
            if (player == null) return true;

            Transform cam = GameCamera.instance.transform;
            Vector3 eye = player.GetEyePoint();
            // Example: carrier radius 0.5 and tame size 1.2 give 0.5 + 0.6 + 0.35 = 1.45 m in
            // front of the eye plane.
            float clearance = player.GetRadius() + GetSize(c) * 0.5f + HoldGap;

            // Held a fixed distance in front of where the carrier looks, centred on that spot; the belly is
            // kept above the carrier's feet.
            Vector3 holdPoint = cam.position + cam.forward * (Vector3.Dot(eye - cam.position, cam.forward) + clearance);
            // Keeps the centre at least halfHeight + 0.5 m above the carrier's feet, so the tame's
            // bottom stays 0.5 m up even when the carrier looks down.
            holdPoint.y = Mathf.Max(holdPoint.y, player.transform.position.y + halfHeight + MinClearance);

            Vector3 toHoldPoint = holdPoint - c.GetCenterPoint();
            // Counts up only while the tame stays more than 3 m from its spot and resets as soon
            // as it comes back. UpdateHeld drops it once this passes 0.5 s.
            snagTimer = toHoldPoint.magnitude > SnagDistance ? snagTimer + dt : 0f;

            Rigidbody body = BodyRef(c);
            Vector3 playerVel = player.GetVelocity();
            Vector3 velocity = body.linearVelocity;

            // PD spring toward the spot, relative to the carrier so it never lags a moving player.
            // Stiffness is 9² = 81 and damping is 2 × 0.35 × 9 = 6.3 per second, applied
            // to velocity relative to the carrier. Example: a spot 1 m off at rest with dt 0.02
            // adds 81 × 0.02 = 1.62 m/s toward it in one step.
            velocity += (toHoldPoint * (SpringFrequency * SpringFrequency) - (velocity - playerVel) * (2f * SpringDamping * SpringFrequency)) * dt;
            velocity = Vector3.ClampMagnitude(velocity, MaxSpeed);
            body.linearVelocity = velocity;
            // Rotation is set directly below, so no spin is allowed to build up.
            body.angularVelocity = Vector3.zero;

            // Moving relative to the carrier leans the body; it swings back when the carrier catches up.
            Vector3 push = velocity - playerVel;
            push.y = 0f;
            // Example: 2 m/s relative speed gives 18°. At 4 m/s it would be 36°, so it is capped
            // at 30°.
            float tilt = Mathf.Min(push.magnitude * SwingDegreesPerSpeed, MaxSwingDegrees);
            // Below 0.01° no axis is built, which avoids normalizing a near-zero push. The axis is
            // horizontal and perpendicular to the push, so the body leans along its motion and
            // then takes the carrier's yaw plus the offset kept at grab.
            Quaternion swing = (tilt > 0.01f ? Quaternion.AngleAxis(tilt, Vector3.Cross(Vector3.up, push.normalized)) : Quaternion.identity)
                             * Quaternion.Euler(0f, LookYaw(player) + yawOffset, 0f);
            // Frame-rate independent easing: at dt 0.02 the body moves 1 − e^(−0.16) ≈ 15% of the
            // way to the target rotation each step.
            body.rotation = Quaternion.Slerp(body.rotation, swing, 1f - Mathf.Exp(-TurnSharpness * dt));

            ZSyncAnimation anim = AnimRef(c);
            // Legs paddle at 70% of walk speed, and onGround stays true so the animator keeps a
            // ground pose in mid-air.
            anim.SetFloat(ForwardSpeed, c.m_walkSpeed * PaddleSpeedFactor);
            anim.SetBool(OnGround, true);

            // Returning false skips the game's own motion update for the carried tame.
            return false;
        }

        /// <summary>Attacking or blocking drops the tame; combat input is then swallowed until all of it is released.</summary>
        internal static void FilterCombat(ref bool attack, ref bool attackHold, ref bool secondaryAttack,
                                          ref bool secondaryAttackHold, ref bool block, ref bool blockHold)
        {
            bool pressed = attack | attackHold | secondaryAttack | secondaryAttackHold | block | blockHold;

            if (held != null && pressed)
            {
                Drop("attack or block");
                // Suppression keeps the click that caused the drop from also swinging or blocking.
                suppressCombat = true;
            }

            if (!suppressCombat) return;

            if (!pressed)
            {
                suppressCombat = false;
                return;
            }

            // Held buttons stay cleared until every combat input reads up in the same call, then
            // input passes normally again.
            attack = attackHold = secondaryAttack = secondaryAttackHold = block = blockHold = false;
        }

        /// <summary>While held, hide the tame's panel; otherwise offer the pick-up prompt.</summary>
        internal static string AdjustHoverText(Character c, string text)
        {
            // Returning empty hides the panel of the tame being carried.
            if (c == held && c != null) return "";

            if (!IsCarryable(c)) return text;

            ZNetView view = c.GetComponent<ZNetView>();
            if (view == null || !view.IsValid() || IsHeldByOther(view.GetZDO())) return text;

            string prompt = Localization.instance.Localize("[<color=yellow><b>$pickuptames_hold $KEY_Use</b></color>] $pickuptames_pickup");
            // With no game text, a name line is supplied so the prompt still has a title.
            if (string.IsNullOrEmpty(text)) return c.GetHoverName() + "\n" + prompt;

            var lines = new List<string>(text.Split('\n'));

            AddCommandToPetLine(c, lines);

            // After the name and the pet line.
            lines.Insert(Mathf.Min(2, lines.Count), prompt);
            // Inserted after at most two lines, so a one-line panel gets the prompt at the end.
            return string.Join("\n", lines);
        }

        /// <summary>
        /// For a commandable tame, appends the command a use would give next (follow or stay) to the pet line.
        /// </summary>
        private static void AddCommandToPetLine(Character c, List<string> lines)
        {
            Tameable tamed = c.GetComponent<Tameable>();
            if (tamed == null || !tamed.m_commandable || lines.Count < 2) return;
            // Only touches the second line when it ends with the localized pet label.
            if (!lines[1].EndsWith(Localization.instance.Localize("$hud_pet"))) return;

            // A non-empty follow value means the tame is following, so the next use would be Stay.
            bool follows = !string.IsNullOrEmpty(c.GetComponent<ZNetView>().GetZDO().GetString(ZDOVars.s_follow));
            lines[1] += Localization.instance.Localize(follows ? " + $pickuptames_stay" : " + $pickuptames_follow");
        }

        /// <summary>Pets near the player, as they appear to pick up - for the <c>pickuptames</c> console command.</summary>
        internal static IEnumerable<string> DescribeNearby(float radius)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                yield return "   (no local player)";
                yield break;
            }

            if (held != null)
            {
                yield return $"   Holding {NameOf(held)} (size {GetSize(held):0.##} m)";
            }

            int shown = 0;
            foreach (Character c in Character.GetAllCharacters())
            {
                if (c == player || c.IsPlayer() || !c.IsTamed()) continue;

                float dist = Vector3.Distance(player.transform.position, c.transform.position);
                if (dist > radius) continue;

                Tameable tamed = c.GetComponent<Tameable>();
                string note;
                if (c == held) note = "held by you";
                else if (tamed != null && tamed.HaveRider()) note = "ridden";
                else if (WhyNotGrabbable(player, c) != null && IsHeldByOther(c.GetComponent<ZNetView>().GetZDO())) note = "held by someone else";
                else note = dist <= player.m_maxInteractDistance + GetSize(c) * 0.5f + GrabReachSlack ? "pick up (E)" : "in range, too far";

                yield return $"   {NameOf(c)}, size {GetSize(c):0.##} m, {dist:0.#} m away - {note}";
                shown++;
            }

            if (shown == 0) yield return "   No tames within 20 m.";
        }

        private static string NameOf(Character c) => Localization.instance.Localize(c.m_name);

        /// <summary>The carrier's facing, from the look direction (which also works sitting in a boat).</summary>
        private static float LookYaw(Player player)
        {
            Vector3 forward = player.GetLookDir();
            forward.y = 0f;
            // Looking almost straight up or down leaves no horizontal direction, so the body's own
            // yaw is used instead.
            return forward.sqrMagnitude < 1e-4f ? player.transform.eulerAngles.y : Quaternion.LookRotation(forward).eulerAngles.y;
        }

        /// <summary>Any in-game menu is open - the hold prompt must not survive a click on the world.</summary>
        private static bool InMenu()
        {
            return InventoryGui.IsVisible() || Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible()
                || Minimap.IsOpen() || (Chat.instance != null && Chat.instance.HasFocus());
        }
    }

    // ---- Harmony ------------------------------------------------------------------------------------

    [HarmonyPatch(typeof(Player), "Interact")]
    internal static class PlayerInteractPatch
    {
        private static bool Prefix(Player __instance, GameObject go, bool hold, bool alt)
            => TameCarry.OnInteract(__instance, go, hold, alt);
    }

    [HarmonyPatch(typeof(BaseAI), "UpdateAI")]
    internal static class BaseAIUpdatePatch
    {
        private static bool Prefix(BaseAI __instance, ref bool __result)
        {
            if (!TameCarry.IsHeldAI(__instance)) return true;

            // Reports the AI update as not having run, and skipping the original keeps the AI from
            // steering the carried body.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateMotion")]
    internal static class CharacterUpdateMotionPatch
    {
        private static bool Prefix(Character __instance, float dt) => TameCarry.OnUpdateMotion(__instance, dt);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    internal static class PlayerSetControlsPatch
    {
        /// <summary>
        /// Low priority makes this prefix run after default-priority prefixes, so it filters the
        /// inputs as they finally stand.
        /// </summary>
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(Player __instance,
            ref bool attack, ref bool attackHold, ref bool secondaryAttack, ref bool secondaryAttackHold,
            ref bool block, ref bool blockHold)
        {
            if (__instance != Player.m_localPlayer) return;

            TameCarry.FilterCombat(ref attack, ref attackHold, ref secondaryAttack, ref secondaryAttackHold, ref block, ref blockHold);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.TeleportTo))]
    internal static class PlayerTeleportPatch
    {
        private static void Prefix(Player __instance)
        {
            // Drops before the teleport so the tame is not dragged along or left with gravity off.
            if (__instance == Player.m_localPlayer && TameCarry.IsHolding) TameCarry.Drop("teleport");
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.GetHoverText))]
    internal static class CharacterHoverTextPatch
    {
        private static void Postfix(Character __instance, ref string __result) => __result = TameCarry.AdjustHoverText(__instance, __result);
    }
}
