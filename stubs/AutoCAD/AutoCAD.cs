// Stand-in for AutoCAD's managed API (AcMgd, AcDbMgd, AcCoreMgd, AcWindows, AdWindows).
// AutoCAD is a CAD system and is not rebuilt here: this library holds only the types and
// members that the plug-in names, with plain behaviour, so that the plug-in builds and its
// code can run outside AutoCAD. A build for AutoCAD references AutoCAD's own assemblies instead.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Entry point of a plug-in: AutoCAD calls Initialize when it loads the assembly
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>
    /// Loader of native (ARX) modules
    /// </summary>
    public class DynamicLinker
    {
        /// <summary>
        /// Language of the running product (LCID, as 1033 or 1049)
        /// </summary>
        public Int32 ProductLcid { get; set; }

        /// <summary>
        /// Paths of the modules that were asked to load, in order
        /// </summary>
        public List<String> LoadedModules { get; } = new List<String>();

        /// <summary>
        /// Loads a native module
        /// </summary>
        public void LoadModule(String fileName, bool printErrors, bool loadAsApplication)
        {
            // This stub only records the path and ignores both flags; AutoCAD loads the native
            // module.
            LoadedModules.Add(fileName);
        }
    }

    /// <summary>
    /// Objects of the running host
    /// </summary>
    public static class SystemObjects
    {
        /// <summary>
        /// The host's module loader
        /// </summary>
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>
    /// An open drawing
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Strings sent to the command line, in order
        /// </summary>
        public List<String> SentStrings { get; } = new List<String>();

        /// <summary>
        /// Queues a string to the drawing's command line
        /// </summary>
        public void SendStringToExecute(String command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // This stub only records the string and ignores the three flags; AutoCAD queues it for
            // the command line to run.
            SentStrings.Add(command);
        }
    }

    /// <summary>
    /// Arguments of the document manager's events
    /// </summary>
    public class DocumentCollectionEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The open drawings
    /// </summary>
    public class DocumentCollection
    {
        private readonly List<Document> m_Documents = new List<Document>();

        /// <summary>
        /// Raised when a drawing is created
        /// </summary>
        public event EventHandler<DocumentCollectionEventArgs> DocumentCreated;

        /// <summary>
        /// Number of open drawings
        /// </summary>
        public Int32 Count
        {
            get { return m_Documents.Count; }
        }

        /// <summary>
        /// The active drawing
        /// </summary>
        public Document MdiActiveDocument { get; private set; }

        /// <summary>
        /// Host side: creates a drawing, makes it active and raises DocumentCreated
        /// </summary>
        public Document Add()
        {
            Document doc = new Document();
            m_Documents.Add(doc);
            MdiActiveDocument = doc;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs());
            return doc;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>
    /// The running host
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Version of the host (major 24 is AutoCAD 2021)
        /// </summary>
        public static Version Version { get; set; }

        /// <summary>
        /// The open drawings
        /// </summary>
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    using Autodesk.Windows;

    /// <summary>
    /// The ribbon's palette set
    /// </summary>
    public class RibbonPaletteSet
    {
        /// <summary>
        /// The ribbon shown by the palette set
        /// </summary>
        public RibbonControl RibbonControl { get; } = new RibbonControl();

        /// <summary>
        /// Raised when the workspace has been loaded into the ribbon
        /// </summary>
        public event EventHandler WorkspaceLoaded;

        /// <summary>
        /// Host side: the workspace is loaded into the ribbon; raises WorkspaceLoaded
        /// </summary>
        public void LoadWorkspace()
        {
            WorkspaceLoaded?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Access to the ribbon
    /// </summary>
    public static class RibbonServices
    {
        /// <summary>
        /// The ribbon's palette set; null until the host makes one
        /// </summary>
        public static RibbonPaletteSet RibbonPaletteSet { get; private set; }

        /// <summary>
        /// Raised when the ribbon's palette set has been created
        /// </summary>
        public static event EventHandler RibbonPaletteSetCreated;

        /// <summary>
        /// Host side: creates the ribbon's palette set and raises RibbonPaletteSetCreated
        /// </summary>
        public static RibbonPaletteSet CreateRibbonPaletteSet()
        {
            RibbonPaletteSet = new RibbonPaletteSet();
            RibbonPaletteSetCreated?.Invoke(null, EventArgs.Empty);
            return RibbonPaletteSet;
        }
    }
}

namespace Autodesk.Windows
{
    /// <summary>
    /// Base of the ribbon's items
    /// </summary>
    public class ItemBase
    {
        /// <summary>
        /// Id of the item
        /// </summary>
        public String Id { get; set; }

        /// <summary>
        /// Data attached by the host (a Hashtable with "Alias" for the host's tabs)
        /// </summary>
        public Object ExtendedData { get; set; }
    }

    /// <summary>
    /// Size of a ribbon item
    /// </summary>
    public enum RibbonItemSize
    {
        Large
    }

    /// <summary>
    /// A ribbon tab
    /// </summary>
    public class RibbonTab : ItemBase
    {
        /// <summary>
        /// Title shown on the tab
        /// </summary>
        public String Title { get; set; }

        /// <summary>
        /// Name of the tab
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Is the tab the active one
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Panels of the tab
        /// </summary>
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    /// <summary>
    /// The ribbon's tabs
    /// </summary>
    public class RibbonTabCollection : Collection<RibbonTab>
    {
    }

    /// <summary>
    /// A ribbon panel
    /// </summary>
    public class RibbonPanel
    {
        /// <summary>
        /// Content of the panel
        /// </summary>
        public RibbonPanelSource Source { get; set; }
    }

    /// <summary>
    /// Content of a ribbon panel
    /// </summary>
    public class RibbonPanelSource : ItemBase
    {
        /// <summary>
        /// Title of the panel
        /// </summary>
        public String Title { get; set; }

        /// <summary>
        /// Items of the panel
        /// </summary>
        public Collection<ItemBase> Items { get; } = new Collection<ItemBase>();
    }

    /// <summary>
    /// A ribbon button
    /// </summary>
    public class RibbonButton : ItemBase
    {
        public String Text { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public Object Image { get; set; }
        public Object LargeImage { get; set; }
        public Object Orientation { get; set; }
        public RibbonItemSize Size { get; set; }
        public Object ToolTip { get; set; }

        /// <summary>
        /// Command run when the button is clicked, with the button as parameter
        /// </summary>
        public ICommand CommandHandler { get; set; }
    }

    /// <summary>
    /// Tooltip of a ribbon item
    /// </summary>
    public class RibbonToolTip
    {
        public String Title { get; set; }
        public String Command { get; set; }
        public Object Content { get; set; }
        public Uri HelpSource { get; set; }
        public String HelpTopic { get; set; }
    }

    /// <summary>
    /// The ribbon
    /// </summary>
    public class RibbonControl
    {
        /// <summary>
        /// Tabs of the ribbon
        /// </summary>
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();

        /// <summary>
        /// Tab with the given Id, or null
        /// </summary>
        public RibbonTab FindTab(String id)
        {
            foreach (RibbonTab tab in Tabs)
            {
                if (tab.Id == id)
                    return tab;
            }
            return null;
        }

        /// <summary>
        /// Panel whose source has the given Id, on the active tab or on any tab, or null
        /// </summary>
        public RibbonPanel FindPanel(String id, bool searchActiveTabOnly)
        {
            foreach (RibbonTab tab in Tabs)
            {
                if (searchActiveTabOnly && !tab.IsActive)
                    continue;
                foreach (RibbonPanel panel in tab.Panels)
                {
                    if (panel.Source != null && panel.Source.Id == id)
                        return panel;
                }
            }
            return null;
        }
    }
}
