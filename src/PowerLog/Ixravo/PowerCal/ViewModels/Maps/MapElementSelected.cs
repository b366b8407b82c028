/*
 * Names which part of a map is selected: the map itself, or its X or Y normalizer, numbered 0 to
 * 2.
 */
namespace Ixravo.PowerCal.ViewModels.Maps
{

    public enum MapElementSelected
    {
        Map,
        XNormalizer,
        YNormalizer
    }

}
