using System;
using System.Collections.Generic;
using System.Reflection;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using DPI.Util;

namespace DPI.Feature
{
    /// <summary>
    /// Answers a device's feature queries from the handlers listed in the "featureSection" of its
    /// FDA configuration (else of its UI configuration). Each entry names a feature (name), the
    /// handler type (typeOf: a typeSection name or a type name) and the string handed to the
    /// handler's constructor (value). Entries with the same type and value share one handler.
    /// A handler is initialised on its first query, so a handler may ask the device for another
    /// feature while it initialises; InitializeFeatures re-initialises them all.
    /// </summary>
    public class FeatureManager : IFeatureManager
    {
        public const string FeatureSectionName = "featureSection";

        private readonly object _Lock = new object();
        private IDevice _Device;
        /// <summary>
        /// Maps a feature name to its shared handler. Null until the first query or
        /// InitializeFeatures builds it, and again after Clear.
        /// </summary>
        private Dictionary<string, FeatureHandler> _Features;
        private List<FeatureHandler> _Handlers;
        /// <summary>
        /// Parsed expressions keyed by their exact text. Clear keeps them; only Dispose empties
        /// them.
        /// </summary>
        private readonly Dictionary<string, ExpressionParser> _Expressions = new Dictionary<string, ExpressionParser>();
        private bool _Initialized;

        public FeatureManager(IDevice device)
        {
            Guard.ArgumentNotNull(device, "device");
            _Device = device;
        }

        #region IFeatureManager

        public void InitializeFeatures()
        {
            lock (_Lock)
            {
                // Builds the map only when it is missing, so the configuration is read once until
                // Clear.
                BuildFeatureMap();

                // Every state is reset before any handler runs. A handler that another one queries
                // during this loop is then initialised once, on demand, and skipped by the loop.
                foreach (FeatureHandler handler in _Handlers)
                    handler.State = HandlerState.NotInitialized;

                foreach (FeatureHandler handler in _Handlers)
                    EnsureInitialized(handler);

                // Set only here. Initialisation triggered by a query leaves IsFeatureInitialized
                // false.
                _Initialized = true;
            }
        }

        public bool IsFeatureInitialized()
        {
            return _Initialized;
        }

        public bool IsFeatureEnabled(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            // Handlers run under this lock. A handler that queries features from InitializeFeature
            // re-enters it on the same thread, which Monitor allows.
            lock (_Lock)
            {
                BuildFeatureMap();

                FeatureHandler handler;
                if (!_Features.TryGetValue(name, out handler))
                {
                    Log.Debug("FeatureManager->IsFeatureEnabled: feature not configured: " + name);
                    return false;
                }

                // False only for a handler still initialising, that is, a query from within its
                // own InitializeFeature.
                if (!EnsureInitialized(handler))
                    return false;

                try
                {
                    // Invoked by reflection on the most derived method. Any exception, wrapped by
                    // the invocation or not, reads as disabled.
                    return (bool)handler.IsFeatureEnabledMethod.Invoke(handler.Instance, new object[] { name });
                }
                catch (Exception ex)
                {
                    Log.Error("FeatureManager->IsFeatureEnabled: handler failed for feature " + name, ex);
                    return false;
                }
            }
        }

        public bool IsFeatureSetMatch(string expression)
        {
            // An absent or blank condition counts as met.
            if (string.IsNullOrWhiteSpace(expression))
                return true;

            ExpressionParser parser;
            lock (_Lock)
            {
                if (!_Expressions.TryGetValue(expression, out parser))
                {
                    try
                    {
                        // A malformed expression is not cached, so each call parses it and logs it
                        // again.
                        parser = new ExpressionParser(expression);
                    }
                    catch (FormatException ex)
                    {
                        Log.Error("FeatureManager->IsFeatureSetMatch: invalid expression " + expression, ex);
                        return false;
                    }
                    _Expressions[expression] = parser;
                }
            }

            // Evaluated outside the lock. Each feature query takes the lock itself.
            return parser.Evaluate(IsFeatureEnabled);
        }

        public void Clear()
        {
            lock (_Lock)
            {
                if (_Handlers != null)
                {
                    foreach (FeatureHandler handler in _Handlers)
                    {
                        IDisposable disposable = handler.Instance as IDisposable;
                        if (disposable != null)
                            disposable.Dispose();
                    }
                }
                // With the map null, the next query rebuilds every handler from the configuration.
                _Handlers = null;
                _Features = null;
                _Initialized = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Clear();
                _Expressions.Clear();
                _Device = null;
            }
        }

        #endregion

        #region Handlers

        private enum HandlerState
        {
            NotInitialized,
            Initializing,
            Initialized
        }

        private class FeatureHandler
        {
            public object Instance;
            public MethodInfo InitializeMethod;
            public MethodInfo IsFeatureEnabledMethod;
            public HandlerState State;
        }

        /// <summary>
        /// Runs the handler's InitializeFeature once. A handler that (indirectly) asks for its own
        /// features while initialising gets false for them.
        /// </summary>
        private bool EnsureInitialized(FeatureHandler handler)
        {
            if (handler.State == HandlerState.Initialized)
                return true;
            if (handler.State == HandlerState.Initializing)
            {
                // Reached by recursion: a handler whose initialisation asks for one of its own
                // features, directly or through another handler.
                Log.Error("FeatureManager: feature handler " + handler.Instance.GetType().Name + " queried while it initialises");
                return false;
            }

            handler.State = HandlerState.Initializing;
            try
            {
                handler.InitializeMethod.Invoke(handler.Instance, null);
            }
            catch (Exception ex)
            {
                // A failed initialisation leaves the handler's default answer (normally false).
                Log.Error("FeatureManager: InitializeFeature failed for " + handler.Instance.GetType().Name, ex.InnerException ?? ex);
            }
            // Marked initialised even after a failure. A failing InitializeFeature is retried only
            // after InitializeFeatures or Clear.
            handler.State = HandlerState.Initialized;
            return true;
        }

        /// <summary>
        /// Reads the feature section once and builds the handlers.
        /// </summary>
        private void BuildFeatureMap()
        {
            // An empty map, when there is no section, also counts as built. Only Clear forces a
            // new read.
            if (_Features != null)
                return;

            _Features = new Dictionary<string, FeatureHandler>();
            _Handlers = new List<FeatureHandler>();
            Dictionary<string, FeatureHandler> byTypeAndValue = new Dictionary<string, FeatureHandler>();

            Section section = GetFeatureSection();
            if (section == null)
            {
                Log.Debug("FeatureManager: the device configuration has no " + FeatureSectionName);
                return;
            }

            foreach (IConfigurationElement child in section.Children)
            {
                ElementDefinition definition = child as ElementDefinition;
                // Entries that are not ElementDefinitions, or that have no name, are skipped
                // without logging.
                if (definition == null || string.IsNullOrEmpty(definition.Name))
                    continue;

                try
                {
                    Type type = ResolveType(definition.TypeOf);
                    if (type == null)
                    {
                        Log.Error(string.Format("FeatureManager: unknown handler type '{0}' for feature {1}", definition.TypeOf, definition.Name));
                        continue;
                    }

                    // A missing value becomes "", so an entry without a value and one with an
                    // empty value share a handler.
                    string value = definition.Value == null ? string.Empty : definition.Value.ToString();
                    // Type and value select the handler: two features with the same typeOf and
                    // value "4" share one instance, while value "5" builds another.
                    string key = type.AssemblyQualifiedName + "|" + value;
                    FeatureHandler handler;
                    if (!byTypeAndValue.TryGetValue(key, out handler))
                    {
                        handler = CreateHandler(type, value);
                        byTypeAndValue[key] = handler;
                        _Handlers.Add(handler);
                    }
                    // A later entry with the same feature name replaces the mapping. The earlier
                    // handler stays in _Handlers and is still initialised.
                    _Features[definition.Name] = handler;
                }
                catch (Exception ex)
                {
                    // A failing constructor or a missing method skips only this entry.
                    Log.Error("FeatureManager: cannot create the handler of feature " + definition.Name, ex.InnerException ?? ex);
                }
            }
        }

        private Section GetFeatureSection()
        {
            Section section = null;
            // The FDA configuration wins. The UI configuration is read only when the FDA one has
            // no feature section.
            if (_Device.FDADeviceConfiguration != null)
                section = _Device.FDADeviceConfiguration.GetSection(FeatureSectionName);
            if (section == null && _Device.DeviceConfiguration != null)
                section = _Device.DeviceConfiguration.GetSection(FeatureSectionName);
            return section;
        }

        private Type ResolveType(string typeOf)
        {
            if (string.IsNullOrEmpty(typeOf))
                return null;

            Configuration configuration = _Device.FDADeviceConfiguration;
            // A typeSection name is tried first. Otherwise typeOf is loaded as a type name.
            if (configuration != null && configuration.HasSection("typeSection"))
            {
                Type type = configuration.GetConfigElementType(typeOf);
                if (type != null)
                    return type;
            }
            return TypeLoader.LoadType(typeOf);
        }

        /// <summary>
        /// Builds the handler through its (string value, IDevice device) constructor and finds the
        /// most derived InitializeFeature and IsFeatureEnabled(string): some handlers declare
        /// IsFeatureEnabled without overriding FeatureBase's, so the call goes to the concrete one.
        /// </summary>
        private FeatureHandler CreateHandler(Type type, string value)
        {
            FeatureHandler handler = new FeatureHandler();
            // Activator uses a public constructor taking (string, IDevice). Without one it throws,
            // and the entry is skipped.
            handler.Instance = Activator.CreateInstance(type, value, _Device);
            handler.InitializeMethod = FindMethod(type, "InitializeFeature", Type.EmptyTypes);
            handler.IsFeatureEnabledMethod = FindMethod(type, "IsFeatureEnabled", new Type[] { typeof(string) });
            // Both methods must exist and IsFeatureEnabled must return bool, because its result is
            // cast to bool.
            if (handler.InitializeMethod == null || handler.IsFeatureEnabledMethod == null || handler.IsFeatureEnabledMethod.ReturnType != typeof(bool))
                throw new MissingMethodException(type.FullName, "InitializeFeature/IsFeatureEnabled");
            handler.State = HandlerState.NotInitialized;
            return handler;
        }

        private static MethodInfo FindMethod(Type type, string name, Type[] parameters)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                // DeclaredOnly at each level, walking from the concrete type to its bases, finds a
                // method a subclass declares with new before FeatureBase's.
                MethodInfo method = t.GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, parameters, null);
                if (method != null)
                    return method;
            }
            return null;
        }

        #endregion
    }
}
