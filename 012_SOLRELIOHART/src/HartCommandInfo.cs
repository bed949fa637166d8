/*
 * Holds a command name and a read-only flag. The name-taking constructors reject a null or empty
 * name through Guard, while the parameterless constructor and the property setters accept any
 * value, null included.
 */
using DPI.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the information about hart command.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class HartCommandInfo
    {
        public HartCommandInfo()
        { }

        public HartCommandInfo(string commandName)
        {
            Guard.StringNotNullOrEmpty(commandName, "commandName");
            _CommandName = commandName;
        }

        /// <summary>
        /// IsReadOnly defaults to false unless this overload is used or the property is set.
        /// </summary>
        public HartCommandInfo(string commandName, bool isReadOnly)
        {
            Guard.StringNotNullOrEmpty(commandName, "commandName");
            _CommandName = commandName;
            _IsReadOnly = isReadOnly;
        }

        private string _CommandName;
        public string CommandName
        {
            get { return _CommandName; }
            set { _CommandName = value; }
        }
        private bool _IsReadOnly;
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set { _IsReadOnly = value; }
        }
    }
}
