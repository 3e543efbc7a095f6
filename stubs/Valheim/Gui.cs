// Stand-in for the game's camera, text and screens: the camera behind the player's eyes, the translations,
// the console that runs typed commands, and the menus whose state the plugin asks about.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;

    /// <summary>Follows the local player's eye and look direction.</summary>
    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        transform.position = player.GetEyePoint();
        transform.rotation = Quaternion.LookRotation(player.GetLookDir());
    }
}

public class Localization
{
    public static readonly Localization instance = new Localization();

    public string m_language = "English";
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string> { { "KEY_Use", "E" }, { "hud_pet", "Pet" } };

    /// <summary>Replaces each $word it knows with its translation.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public class Terminal
{
    public void AddString(string text) => System.Console.WriteLine(text);
}

public class Console : Terminal
{
    public static readonly Console instance = new Console();
    public static bool m_visible;

    public static bool IsVisible() => m_visible;

    /// <summary>Runs a typed line: the first word names the command, the rest are its arguments.</summary>
    public void TryRunCommand(string line)
    {
        string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        var command = Jotunn.Managers.CommandManager.Instance.CustomCommands.FirstOrDefault(c => words.Length > 0 && c.Name == words[0]);
        if (command == null) AddString("Unknown command: " + line);
        else command.Run(words.Skip(1).ToArray(), this);
    }
}

public class Chat
{
    public static Chat instance;
    public bool m_focused;

    public bool HasFocus() => m_focused;
}

public class InventoryGui
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class TextInput
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Menu
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Minimap
{
    public static bool m_open;

    public static bool IsOpen() => m_open;
}
