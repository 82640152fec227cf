/*
 * Turns two netCDF grids, one of wind direction and one of wind speed, into a point feature class
 * and a layer file whose symbols show the speed class and are rotated by the direction. Main runs
 * a fixed chain of tools through one Geoprocessor. It makes netCDF feature layers, copies them to
 * an output and a temporary feature class, bins the speeds in the temporary copy with where-clause
 * layers and CalculateField, and joins the copies by object ID to carry the bins over. It then
 * writes text labels and saves a layer file, then builds a unique value renderer from style
 * gallery symbols and assigns it to that layer file. Layer names are reused from step to step, so
 * DeleteIfExists must clear a name before each MakeFeatureLayer, and every step depends on the
 * output of the step before it.
 */
using System;
using System.Globalization;
using System.IO;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.MultidimensionTools;

namespace WindRendererInCSharp
{
    /// <summary>
    /// Holds only static members: Main runs the whole job, and the two helpers wrap single
    /// geoprocessing tool calls that Main repeats many times.
    /// </summary>
    class WindRendererInCSharp
    {
        /// <summary>
        /// The COM objects created near the end (style gallery, unique value renderer, GxCatalog)
        /// are created on the single-threaded apartment that this attribute gives the main thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Set batch command string values
            string sNetCDFWindDir = (string)args.GetValue(0);
            // Six positional arguments are read in this order: direction netCDF, speed netCDF,
            // output feature class, layer file, projection flag and projection hour. With fewer
            // than six, GetValue throws IndexOutOfRangeException.
            string sNetCDFWindSpeed = (string)args.GetValue(1);
            string sOutTmpFc = (string)args.GetValue(2);
            string sOutSymbLyr = (string)args.GetValue(3);
            // The test is case-insensitive and looks anywhere in the path. "C:\out\wind" becomes
            // "C:\out\wind.lyr", while "wind.LYR" is left as it is.
            if (!sOutSymbLyr.ToLower().Contains(".lyr"))
            {
                sOutSymbLyr += ".lyr";
            }
            string sNCDFProjection = (string)args.GetValue(4);
            // Stays false for any argument other than a case-insensitive "true". The "false", "#"
            // and empty checks below only leave it false.
            bool bNCDFProjection = false;
            string sProjectionHr = (string)args.GetValue(5);
            long lProjectionHr;

            // NetCDF Variable Names and Temporary FC WindSpeed Field Names
            string sNCDFWindDirVarName = "NCFLWindDir";
            // These two names are transient feature layer names, not netCDF variables. The
            // variables actually read are WindDir_SFC and WindSpd_SFC.
            string sNCDFWindSpeedVarName = "NCFLWindSpeed";
            // WindDir feeds the renderer's rotation, WindSpeed holds the binned speed class, and
            // WindSpeedT holds the text label that the renderer matches on.
            string sFCWindDirFieldName = "WindDir";
            string sFCWindSpeedFieldName = "WindSpeed";
            string sFCWindSpeedTFieldName = "WindSpeedT";
            #region Initialize Geoprocessor and Geoprocessing Tools
            // Initialize Geoprocessor
            Geoprocessor gp = new Geoprocessor();
            // Lets each tool replace an output that already exists. Most names are also removed
            // explicitly with DeleteIfExists before reuse.
            gp.OverwriteOutput = true;

            // Initialize Geoprocessing Tools
            AddField addFieldTool = new AddField();
            // makeFeatureLayerTool and calcFieldTool are later replaced with fresh instances
            // before most runs, so a where_clause or expression from an earlier run is not carried
            // over. makeNetCDFFeatureLayerTool is reused for both netCDF calls with its properties
            // overwritten.
            AddJoin addJoinTool = new AddJoin();
            CalculateField calcFieldTool = new CalculateField();
            CopyFeatures copyFeaturesTool = new CopyFeatures();
            Delete deleteTool = new Delete();
            MakeFeatureLayer makeFeatureLayerTool = new MakeFeatureLayer();
            MakeNetCDFFeatureLayer makeNetCDFFeatureLayerTool = new MakeNetCDFFeatureLayer();
            RemoveJoin removeJoinTool = new RemoveJoin();
            SaveToLayerFile saveToLayerFileTool = new SaveToLayerFile();
            #endregion

            // Convert batch command string values
            #region Convert Batch Command String Values
            if (sNCDFProjection.ToLower().Equals("true"))
            {
                bNCDFProjection = true;
            }
            else if (sNCDFProjection.ToLower().Equals("false") | sNCDFProjection.Equals("#") | sNCDFProjection.Equals(""))
            {
                bNCDFProjection = false;
            }

            // A missing hour, given as empty or "#", becomes 0. Convert.ToInt64 throws
            // FormatException for text that is not a whole number, such as "1.5".
            if (sProjectionHr.Equals("") | sProjectionHr.Equals("#"))
            {
                sProjectionHr = "0";
            }
            lProjectionHr = Convert.ToInt64(sProjectionHr);

            // Determine Input Data Types
            bool bFeatureclass = false;
            // Exactly one of the three flags ends up true. "D:\w\wind.shp" is a shapefile,
            // "D:\w.gdb\wind" is a file geodatabase, and "D:\w.mdb\wind" is a personal
            // geodatabase. Because ".shp" is tested first, a path containing both ".shp" and
            // ".gdb" counts as a shapefile.
            bool bFileGDB = false;
            bool bPersonalGDB = false;

            // Determine Input Data Type from sOutTmpFc
            if (sOutTmpFc.ToLower().Contains(".shp"))
            {
                bFeatureclass = true;
            }
            else if (sOutTmpFc.ToLower().Contains(".gdb"))
            {
                bFileGDB = true;
            }
            else if (sOutTmpFc.ToLower().Contains(".mdb"))
            {
                bPersonalGDB = true;
            }
            // Any other output, such as a feature class in a database connection, takes the
            // double-quoted SQL of a file geodatabase.
            else
            {
                bFileGDB = true;
            }

            // Construct Other Values
            string sOutTmpFc2;
            if (bFeatureclass.Equals(true))
            {
                // The last four characters (".shp") are cut off before "tmp" is inserted:
                // "C:\out\wind.shp" gives "C:\out\windtmp.shp". Otherwise "tmp" is appended, so
                // "C:\w.gdb\wind" gives "C:\w.gdb\windtmp".
                sOutTmpFc2 = sOutTmpFc.Substring(0, (sOutTmpFc.Length - 4)) + "tmp" + ".shp";
            }
            else
            {
                sOutTmpFc2 = sOutTmpFc + "tmp";
            }

            // Set Dimension Values Parameter
            string sDimensionValues = "ProjectionHr " + lProjectionHr;
            #endregion

            // Ensure No Data Exists in Memory
            #region Ensure No Data Exists in Memory
            DeleteIfExists(gp, deleteTool, sNCDFWindDirVarName);
            // Clears leftover layers, both feature classes and the layer file from an earlier run,
            // so the copy and save steps start from nothing. This also removes a temporary feature
            // class left by a run that stopped partway.
            DeleteIfExists(gp, deleteTool, sNCDFWindSpeedVarName);
            DeleteIfExists(gp, deleteTool, sOutTmpFc);
            DeleteIfExists(gp, deleteTool, sOutTmpFc2);
            DeleteIfExists(gp, deleteTool, sOutSymbLyr);
            #endregion

            // Create feature layers from Netcdf and copy to featureclass input
            #region Create feature layers from Netcdf and copy to featureclass inputs for WindDir
            if (bNCDFProjection == true)
            {
                // Make feature layer WindDir
                makeNetCDFFeatureLayerTool.variable = "WindDir_SFC";
                // With the projection flag set, ProjectionHr is a row dimension, so one point row
                // is made for every XCells, YCells and ProjectionHr combination, and no single
                // hour is picked.
                makeNetCDFFeatureLayerTool.x_variable = "XCells";
                makeNetCDFFeatureLayerTool.y_variable = "YCells";
                makeNetCDFFeatureLayerTool.in_netCDF_file = sNetCDFWindDir;
                makeNetCDFFeatureLayerTool.out_feature_layer = sNCDFWindDirVarName;
                makeNetCDFFeatureLayerTool.row_dimension = "XCells;YCells;ProjectionHr";
                gp.Execute(makeNetCDFFeatureLayerTool, null);
            }
            //If "Projection Hr" field is not added to the Netcdf, then "Projection Hr" should not be entered in Row Dimension.
            else
            {
                // Make feature layer WindDir
                makeNetCDFFeatureLayerTool.variable = "WindDir_SFC";
                makeNetCDFFeatureLayerTool.x_variable = "XCells";
                makeNetCDFFeatureLayerTool.y_variable = "YCells";
                makeNetCDFFeatureLayerTool.in_netCDF_file = sNetCDFWindDir;
                makeNetCDFFeatureLayerTool.out_feature_layer = sNCDFWindDirVarName;
                makeNetCDFFeatureLayerTool.row_dimension = "XCells;YCells";
                // sDimensionValues, for example "ProjectionHr 0" when the hour argument was empty
                // or "#", fixes a single ProjectionHr slice. With BY_INDEX the number is read as a
                // position along that dimension, not as a dimension value.
                makeNetCDFFeatureLayerTool.dimension_values = sDimensionValues;
                makeNetCDFFeatureLayerTool.value_selection_method = "BY_INDEX";
                gp.Execute(makeNetCDFFeatureLayerTool, null);
            }
            gp.AddMessage("... Step 1/15: Created netCDF feature layer from wind direction");

            // The copy keeps the netCDF variable as an attribute. Shapefile field names are
            // limited to ten characters, which is why the shapefile branches below use WindDir_SF
            // and WindSpd_SF.
            copyFeaturesTool.in_features = sNCDFWindDirVarName;
            copyFeaturesTool.out_feature_class = sOutTmpFc;
            gp.Execute(copyFeaturesTool, null);

            // The layer is only needed for the copy. Removing it frees the name and keeps it from
            // clashing with a later run.
            DeleteIfExists(gp, deleteTool, sNCDFWindDirVarName);
            gp.AddMessage("... Step 2/15: Copied wind direction netCDF feature layer to output featureclass");
            #endregion
            // A fresh instance, so the wind speed binning below starts with no properties left
            // over.
            makeFeatureLayerTool = new MakeFeatureLayer();

            // Create feature layers from Netcdf and copy to featureclass inputs for WindSpeed
            #region Create feature layers from Netcdf and copy to featureclass inputs for WindSpeed
            if (bNCDFProjection == true)
            {
                // Make feature layer WindSpeed
                makeNetCDFFeatureLayerTool.variable = "WindSpd_SFC";
                // Same two variants as the wind direction step, but reading WindSpd_SFC from the
                // second file. The later join pairs rows by FID or OBJECTID, so it relies on both
                // copies producing points in the same order.
                makeNetCDFFeatureLayerTool.x_variable = "XCells";
                makeNetCDFFeatureLayerTool.y_variable = "YCells";
                makeNetCDFFeatureLayerTool.in_netCDF_file = sNetCDFWindSpeed;
                makeNetCDFFeatureLayerTool.out_feature_layer = sNCDFWindSpeedVarName;
                makeNetCDFFeatureLayerTool.row_dimension = "XCells;YCells;ProjectionHr";
                gp.Execute(makeNetCDFFeatureLayerTool, null);
            }
            //If "Projection Hr" field is not added to the Netcdf, then "Projection Hr" should not be entered in Row Dimension.
            else
            {
                // Make feature layer WindSpeed
                makeNetCDFFeatureLayerTool.variable = "WindSpd_SFC";
                makeNetCDFFeatureLayerTool.x_variable = "XCells";
                makeNetCDFFeatureLayerTool.y_variable = "YCells";
                makeNetCDFFeatureLayerTool.in_netCDF_file = sNetCDFWindSpeed;
                makeNetCDFFeatureLayerTool.out_feature_layer = sNCDFWindSpeedVarName;
                makeNetCDFFeatureLayerTool.row_dimension = "XCells;YCells";
                makeNetCDFFeatureLayerTool.dimension_values = sDimensionValues;
                makeNetCDFFeatureLayerTool.value_selection_method = "BY_INDEX";
                gp.Execute(makeNetCDFFeatureLayerTool, null);
            }
            gp.AddMessage("... Step 3/15: Created netCDF feature layer from wind speed");

            copyFeaturesTool.in_features = sNCDFWindSpeedVarName;
            // The speed points go into the temporary feature class. Only their binned class is
            // moved into the output, through the join further down.
            copyFeaturesTool.out_feature_class = sOutTmpFc2;
            gp.Execute(copyFeaturesTool, null);

            DeleteIfExists(gp, deleteTool, sNCDFWindSpeedVarName);
            gp.AddMessage("... Step 4/15: Copied wind speed netCDF feature layer to a temporary featureclass");
            #endregion

            // Add fields to output featureclass and temporary featureclass
            #region Add fields to output featureclass and temporary featureclass
            AddFieldUsingGPTool(gp, addFieldTool, sOutTmpFc, sFCWindDirFieldName, "LONG", 8);
            AddFieldUsingGPTool(gp, addFieldTool, sOutTmpFc, sFCWindSpeedFieldName, "LONG", 8);
            AddFieldUsingGPTool(gp, addFieldTool, sOutTmpFc, sFCWindSpeedTFieldName, "TEXT", 20);
            gp.AddMessage("... Step 5/15: Added  fields to output featureclass");

            // The temporary copy needs only WindSpeed to hold the bin computed from its
            // WindSpd_SFC values.
            AddFieldUsingGPTool(gp, addFieldTool, sOutTmpFc2, sFCWindSpeedFieldName, "LONG", 8);
            gp.AddMessage("... Step 6/15: Added  fields to temporary featureclass");
            #endregion

            // Reclassify wind speed in temporary featureclass
            #region Reclassify wind speed in temporary featureclass
            //Calculate and delimit WindSpeed values <=2.5 blowing to the Calm Wind bin
            string sWSInMemLayer = "WindSpeedInMemLayer";
            // Every where-clause layer below reuses this one name, so it is deleted before each
            // MakeFeatureLayer and after each calculation.
            string sMLSql = "";

            // Field delimiters depend on the storage: double quotes (character 34) for shapefiles
            // and file geodatabases, square brackets for personal geodatabases. For a file
            // geodatabase this clause reads "WindSpd_SFC" <= 2.5.
            if (bFeatureclass.Equals(true))
            {
                sMLSql = Convert.ToChar(34) + "WindSpd_SF" + Convert.ToChar(34) + " <= 2.5";
            }
            else if (bFileGDB.Equals(true))
            {
                sMLSql = Convert.ToChar(34) + "WindSpd_SFC" + Convert.ToChar(34) + " <= 2.5";
            }
            else if (bPersonalGDB.Equals(true))
            {
                sMLSql = "[WindSpd_SFC]" + " <= 2.5";
            }

            DeleteIfExists(gp, deleteTool, sWSInMemLayer);

            makeFeatureLayerTool.in_features = sOutTmpFc2;
            makeFeatureLayerTool.out_layer = sWSInMemLayer;
            makeFeatureLayerTool.where_clause = sMLSql;
            gp.Execute(makeFeatureLayerTool, null);

            calcFieldTool.in_table = sWSInMemLayer;
            calcFieldTool.field = sFCWindSpeedFieldName;
            // Speeds up to 2.5, including negative values, get class 0, which is labelled Calm
            // Wind later.
            calcFieldTool.expression = 0;
            gp.Execute(calcFieldTool, null);

            //Calculate and delimit WindSpeed values >2.5 and <=7.5 blowing to the 5K bin
            double dHIValue = 2.5;     //dHIvalue=2.5
            long lNewValue = 5;        //lNewValue=5
            while (dHIValue <= 127.5)     //dHIValue=127.5
            {
                //Values are parsed for NetCDF
                double dCheckHIValue = dHIValue + 5;
                if (bFeatureclass.Equals(true))
                {
                    // InvariantCulture keeps a period as the decimal mark. Under a culture such as
                    // de-DE, "7.5" would otherwise be written as "7,5" inside the SQL.
                    sMLSql = Convert.ToChar(34) + "WindSpd_SF" + Convert.ToChar(34) + " > " + dHIValue.ToString(CultureInfo.InvariantCulture) + " AND " +
                             Convert.ToChar(34) + "WindSpd_SF" + Convert.ToChar(34) + " <= " + dCheckHIValue.ToString(CultureInfo.InvariantCulture);
                }
                else if (bFileGDB.Equals(true))
                {
                    sMLSql = Convert.ToChar(34) + "WindSpd_SFC" + Convert.ToChar(34) + " > " + dHIValue.ToString(CultureInfo.InvariantCulture) + " AND " +
                             Convert.ToChar(34) + "WindSpd_SFC" + Convert.ToChar(34) + " <= " + dCheckHIValue.ToString(CultureInfo.InvariantCulture);
                }
                else if (bPersonalGDB.Equals(true))
                {
                    sMLSql = "[WindSpd_SFC]" + " > " + dHIValue.ToString(CultureInfo.InvariantCulture) + " AND " + "[WindSpd_SFC]" + " <= " + dCheckHIValue.ToString(CultureInfo.InvariantCulture);
                }

                //Delimited values are calculated to proper field
                DeleteIfExists(gp, deleteTool, sWSInMemLayer);

                makeFeatureLayerTool = new MakeFeatureLayer();
                makeFeatureLayerTool.in_features = sOutTmpFc2;
                makeFeatureLayerTool.out_layer = sWSInMemLayer;
                makeFeatureLayerTool.where_clause = sMLSql;
                gp.Execute(makeFeatureLayerTool, null);

                calcFieldTool = new CalculateField();
                calcFieldTool.in_table = sWSInMemLayer;
                calcFieldTool.field = sFCWindSpeedFieldName;
                // Every feature in the filtered layer gets the same constant, so only rows inside
                // the current interval are changed.
                calcFieldTool.expression = lNewValue;
                gp.Execute(calcFieldTool, null);
                // Deleting the layer right after use means the next pass's MakeFeatureLayer never
                // sees a stale layer under this name.
                DeleteIfExists(gp, deleteTool, sWSInMemLayer);

                //Go to next wind speed class
                dHIValue += 5;      //dHIvalue=7.5;12.5,17.5...87.5;92.5,97.5...122.5;127.5
                lNewValue += 5;      //lNewValue=10;15,20...90;95,100...125;130
            }

            //Calculate and delimit WindSpeed values >132.5 blowing to the 135K bin
            if (bFeatureclass.Equals(true))
            {
                // Together the clauses split all speeds without overlap: <= 2.5 gives 0, the 26
                // five-wide intervals give 5 to 130, and > 132.5 gives 135. For example, 140.2
                // gets 135, while exactly 132.5 falls into the last loop interval and gets 130.
                sMLSql = Convert.ToChar(34) + "WindSpd_SF" + Convert.ToChar(34) + " > 132.5";
            }
            else if (bFileGDB.Equals(true))
            {
                sMLSql = Convert.ToChar(34) + "WindSpd_SFC" + Convert.ToChar(34) + " > 132.5";
            }
            else if (bPersonalGDB.Equals(true))
            {
                sMLSql = "[WindSpd_SFC]" + " > 132.5";
            }

            DeleteIfExists(gp, deleteTool, sWSInMemLayer);
            makeFeatureLayerTool = new MakeFeatureLayer();

            makeFeatureLayerTool.in_features = sOutTmpFc2;
            makeFeatureLayerTool.out_layer = sWSInMemLayer;
            makeFeatureLayerTool.where_clause = sMLSql;
            gp.Execute(makeFeatureLayerTool, null);

            calcFieldTool = new CalculateField();
            calcFieldTool.in_table = sWSInMemLayer;
            calcFieldTool.field = sFCWindSpeedFieldName;
            // Top class for anything above 132.5. It matches the "Wind Speed--135K" renderer
            // value.
            calcFieldTool.expression = 135;
            gp.Execute(calcFieldTool, null);
            DeleteIfExists(gp, deleteTool, sWSInMemLayer);

            gp.AddMessage("... Step 7/15: Reclassified wind speed in temporary featureclass");
            #endregion

            //Calculate values to fields in output featureclass
            #region Calculate values to fields in output featureclass
            calcFieldTool = new CalculateField();
            calcFieldTool.in_table = sOutTmpFc;
            calcFieldTool.field = sFCWindDirFieldName;
            if (bFeatureclass.Equals(true))
            {
                // CalculateField expressions refer to fields in square brackets in every storage
                // type, unlike the where clauses. Only the name changes, for the shapefile's
                // truncated field.
                calcFieldTool.expression = "[WindDir_SF]";
            }
            else
            {
                calcFieldTool.expression = "[WindDir_SFC]";
            }
            gp.Execute(calcFieldTool, null);

            gp.AddMessage("... Step 8/15: Calculated wind direction in output featureclass");
            #endregion

            // Create tmp feature layer and join with wind speed and calculate values
            #region Create output featureclass feature layer to do join and calculate tasks
            string sOutFcInMemLayer = "WindDirInMemLayer";
            // A second reused layer name, this time over the output feature class, for the join
            // and the label steps.
            DeleteIfExists(gp, deleteTool, sOutFcInMemLayer);

            makeFeatureLayerTool = new MakeFeatureLayer();
            makeFeatureLayerTool.in_features = sOutTmpFc;
            makeFeatureLayerTool.out_layer = sOutFcInMemLayer;
            // AddJoin needs a layer or table view as its input, not a feature class path, so the
            // output is wrapped in a layer first.
            gp.Execute(makeFeatureLayerTool, null);
            gp.AddMessage("... Step 9/15: Created in memory feature layer from output featureclass");

            addJoinTool.in_layer_or_view = sOutFcInMemLayer;
            addJoinTool.join_table = sOutTmpFc2;

            if (bFeatureclass.Equals(true))
            {
                // Shapefiles key rows by FID and geodatabase tables by OBJECTID. The n-th
                // direction point is paired with the n-th speed point.
                addJoinTool.in_field = "FID";
                addJoinTool.join_field = "FID";
            }
            else
            {
                addJoinTool.in_field = "OBJECTID";
                addJoinTool.join_field = "OBJECTID";
            }
            gp.Execute(addJoinTool, null);
            gp.AddMessage("... Step 10/15: Joined temporary windspeed fc to output featureclass");

            // Get "base name" of inputs for Join purposes
            string sCalFldTable;
            // After the join, fields are qualified by table name, so the base names are derived
            // from the paths. "C:\out\wind.shp" gives "wind" and its temporary copy gives
            // "windtmp". "C:\w.gdb\wind" has no extension and stays "wind".
            string sCalFldTable2;

            //Return file information 
            FileInfo fiInFileInfo = new FileInfo(sOutTmpFc);
            string sFileName = fiInFileInfo.Name;
            string sExtension = fiInFileInfo.Extension;
            if (sExtension.Length > 0)
            {
                sCalFldTable = sFileName.Replace(sExtension, "");
            }
            else
            {
                sCalFldTable = sFileName;
            }

            FileInfo fiInFileInfo2 = new FileInfo(sOutTmpFc2);
            string sFileName2 = fiInFileInfo2.Name;
            string sExtension2 = fiInFileInfo2.Extension;
            if (sExtension2.Length > 0)
            {
                sCalFldTable2 = sFileName2.Replace(sExtension2, "");
            }
            else
            {
                sCalFldTable2 = sFileName2;
            }

            // Construct field expression params
            string sCalFldField = sCalFldTable + "." + sFCWindSpeedFieldName;
            // With the base names above, the target becomes, for example, wind.WindSpeed and the
            // expression [windtmp.WindSpeed]. This copies each joined row's binned class into the
            // output's own WindSpeed field.
            string sCalFldFieldName = sCalFldTable2 + "." + sFCWindSpeedFieldName;
            string sCalFldExpression = "[" + sCalFldFieldName + "]";

            calcFieldTool = new CalculateField();
            calcFieldTool.in_table = sOutFcInMemLayer;
            calcFieldTool.field = sCalFldField;
            calcFieldTool.expression = sCalFldExpression;
            gp.Execute(calcFieldTool, null);
            gp.AddMessage("... Step 11/15: Calculated WindSpeed in output feature class");

            removeJoinTool.in_layer_or_view = sOutFcInMemLayer;
            // The join is named after the joined table's base name, so sCalFldTable2 identifies
            // the join to remove.
            removeJoinTool.join_name = sCalFldTable2;
            gp.Execute(removeJoinTool, null);
            // The layer must be gone before the same name is rebuilt with a where clause in the
            // next step.
            DeleteIfExists(gp, deleteTool, sOutFcInMemLayer);
            gp.AddMessage("... Step 12/15: Removed join between temporary windspeed featureclass and output featureclass");
            #endregion

            // Assign values for calm wind in the WindSpeedT field
            #region Assign values for calm wind in the WindSpeedT field
            string sMLSql2;
            // Assign calm wind in featureclass >>> Assign the default renderer
            if (bFeatureclass.Equals(true) | bFileGDB.Equals(true))
            {
                // After the join, the output's WindSpeed holds the bins, so 0 marks calm points.
                // Shapefiles and file geodatabases use double quotes; otherwise brackets are used.
                sMLSql2 = Convert.ToChar(34) + sFCWindSpeedFieldName + Convert.ToChar(34) + " = 0";
            }
            else
            {
                sMLSql2 = "[" + sFCWindSpeedFieldName + "] = 0";
            }

            makeFeatureLayerTool = new MakeFeatureLayer();
            makeFeatureLayerTool.in_features = sOutTmpFc;
            makeFeatureLayerTool.out_layer = sOutFcInMemLayer;
            makeFeatureLayerTool.where_clause = sMLSql2;
            gp.Execute(makeFeatureLayerTool, null);

            //Assign "Calm Wind" to WindSpeedT field.
            //The renderer displays Calm Wind using WindSpeedT = 'Calm Wind'
            string sFinalExpression3 = Convert.ToChar(34) + "Calm Wind" + Convert.ToChar(34);

            // The expression is the quoted string "Calm Wind", which must match the renderer value
            // added for the calm symbol.
            calcFieldTool = new CalculateField();
            calcFieldTool.in_table = sOutFcInMemLayer;
            calcFieldTool.field = sFCWindSpeedTFieldName;
            calcFieldTool.expression = sFinalExpression3;
            gp.Execute(calcFieldTool, null);
            // Frees the layer name for the non-calm selection that follows.
            DeleteIfExists(gp, deleteTool, sOutFcInMemLayer);
            #endregion

            // Assign values for all other wind speed values in the WindSpeedT field
            #region Assign values for all other wind speed values in the WindSpeedT field
            // Create inMemory layers and calculate values in the WindSpeedT field for all other features
            if (bFeatureclass.Equals(true) | bFileGDB.Equals(true))
            {
                // All non-calm classes are 5 or more, so > 0 selects every point not labelled Calm
                // Wind.
                sMLSql2 = Convert.ToChar(34) + sFCWindSpeedFieldName + Convert.ToChar(34) + " > 0";
            }
            else
            {
                sMLSql2 = "[" + sFCWindSpeedFieldName + "] > 0";
            }

            // Concatenate nonzero label value with all other values
            string sFinalExpression5 = Convert.ToChar(34) + "Wind Speed--" + Convert.ToChar(34) + "+Trim([WindSpeed])+" + Convert.ToChar(34) + "K" + Convert.ToChar(34);

            // sFinalExpression5 evaluates to "Wind Speed--" + Trim([WindSpeed]) + "K", so
            // WindSpeed 35 gives the label Wind Speed--35K. That is also the renderer value and
            // the style symbol name.
            makeFeatureLayerTool = new MakeFeatureLayer();
            makeFeatureLayerTool.in_features = sOutTmpFc;
            makeFeatureLayerTool.out_layer = sOutFcInMemLayer;
            makeFeatureLayerTool.where_clause = sMLSql2;
            gp.Execute(makeFeatureLayerTool, null);

            calcFieldTool = new CalculateField();
            calcFieldTool.in_table = sOutFcInMemLayer;
            calcFieldTool.field = sFCWindSpeedTFieldName;
            calcFieldTool.expression = sFinalExpression5;
            gp.Execute(calcFieldTool, null);
            DeleteIfExists(gp, deleteTool, sOutFcInMemLayer);
            gp.AddMessage("... Step 13/15: Calculated WindSpeedT in output featureclass");
            #endregion

            // Create symbol rendered layer file from output featureclass
            #region Create symbol rendered layer file from output featureclass
            DeleteIfExists(gp, deleteTool, sOutFcInMemLayer);
            // A plain layer over the whole output is saved as the layer file. Its renderer is
            // replaced at the end, so the file must exist before the GxCatalog lookup below.
            makeFeatureLayerTool = new MakeFeatureLayer();
            makeFeatureLayerTool.in_features = sOutTmpFc;
            makeFeatureLayerTool.out_layer = sOutFcInMemLayer;
            gp.Execute(makeFeatureLayerTool, null);

            saveToLayerFileTool.in_layer = sOutFcInMemLayer;
            saveToLayerFileTool.out_layer = sOutSymbLyr;
            gp.Execute(saveToLayerFileTool, null);
            // Once saved, the layer file no longer needs the in-memory layer, so the name is
            // cleared.
            DeleteIfExists(gp, deleteTool, sOutFcInMemLayer);
            gp.AddMessage("... Step 14/15: Created output layer file from output featureclass");
            #endregion

            // Create renderer
            #region Create renderer
            IMarkerSymbol isWH, isW5, isW10, isW15, isW20, isW25, isW30;
            // Each variable starts as null and is set only when a gallery item with the matching
            // name is found below.
            IMarkerSymbol isW35, isW40, isW45, isW50, isW55, isW60, isW65, isW70, isW75, isW80, isW85, isW90, isW95;
            IMarkerSymbol isW100, isW105, isW110, isW115, isW120, isW125, isW130, isW135;
            isWH = null; isW5 = null; isW10 = null; isW15 = null; isW20 = null; isW25 = null; isW30 = null; isW35 = null;
            isW40 = null; isW45 = null; isW50 = null; isW55 = null; isW60 = null; isW65 = null; isW70 = null; isW75 = null;
            isW80 = null; isW85 = null; isW90 = null; isW95 = null; isW100 = null; isW105 = null; isW110 = null;
            isW115 = null; isW120 = null; isW125 = null; isW130 = null; isW135 = null;
            
            IStyleGallery isg = new StyleGalleryClass();
            // The same gallery object viewed as storage provides DefaultStylePath and AddFile for
            // loading extra style files.
            IStyleGalleryStorage isgs = (IStyleGalleryStorage)isg;

            // Loop through gallery and find symbols
            string sStyleUC = isgs.DefaultStylePath + "Weather.style";
            // Weather.style from the default style folder is added so that get_Items can enumerate
            // its marker symbols.
            isgs.AddFile(sStyleUC);

            IEnumStyleGalleryItem esgi2 = isg.get_Items("Marker Symbols", sStyleUC, "");
            esgi2.Reset();
            IStyleGalleryItem sgi2 = esgi2.Next();
            while (sgi2 != null)
            {
                // Only the exact names below are kept and other items are skipped. If two items
                // share a name, the last one enumerated wins.
                switch (sgi2.Name)
                {
                    case "Wind Speed--5K":
                        isW5 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--10K":
                        isW10 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--15K":
                        isW15 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--20K":
                        isW20 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--25K":
                        isW25 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--30K":
                        isW30 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--35K":
                        isW35 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--40K":
                        isW40 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--45K":
                        isW45 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--50K":
                        isW50 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--55K":
                        isW55 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--60K":
                        isW60 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--65K":
                        isW65 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--70K":
                        isW70 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--75K":
                        isW75 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--80K":
                        isW80 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--85K":
                        isW85 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--90K":
                        isW90 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--95K":
                        isW95 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--100K":
                        isW100 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--105K":
                        isW105 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--110K":
                        isW110 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--115K":
                        isW115 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--120K":
                        isW120 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--125K":
                        isW125 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--130K":
                        isW130 = (IMarkerSymbol)sgi2.Item;
                        break;
                    case "Wind Speed--135K":
                        isW135 = (IMarkerSymbol)sgi2.Item;
                        break;
                }
                sgi2 = esgi2.Next();
            }

            // Circle 4 from ESRI.style becomes the calm symbol, with its size set to 8 before use.
            string sStyle = isgs.DefaultStylePath + "ESRI.style";
            IEnumStyleGalleryItem esgi = isg.get_Items("Marker Symbols", sStyle, "");
            esgi.Reset();
            IStyleGalleryItem sgi = esgi.Next();
            while (sgi != null)
            {
                switch (sgi.Name)
                {
                    case "Circle 4":
                        isWH = (IMarkerSymbol)sgi.Item;
                        isWH.Size = 8;
                        break;
                }
                sgi = esgi.Next();
            }

            //Create unique value renderer
            IUniqueValueRenderer pFinalUV = new UniqueValueRendererClass();

            //Fill unique value renderer with values, legend labels, and symbols
            pFinalUV.FieldCount = 1;
            // WindSpeedT alone drives the lookup. The 28 values added below are the exact strings
            // written into that field, so any change to the label expressions needs the same
            // change here.
            pFinalUV.set_Field(0, sFCWindSpeedTFieldName);
            pFinalUV.DefaultSymbol = (ISymbol)isWH;
            // With this off, features whose WindSpeedT matches none of the added values are not
            // drawn with the default symbol.
            pFinalUV.UseDefaultSymbol = false;
            pFinalUV.AddValue("Calm Wind", "", (ISymbol)isWH);
            pFinalUV.AddValue("Wind Speed--5K", "", (ISymbol)isW5);
            pFinalUV.AddValue("Wind Speed--10K", "", (ISymbol)isW10);
            pFinalUV.AddValue("Wind Speed--15K", "", (ISymbol)isW15);
            pFinalUV.AddValue("Wind Speed--20K", "", (ISymbol)isW20);
            pFinalUV.AddValue("Wind Speed--25K", "", (ISymbol)isW25);
            pFinalUV.AddValue("Wind Speed--30K", "", (ISymbol)isW30);
            pFinalUV.AddValue("Wind Speed--35K", "", (ISymbol)isW35);
            pFinalUV.AddValue("Wind Speed--40K", "", (ISymbol)isW40);
            pFinalUV.AddValue("Wind Speed--45K", "", (ISymbol)isW45);
            pFinalUV.AddValue("Wind Speed--50K", "", (ISymbol)isW50);
            pFinalUV.AddValue("Wind Speed--55K", "", (ISymbol)isW55);
            pFinalUV.AddValue("Wind Speed--60K", "", (ISymbol)isW60);
            pFinalUV.AddValue("Wind Speed--65K", "", (ISymbol)isW65);
            pFinalUV.AddValue("Wind Speed--70K", "", (ISymbol)isW70);
            pFinalUV.AddValue("Wind Speed--75K", "", (ISymbol)isW75);
            pFinalUV.AddValue("Wind Speed--80K", "", (ISymbol)isW80);
            pFinalUV.AddValue("Wind Speed--85K", "", (ISymbol)isW85);
            pFinalUV.AddValue("Wind Speed--90K", "", (ISymbol)isW90);
            pFinalUV.AddValue("Wind Speed--95K", "", (ISymbol)isW95);
            pFinalUV.AddValue("Wind Speed--100K", "", (ISymbol)isW100);
            pFinalUV.AddValue("Wind Speed--105K", "", (ISymbol)isW105);
            pFinalUV.AddValue("Wind Speed--110K", "", (ISymbol)isW110);
            pFinalUV.AddValue("Wind Speed--115K", "", (ISymbol)isW115);
            pFinalUV.AddValue("Wind Speed--120K", "", (ISymbol)isW120);
            pFinalUV.AddValue("Wind Speed--125K", "", (ISymbol)isW125);
            pFinalUV.AddValue("Wind Speed--130K", "", (ISymbol)isW130);
            pFinalUV.AddValue("Wind Speed--135K", "", (ISymbol)isW135);

            //Set rotation renderer settings
            IRotationRenderer iRotRend = (IRotationRenderer)pFinalUV;
            iRotRend.RotationField = sFCWindDirFieldName;
            // The unique value renderer also acts as a rotation renderer. Each marker is turned by
            // its WindDir value in geographic mode, measured clockwise from north.
            iRotRend.RotationType = esriSymbolRotationType.esriRotateSymbolGeographic;

            IGxCatalog isGC = new GxCatalogClass();
            int iCount;

            //Assign unique value renderer to output layer file
            object go = isGC.GetObjectFromFullName(sOutSymbLyr, out iCount);
            IGxObject pGxObj;
            // GetObjectFromFullName reports in iCount how many catalog objects match the path. For
            // more than one it returns an enumeration and the first item is used; otherwise it
            // returns the object itself.
            if (iCount > 1)
            {
                IEnumGxObject pEnumGxObj = (IEnumGxObject)go;
                pGxObj = pEnumGxObj.Next();
            }
            else
            {
                pGxObj = (IGxObject)go;
            }
            IGxLayer isgLayer = (IGxLayer)pGxObj;

            // The layer inside the file is a feature layer, so the renderer can be set through
            // IGeoFeatureLayer.
            IGeoFeatureLayer GeoFL = (IGeoFeatureLayer)isgLayer.Layer;
            GeoFL.Renderer = (IFeatureRenderer)pFinalUV;
            GeoFL.Name = "WindVelocity";
            // The modified layer, with its renderer and the name WindVelocity, is assigned back to
            // the catalog layer object so the layer file holds it.
            isgLayer.Layer = GeoFL as ILayer;
            gp.AddMessage("... Step 15/15: Assigned renderer to output layer file");
            #endregion
            // The temporary speed copy is removed only after every step succeeds. If the run stops
            // earlier, the cleanup at the start of the next run removes it.
            DeleteIfExists(gp, deleteTool, sOutTmpFc2);
        }
        /// <summary>
        /// Always works on a new AddField, so the instance passed in is neither used nor changed.
        /// lFieldLength is applied as precision for LONG and as length for TEXT.
        /// </summary>
        static void AddFieldUsingGPTool(Geoprocessor gp, AddField addFieldTool, string sInTable, string sFieldName, string sFieldType, int lFieldLength)
        {
            addFieldTool = new AddField();
            addFieldTool.in_table = sInTable;
            addFieldTool.field_name = sFieldName;
            addFieldTool.field_type = sFieldType;
            // The type comparison ignores case. For any type other than LONG or TEXT, neither
            // precision nor length is set and the tool's defaults apply.
            if (sFieldType.ToUpper().Equals("LONG"))
            {
                addFieldTool.field_precision = lFieldLength;
            }
            else if (sFieldType.ToUpper().Equals("TEXT"))
            {
                addFieldTool.field_length = lFieldLength;
            }
            gp.Execute(addFieldTool, null);
        }
        /// <summary>
        /// Runs Delete only when the Geoprocessor reports that the named layer or dataset exists,
        /// so cleanup of a missing name does not run the tool at all.
        /// </summary>
        static void DeleteIfExists(Geoprocessor gp, Delete deleteTool, string sName)
        {
            object vResult = null;
            // vResult is required by the Exists signature but is not read afterwards.
            if (gp.Exists(sName, ref vResult) == true)
            {
                deleteTool.in_data = sName;
                gp.Execute(deleteTool, null);
            }
        }
    }
}
