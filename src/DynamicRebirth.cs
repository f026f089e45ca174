/*
 * Adds a lobby rule whose choices are items and tracks which items each user profile has unlocked.
 * The rule is built once when the rule catalog initialises, from the item catalog filtered by the
 * config options. Voting for a choice sets the profile's rebirth item and syncs it to the server.
 * After the rebirth-item RPC runs for a local user, the item's name is appended to a per-profile
 * text file. With the unlock system on, the lobby choice mask and the choice buttons are limited
 * to the items in that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using RoR2;
using RoR2.Networking;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ColorCatalog = RoR2.ColorCatalog;
using DirectoryInfo = System.IO.DirectoryInfo;
using File = System.IO.File;
using Object = UnityEngine.Object;
using Path = System.IO.Path;

namespace DynamicRebirth
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class DynamicRebirth : BaseUnityPlugin
    {
        /// <summary>
        /// Joins author and plugin name with a dot to form the plugin GUID.
        /// </summary>
        private const string PluginGUID = PluginAuthor + "." + PluginName;
        private const string PluginAuthor = "BeltaVia";
        private const string PluginName = "DynamicRebirth";
        private const string PluginVersion = "1.3.2";

        /// <summary>
        /// Holds one text file per user profile, named after the profile's file name, with one item
        /// internal name per line.
        /// </summary>
        static readonly string SavesDirectory = Path.Combine(Application.persistentDataPath, "DynamicRebirth");

        /// <summary>
        /// Static so the static hooks can read them; Configs assigns them before any hook is
        /// registered.
        /// </summary>
        private static ConfigEntry<bool> unlockSystem;
        private static ConfigEntry<bool> hideLocked;
        private static ConfigEntry<bool> enableBlacklist;
        private static ConfigEntry<bool> enableTiers;
        private static ConfigEntry<bool> enableInternal;
        private static ConfigEntry<string> extraBans;

        public void Awake()
        {
            // Must run before the hooks are attached because RuleCatalogOnInit reads these
            // entries.
            Configs();

            On.RoR2.RuleCatalog.Init += RuleCatalogOnInit;
            On.RoR2.PreGameRuleVoteController.SetVote += PreGameRuleVoteControllerOnSetVote;
            On.RoR2.NetworkUser.RpcStoreRebirthItems += NetworkUserOnRpcStoreRebirthItems;
            On.RoR2.PreGameController.ResolveChoiceMask += PreGameControllerOnResolveChoiceMask;
            On.RoR2.UI.RuleChoiceController.Start += RuleChoiceControllerOnStart;
        }

        private void Configs()
        {
            // Each entry is also shown in the in-game options menu. Only unlockSystem is read on
            // every lobby resolve; the list-shaping options are read once, when Rebirth builds the
            // rule.
            unlockSystem = Config.Bind(
                "General",
                "Use Unlock System",
                true,
                "Unlock items by putting them in the shrine instead of having access to all of them?"
            );

            ModSettingsManager.AddOption(
                new CheckBoxOption(unlockSystem)
            );

            hideLocked = Config.Bind(
                "General",
                "Hide Locked Items",
                true,
                "Prevent locked items from showing up in the list?"
            );

            ModSettingsManager.AddOption(
                new CheckBoxOption(hideLocked)
            );

            enableBlacklist = Config.Bind(
                "General",
                "Enable Blacklisted Items",
                false,
                "Allow blacklisted items to show up in the list?"
            );

            ModSettingsManager.AddOption(
                new CheckBoxOption(enableBlacklist)
            );

            enableTiers = Config.Bind(
                "General",
                "Enable Blacklisted Tiers",
                false,
                "Allow blacklisted tiers to show up in the list?"
            );

            ModSettingsManager.AddOption(
                new CheckBoxOption(enableTiers)
            );

            enableInternal = Config.Bind(
                "General",
                "Enable Internal Items",
                false,
                "Allow internal (untiered) items to show up in the list?"
            );

            ModSettingsManager.AddOption(
                new CheckBoxOption(enableInternal)
            );

            // Names are split on commas without trimming, so a stray space becomes part of the
            // name, fails lookup and is logged in Rebirth.
            extraBans = Config.Bind(
                "General",
                "Extra Item Bans",
                "ArtifactKey,MasterBattery,HelpWake",
                "What other items shouldn't show up? (Internal name, separated by commas, no spaces)"
            );

            ModSettingsManager.AddOption(
                new StringInputFieldOption(extraBans)
            );
        }

        /// <summary>
        /// The category and rule are added before the original Init runs.
        /// </summary>
        private static void RuleCatalogOnInit(On.RoR2.RuleCatalog.orig_Init orig)
        {
            RuleCatalog.AddCategory(
                "Rebirth",
                "Gifted With Rebirth.",
                new Color32(63, 185, 137, 255),
                "You have no Rebirth items available.",
                "",
                RuleCatalog.HiddenTestFalse,
                RuleCatalog.RuleCategoryType.StripVote,
                null
            );
            RuleCatalog.AddRule(
                Rebirth()
            );
            orig.Invoke();
        }

        private static void PreGameRuleVoteControllerOnSetVote(On.RoR2.PreGameRuleVoteController.orig_SetVote orig,
            PreGameRuleVoteController self, int ruleIndex, int choiceValue)
        {
            orig.Invoke(self, ruleIndex, choiceValue);

            // The rule is recognised by its global name, which Rebirth sets to PluginName. A
            // choiceValue of -1 is skipped because it cannot index the choices array.
            if (RuleCatalog.GetRuleDef(ruleIndex).globalName != PluginName || self.localUser == null ||
                choiceValue == -1) return;

            ItemIndex itemIndex = RuleCatalog.GetRuleDef(ruleIndex).choices[choiceValue].itemIndex;
            // Stores the pickup's internal name; the null-conditional yields null if no pickup def
            // is found.
            self.localUser.userProfile.RebirthItem =
                PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(itemIndex))?.internalName;
            self.networkUser.SyncRebirthItemsToServer();
        }

        private static void NetworkUserOnRpcStoreRebirthItems(On.RoR2.NetworkUser.orig_RpcStoreRebirthItems orig,
            NetworkUser self, ItemIndex item)
        {
            orig.Invoke(self, item);

            // Only local users have a profile file name to key the save file on.
            if (self.localUser == null) return;
            
            string path = Path.Combine(SavesDirectory, self.localUser.userProfile.fileName);

            // Has no effect if the folder already exists.
            Directory.CreateDirectory(SavesDirectory);

            List<string> unlockedItems = new List<string>();

            if (File.Exists(path))
                unlockedItems = File.ReadAllLines(path).ToList();

            // Appends without checking for duplicates, so storing the same item twice writes two
            // lines. GetRebornItems reads these names back with FindItemIndex.
            unlockedItems.Add(ItemCatalog.GetItemDef(item).name);

            File.WriteAllLines(path, unlockedItems);
        }

        private static void PreGameControllerOnResolveChoiceMask(On.RoR2.PreGameController.orig_ResolveChoiceMask orig,
            PreGameController self)
        {
            orig.Invoke(self);

            // With the unlock system off, the mask produced by the original method is kept
            // unchanged.
            if (!unlockSystem.Value) return;

            ItemIndex[] items = GetRebornItems();

            // Buffer positions are global choice indices. Only this rule's choices are
            // overwritten: one is enabled exactly when its item was read from the profile file. If
            // the file lists a single item, only that choice stays true.
            for (int currentChoice = 0; currentChoice < self.choiceMaskBuffer.length; currentChoice++)
            {
                RuleChoiceDef currentDef = RuleCatalog.GetChoiceDef(currentChoice);

                if (currentDef.ruleDef.globalName == PluginName)
                    self.choiceMaskBuffer[currentChoice] = items.Contains(currentDef.itemIndex);

            }

            // Publishes the edited mask, then has the controller re-check current choices against
            // it.
            self.networkRuleChoiceMaskComponent.SetRuleChoiceMask(self.choiceMaskBuffer);
            self.EnforceValidRuleChoices();
        }

        private static void RuleChoiceControllerOnStart(On.RoR2.UI.RuleChoiceController.orig_Start orig,
            RuleChoiceController self)
        {
            orig.Invoke(self);

            // Other rules and a disabled unlock system leave the button as the original Start set
            // it.
            if (self.choiceDef.ruleDef.globalName != PluginName || !unlockSystem.Value) return;
            
            // Masked-out choices that are still displayed are tinted black; hiding them is
            // governed by hideLockedChoicesInLobby.
            if (!PreGameController.instance.resolvedRuleChoiceMask[self.choiceDef.globalIndex])
                self.image.color = Color.black;
        }

        private static RuleDef Rebirth()
        {
            RuleDef ruleDef = new RuleDef(PluginName, "Rebirth");
            // Starts with every item; each item matched to a tier below is removed, so what
            // remains has no matching tier def.
            List<ItemDef> items = ItemCatalog.allItemDefs.ToList();
            List<ItemDef> bans = new List<ItemDef>();

            // A name missing from itemNameToIndex throws, is caught and logged, and is not banned.
            // An empty config string yields one empty name, which is logged too.
            foreach (string ban in extraBans.Value.Split(','))
            {
                try
                {
                    bans.Add(
                        ItemCatalog.GetItemDef(
                            ItemCatalog.itemNameToIndex[ban]
                        )
                    );
                }
                catch
                {
                    Debug.LogError("DynamicRebirth: Invalid item \"" + ban + "\".");
                }
            }

            foreach (ItemTierDef tierDef in ItemTierCatalog.allItemTierDefs)
            {
                foreach (ItemDef itemDef in ItemCatalog.allItemDefs.Where(itemDef =>
                             tierDef == ItemTierCatalog.GetItemTierDef(itemDef.tier)))
                {
                    // Three filters must all pass: the tier allows rebirth (or tiers are enabled),
                    // the item lacks the blacklist tag (or blacklisting is enabled), and it is not
                    // an extra ban. Passing items get their tier's colour on the tooltip name.
                    if (tierDef.canRebirth || enableTiers.Value)
                        if (!itemDef.ContainsTag(ItemTag.RebirthBlacklist) || enableBlacklist.Value)
                            if (!bans.Contains(itemDef))
                                rebirthDefine(
                                    itemDef,
                                    ruleDef
                                ).tooltipNameColor = ColorCatalog.GetColor(tierDef.colorIndex);

                    // Removed even when filtered out, so rejected tiered items cannot come back
                    // through the internal-items pass.
                    items.Remove(itemDef);
                }
            }

            // Internal items are added without tier colour and without checking the extra bans.
            if (enableInternal.Value)
            {
                foreach (ItemDef itemDef in items)
                    rebirthDefine(
                        itemDef,
                        ruleDef
                    );
            }

            ruleDef.displayChoicesAsMultipleButtons = true;
            ruleDef.hideLockedChoicesInLobby = hideLocked.Value;
            // Index 0 is the first choice added above.
            ruleDef.defaultChoiceIndex = 0;

            return ruleDef;
        }

        private static RuleChoiceDef rebirthDefine(ItemDef def, RuleDef ruleDef)
        {
            // The choice is named after the item's internal name.
            RuleChoiceDef choice = ruleDef.AddChoice(def.name, null);
            choice.spriteReference = def.pickupIconSpriteReference;
            choice.tooltipNameToken = def.nameToken;
            choice.tooltipBodyToken = def.descriptionToken;
            choice.itemIndex = def.itemIndex;
            choice.sprite = def.pickupIconSprite;
            return choice;
        }

        private static ItemIndex[] GetRebornItems()
        {
            // The cast requires the current event system to be an MPEventSystem. With no local
            // user, the file name is null and an empty array is returned.
            MPEventSystem eventSystem = (MPEventSystem)EventSystem.current;
            string fileName = eventSystem.localUser?.userProfile.fileName;
            List<ItemIndex> items = new List<ItemIndex>();

            if (fileName == null) return items.ToArray();

            string path = Path.Combine(SavesDirectory, fileName);

            if (!File.Exists(path)) return items.ToArray();

            foreach (string item in File.ReadAllLines(path))
            {
                // Saved names no longer found in the catalog come back as ItemIndex.None and are
                // skipped.
                ItemIndex index = ItemCatalog.FindItemIndex(item);

                if (index != ItemIndex.None)
                    items.Add(
                        index
                    );
            }

            return items.ToArray();
        }
    }
}
