// Plays the host on the stand-ins: items from PREFAB=JSON arguments, one frame, each item shown.
using EpicLoot;
using SolreTec.AndvaranautEnchanting;
using UnityEngine;
using Item = ItemDrop.ItemData;

static class Program
{
    static void Main(string[] args)
    {
        // Touching EpicAssets runs its static constructor, which gives the ring its ItemDrop
        // component before GetComponent below.
        var ring = EpicAssets.AssetBundle.LoadAsset<GameObject>("Andvaranaut");
        new GameObject("_GameMain").AddComponent<ObjectDB>().m_items.Add(ring);
        var inventory = (Player.m_localPlayer = new GameObject("Player").AddComponent<Player>()).GetInventory();
        foreach (var arg in args)
        {
            // The name is the text before the first '='; an argument with no '=' makes Remove
            // throw.
            var name = arg.Remove(arg.IndexOf('='));
            // Ring arguments share the bundled shared data, so SetupAndvaranaut's name and status
            // effect apply to them; other names become one-handed weapons.
            var item = name == ring.name ? new Item { m_shared = ring.GetComponent<ItemDrop>().m_itemData.m_shared, m_dropPrefab = ring }
                : new Item { m_shared = { m_name = name, m_itemType = Item.ItemType.OneHandedWeapon }, m_dropPrefab = new GameObject(name) };
            item.m_customData[MagicItemData.Key] = arg.Substring(name.Length + 1);
            inventory.AddItem(item);
        }
        var manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<Plugin>();
        EpicLoot.EpicLoot.SetupAndvaranaut();
        // One frame: every component of the manager gets Update.
        manager.SendMessage("Update");
        foreach (var item in inventory.GetAllItems())
        {
            Console.WriteLine(string.Join("\n", item.m_customData));
            Console.WriteLine($"IsMagic {item.IsMagic()}, CanBeAugmented {item.CanBeAugmented()}, IsNotRestrictedItem {EpicLoot.EpicLoot.IsNotRestrictedItem(item)}, IsAllowedMagicItemType {EpicLoot.EpicLoot.IsAllowedMagicItemType(item)}\n{Item.GetTooltip(item)}\n");
        }
        // OnDestroy reaches the plug-in here, which the tests show undoes its patches.
        UnityEngine.Object.Destroy(manager);
    }
}
