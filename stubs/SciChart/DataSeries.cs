// Replaces SciChart's data series (namespace SciChart.Charting.Model.DataSeries): XyDataSeries and
// HlcDataSeries as 006 SmvStatisticalGraphModel fills them (Append, AcceptsUnsortedData) and
// ConfidenceIntervalGraph reads them (YMax, YMin).
using System;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        int Count { get; }

        /// <summary>false: an X value below the previous one is refused.</summary>
        bool AcceptsUnsortedData { get; set; }

        /// <summary>Largest Y of the series (for HLC data: of Y, high and low); null when empty.</summary>
        IComparable YMax { get; }

        /// <summary>Smallest Y of the series (for HLC data: of Y, high and low); null when empty.</summary>
        IComparable YMin { get; }

        void Clear();
    }

    /// <summary>Points (x, y) in the order appended; the common part of the series types.</summary>
    public abstract class DataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> _XValues = new List<TX>();
        private readonly List<TY> _YValues = new List<TY>();

        public IList<TX> XValues
        {
            get { return _XValues; }
        }

        public IList<TY> YValues
        {
            get { return _YValues; }
        }

        public int Count
        {
            get { return _XValues.Count; }
        }

        public bool AcceptsUnsortedData { get; set; }

        public virtual IComparable YMax
        {
            get { return Extreme(AllYValues(), 1); }
        }

        public virtual IComparable YMin
        {
            get { return Extreme(AllYValues(), -1); }
        }

        public virtual void Clear()
        {
            _XValues.Clear();
            _YValues.Clear();
        }

        /// <summary>The values that span the series' Y range.</summary>
        protected virtual IEnumerable<TY> AllYValues()
        {
            return _YValues;
        }

        protected void AppendPoint(TX x, TY y)
        {
            if (!AcceptsUnsortedData && _XValues.Count > 0 && x.CompareTo(_XValues[_XValues.Count - 1]) < 0)
                throw new InvalidOperationException("Data appended out of X order; set AcceptsUnsortedData to allow it.");
            _XValues.Add(x);
            _YValues.Add(y);
        }

        private static IComparable Extreme(IEnumerable<TY> values, int sign)
        {
            bool found = false;
            TY best = default(TY);
            foreach (TY value in values)
            {
                if (value == null || IsNaN(value))
                    continue;
                if (!found || value.CompareTo(best) * sign > 0)
                {
                    best = value;
                    found = true;
                }
            }
            return found ? (IComparable)best : null;
        }

        private static bool IsNaN(TY value)
        {
            object boxed = value;
            return (boxed is double && double.IsNaN((double)boxed)) || (boxed is float && float.IsNaN((float)boxed));
        }
    }

    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public void Append(TX x, TY y)
        {
            AppendPoint(x, y);
        }
    }

    /// <summary>Points with a high and a low value each (error bars).</summary>
    public class HlcDataSeries<TX, TY> : DataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TY> _HighValues = new List<TY>();
        private readonly List<TY> _LowValues = new List<TY>();

        public IList<TY> HighValues
        {
            get { return _HighValues; }
        }

        public IList<TY> LowValues
        {
            get { return _LowValues; }
        }

        public void Append(TX x, TY y, TY high, TY low)
        {
            AppendPoint(x, y);
            _HighValues.Add(high);
            _LowValues.Add(low);
        }

        public override void Clear()
        {
            base.Clear();
            _HighValues.Clear();
            _LowValues.Clear();
        }

        protected override IEnumerable<TY> AllYValues()
        {
            foreach (TY y in YValues)
                yield return y;
            foreach (TY y in _HighValues)
                yield return y;
            foreach (TY y in _LowValues)
                yield return y;
        }
    }
}
