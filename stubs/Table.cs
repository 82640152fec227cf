// Stand-in for the GIS host (see README.md): a feature class kept as a plain text table, and the
// rows a layer selects from it with its where clause and joins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ESRI.ArcGIS.Geoprocessor
{
    /// <summary>
    /// A tab-separated file: the header names each field, with ":TYPE" where AddField gave one; the
    /// object ID comes first, then the point's x and y. Each further line is a row; an empty cell is
    /// a null.
    /// </summary>
    internal class Table
    {
        public string Path;
        public List<string> Fields = new List<string>();
        public List<string> Types = new List<string>();
        public List<string[]> Rows = new List<string[]>();

        public static Table Load(string path)
        {
            string[] lines = File.ReadAllLines(path);
            Table table = new Table { Path = path };
            foreach (string cell in lines[0].Split('\t'))
            {
                string[] nameAndType = cell.Split(':');
                table.AddField(nameAndType[0], nameAndType.Length > 1 ? nameAndType[1].ToUpperInvariant() : "");
            }
            foreach (string line in lines.Skip(1).Where(l => l.Length > 0))
            {
                string[] row = table.NewRow();
                string[] cells = line.Split('\t');
                Array.Copy(cells, row, Math.Min(cells.Length, row.Length));
                table.Rows.Add(row);
            }
            return table;
        }

        public void Save()
        {
            string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path));
            Directory.CreateDirectory(folder);
            IEnumerable<string> header = Fields.Select((f, i) => Types[i].Length > 0 ? f + ":" + Types[i] : f);
            File.WriteAllLines(Path, new[] { string.Join("\t", header) }.Concat(Rows.Select(r => string.Join("\t", r))));
        }

        public string[] NewRow()
        {
            string[] row = new string[Fields.Count];
            Array.Fill(row, "");
            return row;
        }

        public void AddField(string name, string type)
        {
            Fields.Add(name);
            Types.Add(type);
            for (int i = 0; i < Rows.Count; i++)
            {
                string[] row = Rows[i];
                Array.Resize(ref row, Fields.Count);
                row[Fields.Count - 1] = "";
                Rows[i] = row;
            }
        }

        public int Index(string field)
        {
            int index = Fields.FindIndex(f => f.Equals(field, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new ArgumentException("No field " + field + " in " + Path);
            return index;
        }

        /// <summary>A LONG field holds the value rounded to a whole number.</summary>
        public void Set(string[] row, string field, string value)
        {
            int index = Index(field);
            if (Types[index] == "LONG" && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                value = Math.Round(number, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
            row[index] = value;
        }
    }

    /// <summary>The rows of a layer's table that its where clause selects, read through its joins.</summary>
    internal class View
    {
        static readonly Regex Condition = new Regex("^\\s*(?:\"([^\"]+)\"|\\[([^\\]]+)\\])\\s*(<=|>|=)\\s*(\\S+)\\s*$");
        static readonly Regex Term = new Regex("^(?:\"(?<text>[^\"]*)\"|\\[(?<field>[^\\]]+)\\]|Trim\\(\\[(?<trim>[^\\]]+)\\]\\)|(?<number>-?[0-9.]+))$", RegexOptions.IgnoreCase);

        public readonly Table Table;
        readonly Layer layer;
        readonly Dictionary<string, Table> joined = new Dictionary<string, Table>();

        public View(Layer layer)
        {
            this.layer = layer;
            Table = layer.Memory ?? Table.Load(layer.Source);
            foreach (Join join in layer.Joins)
                joined[join.Name] = Table.Load(join.Table);
        }

        public List<string[]> Rows()
        {
            return Table.Rows.Where(row => Matches(row, layer.Where)).ToList();
        }

        /// <summary>The layer's own field; while joined, its name is prefixed with the table's base name.</summary>
        public string OwnField(string field)
        {
            string prefix = BaseName(Table.Path) + ".";
            return field.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? field.Substring(prefix.Length) : field;
        }

        public string Value(string[] row, string field)
        {
            foreach (Join join in layer.Joins)
            {
                if (!field.StartsWith(join.Name + ".", StringComparison.OrdinalIgnoreCase))
                    continue;
                Table other = joined[join.Name];
                string key = Value(row, join.InField);
                string[] match = other.Rows.FirstOrDefault(r => r[other.Index(join.JoinField)] == key);
                return match == null ? "" : match[other.Index(field.Substring(join.Name.Length + 1))];
            }
            return row[Table.Index(OwnField(field))];
        }

        /// <summary>
        /// Where clause: a field in double quotes or square brackets compared with a number by
        /// &lt;=, &gt; or =, parts joined by AND. A null never matches; an empty clause takes every row.
        /// </summary>
        bool Matches(string[] row, string where)
        {
            if (string.IsNullOrWhiteSpace(where))
                return true;
            foreach (string part in Regex.Split(where, "\\s+AND\\s+", RegexOptions.IgnoreCase))
            {
                Match m = Condition.Match(part);
                if (!m.Success)
                    throw new ArgumentException("Unsupported where clause: " + where);
                string field = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                if (!double.TryParse(Value(row, field), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return false;
                double limit = double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
                bool holds = m.Groups[3].Value == "<=" ? value <= limit : m.Groups[3].Value == ">" ? value > limit : value == limit;
                if (!holds)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Expression: a number, or terms joined by +, each a string in double quotes, a field in
        /// square brackets, Trim([field]) or a number.
        /// </summary>
        public string Evaluate(string[] row, object expression)
        {
            if (!(expression is string text))
                return Convert.ToString(expression, CultureInfo.InvariantCulture);
            StringBuilder result = new StringBuilder();
            foreach (string part in SplitOutsideQuotes(text))
            {
                Match m = Term.Match(part.Trim());
                if (!m.Success)
                    throw new ArgumentException("Unsupported expression: " + text);
                if (m.Groups["text"].Success)
                    result.Append(m.Groups["text"].Value);
                else if (m.Groups["field"].Success)
                    result.Append(Value(row, m.Groups["field"].Value));
                else if (m.Groups["trim"].Success)
                    result.Append(Value(row, m.Groups["trim"].Value).Trim());
                else
                    result.Append(m.Groups["number"].Value);
            }
            return result.ToString();
        }

        static IEnumerable<string> SplitOutsideQuotes(string text)
        {
            int start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                    quoted = !quoted;
                else if (text[i] == '+' && !quoted)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return text.Substring(start);
        }

        internal static string BaseName(string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }
    }
}
