using System;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class ParentInfoEventArgs : EventArgs
    {
        public string Name { get; set; }
    }
}
