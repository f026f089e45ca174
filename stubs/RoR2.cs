// Stand-in for the game (RoR2): its catalogs, the lobby and its players.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2
{
    public enum ItemIndex { None = -1 }

    public enum ItemTier { Tier1, Tier2, Lunar, NoTier }

    public enum ItemTag { RebirthBlacklist }

    public class ItemDef
    {
        public string name, nameToken, descriptionToken;
        public ItemTier tier;
        public ItemTag[] tags;
        public ItemIndex itemIndex;
        public Sprite pickupIconSprite;
        public AssetReferenceSprite pickupIconSpriteReference;

        public bool ContainsTag(ItemTag tag) => tags.Contains(tag);
    }

    public static class ItemCatalog
    {
        public static ItemDef[] allItemDefs;
        public static readonly Dictionary<string, ItemIndex> itemNameToIndex = new Dictionary<string, ItemIndex>();

        public static void SetItemDefs(ItemDef[] itemDefs)
        {
            allItemDefs = itemDefs;
            itemNameToIndex.Clear();
            for (int i = 0; i < itemDefs.Length; i++)
                itemNameToIndex[itemDefs[i].name] = itemDefs[i].itemIndex = (ItemIndex)i;
        }

        /// <summary>
        /// An index outside the array, such as ItemIndex.None, throws here; the game's catalog
        /// returns null.
        /// </summary>
        public static ItemDef GetItemDef(ItemIndex itemIndex) => allItemDefs[(int)itemIndex];

        public static ItemIndex FindItemIndex(string name) =>
            itemNameToIndex.TryGetValue(name, out ItemIndex itemIndex) ? itemIndex : ItemIndex.None;
    }

    public class ItemTierDef
    {
        public ItemTier tier;
        public bool canRebirth;
        public ColorCatalog.ColorIndex colorIndex;
    }

    public static class ItemTierCatalog
    {
        public static ItemTierDef[] allItemTierDefs;

        public static ItemTierDef GetItemTierDef(ItemTier tier) => allItemTierDefs.FirstOrDefault(def => def.tier == tier);
    }

    public static class ColorCatalog
    {
        public enum ColorIndex { Tier1Item, Tier2Item, LunarItem }

        public static Color32[] indexToColor32;

        public static Color32 GetColor(ColorIndex colorIndex) => indexToColor32[(int)colorIndex];
    }

    public class PickupDef
    {
        public string internalName;
    }

    public static class PickupCatalog
    {
        /// <summary>
        /// Gives the item index back unchanged; the game returns a separate PickupIndex.
        /// </summary>
        public static ItemIndex FindPickupIndex(ItemIndex itemIndex) => itemIndex;

        public static PickupDef GetPickupDef(ItemIndex pickupIndex) =>
            new PickupDef { internalName = "ItemIndex." + ItemCatalog.GetItemDef(pickupIndex).name };
    }

    public static class RuleCatalog
    {
        public enum RuleCategoryType { StripVote }

        public static readonly List<RuleDef> allRuleDefs = new List<RuleDef>();
        public static readonly List<RuleChoiceDef> allChoicesDefs = new List<RuleChoiceDef>();

        public static bool HiddenTestFalse() => false;

        /// <summary>
        /// Empty body: no category is recorded, where the game adds one for the lobby.
        /// </summary>
        public static void AddCategory(string displayToken, string subtitleToken, Color32 color, string emptyTipToken,
            string editToken, Func<bool> hiddenTest, RuleCategoryType ruleCategoryType, object extraData) { }

        public static void AddRule(RuleDef ruleDef)
        {
            ruleDef.globalIndex = allRuleDefs.Count;
            allRuleDefs.Add(ruleDef);
            foreach (RuleChoiceDef choice in ruleDef.choices)
            {
                choice.globalIndex = allChoicesDefs.Count;
                allChoicesDefs.Add(choice);
            }
        }

        public static RuleDef GetRuleDef(int ruleIndex) => allRuleDefs[ruleIndex];

        public static RuleChoiceDef GetChoiceDef(int choiceIndex) => allChoicesDefs[choiceIndex];

        // Builds the catalog anew, as each start of the game does.
        public static void Init()
        {
            allRuleDefs.Clear();
            allChoicesDefs.Clear();
            AddRule(new RuleDef("Difficulty", "").AddChoice("Normal", null).ruleDef);
            On.RoR2.RuleCatalog.Run(() => { });
        }
    }

    public class RuleDef
    {
        public readonly string globalName;
        public readonly List<RuleChoiceDef> choices = new List<RuleChoiceDef>();
        public int globalIndex, defaultChoiceIndex;
        public bool displayChoicesAsMultipleButtons, hideLockedChoicesInLobby;

        /// <summary>
        /// displayToken is ignored; the game's RuleDef keeps it.
        /// </summary>
        public RuleDef(string globalName, string displayToken) => this.globalName = globalName;

        public RuleChoiceDef AddChoice(string choiceName, object extraData)
        {
            RuleChoiceDef choice = new RuleChoiceDef { ruleDef = this, localName = choiceName };
            choices.Add(choice);
            return choice;
        }
    }

    public class RuleChoiceDef
    {
        public RuleDef ruleDef;
        public string localName, tooltipNameToken, tooltipBodyToken;
        public int globalIndex;
        public ItemIndex itemIndex;
        public Sprite sprite;
        public AssetReferenceSprite spriteReference;
        public Color32 tooltipNameColor;
    }

    public class RuleChoiceMask
    {
        public readonly bool[] bits = new bool[RuleCatalog.allChoicesDefs.Count];

        public int length => bits.Length;

        public bool this[int choiceIndex] { get => bits[choiceIndex]; set => bits[choiceIndex] = value; }
    }

    public class PreGameController : MonoBehaviour
    {
        public static PreGameController instance;
        public readonly RuleChoiceMask choiceMaskBuffer = new RuleChoiceMask();
        public readonly NetworkRuleChoiceMask networkRuleChoiceMaskComponent = new NetworkRuleChoiceMask();

        public RuleChoiceMask resolvedRuleChoiceMask => networkRuleChoiceMaskComponent.ruleChoiceMask;

        public PreGameController()
        {
            instance = this;
            PreGameRuleVoteController.instances.Clear();
        }

        public void ResolveChoiceMask() => On.RoR2.PreGameController.Run(self =>
        {
            // Every bit is set, so with no hook every choice is allowed; the game's version clears
            // choices that are not unlocked.
            for (int i = 0; i < self.choiceMaskBuffer.length; i++)
                self.choiceMaskBuffer[i] = true;
            self.networkRuleChoiceMaskComponent.SetRuleChoiceMask(self.choiceMaskBuffer);
            self.EnforceValidRuleChoices();
        }, this);

        public void EnforceValidRuleChoices()
        {
            foreach (PreGameRuleVoteController voter in PreGameRuleVoteController.instances)
                for (int rule = 0; rule < voter.votes.Length; rule++)
                    if (voter.votes[rule] != -1 && !resolvedRuleChoiceMask[RuleCatalog.allRuleDefs[rule].choices[voter.votes[rule]].globalIndex])
                        voter.votes[rule] = -1;
        }
    }

    public class PreGameRuleVoteController : MonoBehaviour
    {
        public static readonly List<PreGameRuleVoteController> instances = new List<PreGameRuleVoteController>();
        public readonly int[] votes = Enumerable.Repeat(-1, RuleCatalog.allRuleDefs.Count).ToArray();
        public LocalUser localUser;
        public NetworkUser networkUser;

        public PreGameRuleVoteController() => instances.Add(this);

        public void SetVote(int ruleIndex, int choiceValue) =>
            On.RoR2.PreGameRuleVoteController.Run((self, rule, choice) => self.votes[rule] = choice, this, ruleIndex, choiceValue);
    }

    public class UserProfile
    {
        public string fileName, RebirthItem;
    }

    public class LocalUser
    {
        public UserProfile userProfile;
    }

    public class NetworkUser : MonoBehaviour
    {
        public LocalUser localUser;
        public string serverRebirthItem;

        public void SyncRebirthItemsToServer() => serverRebirthItem = localUser.userProfile.RebirthItem;

        public void RpcStoreRebirthItems(ItemIndex item) => On.RoR2.NetworkUser.Run((self, stored) => { }, this, item);
    }
}

namespace RoR2.Networking
{
    public class NetworkRuleChoiceMask : MonoBehaviour
    {
        public readonly RuleChoiceMask ruleChoiceMask = new RuleChoiceMask();

        public void SetRuleChoiceMask(RuleChoiceMask choiceMask) => choiceMask.bits.CopyTo(ruleChoiceMask.bits, 0);
    }
}

namespace RoR2.UI
{
    public class MPEventSystem : EventSystem
    {
        public LocalUser localUser;
    }

    public class RuleChoiceController : MonoBehaviour
    {
        public RuleChoiceDef choiceDef;
        public Image image = new Image();

        public void Start() => On.RoR2.UI.RuleChoiceController.Run(self => { }, this);
    }
}
