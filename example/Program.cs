// Plays the game's part: starts the plugin as the loader does, opens a chest, fills both inventories from standard
// input and presses both Stack buttons.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Each input line needs four words: owner, item name, stack and maximum stack, such as "chest Wood
// 10 50". A line is skipped if it has another word count, an owner other than player or chest, or
// a non-number. After input ends, the player panel is pressed, then the chest panel. Each press
// prints heights relative to its panel, whether the inventory reported a change, and every item's
// name and stack in list order.
new GameObject("BepInEx").AddComponent<LiteStack.Plugin>();
Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
Container chest = new GameObject("Chest").AddComponent<Container>();
InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
gui.Show(chest);
for (string line; (line = Console.ReadLine()) != null;)
{
    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length != 4 || parts[0] is not ("player" or "chest") || !int.TryParse(parts[2], out int count) || !int.TryParse(parts[3], out int max)) continue;
    Inventory inventory = parts[0] == "player" ? Player.m_localPlayer.GetInventory() : chest.GetInventory();
    inventory.GetAllItems().Add(new ItemDrop.ItemData { m_stack = count, m_shared = { m_name = parts[1], m_maxStackSize = max } });
}
Press(gui.m_player, gui.m_weight, gui.m_armor, Player.m_localPlayer.GetInventory());
Press(gui.m_container, gui.m_containerWeight, null, chest.GetInventory());

static void Press(RectTransform panel, TMP_Text weight, TMP_Text armor, Inventory inventory)
{
    bool changed = false;
    // changed can only flip through this callback, so it has to be in place before the click.
    inventory.m_onChanged = () => changed = true;
    Transform button = panel.Find("LiteStack");
    button.GetComponent<Button>().onClick.Invoke();
    // The chest panel gets null for armor, which converts to false, so its armor part is left out.
    string beside = armor ? $", armor at y {Height(panel, armor)}" : "";
    Console.WriteLine($"{panel.name}: Stack button at y {Height(panel, button)}, weight at y {Height(panel, weight)}{beside}; changed: {changed}");
    foreach (ItemDrop.ItemData item in inventory.GetAllItems()) Console.WriteLine($"  {item.m_shared.m_name} {item.m_stack}");
}

// Subtracting the panel's position gives the height within the panel; a part placed at local y
// -150 directly under the panel reads -150.
static float Height(Transform panel, Component part) => panel.InverseTransformPoint(part.transform.position).y;
