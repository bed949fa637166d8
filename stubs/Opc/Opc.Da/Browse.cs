// Replaces the OPC .NET API (only the members this project calls): BrowseFilters, BrowsePosition,
// BrowseElement.
using System;

namespace Opc.Da
{
    /// <summary>Browse filters; the simulated server returns every child.</summary>
    [Serializable]
    public class BrowseFilters
    {
    }

    /// <summary>Continuation point of a browse; the simulated server always returns all children (null position).</summary>
    [Serializable]
    public class BrowsePosition
    {
    }

    /// <summary>One child of a browsed node: its display name and full item ID.</summary>
    [Serializable]
    public class BrowseElement
    {
        public string Name { get; set; }
        public string ItemName { get; set; }
    }
}
