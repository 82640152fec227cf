// Stand-in for the GIS host (see README.md): the geoprocessor that runs the tools and holds the
// named layers they make.
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geoprocessor
{
    /// <summary>A tool that the geoprocessor runs.</summary>
    public abstract class GeoprocessingTool
    {
        internal abstract void Run(Geoprocessor gp);
    }

    public class Geoprocessor
    {
        internal readonly Dictionary<string, Layer> Layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);

        public bool OverwriteOutput { get; set; }

        public void Execute(GeoprocessingTool process, ICancelTracker cancelTracker)
        {
            process.Run(this);
        }

        public void AddMessage(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>True for a named layer, or an existing file or folder; a null type means any.</summary>
        public bool Exists(string name, ref object dataType)
        {
            return Layers.ContainsKey(name) || File.Exists(name) || Directory.Exists(name);
        }

        /// <summary>A tool may write over an existing output only when OverwriteOutput is set.</summary>
        internal void CheckOutput(string output)
        {
            object anyType = null;
            if (!OverwriteOutput && Exists(output, ref anyType))
                throw new InvalidOperationException(output + " already exists");
        }

        /// <summary>The rows that a layer name, or a feature class path, selects.</summary>
        internal View Open(string input)
        {
            return Layers.TryGetValue(input, out Layer layer) ? new View(layer) : new View(new Layer { Source = input });
        }
    }

    /// <summary>A named layer: a feature class path or a table held in memory, a where clause and joins.</summary>
    internal class Layer
    {
        public string Source;
        public Table Memory;
        public string Where;
        public List<Join> Joins = new List<Join>();
    }

    /// <summary>A table joined to a layer where the layer's InField equals the table's JoinField.</summary>
    internal class Join
    {
        public string Name;
        public string Table;
        public string InField;
        public string JoinField;
    }
}
