// Stand-in for the game's own classes that the plugin uses: a plain inventory screen with a player and a chest
// panel, the local player, chests, inventories and items, with state that the example and the tests set.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds a bare inventory screen on Awake: a player panel, and a chest panel that starts hidden.
/// Each panel has a Weight group of background, icon and text; the player panel also has armor
/// text, and the chest panel a Take All button with text and hint. Show records the chest and
/// reveals its panel.
/// </summary>
public class InventoryGui : MonoBehaviour
{
    public RectTransform m_player, m_container;
    public TMP_Text m_weight, m_containerWeight, m_armor;
    public Button m_takeAllButton;
    private Container m_currentContainer;
    private ItemDrop.ItemData m_dragItem;

    private void Awake()
    {
        m_player = Add("Player", transform, 0).transform;
        m_weight = Weight(m_player);
        m_armor = Add("Armor", m_player, -100).AddComponent<TMP_Text>();
        m_container = Add("Container", transform, 0).transform;
        m_containerWeight = Weight(m_container);
        GameObject takeAll = Add("TakeAll", m_container, -250);
        m_takeAllButton = takeAll.AddComponent<Button>();
        takeAll.AddComponent<UIGamePad>();
        Add("Text", takeAll.transform, 0).AddComponent<TMP_Text>();
        Add("gamepad_hint", takeAll.transform, 0);
        m_container.gameObject.SetActive(false);
    }

    public void Show(Container container)
    {
        m_currentContainer = container;
        m_container.gameObject.SetActive(true);
    }

    private static TMP_Text Weight(Transform panel)
    {
        Transform backing = Add("Weight", panel, -200).transform;
        Add("bkg", backing, 0).AddComponent<Image>();
        Add("weight_icon", backing, 0).AddComponent<Image>();
        return Add("weight_text", backing, 0).AddComponent<TMP_Text>();
    }

    private static GameObject Add(string name, Transform parent, float y)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent);
        child.transform.localPosition = new Vector3(0, y, 0);
        return child;
    }
}

public class UIGamePad : MonoBehaviour { }

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public bool m_teleporting;
    private readonly Inventory m_inventory = new();
    public bool IsTeleporting() => m_teleporting;
    public Inventory GetInventory() => m_inventory;
}

public class Container : MonoBehaviour
{
    public bool m_owner = true;
    private readonly Inventory m_inventory = new();
    public bool IsOwner() => m_owner;
    public Inventory GetInventory() => m_inventory;
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    public Action m_onChanged;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    // Items are kept in grid order, the order in which they were added.
    public List<ItemDrop.ItemData> GetAllItemsInGridOrder() => new(m_inventory);
    private void Changed(bool first, bool second) => m_onChanged?.Invoke();
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack, m_quality, m_variant, m_worldLevel;
        public bool m_equipped, m_cheated;
        public float m_durability;
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new();
        public long m_crafterID;
        public string m_crafterName;
    }

    public class SharedData
    {
        public string m_name;
        public int m_maxStackSize;
        public bool m_useDurability;
    }
}
