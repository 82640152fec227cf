// Stand-in for the GIS host (see README.md): the type of Geoprocessor.Execute's second parameter.
namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>Lets a caller cancel a running tool; the stand-in's tools run to the end.</summary>
    public interface ICancelTracker
    {
    }
}
