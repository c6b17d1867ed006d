/*
 * Adds a Stack button to the player and chest panels of the inventory screen, and pressing it
 * merges partial stacks in the matching inventory. Harmony runs Postfix after every
 * InventoryGui.Awake, and it builds both buttons by cloning the take-all button and the weight
 * backing. A StackPosition on each button re-centres the button and its tab every frame. A click
 * passes guard checks, then Stacking.Merge moves counts between compatible items in place, and
 * Inventory.Changed is called only when a count changed.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LiteStack
{
    [BepInPlugin("dallara.valheim.litestack", "LiteStack", PluginVersion)]
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string PluginVersion = "1.0.0";
        /// <summary>
        /// Reads the private field holding the open container, because the click handler needs it
        /// to find the chest inventory.
        /// </summary>
        private static readonly AccessTools.FieldRef<InventoryGui, Container> Current = AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer");
        private static readonly AccessTools.FieldRef<InventoryGui, ItemDrop.ItemData> Drag = AccessTools.FieldRefAccess<InventoryGui, ItemDrop.ItemData>("m_dragItem");
        /// <summary>
        /// Binds the non-public two-bool overload of Inventory.Changed once, so Merge can call it
        /// without a reflection lookup on every click.
        /// </summary>
        private static readonly Action<Inventory, bool, bool> Changed = (Action<Inventory, bool, bool>)AccessTools.Method(typeof(Inventory), "Changed", new[] { typeof(bool), typeof(bool) }).CreateDelegate(typeof(Action<Inventory, bool, bool>));

        /// <summary>
        /// PatchAll on this type applies the class-level HarmonyPatch attribute, which is what
        /// makes Postfix run after InventoryGui.Awake.
        /// </summary>
        private void Awake() => new Harmony(Info.Metadata.GUID).PatchAll(typeof(Plugin));

        private static void Postfix(InventoryGui __instance) { AddButton(__instance, false); AddButton(__instance, true); }

        private static void AddButton(InventoryGui gui, bool chest)
        {
            RectTransform panel = chest ? gui.m_container : gui.m_player;
            TMP_Text weight = chest ? gui.m_containerWeight : gui.m_weight;
            RectTransform backing = (RectTransform)weight.transform.parent;
            // The cloned weight backing becomes a plain tab drawn behind the button; the next
            // sibling index places it directly after the original.
            RectTransform tab = UnityEngine.Object.Instantiate(backing, backing.parent, false);
            tab.name = "LiteStackTab";
            tab.SetSiblingIndex(backing.GetSiblingIndex() + 1);
            // Raycasts are turned off so the tab never takes clicks meant for the button, and
            // texts and icons are hidden so only the background shows.
            foreach (var graphic in tab.GetComponentsInChildren<Graphic>(true))
            {
                graphic.raycastTarget = false;
                if (graphic is TMP_Text || graphic.name.IndexOf("icon", StringComparison.OrdinalIgnoreCase) >= 0) graphic.enabled = false;
            }

            Button button = UnityEngine.Object.Instantiate(gui.m_takeAllButton, panel, false);
            button.name = "LiteStack";
            // A fresh event drops the take-all listeners copied with the clone, so only Click
            // responds.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => Click(gui, chest));
            // Navigation, the gamepad component and the hint all come from the take-all clone and
            // are stripped.
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            UIGamePad pad = button.GetComponent<UIGamePad>();
            if (pad) { pad.enabled = false; UnityEngine.Object.Destroy(pad); }
            Transform hint = button.transform.Find("gamepad_hint");
            if (hint) UnityEngine.Object.Destroy(hint.gameObject);
            TMP_Text text = button.transform.Find("Text").GetComponent<TMP_Text>();
            text.text = "Stack";
            text.enableAutoSizing = true;
            text.fontSizeMin = 12;
            text.fontSizeMax = 18;
            RectTransform rect = (RectTransform)button.transform;
            // A centred anchor and pivot make localPosition the button's centre, which
            // StackPosition relies on.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(62, 34);
            button.gameObject.SetActive(true);
            button.gameObject.AddComponent<StackPosition>().Setup(rect, tab, weight.rectTransform, chest ? null : gui.m_armor.rectTransform);
        }

        private static void Click(InventoryGui gui, bool chest)
        {
            Player player = Player.m_localPlayer;
            // Nothing happens without a local player, while teleporting, or while an item is being
            // dragged.
            if (!player || player.IsTeleporting() || Drag(gui) != null) return;
            if (!chest) { Merge(player.GetInventory()); return; }
            Container container = Current(gui);
            // A chest is merged only when this client owns the container and the chest panel is
            // visible.
            if (container && container.IsOwner() && gui.m_container.gameObject.activeInHierarchy) Merge(container.GetInventory());
        }

        private static void Merge(Inventory inventory) { if (Stacking.Merge(inventory)) Changed(inventory, false, false); }
    }

    internal sealed class StackPosition : MonoBehaviour
    {
        private RectTransform button, tab, weight, armor;
        internal void Setup(RectTransform button, RectTransform tab, RectTransform weight, RectTransform armor) { this.button = button; this.tab = tab; this.weight = weight; this.armor = armor; LateUpdate(); }

        private void LateUpdate()
        {
            Transform parent = button.parent;
            // Converts the weight text's centre into the button parent's local space.
            Vector3 position = parent.InverseTransformPoint(weight.TransformPoint(weight.rect.center));
            // On the player panel the button sits halfway between weight and armor: weight at y
            // -200 and armor at y -100 give -150. On the chest panel it sits 76 units above the
            // weight.
            if (armor) position.y = (position.y + parent.InverseTransformPoint(armor.TransformPoint(armor.rect.center)).y) / 2;
            else position.y += 76;
            button.localPosition = position;
            // Shifts the tab by the world-space gap between its centre and the button's centre, so
            // the two line up.
            tab.position += button.position - tab.TransformPoint(tab.rect.center);
        }
    }

    internal static class Stacking
    {
        internal static bool Merge(Inventory inventory)
        {
            // OrderByDescending is stable, so equipped items come first and grid order is kept
            // within each group.
            List<ItemDrop.ItemData> items = inventory.GetAllItemsInGridOrder().OrderByDescending(item => item.m_equipped).ToList();
            bool changed = false;
            for (int destinationIndex = 0; destinationIndex < items.Count; destinationIndex++)
            {
                ItemDrop.ItemData destination = items[destinationIndex];
                int capacity = destination.m_shared.m_maxStackSize - destination.m_stack;
                // Empty or full stacks cannot receive.
                if (destination.m_stack <= 0 || capacity <= 0) continue;
                // Sources are drained from the end. With a max of 50, a 30 stack takes 10 from the
                // last item and then 10 of a 15, ending at 50 and leaving 5.
                for (int sourceIndex = items.Count - 1; sourceIndex > destinationIndex && capacity > 0; sourceIndex--)
                {
                    ItemDrop.ItemData source = items[sourceIndex];
                    // Equipped items and full stacks are never sources.
                    if (source.m_stack <= 0 || source.m_equipped || source.m_stack >= source.m_shared.m_maxStackSize || !Compatible(destination, source)) continue;
                    int moved = Math.Min(capacity, source.m_stack);
                    destination.m_stack += moved;
                    source.m_stack -= moved;
                    capacity -= moved;
                    // An emptied item leaves the inventory but stays in the local list with stack
                    // 0, where the zero checks skip it.
                    if (source.m_stack == 0) inventory.GetAllItems().Remove(source);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Items merge only when every listed property matches; durability counts only when the
        /// item uses it, and custom data must match key for key.
        /// </summary>
        private static bool Compatible(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
            a.m_shared.m_name == b.m_shared.m_name &&
            a.m_dropPrefab == b.m_dropPrefab &&
            a.m_shared.m_maxStackSize == b.m_shared.m_maxStackSize &&
            a.m_quality == b.m_quality &&
            (!a.m_shared.m_useDurability || a.m_durability == b.m_durability) &&
            a.m_variant == b.m_variant &&
            a.m_worldLevel == b.m_worldLevel &&
            a.m_customData.Count == b.m_customData.Count &&
            a.m_customData.All(pair => b.m_customData.TryGetValue(pair.Key, out string value) && value == pair.Value) &&
            a.m_cheated == b.m_cheated &&
            a.m_crafterID == b.m_crafterID &&
            a.m_crafterName == b.m_crafterName;
    }
}
