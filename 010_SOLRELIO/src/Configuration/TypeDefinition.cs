using System;
using DPI;
using DPI.Util;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Names a class: <c>&lt;type name="X" type="Namespace.Class, Assembly"/&gt;</c>.
    /// </summary>
    [Serializable]
    public class TypeDefinition : ElementDefinition
    {
        [NonSerialized]
        private Type _ObjectType;

        /// <summary>
        /// Name of the class as TypeLoader takes it.
        /// </summary>
        [ConfigXMLField("type")]
        public string TypeName { get; set; }

        /// <summary>
        /// The class named by TypeName, loaded on first use; null when it cannot be loaded.
        /// </summary>
        public Type ObjectType
        {
            get
            {
                if (_ObjectType == null && !string.IsNullOrEmpty(TypeName))
                {
                    _ObjectType = LoadType(TypeName);
                }
                return _ObjectType;
            }
            set { _ObjectType = value; }
        }

        internal static Type LoadType(string typeName)
        {
            try
            {
                Type type = TypeLoader.LoadType(typeName);
                if (type == null)
                {
                    Log.Error("Could not load the configured type " + typeName);
                }
                return type;
            }
            catch (Exception exception)
            {
                Log.Error("Could not load the configured type " + typeName, exception);
                return null;
            }
        }
    }

    /// <summary>
    /// Names the class that handles a configured element kind (commands, converters):
    /// <c>&lt;x name="Float" type="Namespace.Class, Assembly"/&gt;</c>.
    /// </summary>
    [Serializable]
    public class ElementTypeDefinition : TypeDefinition
    {
        public Type TargetType
        {
            get { return ObjectType; }
        }
    }
}
