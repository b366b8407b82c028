/*
 * Plain holder for four public string fields describing a calibration header, with no logic.
 */
using UnitConversion.Interfaces;

namespace PowerCal.Tunes
{
    public class CalHeader
    {
        #region Public Members

        public string OemCalId;
        public string TemplateName;
        public string TemplateRevision;
        public string ModuleType;
        #endregion

    }
}
