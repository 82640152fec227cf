// Stand-in for the GIS host (see README.md): the data management tools, with the parameters the
// programs set, working on the text tables of Table.cs.
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.ArcGIS.DataManagementTools
{
    /// <summary>Copies the rows its input selects to a new feature class with fresh object IDs.</summary>
    public class CopyFeatures : GeoprocessingTool
    {
        public string in_features;
        public string out_feature_class;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            View input = gp.Open(in_features);
            gp.CheckOutput(out_feature_class);
            // Shapefiles key rows by FID from 0 and keep field names to 10 characters;
            // geodatabases key them by OBJECTID from 1.
            bool shapefile = out_feature_class.EndsWith(".shp", System.StringComparison.OrdinalIgnoreCase);
            Table output = new Table { Path = out_feature_class };
            output.AddField(shapefile ? "FID" : "OBJECTID", "");
            for (int i = 1; i < input.Table.Fields.Count; i++)
            {
                string name = input.Table.Fields[i];
                output.AddField(shapefile && name.Length > 10 ? name.Substring(0, 10) : name, input.Table.Types[i]);
            }
            int id = shapefile ? 0 : 1;
            foreach (string[] row in input.Rows())
            {
                string[] copy = (string[])row.Clone();
                copy[0] = (id++).ToString();
                output.Rows.Add(copy);
            }
            output.Save();
        }
    }

    /// <summary>Adds an empty field of the given type to a feature class.</summary>
    public class AddField : GeoprocessingTool
    {
        public string in_table;
        public string field_name;
        public string field_type;
        public int field_precision;
        public int field_length;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            Table table = gp.Open(in_table).Table;
            table.AddField(field_name, field_type.ToUpperInvariant());
            table.Save();
        }
    }

    /// <summary>Registers a named layer over a feature class, with an optional where clause.</summary>
    public class MakeFeatureLayer : GeoprocessingTool
    {
        public string in_features;
        public string out_layer;
        public string where_clause;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            gp.CheckOutput(out_layer);
            gp.Layers[out_layer] = new Layer { Source = in_features, Where = where_clause };
        }
    }

    /// <summary>Sets a field on every row its input selects to the expression's value.</summary>
    public class CalculateField : GeoprocessingTool
    {
        public string in_table;
        public string field;
        public object expression;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            View view = gp.Open(in_table);
            string target = view.OwnField(field);
            foreach (string[] row in view.Rows())
                view.Table.Set(row, target, view.Evaluate(row, expression));
            view.Table.Save();
        }
    }

    /// <summary>Removes a named layer, or else the file at the path.</summary>
    public class Delete : GeoprocessingTool
    {
        public string in_data;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            if (!gp.Layers.Remove(in_data))
                File.Delete(in_data);
        }
    }

    /// <summary>Writes a layer file holding the layer's name, data source and where clause.</summary>
    public class SaveToLayerFile : GeoprocessingTool
    {
        public string in_layer;
        public string out_layer;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            Layer layer = gp.Layers[in_layer];
            gp.CheckOutput(out_layer);
            new FeatureLayer { Name = in_layer, DataSource = layer.Source, Where = layer.Where }.Save(out_layer);
        }
    }

    /// <summary>Joins the table at join_table to a layer where in_field equals join_field.</summary>
    public class AddJoin : GeoprocessingTool
    {
        public string in_layer_or_view;
        public string in_field;
        public string join_table;
        public string join_field;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            gp.Layers[in_layer_or_view].Joins.Add(new Join { Name = View.BaseName(join_table), Table = join_table, InField = in_field, JoinField = join_field });
        }
    }

    /// <summary>Drops the join named after the joined table's base name.</summary>
    public class RemoveJoin : GeoprocessingTool
    {
        public string in_layer_or_view;
        public string join_name;

        internal override void Run(Geoprocessor.Geoprocessor gp)
        {
            gp.Layers[in_layer_or_view].Joins.RemoveAll(j => j.Name == join_name);
        }
    }
}
