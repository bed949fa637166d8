using System;

namespace DPI.Feature
{
    /// <summary>
    /// Answers named conditions (command widgets, conditional enumerations) of a device.
    /// </summary>
    public interface IConditionManager : IDisposable
    {
        bool IsConditionValid(string name);
    }
}
