// Stand-in for the game's prefabs and world start: builds the player, the camera and tames from the components
// the game puts on them. Feet stand at the object's position, the capsule's middle half its height above.
using UnityEngine;

public static class Prefabs
{
    /// <summary>The local player with the game camera behind its eyes.</summary>
    public static Player SpawnPlayer(Vector3 position)
    {
        Player player = Build<Player>("Player", position, 1.8f);
        player.m_walkSpeed = 4f;
        Player.m_localPlayer = player;
        new GameObject("Main Camera").AddComponent<GameCamera>();
        return player;
    }

    /// <summary>A tamed, commandable creature.</summary>
    public static Character SpawnTame(string name, Vector3 position, float height)
    {
        Character tame = Build<Character>(name, position, height);
        tame.m_tamed = true;
        tame.gameObject.AddComponent<Tameable>();
        tame.gameObject.AddComponent<BaseAI>();
        return tame;
    }

    private static T Build<T>(string name, Vector3 position, float height) where T : Character, new()
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<Rigidbody>();
        CapsuleCollider collider = go.AddComponent<CapsuleCollider>();
        collider.height = height;
        collider.radius = height * 0.4f;
        collider.center = new Vector3(0f, height * 0.5f, 0f);
        go.AddComponent<ZNetView>();
        go.AddComponent<ZSyncAnimation>();
        T character = go.AddComponent<T>();
        character.m_name = name;
        return character;
    }
}
