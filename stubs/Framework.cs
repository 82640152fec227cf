// Stand-in for the GIS host (see README.md): the style gallery, reading the text style files that
// ship in Styles/ beside the running program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Display;

namespace ESRI.ArcGIS.Framework
{
    public interface StyleGallery : IStyleGallery
    {
    }

    /// <summary>
    /// A style file is text, one item a line: its style class and name, tab-separated. ESRI.style
    /// is in the gallery from the start; AddFile adds another.
    /// </summary>
    public class StyleGalleryClass : StyleGallery, IStyleGalleryStorage
    {
        readonly List<string> files = new List<string>();

        public StyleGalleryClass()
        {
            AddFile(DefaultStylePath + "ESRI.style");
        }

        public string DefaultStylePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Styles") + Path.DirectorySeparatorChar; }
        }

        public void AddFile(string path)
        {
            files.Add(Path.GetFullPath(path));
        }

        /// <summary>The items of the style class in a file of the gallery, each a placeholder marker symbol.</summary>
        public IEnumStyleGalleryItem get_Items(string styleClass, string styleSet, string category)
        {
            List<IStyleGalleryItem> items = new List<IStyleGalleryItem>();
            if (files.Contains(Path.GetFullPath(styleSet)))
            {
                foreach (string[] line in File.ReadAllLines(styleSet).Select(l => l.Split('\t')))
                {
                    if (line[0] == styleClass)
                        items.Add(new StyleGalleryItem { Name = line[1], Item = new MarkerSymbol { Name = line[1] } });
                }
            }
            return new EnumStyleGalleryItem { Items = items };
        }

        class StyleGalleryItem : IStyleGalleryItem
        {
            public string Name { get; set; }
            public object Item { get; set; }
        }

        class EnumStyleGalleryItem : IEnumStyleGalleryItem
        {
            public List<IStyleGalleryItem> Items;
            int next;

            public void Reset()
            {
                next = 0;
            }

            public IStyleGalleryItem Next()
            {
                return next < Items.Count ? Items[next++] : null;
            }
        }
    }
}
