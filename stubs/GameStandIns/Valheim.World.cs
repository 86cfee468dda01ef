// Stand-in for Valheim's world and screen (the game, which cannot be had here; global namespace as
// in the game, so this Console is the game's): network scene, zones and global keys, flat ground,
// HUD messages (printed), console and chat (never open here), camera, cursor and crafting.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; private set; }
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);

    public void Destroy(GameObject go) => Object.Destroy(go);
}

public class ZNetView : MonoBehaviour
{
    public bool IsValid() => this != null;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance { get; private set; }
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake() => instance = this;

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
    public void SetGlobalKey(string name) => m_globalKeys.Add(name);

    /// <summary>The ground is flat, at height 0.</summary>
    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = 0f;
        return true;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance { get; private set; }

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) => System.Console.WriteLine($"[HUD {type}] {GUI.Plain(text)}");
}

public class Console : MonoBehaviour
{
    public static bool IsVisible() => false;
}

public class Chat : MonoBehaviour
{
    public static Chat instance { get; private set; }

    public bool IsChatDialogWindowVisible() => false;
}

public static class ZCursor
{
    public static CursorLockMode LockState { get; set; }
    public static bool Visible { get; private set; } = true;

    public static void Show() => Visible = true;
    public static void Hide() => Visible = false;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance { get; private set; }

    private void Awake() => instance = this;

    private void LateUpdate()
    {
        UpdateCamera(Time.deltaTime);
        UpdateMouseCapture();
    }

    /// <summary>Follows the local player's view from eye height.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCamera(float dt)
    {
        if (Player.m_localPlayer == null) return;
        transform.position = Player.m_localPlayer.transform.position + Vector3.up * 1.8f;
        transform.rotation = Player.m_localPlayer.transform.rotation;
    }

    /// <summary>In play the cursor is locked and hidden.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        ZCursor.LockState = CursorLockMode.Locked;
        ZCursor.Hide();
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance { get; private set; }
    public Recipe m_craftRecipe;

    private void Awake() => instance = this;

    /// <summary>Crafts the selected recipe's item into the player's inventory.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        if (m_craftRecipe == null || player.GetInventory().AddItem(m_craftRecipe.m_item.gameObject, 1) == null) return;
        System.Console.WriteLine("[craft] " + m_craftRecipe.m_item.gameObject.name);
    }
}
