/*
 * Carries a Name that an event handler fills in for the sender.
 */
using System;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class ParentInfoEventArgs : System.EventArgs
    {
        public string Name { get; set; }
    }
}
