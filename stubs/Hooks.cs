// Stand-in for the game's generated hooks (namespace On): a hooked method runs the hook with its own body as orig.
using Game = RoR2;

namespace On.RoR2
{
    public static class RuleCatalog
    {
        public delegate void orig_Init();
        public delegate void hook_Init(orig_Init orig);
        public static event hook_Init Init;

        /// <summary>
        /// With several handlers, each is called in turn with the same orig, so the body can run
        /// more than once; MonoMod hooks nest instead, each orig calling the next.
        /// </summary>
        internal static void Run(orig_Init orig) => (Init ?? (o => o()))(orig);
    }

    public static class PreGameRuleVoteController
    {
        public delegate void orig_SetVote(Game.PreGameRuleVoteController self, int ruleIndex, int choiceValue);
        public delegate void hook_SetVote(orig_SetVote orig, Game.PreGameRuleVoteController self, int ruleIndex, int choiceValue);
        public static event hook_SetVote SetVote;

        internal static void Run(orig_SetVote orig, Game.PreGameRuleVoteController self, int ruleIndex, int choiceValue) =>
            (SetVote ?? ((o, s, r, c) => o(s, r, c)))(orig, self, ruleIndex, choiceValue);
    }

    public static class NetworkUser
    {
        public delegate void orig_RpcStoreRebirthItems(Game.NetworkUser self, Game.ItemIndex item);
        public delegate void hook_RpcStoreRebirthItems(orig_RpcStoreRebirthItems orig, Game.NetworkUser self, Game.ItemIndex item);
        public static event hook_RpcStoreRebirthItems RpcStoreRebirthItems;

        internal static void Run(orig_RpcStoreRebirthItems orig, Game.NetworkUser self, Game.ItemIndex item) =>
            (RpcStoreRebirthItems ?? ((o, s, i) => o(s, i)))(orig, self, item);
    }

    public static class PreGameController
    {
        public delegate void orig_ResolveChoiceMask(Game.PreGameController self);
        public delegate void hook_ResolveChoiceMask(orig_ResolveChoiceMask orig, Game.PreGameController self);
        public static event hook_ResolveChoiceMask ResolveChoiceMask;

        internal static void Run(orig_ResolveChoiceMask orig, Game.PreGameController self) =>
            (ResolveChoiceMask ?? ((o, s) => o(s)))(orig, self);
    }
}

namespace On.RoR2.UI
{
    public static class RuleChoiceController
    {
        public delegate void orig_Start(Game.UI.RuleChoiceController self);
        public delegate void hook_Start(orig_Start orig, Game.UI.RuleChoiceController self);
        public static event hook_Start Start;

        internal static void Run(orig_Start orig, Game.UI.RuleChoiceController self) => (Start ?? ((o, s) => o(s)))(orig, self);
    }
}
