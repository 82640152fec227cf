// Stand-in for the GIS host (see README.md): layers and the unique value renderer. A layer file is
// text, one "key<TAB>value" line each; the renderer is stored in it as what was set on it.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Display;

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer
    {
        string Name { get; set; }
    }

    public interface IFeatureRenderer
    {
    }

    public interface IGeoFeatureLayer : ILayer
    {
        IFeatureRenderer Renderer { get; set; }
    }

    public enum esriSymbolRotationType
    {
        esriRotateSymbolGeographic
    }

    public interface IRotationRenderer
    {
        string RotationField { get; set; }
        esriSymbolRotationType RotationType { get; set; }
    }

    public interface IUniqueValueRenderer
    {
        int FieldCount { get; set; }
        void set_Field(int index, string field);
        ISymbol DefaultSymbol { get; set; }
        bool UseDefaultSymbol { get; set; }
        void AddValue(string value, string heading, ISymbol symbol);
    }

    public interface UniqueValueRenderer : IUniqueValueRenderer
    {
    }

    /// <summary>Keeps what is set on it, and writes it out as layer file lines.</summary>
    public class UniqueValueRendererClass : UniqueValueRenderer, IRotationRenderer, IFeatureRenderer
    {
        string[] fields = new string[0];
        readonly List<(string Value, ISymbol Symbol)> values = new List<(string, ISymbol)>();

        public int FieldCount
        {
            get { return fields.Length; }
            set { System.Array.Resize(ref fields, value); }
        }

        public void set_Field(int index, string field)
        {
            fields[index] = field;
        }

        public ISymbol DefaultSymbol { get; set; }
        public bool UseDefaultSymbol { get; set; }
        public string RotationField { get; set; }
        public esriSymbolRotationType RotationType { get; set; }

        public void AddValue(string value, string heading, ISymbol symbol)
        {
            // The heading argument is dropped and only the value and symbol are kept, unlike
            // ArcObjects, where the renderer also stores each value's heading.
            values.Add((value, symbol));
        }

        internal IEnumerable<string> Lines()
        {
            yield return "Field\t" + string.Join(",", fields);
            yield return "DefaultSymbol\t" + Describe(DefaultSymbol);
            yield return "UseDefaultSymbol\t" + UseDefaultSymbol;
            foreach ((string value, ISymbol symbol) in values)
                yield return "Value\t" + value + "\t" + Describe(symbol);
            yield return "RotationField\t" + RotationField;
            yield return "RotationType\t" + RotationType;
        }

        static string Describe(ISymbol symbol)
        {
            MarkerSymbol marker = symbol as MarkerSymbol;
            return marker == null ? "" : marker.Name + "\t" + marker.Size.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A feature layer as a layer file holds it: name, data source, where clause, renderer.</summary>
    internal class FeatureLayer : IGeoFeatureLayer
    {
        public string Name { get; set; }
        public string DataSource;
        public string Where;
        public IFeatureRenderer Renderer { get; set; }

        public static FeatureLayer Load(string path)
        {
            string[] lines = File.ReadAllLines(path);
            string Line(string key) => lines.First(l => l.StartsWith(key + "\t")).Substring(key.Length + 1);
            // Only the name, data source and where clause are read back, so a loaded layer's
            // Renderer is null even when Save wrote renderer lines, unlike a real layer file,
            // whose layer keeps its renderer.
            return new FeatureLayer { Name = Line("Name"), DataSource = Line("DataSource"), Where = Line("Where") };
        }

        public void Save(string path)
        {
            IEnumerable<string> lines = new[] { "Name\t" + Name, "DataSource\t" + DataSource, "Where\t" + Where };
            if (Renderer is UniqueValueRendererClass renderer)
                lines = lines.Concat(renderer.Lines());
            File.WriteAllLines(path, lines);
        }
    }
}
