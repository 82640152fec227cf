/*
 * Copies a point feature class named on the command line, adds a text field and fills it with a
 * label per wind-speed band, then writes a layer file whose unique value renderer draws each label
 * with a rotated weather symbol. The labels are written band by band. For each band a temporary
 * feature layer is rebuilt with a where clause, and Calculate Field then writes only to the rows
 * that clause selects. One Geoprocessor runs every tool, and the temporary layer name is deleted
 * before each rebuild so the next filter starts fresh. After labelling, an unfiltered layer of the
 * output is saved to a .lyr file. Marker symbols are then pulled from the Weather and ESRI styles,
 * combined into a renderer keyed on the label field and rotated by the angle field, and stored
 * into that file's layer through a catalog object.
 */
using System;
using System.Globalization;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;

// Take a point featureclass containing wind speed and wind direction information,
// reclassify wind speed into 28 classes, assign ArcGIS wind speed renderers, and output
// the data into both featureclass and layer file.

namespace CreateWindRendererLayerFile
{
    /// <summary>
    /// Holds the command-line entry point and two small helpers that wrap geoprocessing tools.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Expects five arguments in order: input features, speed field, angle field, output
        /// feature class, output layer file; Array.GetValue throws IndexOutOfRangeException if
        /// fewer are given.
        /// </summary>
        static void Main(string[] args)
        {
            string sInputFeatures = (string)args.GetValue(0);
            string sInFld = (string)args.GetValue(1);
            string sAngleFld = (string)args.GetValue(2);
            string sOutputFeatures = (string)args.GetValue(3);
            string sOutLyr= (string)args.GetValue(4);
            // Name of the added text field; the renderer later matches its values, so the strings
            // written here and the strings passed to AddValue must be identical.
            string sFnlFld = "WindSpeedT";

            // These flags only choose how field names are quoted in the where clauses below; the
            // checks that follow set exactly one of them.
            bool bIsShapefile = false;
            bool bIsFGDB = false;
            bool bIsPGDB = false;

            // OverwriteOutput lets tools replace outputs that already exist; the explicit deletes
            // below still clear names before they are reused.
            Geoprocessor gp = new Geoprocessor();
            gp.OverwriteOutput = true;

            // makeFCLayer and calcFldTool are replaced with fresh instances before later runs, so
            // a where clause set on an earlier run cannot carry over.
            AddField addFieldTool = new AddField();
            CalculateField calcFldTool = new CalculateField();
            CopyFeatures copyFeaturesTool = new CopyFeatures();
            Delete deleteTool = new Delete();
            MakeFeatureLayer makeFCLayer = new MakeFeatureLayer();
            SaveToLayerFile outLyrToDisk = new SaveToLayerFile();

            //-- check argument values-------//
            if (sOutputFeatures.ToLower().Contains(".shp"))
                bIsShapefile = true;
            else if (sOutputFeatures.ToLower().Contains(".gdb"))
                bIsFGDB = true;
            else if (sOutputFeatures.ToLower().Contains(".mdb"))
                bIsPGDB = true;
            // Any other output, such as a feature class in a database connection, takes the
            // double-quoted SQL of a file geodatabase.
            else
                bIsFGDB = true;

            // The check is a substring match, so a path that already contains ".lyr" anywhere
            // keeps its name; "wind" becomes "wind.lyr".
            if (!sOutLyr.ToLower().Contains(".lyr"))
                sOutLyr += ".lyr";

            // Clears earlier outputs so the copy and the layer save write to empty names.
            DeleteIfExists(gp, deleteTool, sOutputFeatures);
            DeleteIfExists(gp, deleteTool, sOutLyr);

            //-- Step 1: copy input features to output featureclass ----------------------//
            copyFeaturesTool.in_features = sInputFeatures;
            copyFeaturesTool.out_feature_class = sOutputFeatures;
            // All later edits go to this copy, so the input feature class is only read.
            gp.Execute(copyFeaturesTool, null);
            gp.AddMessage("... Step 1/5: Copied input features to output featureclass");
                   
            //-- Add fields --//
            AddFieldUsingGPTool(gp, addFieldTool, sOutputFeatures, sFnlFld, "TEXT", 20);
            gp.AddMessage("... Step 2/5: Added  fields to output featureclass");

            //-- Step 2: reclassify wind speed -------------------------------------------//
            string sAddFldLyr = "WindSpeedInMemLayer";
            string sClause = "";
            String sExpression = "";
            
            // (char)34 is a double quote, so shapefiles and file geodatabases get "WSPD" <= 2.5
            // for a field WSPD, while personal geodatabases get [WSPD] <= 2.5.
            if (bIsShapefile.Equals(true))
            {
                sClause = (char)34 + sInFld + (char)34 + " <= 2.5" ;
            }
            else if (bIsFGDB.Equals(true))
            {
                sClause = (char)34 + sInFld + (char)34 + " <= 2.5";
            }
            else if (bIsPGDB.Equals(true))
            {
                sClause = "[" + sInFld + "] <= 2.5" ;
            } 
            
            // A layer with this name must not exist when MakeFeatureLayer runs, so any earlier one
            // is removed first.
            DeleteIfExists(gp, deleteTool, sAddFldLyr);
            makeFCLayer.in_features = sOutputFeatures;
            makeFCLayer.out_layer = sAddFldLyr;
            // The where clause limits the layer's rows, and Calculate Field on the layer then
            // writes only to those rows of the output feature class.
            makeFCLayer.where_clause = sClause;
            gp.Execute(makeFCLayer, null);

            //-- clm or 0 class --//
            sExpression = (char)34 + "Calm Wind" + (char)34;
            calcFldTool.in_table = sAddFldLyr;
            calcFldTool.field = sFnlFld;
            calcFldTool.expression = sExpression;
            // Every row with speed at most 2.5 now holds "Calm Wind".
            gp.Execute(calcFldTool, null);

            //-- from 1 to 26 class --//
            double dLower = 2.5;
            long lSymLowVal = 5;
            while (dLower <= 127.5)
            {
                double dUpper = dLower + 5;
                // The three branches produce the same band test and differ only in field quoting,
                // as in the calm class above.
                if (bIsShapefile.Equals(true))
                {
                    // InvariantCulture keeps the decimal point as '.', so the clause stays valid
                    // SQL under locales that format 2.5 as "2,5".
                    sClause = (char)34 + sInFld + (char)34 + " > " +
                        dLower.ToString(CultureInfo.InvariantCulture) + " AND " + (char)34 + sInFld + (char)34 + " <= " +
                        dUpper.ToString(CultureInfo.InvariantCulture);
                }
                else if (bIsFGDB.Equals(true))
                {
                    sClause = (char)34 + sInFld + (char)34 + " > " +
                        dLower.ToString(CultureInfo.InvariantCulture) + " AND " + (char)34 + sInFld + (char)34 + " <= " +
                        dUpper.ToString(CultureInfo.InvariantCulture);
                }
                else if (bIsPGDB.Equals(true))
                {
                    sClause = "[" + sInFld + "] > " +
                        dLower.ToString(CultureInfo.InvariantCulture) + " AND " + "[" + sInFld + "] <= " +
                        dUpper.ToString(CultureInfo.InvariantCulture);
                } 

                DeleteIfExists(gp, deleteTool, sAddFldLyr);
                // A new tool instance per pass so no property from the previous pass is reused by
                // accident.
                makeFCLayer = new MakeFeatureLayer();
                makeFCLayer.in_features = sOutputFeatures;
                makeFCLayer.out_layer = sAddFldLyr;
                makeFCLayer.where_clause = sClause;
                gp.Execute(makeFCLayer, null);

                // Builds the label from the band midpoint, for example "Wind Speed--5K" on the
                // first pass and "Wind Speed--130K" on the last.
                sExpression = (char)34 + "Wind Speed--" + lSymLowVal.ToString() + "K" + (char)34;
                calcFldTool = new CalculateField();
                calcFldTool.in_table = sAddFldLyr;
                calcFldTool.field = sFnlFld;
                calcFldTool.expression = sExpression; 
                gp.Execute(calcFldTool, null);
     
                // Bounds and label advance together, so the label always stays 2.5 above the
                // band's lower bound.
                dLower += 5;
                lSymLowVal += 5;
            }

            //-- 27 class --//
            if (bIsShapefile.Equals(true))
            {
                // Open top band: speeds above 132.5 get 135K. With the calm class and the 26
                // bands, every numeric speed falls in exactly one clause; rows with a null speed
                // match none and are not written.
                sClause = (char)34 + sInFld + (char)34 + " > 132.5"; 
            }
            else if (bIsFGDB.Equals(true))
            {
                sClause = (char)34 + sInFld + (char)34 + " > 132.5";
            }
            else if (bIsPGDB.Equals(true))
            {
                sClause = "[" + sInFld + "] > 132.5";
            } 
            DeleteIfExists(gp, deleteTool, sAddFldLyr);
            makeFCLayer = new MakeFeatureLayer();
            makeFCLayer.in_features = sOutputFeatures;
            makeFCLayer.out_layer = sAddFldLyr;
            makeFCLayer.where_clause = sClause;
            gp.Execute(makeFCLayer, null);

            // The top band has no midpoint, so its label value is fixed at 135 to continue the
            // 5-knot sequence.
            lSymLowVal = 135;
            sExpression = (char)34 + "Wind Speed--" + lSymLowVal.ToString() + "K" + (char)34;

            calcFldTool = new CalculateField();
            calcFldTool.in_table = sAddFldLyr;
            calcFldTool.field = sFnlFld;
            calcFldTool.expression = sExpression; 
            gp.Execute(calcFldTool, null);
            gp.AddMessage("... Step 3/5: Reclassified wind speed in temporary featureclass");
            
            //-- Step 3: save output featureclass to layer file ------//
            DeleteIfExists(gp, deleteTool, sAddFldLyr);
            // A fresh tool with no where clause, so the layer saved to disk shows every feature
            // rather than only the last band.
            makeFCLayer = new MakeFeatureLayer();
            makeFCLayer.in_features = sOutputFeatures;
            makeFCLayer.out_layer = sAddFldLyr;
            gp.Execute(makeFCLayer, null);

            outLyrToDisk.in_layer = sAddFldLyr;
            outLyrToDisk.out_layer = sOutLyr;
            // Writes the .lyr file pointing at the output feature class; its renderer is replaced
            // further down by reopening this file.
            gp.Execute(outLyrToDisk, null);
            gp.AddMessage("... Step 4/5: Created output layer file for output featureclass");

            //-- Step 4: assign unique value renderers -------//
            IMarkerSymbol s0 = null;
            IMarkerSymbol s5 = null;
            IMarkerSymbol s10 = null;
            IMarkerSymbol s15 = null;
            IMarkerSymbol s20 = null;
            IMarkerSymbol s25 = null;
            IMarkerSymbol s30 = null;
            IMarkerSymbol s35 = null;
            IMarkerSymbol s40 = null;
            IMarkerSymbol s45 = null;
            IMarkerSymbol s50 = null;
            IMarkerSymbol s55 = null;
            IMarkerSymbol s60 = null;
            IMarkerSymbol s65 = null;
            IMarkerSymbol s70 = null;
            IMarkerSymbol s75 = null;
            IMarkerSymbol s80 = null;
            IMarkerSymbol s85 = null;
            IMarkerSymbol s90 = null;
            IMarkerSymbol s95 = null;
            IMarkerSymbol s100 = null;
            IMarkerSymbol s105 = null;
            IMarkerSymbol s110 = null;
            IMarkerSymbol s115 = null;
            IMarkerSymbol s120 = null;
            IMarkerSymbol s125 = null;
            IMarkerSymbol s130 = null;
            IMarkerSymbol s135 = null;

            StyleGallery styleGallery = new StyleGalleryClass();
            IStyleGalleryStorage pStyleGalleryStg = (IStyleGalleryStorage)styleGallery;

            string weatherStylePath = pStyleGalleryStg.DefaultStylePath + "Weather.style";
            // AddFile registers Weather.style with the gallery so get_Items can read its marker
            // symbols by file path.
            pStyleGalleryStg.AddFile(weatherStylePath);
    
            // The empty category string places no category filter on the marker symbols read from
            // this style.
            IEnumStyleGalleryItem enumStyleMarker = styleGallery.get_Items("Marker Symbols", weatherStylePath, "");

            enumStyleMarker.Reset();
            IStyleGalleryItem styleItem = enumStyleMarker.Next();
            while (styleItem != null)
            {
                // Symbol names in the style are the same strings as the labels written to the
                // field, so the switch maps each label to its symbol one to one.
                switch (styleItem.Name)
                {
                    case "Wind Speed--5K":
                        s5 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--10K":
                        s10 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--15K":
                        s15 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--20K":
                        s20 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--25K":
                        s25 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--30K":
                        s30 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--35K":
                        s35 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--40K":
                        s40 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--45K":
                        s45 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--50K":
                        s50 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--55K":
                        s55 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--60K":
                        s60 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--65K":
                        s65 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--70K":
                        s70 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--75K":
                        s75 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--80K":
                        s80 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--85K":
                        s85 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--90K":
                        s90 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--95K":
                        s95 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--100K":
                        s100 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--105K":
                        s105 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--110K":
                        s110 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--115K":
                        s115 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--120K":
                        s120 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--125K":
                        s125 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--130K":
                        s130 = (IMarkerSymbol)styleItem.Item;
                        break;
                    case "Wind Speed--135K":
                        s135 = (IMarkerSymbol)styleItem.Item;
                        break;
                }
                styleItem = enumStyleMarker.Next();
            }

            // The calm class uses a plain circle from ESRI.style instead of a weather symbol.
            string sStyleFile = pStyleGalleryStg.DefaultStylePath + "ESRI.style";
            enumStyleMarker = styleGallery.get_Items("Marker Symbols", sStyleFile, "");
            enumStyleMarker.Reset();
            styleItem = enumStyleMarker.Next();
            while (styleItem != null)
            {
                switch (styleItem.Name)
                {
                    case "Circle 4":
                        s0 = (IMarkerSymbol)styleItem.Item;
                        // Marker size is in points, so the calm circle is drawn at 8 points.
                        s0.Size = (8.0);
                        break;
                }
                styleItem = enumStyleMarker.Next();
            }
               
            // The renderer keys on the single label field; with UseDefaultSymbol false, a value
            // not added below, such as an empty label, gets no default symbol.
            UniqueValueRenderer aUVrd = new UniqueValueRendererClass();
            aUVrd.FieldCount = 1;
            aUVrd.set_Field(0, sFnlFld);
            aUVrd.DefaultSymbol = (ESRI.ArcGIS.Display.ISymbol)s0;
            aUVrd.UseDefaultSymbol = false;
            // AddValue takes the value, a heading (left empty here) and the symbol; 28 values are
            // added, one per class written above.
            aUVrd.AddValue("Calm Wind", "", (ESRI.ArcGIS.Display.ISymbol)s0);
            aUVrd.AddValue("Wind Speed--5K", "", (ESRI.ArcGIS.Display.ISymbol)s5);
            aUVrd.AddValue("Wind Speed--10K", "", (ESRI.ArcGIS.Display.ISymbol)s10);
            aUVrd.AddValue("Wind Speed--15K", "", (ESRI.ArcGIS.Display.ISymbol)s15);
            aUVrd.AddValue("Wind Speed--20K", "", (ESRI.ArcGIS.Display.ISymbol)s20);
            aUVrd.AddValue("Wind Speed--25K", "", (ESRI.ArcGIS.Display.ISymbol)s25);
            aUVrd.AddValue("Wind Speed--30K", "", (ESRI.ArcGIS.Display.ISymbol)s30);
            aUVrd.AddValue("Wind Speed--35K", "", (ESRI.ArcGIS.Display.ISymbol)s35);
            aUVrd.AddValue("Wind Speed--40K", "", (ESRI.ArcGIS.Display.ISymbol)s40);
            aUVrd.AddValue("Wind Speed--45K", "", (ESRI.ArcGIS.Display.ISymbol)s45);
            aUVrd.AddValue("Wind Speed--50K", "", (ESRI.ArcGIS.Display.ISymbol)s50);
            aUVrd.AddValue("Wind Speed--55K", "", (ESRI.ArcGIS.Display.ISymbol)s55);
            aUVrd.AddValue("Wind Speed--60K", "", (ESRI.ArcGIS.Display.ISymbol)s60);
            aUVrd.AddValue("Wind Speed--65K", "", (ESRI.ArcGIS.Display.ISymbol)s65);
            aUVrd.AddValue("Wind Speed--70K", "", (ESRI.ArcGIS.Display.ISymbol)s70);
            aUVrd.AddValue("Wind Speed--75K", "", (ESRI.ArcGIS.Display.ISymbol)s75);
            aUVrd.AddValue("Wind Speed--80K", "", (ESRI.ArcGIS.Display.ISymbol)s80);
            aUVrd.AddValue("Wind Speed--85K", "", (ESRI.ArcGIS.Display.ISymbol)s85);
            aUVrd.AddValue("Wind Speed--90K", "", (ESRI.ArcGIS.Display.ISymbol)s90);
            aUVrd.AddValue("Wind Speed--95K", "", (ESRI.ArcGIS.Display.ISymbol)s95);
            aUVrd.AddValue("Wind Speed--100K", "", (ESRI.ArcGIS.Display.ISymbol)s100);
            aUVrd.AddValue("Wind Speed--105K", "", (ESRI.ArcGIS.Display.ISymbol)s105);
            aUVrd.AddValue("Wind Speed--110K", "", (ESRI.ArcGIS.Display.ISymbol)s110);
            aUVrd.AddValue("Wind Speed--115K", "", (ESRI.ArcGIS.Display.ISymbol)s115);
            aUVrd.AddValue("Wind Speed--120K", "", (ESRI.ArcGIS.Display.ISymbol)s120);
            aUVrd.AddValue("Wind Speed--125K", "", (ESRI.ArcGIS.Display.ISymbol)s125);
            aUVrd.AddValue("Wind Speed--130K", "", (ESRI.ArcGIS.Display.ISymbol)s130);
            aUVrd.AddValue("Wind Speed--135K", "", (ESRI.ArcGIS.Display.ISymbol)s135);
            
            // The same renderer object also rotates each symbol by the angle field; geographic
            // rotation measures the angle clockwise from north.
            IRotationRenderer pRotationRd = (IRotationRenderer)aUVrd;
            pRotationRd.RotationField = sAngleFld;
            pRotationRd.RotationType = esriSymbolRotationType.esriRotateSymbolGeographic;
            
            //-- Create an empty catalog and use GetObjectFromFullName, because-------//
            //-- it is safest way to get group layer name. It can be used for both ----//
            //-- single disk layer file and group layer file.-------------------------//
            IGxCatalog gxCatalog = new GxCatalogClass();
            // GetObjectFromFullName reports through iCount how many objects match the path; with
            // more than one it returns an enumeration, and the first item is used.
            int iCount = 0;
            object obj = gxCatalog.GetObjectFromFullName(sOutLyr, out iCount);
            IGxObject pGxGrpLyrActive = null;

            if (iCount > 1)
            {
                IEnumGxObject pEnumGxObj = (IEnumGxObject)obj;
                pGxGrpLyrActive = pEnumGxObj.Next();
            }
            else
                pGxGrpLyrActive = (IGxObject)obj;

            // The catalog object for a .lyr file is cast to IGxLayer to reach the layer it holds,
            // which is then treated as a feature layer so its renderer can be replaced.
            IGxLayer pGxLyr = (IGxLayer)pGxGrpLyrActive;
            IGeoFeatureLayer pGeoLayer = (IGeoFeatureLayer)pGxLyr.Layer;
            pGeoLayer.Renderer = (IFeatureRenderer)aUVrd;
            pGeoLayer.Name = "WindVelocity";         
            // Assigning the changed layer back through IGxLayer.Layer is what carries the renderer
            // and name into the .lyr file; changing pGeoLayer alone affects only the object in
            // memory.
            pGxLyr.Layer = (ILayer)pGeoLayer;

            //-- Final step -----------------------------//
            gp.AddMessage("... Step 5/5: Assigned renderer to output layer file");
        }

        // Function for adding fields
        static void AddFieldUsingGPTool(Geoprocessor gp, AddField addFieldTool,
            string sInTable, string sFieldName, string sFieldType, int lFieldLength)
        {
            // Create and initialize the gp tool
            addFieldTool = new AddField();
            // The tool was just rebuilt above, so the caller's AddField object is never modified
            // and no setting from it is reused.
            addFieldTool.in_table = sInTable;
            addFieldTool.field_name = sFieldName;
            addFieldTool.field_type = sFieldType;
            // For LONG the size argument becomes the field precision, for TEXT the field length;
            // any other type is added with neither set.
            if (sFieldType.ToUpper().Equals("LONG"))
            {
                addFieldTool.field_precision = lFieldLength;
            }
            else if (sFieldType.ToUpper().Equals("TEXT"))
            {
                addFieldTool.field_length = lFieldLength;
            }
            // Runs on the shared Geoprocessor, so a failure follows that object's settings.
            gp.Execute(addFieldTool, null);
        }

        // Function for deleting raster map, featureclass, shapefile
        static void DeleteIfExists(Geoprocessor gp, Delete deleteTool, string sName)
        {
            object empty = null;
            // Exists is called with a null data type, so the name is checked without a type
            // filter; a name that does not exist makes this helper do nothing.
            if (gp.Exists(sName, ref empty))
            {
                // The caller's shared Delete tool is reused; its in_data is overwritten on every
                // call, so only the current name is deleted.
                deleteTool.in_data = sName;
                gp.Execute(deleteTool, null);
            }
        }
    }
}
