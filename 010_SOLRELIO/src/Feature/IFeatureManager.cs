using System;

namespace DPI.Feature
{
    /// <summary>
    /// Answers feature queries of a device from the feature handlers its configuration names.
    /// </summary>
    public interface IFeatureManager : IDisposable
    {
        /// <summary>
        /// (Re)initialises every configured feature handler.
        /// </summary>
        void InitializeFeatures();

        /// <summary>
        /// True once InitializeFeatures has run.
        /// </summary>
        bool IsFeatureInitialized();

        bool IsFeatureEnabled(string name);

        /// <summary>
        /// Evaluates a feature expression (see ExpressionParser).
        /// </summary>
        bool IsFeatureSetMatch(string expression);

        /// <summary>
        /// Drops every handler; the next query builds them again.
        /// </summary>
        void Clear();
    }
}
