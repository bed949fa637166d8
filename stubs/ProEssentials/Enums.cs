// Replaces the enumerations of Gigasoft ProEssentials (namespace Gigasoft.ProEssentials.Enums)
// that this stand-in's Pego plotting model uses (PePlot.Method, PePlot.SubsetPointTypes,
// PePlot.ManualScaleControlY).
namespace Gigasoft.ProEssentials.Enums
{
    /// <summary>How the points of each subset are drawn.</summary>
    public enum GraphPlottingMethod
    {
        Line,
        Point,
        PointsPlusLine
    }

    /// <summary>Marker shape of a subset's points.</summary>
    public enum PointType
    {
        Square,
        Triangle,
        Circle,
        Cross
    }

    /// <summary>Whether the Y axis takes ManualMinY/ManualMaxY or fits the data.</summary>
    public enum ManualScaleControl
    {
        None,
        MinMax
    }
}
