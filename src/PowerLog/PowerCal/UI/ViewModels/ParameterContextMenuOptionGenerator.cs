using System.Collections.Generic;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.ViewModels
{
    /// <summary>
    /// Gives the context-menu options that apply to the parameters selected in the tree
    /// (ParameterContextMenuViewModel.AddOptionGenerator / RecalculateOptions).
    /// </summary>
    public delegate IEnumerable<ParameterContextMenuOption> ParameterContextMenuOptionGenerator(IEnumerable<IBaseTuneItemViewModel> selection);
}
