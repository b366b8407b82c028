namespace Ixravo.PowerCal.ViewModels
{
    /// <summary>
    /// Suffixes of the UI automation names of the editor's items.
    /// </summary>
    public static class UiAutomationStrings
    {
        public const string TreeItemGroup = "_TreeItemGroup";
        public const string CanvasBoardSwapPanelButtons = "_SwapPanelButtons";

        public static string GetFunctionViewLiveBoardAutomationId(string name) => name + "_FunctionView_LiveBoard";

        public static string GetFunctionViewTuningBoardAutomationId(string name, int instance) => name + "_FunctionView_TuningBoard_" + instance;

        public static string GetMapViewLiveBoardAutomationId(string name) => name + "_MapView_LiveBoard";

        public static string GetMapViewTuningBoardAutomationId(string name, int instance) => name + "_MapView_TuningBoard_" + instance;
    }
}
