// Replaces SciChart's tick providers (namespace SciChart.Charting.Numerics.TickProviders): the base
// class that 006 ConfidenceIntervalGraph's DoubleTickProvider derives from.
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Numerics.TickProviders
{
    /// <summary>Gives the values at which an axis puts its major and minor ticks.</summary>
    public interface ITickProvider
    {
        IList<IComparable> GetMajorTicks(IAxisParams axis);

        IList<IComparable> GetMinorTicks(IAxisParams axis);
    }

    public abstract class TickProvider<T> : ITickProvider where T : IComparable
    {
        public abstract IList<T> GetMinorTicks(IAxisParams axis);

        public abstract IList<T> GetMajorTicks(IAxisParams axis);

        IList<IComparable> ITickProvider.GetMajorTicks(IAxisParams axis)
        {
            return GetMajorTicks(axis).Cast<IComparable>().ToList();
        }

        IList<IComparable> ITickProvider.GetMinorTicks(IAxisParams axis)
        {
            return GetMinorTicks(axis).Cast<IComparable>().ToList();
        }
    }
}
