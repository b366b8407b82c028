/*
 * Handler signatures for an action stack that is cleared, popped (passing the removed action), or
 * pushed (passing the added action).
 */
namespace PowerCalViewModels.Replay
{
    public delegate void ActionStackClearedDelegate();

    public delegate void ActionStackPoppedDelegate(ReplayableAction poppedAction);

    public delegate void ActionStackPushedDelegate(ReplayableAction newAction);
}
