// Stand-in for the GIS host (see README.md): symbols and the style gallery's interfaces. A symbol
// is a placeholder with a name and a size; nothing is drawn.
namespace ESRI.ArcGIS.Display
{
    public interface ISymbol
    {
    }

    public interface IMarkerSymbol
    {
        double Size { get; set; }
    }

    /// <summary>A style item's marker symbol: its name and size, with no art.</summary>
    internal class MarkerSymbol : IMarkerSymbol, ISymbol
    {
        public string Name;
        public double Size { get; set; } = 10;
    }

    public interface IStyleGalleryItem
    {
        string Name { get; }
        object Item { get; }
    }

    public interface IEnumStyleGalleryItem
    {
        void Reset();
        IStyleGalleryItem Next();
    }

    public interface IStyleGallery
    {
        IEnumStyleGalleryItem get_Items(string styleClass, string styleSet, string category);
    }

    public interface IStyleGalleryStorage
    {
        string DefaultStylePath { get; }
        void AddFile(string path);
    }
}
