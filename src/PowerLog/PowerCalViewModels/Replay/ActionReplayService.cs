using System;
using System.Collections.Generic;
using System.Linq;

namespace PowerCalViewModels.Replay
{
    public static class ActionReplayService
    {
        /// <summary>
        /// Index 0 always holds the most recently pushed action.
        /// </summary>
        private static List<ReplayableAction> ReplayableStack = new List<ReplayableAction>();
        public static event ActionStackPushedDelegate StackPushed;
        public static event ActionStackPoppedDelegate StackPopped;
        public static event ActionStackClearedDelegate StackCleared;

        public static int StackSize { get { return ReplayableStack.Count; } }

        /// <summary>
        /// The last executed action by value
        /// </summary>
        /// <returns></returns>
        public static List<ReplayableAction> LastActionHero(int howMany = 1)
        {
            // Asking for more actions than are stored returns an empty list, not a partial one;
            // with 2 stored, howMany 3 gives nothing.
            if (ReplayableStack.Count < howMany)
            {
                return new List<ReplayableAction>();
            }
            else
            {
                // Results come newest first, because Push inserts at the front.
                return ReplayableStack.Take(howMany).ToList();
            }
        }

        /// <summary>
        /// Place an action into the replayable stack
        /// </summary>
        /// <param name="action"></param>
        public static void Push(ReplayableAction action)
        {
            ReplayableStack.Insert(0, action);
            StackPushed?.Invoke(action);
        }

        /// <summary>
        /// Used to unpush the last operation in the replay stack.
        /// </summary>
        public static void Pop()
        {
            if (ReplayableStack.Count > 0)
            {
                var action = ReplayableStack[0];
                ReplayableStack.RemoveAt(0);
                // Raised after removal, so handlers already see the reduced StackSize. Popping an
                // empty stack raises nothing.
                StackPopped?.Invoke(action);
            }
        }

        /// <summary>
        /// Empty the action replay stack
        /// </summary>
        public static void ClearReplayableActions()
        {
            // Captured before Clear, since the count is zero afterwards; StackCleared fires only
            // when something was actually removed.
            var hasActions = ReplayableStack.Count > 0;
            ReplayableStack.Clear();
            if (hasActions)
            {
                StackCleared?.Invoke();
            }
        }
    }
}
