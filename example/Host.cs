// The start: does the mod loader's and the game's part, neither of which runs here.
using System;
using System.Linq;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Host
{
    // Loads the plugin as the mod loader does, fills the game's catalogs and runs RuleCatalog.Init; once a process.
    public static void Load()
    {
        // Runs before the catalogs and RuleCatalog.Init, so whatever it subscribes to the On.RoR2
        // hook events is in place when Init runs.
        new DynamicRebirth.DynamicRebirth().Awake();
        // GetColor indexes this array by ColorIndex value, so the order follows the enum:
        // Tier1Item, Tier2Item, LunarItem.
        ColorCatalog.indexToColor32 = new[]
            { new Color32(255, 255, 255, 255), new Color32(119, 255, 23, 255), new Color32(48, 127, 255, 255) };
        // Lunar keeps canRebirth false, and NoTier has no def, so GetItemTierDef gives null for
        // it.
        ItemTierCatalog.allItemTierDefs = new[]
        {
            new ItemTierDef { tier = ItemTier.Tier1, canRebirth = true, colorIndex = ColorCatalog.ColorIndex.Tier1Item },
            new ItemTierDef { tier = ItemTier.Tier2, canRebirth = true, colorIndex = ColorCatalog.ColorIndex.Tier2Item },
            new ItemTierDef { tier = ItemTier.Lunar, colorIndex = ColorCatalog.ColorIndex.LunarItem },
        };
        // Items are numbered by position: Syringe 0, Missile 1, Hoof 2, InternalBoost 6.
        ItemCatalog.SetItemDefs(new[]
        {
            Item("Syringe", ItemTier.Tier1),
            Item("Missile", ItemTier.Tier2),
            Item("Hoof", ItemTier.Tier1),
            Item("ExtraLife", ItemTier.Tier2, ItemTag.RebirthBlacklist),
            Item("ArtifactKey", ItemTier.Tier2),
            Item("Dagger", ItemTier.Lunar),
            Item("InternalBoost", ItemTier.NoTier),
        });
        // Init rebuilds the rule catalog, so it comes last, after the catalogs the rebirth rule is
        // built from.
        RuleCatalog.Init();
    }

    private static ItemDef Item(string name, ItemTier tier, params ItemTag[] tags) =>
        new ItemDef { name = name, tier = tier, tags = tags };

    /// <summary>
    /// Looked up on each access, since every Init replaces the RuleDef; Single throws unless
    /// exactly one rule has this name.
    /// </summary>
    public static RuleDef Rebirth => RuleCatalog.allRuleDefs.Single(rule => rule.globalName == "DynamicRebirth");

    /// <summary>
    /// Uses the newest lobby's mask, which is filled only once ResolveChoiceMask has run.
    /// </summary>
    public static bool Available(RuleChoiceDef choice) => PreGameController.instance.resolvedRuleChoiceMask[choice.globalIndex];

    public static RuleChoiceController[] Buttons() => Rebirth.choices.Select(choice =>
    {
        RuleChoiceController button = new RuleChoiceController { choiceDef = choice };
        button.Start();
        return button;
    }).ToArray();

    // Opens a lobby for one local user of that profile and resolves its choice mask.
    public static PreGameRuleVoteController OpenLobby(string profile)
    {
        // Comes before the voter, since this constructor clears the list of voters that
        // EnforceValidRuleChoices walks.
        PreGameController lobby = new PreGameController();
        LocalUser user = new LocalUser { userProfile = new UserProfile { fileName = profile } };
        EventSystem.current = new MPEventSystem { localUser = user };
        PreGameRuleVoteController voter = new PreGameRuleVoteController
            { localUser = user, networkUser = new NetworkUser { localUser = user } };
        lobby.ResolveChoiceMask();
        return voter;
    }

    // Offers the item at the shrine, or votes for its choice, then resolves the lobby's choice mask again.
    public static void Act(PreGameRuleVoteController voter, string action, string item)
    {
        // Any action but offer is a vote; a name not among the choices votes -1, the no-vote
        // value.
        if (action == "offer")
            voter.networkUser.RpcStoreRebirthItems(ItemCatalog.FindItemIndex(item));
        else
            voter.SetVote(Rebirth.globalIndex, Rebirth.choices.FindIndex(choice => choice.localName == item));
        // Resolving again lets EnforceValidRuleChoices reset votes on choices the new mask
        // excludes.
        PreGameController.instance.ResolveChoiceMask();
    }

    public static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: PROFILE [offer ITEM | vote ITEM]...");
            return;
        }

        Load();
        PreGameRuleVoteController voter = OpenLobby(args[0]);
        // Actions come in pairs after the profile; with PROFILE offer Hoof vote, the lone trailing
        // vote is ignored.
        for (int i = 1; i + 1 < args.Length; i += 2)
            Act(voter, args[i], args[i + 1]);

        // Locked choices are listed only when the rule does not hide them.
        foreach (RuleChoiceController button in Buttons())
            if (Available(button.choiceDef) || !Rebirth.hideLockedChoicesInLobby)
                Console.WriteLine($"{button.choiceDef.localName}: name {button.choiceDef.tooltipNameColor}, " +
                                  $"{(Available(button.choiceDef) ? "available" : "locked")}, button {button.image.color}");

        int vote = voter.votes[Rebirth.globalIndex];
        Console.WriteLine($"rebirth item: {voter.localUser.userProfile.RebirthItem ?? "none"}; " +
                          $"vote: {(vote == -1 ? "none" : Rebirth.choices[vote].localName)}; " +
                          $"server holds: {voter.networkUser.serverRebirthItem ?? "none"}");
    }
}
