/*
 * Kinds of strip chart collection change; NewSamples, with value 0, is the only member.
 */
namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public enum StripChartCollectionChangedAction
    {
        NewSamples = 0,
    }
}
