// The plugin's jobs, loaded once as the start loads it; settings change through the settings menu.
using System;
using System.IO;
using System.Linq;
using RiskOfOptions;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ColorIndex = RoR2.ColorCatalog.ColorIndex;

public class PluginTests
{
    /// <summary>
    /// Order matters: it is compared line by line with the config file and with the menu's option
    /// order.
    /// </summary>
    private static readonly (string key, object value)[] Defaults =
    {
        ("Use Unlock System", true), ("Hide Locked Items", true), ("Enable Blacklisted Items", false),
        ("Enable Blacklisted Tiers", false), ("Enable Internal Items", false),
        ("Extra Item Bans", "ArtifactKey,MasterBattery,HelpWake"),
    };

    /// <summary>
    /// Deleted first, or ConfigFile would read old values over the defaults and old offers would
    /// still count.
    /// </summary>
    static PluginTests()
    {
        foreach (string folder in new[] { "BepInEx", "PersistentData" })
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        Host.Load();
    }

    /// <summary>
    /// xUnit builds a new instance per test, so each starts from the defaults and a rebuilt
    /// catalog.
    /// </summary>
    public PluginTests()
    {
        foreach ((string key, object value) in Defaults)
            Set(key, value);
        RuleCatalog.Init();
    }

    /// <summary>
    /// Goes through the menu option's entry; in the stub this leaves the config file as written at
    /// load.
    /// </summary>
    private static void Set(string key, object value) =>
        ModSettingsManager.options.Single(option => option.ConfigEntry.Key == key).ConfigEntry.BoxedValue = value;

    [Fact]
    public void LoadPutsSixSettingsInConfigFileAndMenu()
    {
        string[] lines = File.ReadAllLines(Path.Combine("BepInEx", "config", "BeltaVia.DynamicRebirth.cfg"));
        // Only key = value lines are compared; section headers and ## description lines are
        // filtered out.
        Assert.Equal(Defaults.Select(setting => $"{setting.key} = {setting.value}"), lines.Where(line => line.Contains(" = ")));
        Assert.Equal(Defaults.Select(setting => setting.key), ModSettingsManager.options.Select(option => option.ConfigEntry.Key));
    }

    [Fact]
    public void RuleOffersFilteredItemsInTierOrderWithTierColours()
    {
        StringWriter log = new StringWriter();
        Console.SetError(log);
        RuleCatalog.Init();
        // MasterBattery names no catalog item, so an error naming it is expected.
        Assert.Contains("Invalid item \"MasterBattery\"", log.ToString());
        // Tier order, not catalog order: Missile (1) comes after Hoof (2); ExtraLife, ArtifactKey,
        // Dagger and InternalBoost are all left out.
        Assert.Equal(new[] { "Syringe", "Hoof", "Missile" }, Host.Rebirth.choices.Select(choice => choice.localName));
        Assert.Equal(new[] { ColorIndex.Tier1Item, ColorIndex.Tier1Item, ColorIndex.Tier2Item }.Select(ColorCatalog.GetColor),
            Host.Rebirth.choices.Select(choice => choice.tooltipNameColor));

        Set("Enable Blacklisted Items", true);
        Set("Enable Blacklisted Tiers", true);
        Set("Enable Internal Items", true);
        RuleCatalog.Init();
        Assert.Equal(new[] { "Syringe", "Hoof", "Missile", "ExtraLife", "Dagger", "InternalBoost" },
            Host.Rebirth.choices.Select(choice => choice.localName));
    }

    [Fact]
    public void VoteSetsRebirthItemAndSyncsItToServer()
    {
        // The unlock file is named after the profile, so each test's own profile keeps its offers
        // apart.
        PreGameRuleVoteController voter = Host.OpenLobby("vote");
        Host.Act(voter, "vote", "Hoof");
        Assert.Equal("ItemIndex.Hoof", voter.localUser.userProfile.RebirthItem);
        Assert.Equal("ItemIndex.Hoof", voter.networkUser.serverRebirthItem);

        voter.SetVote(Host.Rebirth.globalIndex, -1);
        Assert.Equal("ItemIndex.Hoof", voter.localUser.userProfile.RebirthItem);
    }

    [Fact]
    public void OfferedItemIsAppendedToUnlockFile()
    {
        PreGameRuleVoteController voter = Host.OpenLobby("unlock");
        Host.Act(voter, "offer", "Hoof");
        // A second offer of the same item appends again; no line is merged.
        Host.Act(voter, "offer", "Hoof");
        Assert.Equal(new[] { "Hoof", "Hoof" }, File.ReadAllLines(Path.Combine(Application.persistentDataPath, "DynamicRebirth", "unlock")));

        // A user with no local user must not throw when it offers.
        new NetworkUser().RpcStoreRebirthItems(ItemCatalog.FindItemIndex("Hoof"));
    }

    [Fact]
    public void UnlockSystemAllowsOnlyUnlockedChoicesAndDropsVotesOnLockedOnes()
    {
        PreGameRuleVoteController voter = Host.OpenLobby("lock");
        Host.Act(voter, "offer", "Hoof");
        Host.Act(voter, "vote", "Syringe");
        // Choice order is Syringe, Hoof, Missile; only the offered Hoof is unlocked, and the vote
        // for locked Syringe is expected back at -1.
        Assert.Equal(new[] { false, true, false }, Host.Rebirth.choices.Select(Host.Available));
        Assert.Equal(-1, voter.votes[Host.Rebirth.globalIndex]);

        Set("Use Unlock System", false);
        PreGameController.instance.ResolveChoiceMask();
        Assert.Equal(new[] { true, true, true }, Host.Rebirth.choices.Select(Host.Available));

        Set("Use Unlock System", true);
        // With an event system that has no local user, every choice is expected to be locked.
        EventSystem.current = new MPEventSystem();
        PreGameController.instance.ResolveChoiceMask();
        Assert.Equal(new[] { false, false, false }, Host.Rebirth.choices.Select(Host.Available));
    }

    [Fact]
    public void LockedChoiceButtonIsDrawnBlack()
    {
        PreGameRuleVoteController voter = Host.OpenLobby("display");
        Host.Act(voter, "offer", "Hoof");
        Assert.Equal(new[] { true, false, true }, Host.Buttons().Select(button => button.image.color == Color.black));

        Set("Use Unlock System", false);
        // The mask is not resolved again, so this expects the button colour to follow the setting
        // itself.
        Assert.Equal(new[] { false, false, false }, Host.Buttons().Select(button => button.image.color == Color.black));
    }
}
