using System.Xml.Linq;
using DPI;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Loads further files into the same configuration: <c>&lt;include file="Other.xml"/&gt;</c>; the
    /// name is tried as given, then in the folders of the files loaded so far (newest first).
    /// </summary>
    public class IncludeSection : Section
    {
        public IncludeSection(string name, Configuration configuration)
            : base(name, configuration)
        {
        }

        public override void Process(ConfigXmlReader reader)
        {
            XElement includes = reader.ReadElement();
            if (includes == null || _Configuration == null)
            {
                return;
            }
            foreach (XElement include in includes.Elements())
            {
                string file = (string)include.Attribute("file");
                if (string.IsNullOrWhiteSpace(file))
                {
                    Log.Error("includeSection: an include without a file in " + reader.Filename);
                    continue;
                }
                _Configuration.Load(file.Trim());
            }
        }
    }
}
