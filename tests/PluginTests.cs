// The plugin is added once, as the loader does; each test gets a new inventory screen, player and chest.
using System;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test fills the player or chest inventory through Press and clicks that panel's LiteStack
/// button. It then checks the resulting stack sizes, whether the change callback fired, or the
/// layout of the button and tab that the plugin adds. Items default to Wood with a maximum stack of
/// 50, so merges are easy to trace.
/// </summary>
public class PluginTests
{
    static PluginTests() => new GameObject("BepInEx").AddComponent<LiteStack.Plugin>();
    private readonly InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
    /// <summary>
    /// The assignment also resets the static local player for every test, which matters after the
    /// test that sets it to null.
    /// </summary>
    private readonly Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
    private readonly Container chest = new GameObject("Chest").AddComponent<Container>();
    /// <summary>
    /// Stays false until the inventory's callback runs; a test that needs a fresh reading resets it
    /// by hand.
    /// </summary>
    private bool changed;

    private static ItemDrop.ItemData Item(int stack, bool equipped = false) => new() { m_stack = stack, m_equipped = equipped, m_shared = { m_name = "Wood", m_maxStackSize = 50 } };

    /// <summary>
    /// Items are appended to what the inventory already holds, so a call with no items clicks again
    /// on the earlier contents. Stacks come back in list order.
    /// </summary>
    private int[] Press(bool onChest, params ItemDrop.ItemData[] items)
    {
        Inventory inventory = onChest ? chest.GetInventory() : player.GetInventory();
        inventory.GetAllItems().AddRange(items);
        inventory.m_onChanged = () => changed = true;
        (onChest ? gui.m_container : gui.m_player).Find("LiteStack").GetComponent<Button>().onClick.Invoke();
        return inventory.GetAllItems().Select(item => item.m_stack).ToArray();
    }

    [Fact]
    public void BothPanelsGetAStrippedButtonOverATab()
    {
        foreach (RectTransform panel in new[] { gui.m_player, gui.m_container })
        {
            Button button = panel.Find("LiteStack").GetComponent<Button>();
            Assert.Equal("Stack", button.transform.Find("Text").GetComponent<TMP_Text>().text);
            // The stub copies components shallowly, so a Button cloned from Take All would share
            // its click event unless it is given a new one.
            Assert.NotSame(gui.m_takeAllButton.onClick, button.onClick);
            Assert.Equal(Navigation.Mode.None, button.navigation.mode);
            Assert.Null(button.GetComponent<UIGamePad>());
            Assert.Null(button.transform.Find("gamepad_hint"));
            Transform tab = panel.Find("LiteStackTab");
            // The tab must sit directly after Weight among the panel's children.
            Assert.Equal(panel.Find("Weight").GetSiblingIndex() + 1, tab.GetSiblingIndex());
            Graphic[] graphics = tab.GetComponentsInChildren<Graphic>(true);
            // Graphics come back in child order, so of the three, only the first stays enabled.
            Assert.Equal(new[] { true, false, false }, graphics.Select(graphic => graphic.enabled));
            Assert.DoesNotContain(graphics, graphic => graphic.raycastTarget);
        }
    }

    [Fact]
    public void ButtonsSitBetweenWeightAndArmorOrAboveTheChestWeight()
    {
        // -150 lies midway between the weight at -200 and the armor at -100.
        Assert.Equal(-150, gui.m_player.Find("LiteStack").localPosition.y);
        Assert.Equal(-124, gui.m_container.Find("LiteStack").localPosition.y);
        Assert.Equal(gui.m_player.Find("LiteStack").position, gui.m_player.Find("LiteStackTab").position);
    }

    [Fact]
    public void PlayerButtonDrainsSourcesFromTheEnd()
    {
        // Stacks 30, 15 and 10 with a maximum of 50: the last 10 goes into the 30, making 40. Then
        // 10 of the 15 fill it to 50, leaving 5 in the same kept object.
        ItemDrop.ItemData kept = Item(15);
        Assert.Equal(new[] { 50, 5 }, Press(false, Item(30), kept, Item(10)));
        Assert.Same(kept, player.GetInventory().GetAllItems()[1]);
        Assert.True(changed);
    }

    [Fact]
    public void PlayerButtonWaitsWhileTeleportingDraggingOrWithoutPlayer()
    {
        player.m_teleporting = true;
        Assert.Equal(new[] { 10, 10 }, Press(false, Item(10), Item(10)));
        player.m_teleporting = false;
        // Traverse sets the private drag field through reflection, as if an item were held.
        Traverse.Create(gui).Field("m_dragItem").SetValue(Item(1));
        // With no new items, this click meets the same two stacks of 10, which must stay apart.
        Assert.Equal(new[] { 10, 10 }, Press(false));
        Traverse.Create(gui).Field("m_dragItem").SetValue(null);
        Player.m_localPlayer = null;
        Assert.Equal(new[] { 10, 10 }, Press(false));
    }

    [Fact]
    public void ChestButtonMergesOnlyAnOwnedVisibleChest()
    {
        // The chest panel is still hidden from Awake, because Show has not been called yet.
        Assert.Equal(new[] { 10, 10 }, Press(true, Item(10), Item(10)));
        gui.Show(chest);
        chest.m_owner = false;
        Assert.Equal(new[] { 10, 10 }, Press(true));
        chest.m_owner = true;
        gui.m_container.gameObject.SetActive(false);
        Assert.Equal(new[] { 10, 10 }, Press(true));
        gui.m_container.gameObject.SetActive(true);
        // Shown, owned and visible, the two tens finally merge into 20.
        Assert.Equal(new[] { 20 }, Press(true));
    }

    [Fact]
    public void EquippedItemsReceiveFirstAndAreNeverSources()
    {
        // The equipped 20 takes the loose 10, and the emptied source leaves the list.
        Assert.Equal(new[] { 30 }, Press(false, Item(10), Item(20, true)));
        player.GetInventory().GetAllItems().Clear();
        changed = false;
        // The equipped stacks give nothing, the full 50 stays as it is, and with nothing moved the
        // callback never fires.
        Assert.Equal(new[] { 10, 20, 50 }, Press(false, Item(10, true), Item(20, true), Item(50)));
        Assert.False(changed);
    }

    [Fact]
    public void OnlyItemsMatchingInEveryPropertyMerge()
    {
        Action<ItemDrop.ItemData>[] changes =
        {
            item => item.m_shared.m_name = "Stone", item => item.m_dropPrefab = new GameObject("Stone"),
            item => item.m_shared.m_maxStackSize = 40, item => item.m_quality = 2, item => item.m_durability = 5,
            item => item.m_variant = 1, item => item.m_worldLevel = 1, item => item.m_customData["kind"] = "birch",
            item => item.m_customData["tag"] = "", item => item.m_cheated = true, item => item.m_crafterID = 1,
            item => item.m_crafterName = "Ann",
        };
        // Each change makes the source differ from the destination in exactly one property, and
        // each such pair must stay apart.
        foreach (Action<ItemDrop.ItemData> change in changes)
        {
            ItemDrop.ItemData destination = Item(10), source = Item(10);
            destination.m_shared.m_useDurability = true;
            // Both items carry equal custom data here, so only the change under test sets them
            // apart.
            destination.m_customData["kind"] = source.m_customData["kind"] = "oak";
            change(source);
            Assert.Equal(new[] { 10, 10 }, Press(false, destination, source));
            player.GetInventory().GetAllItems().Clear();
        }
        ItemDrop.ItemData worn = Item(10);
        worn.m_durability = 5;
        // Neither item uses durability here, so a durability of 5 against 0 no longer keeps them
        // apart, unlike in the loop, where the destination uses durability.
        Assert.Equal(new[] { 20 }, Press(false, Item(10), worn));
    }
}
