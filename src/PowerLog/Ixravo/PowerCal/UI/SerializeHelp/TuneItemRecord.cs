/*
 * Identifies one tune item by its view-model type and parameter name.
 */
using System;

namespace Ixravo.PowerCal.UI.SerializeHelp
{
    public class TuneItemRecord
    {
        public Type TuneItemViewModelType { get; set; }

        public string ParameterName { get; set; }
    }
}
