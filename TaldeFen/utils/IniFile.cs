/*
 * Keeps an INI file in memory as a dictionary from section name to IniSection, bound to a file
 * path. Load reads the file line by line: each bracketed line starts a new section, and every
 * other line goes to the current section. Save writes the sections in dictionary order as [name],
 * then key=value lines, then a blank line. Load, Save, Delete and Move catch exceptions and return
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace TaldeFen.utils
{
    public class IniFile : Dictionary<string, IniSection>
    {
        public string FileName { get; private set; }

        public IniFile(string file)
        {
            this.FileName = file;
        }

        /// <summary>
        /// Trims the brackets, so "[main]" becomes "main", adds an empty section under that name
        /// and returns the name. A duplicate name makes the dictionary throw.
        /// </summary>
        public string Add(string line)
        {
            if (line.StartsWith("[")) line = line.TrimStart('[');
            if (line.EndsWith("]")) line = line.TrimEnd(']');
            this.Add(line, new IniSection());
            return line;
        }

        public bool Load()
        {
            // A missing file counts as a successful load with no sections.
            if (!this.Exists()) return true;
            StreamReader file = null;
            try
            {
                file = new StreamReader(this.FileName);
                string tempsection = "";
                while (file.Peek() != -1)
                {
                    string readline = file.ReadLine();
                    // A line must both start with '[' and end with ']' to count as a header, and
                    // nothing is trimmed first. So " [main]" goes to the current section as
                    // content.
                    if (readline.StartsWith("[") && readline.EndsWith("]")) tempsection = this.Add(readline);
                    else
                    {
                        // Content before the first header aborts the load through the catch, which
                        // returns false. Sections read before the failure stay in the dictionary.
                        if (tempsection.Length != 0) this[tempsection].Add(readline);
                        else throw new Exception("Ini file must start with a section.");
                    }
                }
                file.Close();
                return true;
            }
            catch
            {
                if (file != null) file.Close();
                return false;
            }
        }

        public bool Save()
        {
            try
            {
                // The file is overwritten. Each section is flushed after it is written.
                StreamWriter file = new StreamWriter(this.FileName);
                foreach (string section in this.Keys)
                {
                    file.WriteLine("[" + section + "]");
                    foreach (var k in this[section].Keys) file.WriteLine(k + "=" + this[section][k]);
                    file.WriteLine();
                    file.Flush();
                }
                file.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Exists()
        {
            return File.Exists(this.FileName);
        }

        public bool Delete()
        {
            try
            {
                File.Delete(this.FileName);
                // The in-memory sections are cleared only after the file delete succeeds.
                this.Clear();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Move(string path)
        {
            try
            {
                File.Move(this.FileName, path);
                // FileName changes only once the move has succeeded.
                this.FileName = path;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string[] GetSections()
        {
            string[] sections = new string[this.Count];
            byte i = 0;
            foreach (var s in this)
            {
                sections[i] = s.Key;
                i++;
            }
            return sections;
        }

        public bool HasSection(string section)
        {
            // The key is compared with ordinal ==, the same match a direct key lookup would give.
            return this.Any(item => item.Key == section);
        }
    }
}
