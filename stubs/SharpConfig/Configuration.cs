// Stand-in for SharpConfig: a config file of "[Section]" lines and "Name = value" lines.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SharpConfig
{
    public class Configuration
    {
        private readonly List<Section> sections = new List<Section>();

        // Created on demand
        public Section this[string name]
        {
            get
            {
                Section section = sections.Find(s => s.Name == name);
                if (section == null)
                {
                    section = new Section(name);
                    sections.Add(section);
                }
                return section;
            }
        }

        public static Configuration LoadFromFile(string path)
        {
            var cfg = new Configuration();
            Section section = cfg[""]; // settings before the first section header
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // The value runs from the first '=' to the end of the line, so a '#' or ';'
                // comment after a value stays part of it. SharpConfig strips such inline comments.
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = cfg[line.Substring(1, line.Length - 2).Trim()];
                else if (eq > 0 && !line.StartsWith("#") && !line.StartsWith(";"))
                    section[line.Substring(0, eq).Trim()].StringValue = line.Substring(eq + 1).Trim();
            }
            return cfg;
        }

        /// <summary>
        /// Only names and values are written, so comments read from the file are lost. SharpConfig
        /// keeps the comments of sections and settings when saving.
        /// </summary>
        public void SaveToFile(string path)
        {
            var sb = new StringBuilder();
            foreach (Section section in sections)
            {
                if (section.settings.Count == 0)
                    continue;
                sb.Append('[').Append(section.Name).Append("]\n");
                foreach (Setting setting in section.settings)
                    sb.Append(setting.Name).Append(" = ").Append(setting.StringValue).Append('\n');
                sb.Append('\n');
            }
            File.WriteAllText(path, sb.ToString());
        }
    }

    public class Section
    {
        internal readonly string Name;
        internal readonly List<Setting> settings = new List<Setting>();

        internal Section(string name)
        {
            Name = name;
        }

        // Created on demand
        public Setting this[string name]
        {
            get
            {
                Setting setting = settings.Find(s => s.Name == name);
                if (setting == null)
                {
                    setting = new Setting(name);
                    settings.Add(setting);
                }
                return setting;
            }
        }
    }

    public class Setting
    {
        internal readonly string Name;
        public string StringValue = "";

        internal Setting(string name)
        {
            Name = name;
        }

        // 0 when the value is no number
        public int IntValue
        {
            // SharpConfig throws here instead of giving 0.
            get
            {
                int i;
                return int.TryParse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
            }
            set { StringValue = value.ToString(CultureInfo.InvariantCulture); }
        }
    }
}
