/*
 * Lets EpicLoot enchant the Andvaranaut ring while removing the ring's own "Andvaranaut" marker
 * enchantment from its magic data. Harmony patches make EpicLoot's restriction and item-type
 * checks accept the ring, add a tooltip line, and call Normalize before the magic queries. Update
 * also normalizes the ring prefab and the local player's inventory once per second. Normalize
 * removes the marker from a copy of the magic data, stores the earlier raw data once under Backup,
 * then saves the copy or drops the magic data if nothing is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using EpicLoot;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;
using Jotunn.Utils;

namespace SolreTec.AndvaranautEnchanting
{
    internal static class MarkerPolicy
    {
        /// <summary>
        /// Returns the positions of every "Andvaranaut" entry, highest first; an empty list gives
        /// an empty array.
        /// </summary>
        internal static int[] MarkerIndices(IList<string> effects)
        {
            var indices = new List<int>();
            // Collecting from the end lets the caller remove effects in this order without
            // shifting indices still waiting to be removed: for
            // ["A","Andvaranaut","B","Andvaranaut"] it yields [3,1], and removing 3 leaves index 1
            // unchanged.
            for (var index = effects.Count - 1; index >= 0; index--) if (effects[index] == "Andvaranaut") indices.Add(index);
            return indices.ToArray();
        }
        /// <summary>
        /// True only when no effect, socket, legendary, set, custom name or unidentified flag is
        /// left, meaning the magic data held nothing but the marker.
        /// </summary>
        internal static bool EmptyOriginal(int effects, int sockets, int socketed, string legendary, string set, bool unidentified, string name)
            => effects == 0 && sockets == 0 && socketed == 0 &&
               string.IsNullOrEmpty(legendary) && string.IsNullOrEmpty(set) && !unidentified && string.IsNullOrEmpty(name);
    }

    [BepInPlugin(Guid, "Andvaranaut Enchanting", "1.0.0")]
    [BepInDependency("com.jotunn.jotunn", "2.30.2")]
    [BepInDependency("randyknapp.mods.epicloot", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "SolreTec.AndvaranautEnchanting";
        /// <summary>
        /// Key in the item's custom data that stores the raw magic data as it was before the marker
        /// was first removed.
        /// </summary>
        internal const string Backup = "oct_andvaranaut_original_magic_v1";
        Harmony harmony;
        /// <summary>
        /// Unscaled time at which Update may next run its scan.
        /// </summary>
        float next;
        /// <summary>
        /// Per-thread guard so that calls made inside Normalize which reach the patched queries
        /// again do not start a nested pass.
        /// </summary>
        [ThreadStatic] static bool migrating;
        static Plugin instance;

        void Awake()
        {
            instance = this;
            harmony = new Harmony(Guid);
            harmony.PatchAll();
        }
        void OnDestroy() { if (harmony != null) harmony.UnpatchAll(harmony.Id); }
        void Update()
        {
            // Unscaled time keeps the one-second throttle running when the game's time scale is
            // changed.
            if (Time.unscaledTime < next) return;
            next = Time.unscaledTime + 1f;
            var prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab("Andvaranaut") : null;
            if (prefab) Normalize(prefab.GetComponent<ItemDrop>().m_itemData);
            var player = Player.m_localPlayer;
            if (player) foreach (var item in player.GetInventory().GetAllItems()) Normalize(item);
        }

        [HarmonyPatch(typeof(EpicLoot.EpicLoot), "SetupAndvaranaut")]
        static class Setup
        {
            static void Postfix()
            {
                // Normalizes the asset-bundle prefab right after EpicLoot sets up the ring, so
                // later copies start without the marker.
                var prefab = EpicAssets.AssetBundle.LoadAsset<GameObject>("Andvaranaut");
                if (prefab) Normalize(prefab.GetComponent<ItemDrop>().m_itemData);
            }
        }

        [HarmonyPatch]
        static class MagicQueries
        {
            static IEnumerable<MethodBase> TargetMethods()
            {
                // Patches each public static overload of these four names whose first parameter is
                // ItemData, so every such query sees the ring already normalized.
                return typeof(ItemDataExtensions).GetMethods(BindingFlags.Static | BindingFlags.Public)
                    .Where(m => (m.Name == "IsMagic" || m.Name == "CanBeDisenchanted" || m.Name == "CanBeAugmented" || m.Name == "CanBeRunified") && m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(ItemDrop.ItemData));
            }
            static void Prefix(ItemDrop.ItemData __0) { Normalize(__0); }
        }

        [HarmonyPatch(typeof(EpicLoot.EpicLoot), "IsNotRestrictedItem")]
        static class Restriction
        {
            /// <summary>
            /// Forcing true makes the ring pass EpicLoot's restricted-item check.
            /// </summary>
            static void Postfix(ItemDrop.ItemData __0, ref bool __result) { if (IsRing(__0)) __result = true; }
        }

        [HarmonyPatch(typeof(EpicLoot.EpicLoot), "IsAllowedMagicItemType")]
        static class Category
        {
            static void Postfix(ItemDrop.ItemData __0, ref bool __result) { if (IsRing(__0)) __result = true; }
        }

        [HarmonyPatch]
        static class Tooltip
        {
            static MethodBase TargetMethod()
            {
                // Single requires exactly one matching overload, or target lookup throws and this
                // patch is not applied.
                return typeof(ItemDrop.ItemData).GetMethods(BindingFlags.Static | BindingFlags.Public)
                    .Single(m => m.Name == "GetTooltip" && m.GetParameters()[0].ParameterType == typeof(ItemDrop.ItemData));
            }
            static void Postfix(ItemDrop.ItemData __0, ref string __result)
            {
                if (IsRing(__0)) __result += "\n\n<color=#E5C36B>Unique ability: Treasure finder</color>\nPermanent. Enchanting and disenchanting do not remove it.";
            }
        }

        internal static bool IsRing(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            // A known drop prefab decides by its name alone.
            if (item.m_dropPrefab) return item.m_dropPrefab.name == "Andvaranaut";
            var prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab("Andvaranaut") : null;
            // Without a drop prefab, the item counts as the ring only if it shares the prefab's
            // shared data object; this is false before ObjectDB exists.
            return prefab && ReferenceEquals(item.m_shared, prefab.GetComponent<ItemDrop>().m_itemData.m_shared);
        }

        internal static void Normalize(ItemDrop.ItemData item)
        {
            if (migrating || !IsRing(item)) return;
            var effect = item.m_shared.m_equipStatusEffect;
            // Only items whose equip effect is the Andvaranaut status effect are touched; others
            // keep their magic data.
            if (!effect || effect.name != "Andvaranaut") return;
            migrating = true;
            try
            {
                var magic = item.GetMagicItem();
                if (magic == null || magic.Effects == null || !magic.Effects.Any(e => e.EffectType == "Andvaranaut")) return;
                var raw = MagicItemData.RawOf(item);
                // A JSON round trip gives a separate copy, so the live magic data is not changed
                // unless the copy is saved.
                var copy = JsonConvert.DeserializeObject<MagicItem>(JsonConvert.SerializeObject(magic));
                if (copy == null) throw new InvalidOperationException("Cannot copy ring enchantments");
                foreach (var index in MarkerPolicy.MarkerIndices(copy.Effects.Select(e => e.EffectType).ToArray())) copy.RemoveEffectAt(index);
                if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
                // The first backup is kept; later passes never overwrite it, and a null raw value
                // is stored as an empty string.
                if (!item.m_customData.ContainsKey(Backup)) item.m_customData.Add(Backup, raw ?? "");
                var empty = MarkerPolicy.EmptyOriginal(copy.Effects.Count, copy.SocketCount, copy.Sockets == null ? 0 : copy.Sockets.Count, copy.LegendaryID, copy.SetID, copy.IsUnidentified, copy.DisplayName);
                // When only the marker was present the magic data is removed entirely rather than
                // saved as an empty magic item.
                if (empty) item.RemoveMagicItem(); else item.SaveMagicItem(copy);
            }
            catch (Exception error) { if (instance) instance.Logger.LogError("Andvaranaut migration stopped: " + error); }
            finally { migrating = false; }
        }
    }
}
