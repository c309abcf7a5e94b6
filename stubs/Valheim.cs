// Stand-in for the game Valheim's own classes.
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    void Awake() => instance = this;
    public List<GameObject> m_items = new List<GameObject>();
    public GameObject GetItemPrefab(string name) => m_items.Find(p => p.name == name);
}

public class StatusEffect : ScriptableObject { }

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();
    public class ItemData
    {
        public enum ItemType { Misc, OneHandedWeapon }
        public class SharedData { public string m_name; public ItemType m_itemType; public StatusEffect m_equipStatusEffect; }
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        /// <summary>
        /// Valheim builds a much longer tooltip from the item's description and stats.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item) => item.m_shared.m_name + "\n" + item.m_shared.m_itemType;
    }
}

public class Inventory
{
    readonly List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();
    public List<ItemDrop.ItemData> GetAllItems() => items;
    /// <summary>
    /// Never refuses here; Valheim's inventory checks free grid space.
    /// </summary>
    public void AddItem(ItemDrop.ItemData item) => items.Add(item);
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    readonly Inventory inventory = new Inventory();
    public Inventory GetInventory() => inventory;
}
