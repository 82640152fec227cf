// Stand-in for the GIS host (see README.md): the catalog, which opens a layer file as an object
// whose layer can be read and written back.
using System.IO;
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.Catalog
{
    public interface IGxObject
    {
    }

    public interface IEnumGxObject
    {
        IGxObject Next();
    }

    public interface IGxLayer
    {
        ILayer Layer { get; set; }
    }

    public interface IGxCatalog
    {
        object GetObjectFromFullName(string name, out int numFound);
    }

    public class GxCatalogClass : IGxCatalog
    {
        /// <summary>The layer file's object where the file exists; its one layer makes the count 1.</summary>
        public object GetObjectFromFullName(string name, out int numFound)
        {
            numFound = File.Exists(name) ? 1 : 0;
            return numFound == 1 ? new GxLayer { Path = name } : null;
        }

        class GxLayer : IGxObject, IGxLayer
        {
            public string Path;

            public ILayer Layer
            {
                get { return FeatureLayer.Load(Path); }
                set { ((FeatureLayer)value).Save(Path); }
            }
        }
    }
}
