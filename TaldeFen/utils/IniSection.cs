using System.Collections.Generic;

namespace TaldeFen.utils
{
    /// <summary>
    /// The keys and values of one section of an IniFile.
    /// </summary>
    public class IniSection : Dictionary<string, string>
    {
        /// <summary>
        /// Stores a "key=value" line, split at the first '='. A line without '=', such as the blank
        /// line that IniFile.Save writes after each section, is skipped.
        /// </summary>
        public void Add(string line)
        {
            int index = line.IndexOf('=');
            if (index < 0) return;
            this[line.Substring(0, index)] = line.Substring(index + 1);
        }
    }
}
