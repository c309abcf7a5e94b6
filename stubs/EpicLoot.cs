// Stand-in for Epic Loot, the loot mod: magic data as JSON in an item's custom data, checks, the ring.
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;
using Newtonsoft.Json;
using UnityEngine;
using ItemData = ItemDrop.ItemData;

namespace EpicLoot
{
    public class MagicItemEffect { public string EffectType; }
    public class MagicItem
    {
        public List<MagicItemEffect> Effects = new List<MagicItemEffect>();
        public List<string> Sockets;
        public int SocketCount;
        public string LegendaryID, SetID, DisplayName;
        public bool IsUnidentified;
        public void RemoveEffectAt(int index) => Effects.RemoveAt(index);
    }

    public static class MagicItemData
    {
        public const string Key = "EpicLoot.MagicItem";
        public static string RawOf(ItemData item) => item.m_customData.TryGetValue(Key, out var raw) ? raw : null;
    }

    public static class ItemDataExtensions
    {
        public static MagicItem GetMagicItem(this ItemData item) => MagicItemData.RawOf(item) is string raw ? JsonConvert.DeserializeObject<MagicItem>(raw) : null;
        public static void SaveMagicItem(this ItemData item, MagicItem magic) => item.m_customData[MagicItemData.Key] = JsonConvert.SerializeObject(magic);
        public static void RemoveMagicItem(this ItemData item) => item.m_customData.Remove(MagicItemData.Key);
        [MethodImpl(NoInlining)] public static bool IsMagic(this ItemData item) => item.GetMagicItem() != null;
        [MethodImpl(NoInlining)] public static bool CanBeDisenchanted(this ItemData item) => item.GetMagicItem()?.IsUnidentified == false;
        [MethodImpl(NoInlining)] public static bool CanBeAugmented(this ItemData item) => item.GetMagicItem()?.Effects.Count > 0;
        [MethodImpl(NoInlining)] public static bool CanBeRunified(this ItemData item) => item.GetMagicItem()?.SocketCount > 0;
    }

    public static class EpicAssets
    {
        /// <summary>
        /// Unity has no public AssetBundle constructor and loads real bundles from files or memory,
        /// whereas in this stub the bundle is built around a single in-memory GameObject.
        /// </summary>
        public static readonly AssetBundle AssetBundle = new AssetBundle(new GameObject("Andvaranaut"));
        static EpicAssets() { AssetBundle.LoadAsset<GameObject>("Andvaranaut").AddComponent<ItemDrop>(); }
    }

    public static class EpicLoot
    {
        [MethodImpl(NoInlining)]
        public static void SetupAndvaranaut()
        {
            var item = EpicAssets.AssetBundle.LoadAsset<GameObject>("Andvaranaut").GetComponent<ItemDrop>().m_itemData;
            item.m_shared.m_name = "Andvaranaut";
            item.m_shared.m_equipStatusEffect = new StatusEffect { name = "Andvaranaut" };
            item.SaveMagicItem(new MagicItem { Effects = { new MagicItemEffect { EffectType = "Andvaranaut" } } });
        }
        [MethodImpl(NoInlining)] public static bool IsNotRestrictedItem(ItemData item) => !item.m_shared.m_equipStatusEffect;
        [MethodImpl(NoInlining)] public static bool IsAllowedMagicItemType(ItemData item) => item.m_shared.m_itemType != ItemData.ItemType.Misc;
    }
}
