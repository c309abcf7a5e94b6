/*
 * Drives the plug-in through the host's lifecycle (added to a manager object, sent Update frames,
 * destroyed) and checks Harmony's patch count, Epic Loot's queries and the sweep that strips
 * Andvaranaut effects from rings. The prefab and its item data are static and shared by every
 * test. Each test builds a new ObjectDB, inventory and manager and reruns the ring setup. Dispose
 * destroys the manager so the plug-in's patches end with the test.
 */
using EpicLoot;
using HarmonyLib;
using SolreTec.AndvaranautEnchanting;
using UnityEngine;
using Xunit;
using Item = ItemDrop.ItemData;

// Plays the host: the game, Epic Loot's ring, the plug-in added, Update, Destroy.
public class PluginTests : IDisposable
{
    static readonly GameObject Prefab = EpicAssets.AssetBundle.LoadAsset<GameObject>("Andvaranaut");
    /// <summary>
    /// Rings built by Ring share this m_shared, so the name and status effect that SetupAndvaranaut
    /// writes apply to all of them.
    /// </summary>
    static readonly Item Bundled = Prefab.GetComponent<ItemDrop>().m_itemData;
    readonly GameObject manager = new GameObject("BepInEx_Manager");
    readonly Inventory inventory;

    public PluginTests()
    {
        new GameObject("_GameMain").AddComponent<ObjectDB>().m_items.Add(Prefab);
        inventory = (Player.m_localPlayer = new GameObject("Player").AddComponent<Player>()).GetInventory();
        // Resaves the marker effect on the bundled ring, which an earlier test's sweep may have
        // stripped.
        EpicLoot.EpicLoot.SetupAndvaranaut();
    }
    public void Dispose() => UnityEngine.Object.Destroy(manager);
    void Load() => manager.AddComponent<Plugin>();
    void Frame() => manager.SendMessage("Update");

    static Item Ring(params string[] effects) => Magic(new Item { m_shared = Bundled.m_shared, m_dropPrefab = Prefab }, effects);
    static Item Magic(Item item, params string[] effects) { item.SaveMagicItem(new MagicItem { Effects = effects.Select(e => new MagicItemEffect { EffectType = e }).ToList() }); return item; }
    /// <summary>
    /// Gives none only when GetMagicItem returns null; a magic item with no effects would give an
    /// empty string.
    /// </summary>
    static string Effects(Item item) => string.Join(",", item.GetMagicItem()?.Effects.Select(e => e.EffectType) ?? new[] { "none" });
    static string State(Item item) => $"{Item.GetTooltip(item).EndsWith("do not remove it.")} {EpicLoot.EpicLoot.IsNotRestrictedItem(item)} {EpicLoot.EpicLoot.IsAllowedMagicItemType(item)} {item.IsMagic()}";

    [Fact]
    public void LoadingPatchesAndDestroyingUnpatches()
    {
        // Unpatched, the ring fails the checks: setup gave it a status effect and its type stays
        // Misc.
        Assert.Equal("False False False True", State(Ring("Andvaranaut")));
        Load();
        // Eight is the number of host methods marked NoInlining.
        Assert.Equal(8, Harmony.GetAllPatchedMethods().Count());
        UnityEngine.Object.Destroy(manager);
        Assert.Equal("False False False True", State(Ring("Andvaranaut")));
    }

    [Fact]
    public void SweepStripsMarkersFromRingsOnceASecondAndBacksUpOnce()
    {
        var items = new[] { Ring("Andvaranaut", "Armor", "Andvaranaut"), Ring("Andvaranaut"), Ring("Armor"), Magic(new Item { m_dropPrefab = new GameObject("Sword") }, "Andvaranaut") };
        var raw = MagicItemData.RawOf(items[1]);
        // An existing backup must survive, because the sweep backs up only once.
        items[0].m_customData["oct_andvaranaut_original_magic_v1"] = "first";
        items[1].m_dropPrefab = null;
        items.ToList().ForEach(inventory.AddItem);
        Load();
        Frame();
        // The first ring keeps Armor, the marker-only ring reads as not magic, the Armor ring is
        // untouched, the sword keeps its marker, and the bundled ring is swept too.
        Assert.Equal("Armor none Armor Andvaranaut none", string.Join(" ", items.Concat(new[] { Bundled }).Select(Effects)));
        Assert.Equal(new[] { "first", raw, null, null }, items.Select(i => i.m_customData.TryGetValue("oct_andvaranaut_original_magic_v1", out var backup) ? backup : null));
        var late = Ring("Andvaranaut");
        inventory.AddItem(late);
        Frame();
        Assert.Equal("Andvaranaut", Effects(late));
        // The sweep runs at most once a second, so the late ring is skipped until more than a
        // second has passed.
        Thread.Sleep(1100);
        Frame();
        Assert.Equal("none", Effects(late));
    }

    [Fact]
    public void SetupGivesTheBundledRingWithoutMarker()
    {
        Load();
        EpicLoot.EpicLoot.SetupAndvaranaut();
        Assert.Equal("none", Effects(Bundled));
    }

    [Fact]
    public void QueriesSeeTheRingWithoutMarker()
    {
        Load();
        var rings = Enumerable.Range(0, 4).Select(i => Ring("Andvaranaut")).ToArray();
        Assert.False(rings[0].IsMagic() || rings[1].CanBeDisenchanted() || rings[2].CanBeAugmented() || rings[3].CanBeRunified());
        Assert.Equal("none none none none", string.Join(" ", rings.Select(Effects)));
    }

    [Fact]
    public void OnlyTheRingPassesEpicLootsChecksAndShowsItsAbility()
    {
        Load();
        Assert.Equal("True True True False", State(Ring("Andvaranaut")));
        var belt = new Item { m_shared = { m_equipStatusEffect = new StatusEffect() } };
        Assert.Equal("False False False False", State(belt));
        belt.m_dropPrefab = new GameObject("Belt");
        Assert.Equal("False False False False", State(belt));
    }

    [Fact]
    public void UnreadableRingIsLoggedAndKeptAndTheNextRingIsSwept()
    {
        var log = new StringWriter();
        Console.SetOut(log);
        var bad = Ring();
        // With unparseable JSON the error is logged, the raw text stays, and the ring after it is
        // still swept.
        bad.m_customData[MagicItemData.Key] = "{bad";
        inventory.AddItem(bad);
        inventory.AddItem(Ring("Andvaranaut"));
        Load();
        Frame();
        Assert.Contains("[Error] Andvaranaut migration stopped", log.ToString());
        Assert.Equal("{bad", MagicItemData.RawOf(bad));
        Assert.Equal("none", Effects(inventory.GetAllItems()[1]));
    }
}
