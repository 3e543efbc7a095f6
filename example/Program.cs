// Plays the host's part, as the game with BepInEx would: makes the world, loads the plugin the way the loader
// does, then hands the game the keyboard from typed commands, one a line, and runs frames at 50 a second.
using System;
using System.Globalization;
using UnityEngine;

// Frame.Run also sets Time.fixedDeltaTime to this, so every motion and AI step covers the same
// 0.02 s that the arrival check in RunFrame uses.
const float FrameSeconds = 0.02f;
Player player = Prefabs.SpawnPlayer(Vector3.zero);
// AddComponent runs the plugin's Awake at once, so the player spawned above already exists when it
// runs.
new GameObject("BepInEx_Manager").AddComponent<PickUpTames.Plugin>();

// Holds the target of the last walk command. RunFrame steers toward it on the ground plane and
// clears it on arrival.
Vector3? walkTo = null;

void RunFrame(bool attack)
{
    Vector3 move = Vector3.zero;
    if (walkTo is Vector3 target)
    {
        Vector3 way = target - player.transform.position;
        way.y = 0f;
        // Stops once the flat distance left is within one frame's travel. With m_walkSpeed 2,
        // anything up to 0.04 m counts as arrived.
        if (way.magnitude > player.m_walkSpeed * FrameSeconds) move = way.normalized;
        else walkTo = null;
    }
    // Movement is set on every frame, so a frame with no target sets the walking direction to
    // zero.
    player.SetControls(move, attack, false, false, false, false, false);
    Frame.Run(FrameSeconds);
}

// Gives null when no character has that name. Among duplicates, the first match wins.
Character Find(string name) => Character.GetAllCharacters().Find(c => c.m_name == name);
float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

string line;
while ((line = System.Console.ReadLine()) != null)
{
    string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0 || w[0].StartsWith("#")) continue;
    Character named = w.Length > 1 ? Find(w[1]) : null;
    bool needsName = w[0] == "look" || w[0] == "where";
    if (needsName && named == null)
    {
        System.Console.WriteLine($"Nothing is named {(w.Length > 1 ? w[1] : "")}.");
        continue;
    }
    switch (w[0])
    {
        // A guarded case with too few words falls through to the unknown-command reply.
        case "tame" when w.Length >= 4:
            Prefabs.SpawnTame(w[1], new Vector3(Number(w[2]), 0f, Number(w[3])), w.Length > 4 ? Number(w[4]) : 1f);
            break;
        case "look":
            player.m_lookDir = (named.GetCenterPoint() - player.GetEyePoint()).normalized;
            player.m_hovering = named.gameObject;
            break;
        case "down":
        case "up":
            // Player.Update reads the button on each frame. The first frame after down is a press,
            // and later frames count as held.
            ZInput.SetButton("Use", w[0] == "down");
            break;
        case "wait" when w.Length >= 2:
            // The wait is rounded to whole frames. 1 s gives 50 frames, while 0.01 s gives 0.5,
            // which Math.Round takes to 0.
            for (int i = 0; i < Math.Round(Number(w[1]) / FrameSeconds); i++) RunFrame(false);
            break;
        case "walk" when w.Length >= 3:
            // Only sets the target. The player moves during later wait or attack frames.
            walkTo = new Vector3(Number(w[1]), 0f, Number(w[2]));
            break;
        case "attack":
            RunFrame(true);
            break;
        case "teleport" when w.Length >= 3:
            player.TeleportTo(new Vector3(Number(w[1]), 0f, Number(w[2])));
            break;
        case "menu":
            InventoryGui.m_visible = !InventoryGui.m_visible;
            break;
        case "hover":
            System.Console.WriteLine(player.m_hovering?.GetComponent<Character>()?.GetHoverText() ?? "(nothing hovered)");
            break;
        case "where":
            Transform t = named.transform;
            // Gives the angle between the object's up axis and world up: 0 when upright, 90 on its
            // side. The clamp keeps rounding error out of Acos.
            float tilt = (float)(Math.Acos(Math.Clamp(Vector3.Dot(t.rotation * Vector3.up, Vector3.up), -1f, 1f)) * 180.0 / Math.PI);
            System.Console.WriteLine($"{named.m_name} at {t.position}, yaw {t.eulerAngles.y:0}°, tilt {tilt:0}°");
            break;
        case "console":
            Console.instance.TryRunCommand(line.Trim().Substring("console".Length).Trim());
            break;
        default:
            System.Console.WriteLine("Unknown command: " + line.Trim());
            break;
    }
}
