// Stand-in for the GIS host (see README.md): the tool that makes a point layer from a netCDF
// variable, with a short reader of the netCDF classic format of its own (no package served here
// reads it).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.ArcGIS.MultidimensionTools
{
    /// <summary>
    /// Registers a layer with one point for each combination of the row dimensions' indices, in the
    /// variable's storage order. Its fields are one per row dimension, with its coordinate value,
    /// and one named after the variable; any other dimension takes the index dimension_values gives.
    /// </summary>
    public class MakeNetCDFFeatureLayer : GeoprocessingTool
    {
        public string in_netCDF_file;
        public string variable;
        public string x_variable;
        public string y_variable;
        public string out_feature_layer;
        public string row_dimension;
        public string dimension_values;
        public string value_selection_method;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            // Dimension values can be picked only by index, and any other selection method throws,
            // unlike the ArcGIS tool, which can also match a dimension's actual values and does so
            // by default.
            if (dimension_values != null && value_selection_method != "BY_INDEX")
                throw new NotSupportedException("Dimension values are taken by index only");
            NetCdfFile file = NetCdfFile.Read(in_netCDF_file);
            NetCdfFile.Variable values = file.Variables[variable];
            string[] dimensions = values.Dimensions.Select(d => file.DimensionNames[d]).ToArray();
            int[] lengths = values.Dimensions.Select(file.Length).ToArray();
            List<string> rowDimensions = row_dimension.Split(';').Select(d => d.Trim()).Where(dimensions.Contains).ToList();
            Dictionary<string, int> fixedIndex = (dimension_values ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToDictionary(p => p[0], p => int.Parse(p[1]));

            Table table = new Table();
            foreach (string field in new[] { "OBJECTID", "X", "Y" }.Concat(rowDimensions).Append(variable))
                table.AddField(field, "");
            int[] index = new int[dimensions.Length];
            for (int k = 0; k < values.Values.Length; k++)
            {
                int rest = k;
                for (int d = dimensions.Length - 1; d >= 0; d--)
                {
                    index[d] = rest % lengths[d];
                    rest /= lengths[d];
                }
                if (Enumerable.Range(0, dimensions.Length).Any(d => !rowDimensions.Contains(dimensions[d])
                    && index[d] != fixedIndex.GetValueOrDefault(dimensions[d])))
                    continue;
                string[] row = table.NewRow();
                row[0] = (table.Rows.Count + 1).ToString();
                row[1] = Coordinate(file, x_variable, index, dimensions);
                row[2] = Coordinate(file, y_variable, index, dimensions);
                for (int r = 0; r < rowDimensions.Count; r++)
                {
                    int i = index[Array.IndexOf(dimensions, rowDimensions[r])];
                    row[3 + r] = file.Variables.TryGetValue(rowDimensions[r], out NetCdfFile.Variable axis) ? axis.Text(i) : i.ToString();
                }
                row[row.Length - 1] = values.Text(k);
                table.Rows.Add(row);
            }
            gp.CheckOutput(out_feature_layer);
            gp.Layers[out_feature_layer] = new Layer { Memory = table };
        }

        /// <summary>The value of a one-dimensional coordinate variable at the point's index along its dimension.</summary>
        static string Coordinate(NetCdfFile file, string name, int[] index, string[] dimensions)
        {
            NetCdfFile.Variable axis = file.Variables[name];
            return axis.Text(index[Array.IndexOf(dimensions, file.DimensionNames[axis.Dimensions[0]])]);
        }
    }

    /// <summary>
    /// A netCDF classic file ("CDF" then version 1, or 2 for 64-bit offsets; big-endian): its
    /// dimensions and the values of its variables, fixed-size or along the record dimension.
    /// </summary>
    internal class NetCdfFile
    {
        internal class Variable
        {
            public int[] Dimensions;
            public int Type;
            public long VarSize;
            public long Begin;
            public double[] Values;

            public string Text(int k)
            {
                return Type == 5 ? ((float)Values[k]).ToString(CultureInfo.InvariantCulture) : Values[k].ToString(CultureInfo.InvariantCulture);
            }
        }

        static readonly int[] TypeSizes = { 0, 1, 1, 2, 4, 4, 8 };

        public List<string> DimensionNames = new List<string>();
        List<int> dimensionLengths = new List<int>();
        int recordCount;
        public Dictionary<string, Variable> Variables = new Dictionary<string, Variable>();
        byte[] data;
        int position;

        /// <summary>A dimension's length; the record dimension's is the header's record count.</summary>
        public int Length(int dimension)
        {
            return dimensionLengths[dimension] == 0 ? recordCount : dimensionLengths[dimension];
        }

        public static NetCdfFile Read(string path)
        {
            NetCdfFile file = new NetCdfFile { data = File.ReadAllBytes(path) };
            byte[] d = file.data;
            // Only classic headers with version byte 1 or 2 are read; the 64-bit data variant
            // (version 5) and HDF5-based netCDF-4 files are refused here.
            if (d.Length < 4 || d[0] != 'C' || d[1] != 'D' || d[2] != 'F' || (d[3] != 1 && d[3] != 2))
                throw new InvalidDataException(path + " is not a netCDF classic file");
            file.position = 4;
            file.recordCount = file.Int();
            file.Int();
            for (int n = file.Int(); n > 0; n--)
            {
                file.DimensionNames.Add(file.Name());
                file.dimensionLengths.Add(file.Int());
            }
            file.SkipAttributes();
            file.Int();
            for (int n = file.Int(); n > 0; n--)
            {
                string name = file.Name();
                Variable variable = new Variable { Dimensions = new int[file.Int()] };
                for (int i = 0; i < variable.Dimensions.Length; i++)
                    variable.Dimensions[i] = file.Int();
                file.SkipAttributes();
                variable.Type = file.Int();
                variable.VarSize = (uint)file.Int();
                variable.Begin = d[3] == 2 ? ((long)file.Int() << 32) | (uint)file.Int() : (uint)file.Int();
                file.Variables[name] = variable;
            }

            List<Variable> records = file.Variables.Values.Where(file.IsRecord).ToList();
            // Each record holds one slice of every record variable; a lone record variable's
            // slice is not padded.
            long recordSize = records.Count == 1 ? file.SliceCount(records[0]) * TypeSizes[records[0].Type] : records.Sum(v => v.VarSize);
            foreach (Variable variable in file.Variables.Values)
            {
                int size = TypeSizes[variable.Type];
                long slice = file.SliceCount(variable);
                bool record = file.IsRecord(variable);
                variable.Values = new double[variable.Dimensions.Select(file.Length).Aggregate(1L, (a, b) => a * b)];
                for (long k = 0; k < variable.Values.Length; k++)
                {
                    long offset = record ? variable.Begin + k / slice * recordSize + k % slice * size : variable.Begin + k * size;
                    variable.Values[k] = file.Value(variable.Type, (int)offset);
                }
            }
            return file;
        }

        bool IsRecord(Variable variable)
        {
            return variable.Dimensions.Length > 0 && dimensionLengths[variable.Dimensions[0]] == 0;
        }

        /// <summary>How many values one record of the variable holds: all of it, when it has no record dimension.</summary>
        long SliceCount(Variable variable)
        {
            return variable.Dimensions.Skip(IsRecord(variable) ? 1 : 0).Select(Length).Aggregate(1L, (a, b) => a * b);
        }

        double Value(int type, int offset)
        {
            ReadOnlySpan<byte> bytes = data.AsSpan(offset);
            switch (type)
            {
                case 1: return (sbyte)bytes[0];
                // Type 2 is the netCDF character type; it is read here as the number of each byte
                // rather than as text.
                case 2: return bytes[0];
                case 3: return BinaryPrimitives.ReadInt16BigEndian(bytes);
                case 4: return BinaryPrimitives.ReadInt32BigEndian(bytes);
                case 5: return BinaryPrimitives.ReadSingleBigEndian(bytes);
                case 6: return BinaryPrimitives.ReadDoubleBigEndian(bytes);
                default: throw new InvalidDataException("Unknown netCDF type " + type);
            }
        }

        int Int()
        {
            int value = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(position));
            position += 4;
            return value;
        }

        static int Padded(long length)
        {
            return (int)((length + 3) / 4 * 4);
        }

        string Name()
        {
            int length = Int();
            string name = Encoding.UTF8.GetString(data, position, length);
            position += Padded(length);
            return name;
        }

        void SkipAttributes()
        {
            Int();
            for (int n = Int(); n > 0; n--)
            {
                Name();
                int type = Int();
                int count = Int();
                position += Padded((long)count * TypeSizes[type]);
            }
        }
    }
}
