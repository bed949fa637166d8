namespace DPI.Feature
{
    /// <summary>
    /// A feature handler: works out once (InitializeFeature) whether the feature(s) it answers for
    /// are available on the device.
    /// </summary>
    public interface IFeature
    {
        void InitializeFeature();

        bool IsFeatureEnabled(string name);
    }
}
