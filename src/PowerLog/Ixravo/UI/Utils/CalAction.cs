/*
 * Wraps a delegate as a command, where Do runs the delegate given at construction and Description
 * stays empty unless a text is passed.
 */
using System;

namespace Ixravo.UI.Utils
{
    public class CalAction : CalCommand
    {
        private readonly Action _commandAction;

        public CalAction(Action pAction)
        {
            _commandAction = pAction;
            Description = string.Empty;
        }

        public CalAction(Action pAction, string psText)
        {
            _commandAction = pAction;
            Description = psText;
        }

        public override void Do()
        {
            _commandAction.Invoke();
        }
    }
}
