// Stand-in for the InversionOfControl CompactContainer library: only the members this project
// calls. Components are registered by key, as ready instances or as classes; a class is built by
// reflection through its public constructor, each parameter filled with the registered component
// whose key equals the parameter's name, or else with the one component whose type fits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace InversionOfControl
{
    public class CompactContainer
    {
        private sealed class Component
        {
            internal string Key;
            internal Type ServiceType;
            internal Type ClassType;
            internal object Instance;
            internal bool HasInstance;
            internal bool Building;
        }

        private readonly List<Component> _Components = new List<Component>();

        /// <summary>Registers a ready object (null allowed) under the key as the given service type.</summary>
        public void AddComponentInstance(string key, Type serviceType, object instance)
        {
            if (serviceType == null)
            {
                if (instance == null)
                    throw new ArgumentNullException("serviceType");
                serviceType = instance.GetType();
            }
            if (instance != null && !serviceType.IsInstanceOfType(instance))
                throw new ArgumentException(string.Format("{0} is not a {1}.", instance.GetType(), serviceType), "instance");
            Add(new Component
            {
                Key = key,
                ServiceType = serviceType,
                ClassType = instance != null ? instance.GetType() : serviceType,
                Instance = instance,
                HasInstance = true
            });
        }

        /// <summary>Registers a class under the key; it is built on first resolve.</summary>
        public void AddComponent(string key, Type classType)
        {
            AddComponent(key, classType, classType);
        }

        /// <summary>Registers a class under the key as the given service type; it is built on first resolve.</summary>
        public void AddComponent(string key, Type serviceType, Type classType)
        {
            if (classType == null)
                throw new ArgumentNullException("classType");
            if (serviceType == null)
                serviceType = classType;
            if (!serviceType.IsAssignableFrom(classType))
                throw new ArgumentException(string.Format("{0} is not a {1}.", classType, serviceType), "classType");
            if (classType.IsAbstract || classType.IsInterface)
                throw new ArgumentException(string.Format("{0} cannot be instantiated.", classType), "classType");
            Add(new Component { Key = key, ServiceType = serviceType, ClassType = classType });
        }

        /// <summary>The component registered under the key, as T.</summary>
        public T Resolve<T>(string key)
        {
            Component component = _Components.FirstOrDefault(c => c.Key == key);
            if (component == null)
                throw new InvalidOperationException(string.Format("No component is registered under the key '{0}'.", key));
            object value = GetInstance(component);
            if (value == null)
                return default(T);
            if (!(value is T))
                throw new InvalidCastException(string.Format("The component '{0}' ({1}) is not a {2}.", key, value.GetType(), typeof(T)));
            return (T)value;
        }

        /// <summary>The one component registered as T (or, failing that, the one whose class is a T).</summary>
        public T Resolve<T>()
        {
            Component component = FindByType(typeof(T));
            if (component == null)
                throw new InvalidOperationException(string.Format("No single component of type {0} is registered.", typeof(T)));
            return (T)GetInstance(component);
        }

        private void Add(Component component)
        {
            if (component.Key != null && _Components.Any(c => c.Key == component.Key))
                throw new ArgumentException(string.Format("A component is already registered under the key '{0}'.", component.Key));
            _Components.Add(component);
        }

        private Component FindByType(Type type)
        {
            List<Component> byService = _Components.Where(c => c.ServiceType == type).ToList();
            if (byService.Count == 1)
                return byService[0];
            if (byService.Count > 1)
                return null;
            List<Component> byClass = _Components.Where(c => type.IsAssignableFrom(c.ClassType)).ToList();
            return byClass.Count == 1 ? byClass[0] : null;
        }

        private object GetInstance(Component component)
        {
            if (component.HasInstance)
                return component.Instance;
            if (component.Building)
                throw new InvalidOperationException(string.Format("The component '{0}' depends on itself.", component.Key));
            component.Building = true;
            try
            {
                component.Instance = Build(component);
                component.HasInstance = true;
            }
            finally
            {
                component.Building = false;
            }
            return component.Instance;
        }

        // Tries the public constructors, those with more parameters first, and uses the first one
        // whose every parameter can be filled.
        private object Build(Component component)
        {
            Type type = component.ClassType;
            IEnumerable<ConstructorInfo> constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            List<string> missing = new List<string>();
            foreach (ConstructorInfo constructor in constructors)
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                Component[] sources = new Component[parameters.Length];
                bool complete = true;
                for (int i = 0; i < parameters.Length && complete; i++)
                {
                    sources[i] = FindForParameter(parameters[i], component);
                    if (sources[i] == null)
                    {
                        missing.Add(parameters[i].ParameterType.Name + " " + parameters[i].Name);
                        complete = false;
                    }
                }
                if (!complete)
                    continue;

                object[] arguments = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    arguments[i] = GetInstance(sources[i]);
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex)
                {
                    throw new InvalidOperationException(string.Format("The constructor of {0} failed.", type), ex.InnerException);
                }
            }
            throw new InvalidOperationException(string.Format("No constructor of {0} can be filled from the registered components (missing: {1}).",
                type, string.Join(", ", missing.Distinct())));
        }

        private Component FindForParameter(ParameterInfo parameter, Component owner)
        {
            Type type = parameter.ParameterType;
            Component byName = _Components.FirstOrDefault(c => c != owner && c.Key == parameter.Name && type.IsAssignableFrom(c.ClassType));
            if (byName != null)
                return byName;
            List<Component> byService = _Components.Where(c => c != owner && c.ServiceType == type).ToList();
            if (byService.Count == 1)
                return byService[0];
            if (byService.Count > 1)
                return null;
            List<Component> byClass = _Components.Where(c => c != owner && type.IsAssignableFrom(c.ClassType)).ToList();
            return byClass.Count == 1 ? byClass[0] : null;
        }
    }
}
