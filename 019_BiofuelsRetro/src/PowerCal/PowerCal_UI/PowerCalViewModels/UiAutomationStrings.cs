namespace Ixravo.PowerCal.ViewModels
{
    /// <summary>
    /// Suffixes of the UI automation names of the editor's items.
    /// </summary>
    public static class UiAutomationStrings
    {
        public const string TreeItemGroup = "_TreeItemGroup";

        public static string GetFunctionViewLiveBoardAutomationId(string name) => name + "_FunctionView_LiveBoard";

        public static string GetFunctionViewTuningBoardAutomationId(string name, int instance) => name + "_FunctionView_TuningBoard_" + instance;
    }
}
