/*
 * Loads a native ARX module that matches the host's major version and process bitness, and adds a
 * ribbon panel with one button that runs the TBND command. Initialize picks localized strings by
 * the product LCID, builds the module and help-file paths from the assembly's folder, loads the
 * module or shows a not-found message, then tries to reach the ribbon. If the ribbon palette set
 * is not ready yet, it waits for the palette-set-created event instead. The IsPalleteCreated flag
 * gates InitializeRibbon. InitializeRibbon can run from Initialize, from a workspace load or from
 * the first document's creation, and its find checks keep it from adding the panel twice.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

// AutoCAD dependent usings
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Autodesk.AutoCAD.Ribbon;
using CadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.ApplicationServices;

// project dependent usings
using GaltaVik.Properties;

#region Autodesk extensions
namespace Autodesk.AutoCAD.Ribbon
{
    static class ExtensionMethod // note - a static class
    {
        /// <summary>
        /// Returns the tab's alias list, or null when the item has no extended data; the extended
        /// data is cast to a Hashtable and its "Alias" entry is read.
        /// </summary>
        static public System.Collections.ObjectModel.Collection<string> GetAlias(this ItemBase rp)
        {
            if (rp.ExtendedData != null)
            {
                System.Collections.Hashtable eData = (System.Collections.Hashtable)rp.ExtendedData;
                return (System.Collections.ObjectModel.Collection<string>)eData["Alias"];
            }
            return null;
        }
    }
}
#endregion

namespace GaltaVik
{
    /// <summary>
    /// Loaded by the host as an extension application, so Initialize runs once when the assembly is
    /// loaded.
    /// </summary>
    public class UniversalLoader : IExtensionApplication
    {
        /// <summary>
        /// Aplication base name
        /// </summary>
        const string m_AppBaseName = "TotalBoundary";

        /// <summary>
        /// Name of Ribbon tab
        /// </summary>
        const string TabName = m_AppBaseName;

        /// <summary>
        /// id of Ribbon tab
        /// </summary>
        const string TabId = "TBND_TAB_ID";

        /// <summary>
        /// id of Ribbon panel
        /// </summary>
        const string PanelId = "ID_VALLEVEX_TBND";

        /// <summary>
        /// id of Ribbon button
        /// </summary>
        const string Btn1Id = "TBND_BTN_ID1";

        /// <summary>
        /// Localization structure
        /// </summary>
        private Dictionary<int, string> m_StringMap;

        /// <summary>
        /// Path to the module's folder
        /// </summary>
        private string m_RootPath;

        /// <summary>
        /// Path to arx module
        /// </summary>
        private string m_ArxModulePath;

        /// <summary>
        /// Ribbon object
        /// </summary>
        static RibbonControl CurrentRibbon = null;

        /// <summary>
        /// Is Pallete Created
        /// </summary>
        bool IsPalleteCreated = false;

        /// <summary>
        /// File of help
        /// </summary>
        public static string HelpFilePath;
        /// <summary>
        /// File name part of the help path, taken from string index 0 in Initialize; HelpFilePath
        /// joins it to the module folder.
        /// </summary>
        private static string TotalBoundaryHelpFileName;

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string libraryName);

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hwnd, string procedureName);

        /// <summary>
        /// Функция определения версии ОС x86 или x64
        /// </summary>
        /// <returns></returns>
        public static Boolean IsOS64Bit()
        {
            // True for a 64-bit process, or for a 32-bit process (pointer size 4) running under
            // WOW64; a 32-bit process on a 32-bit OS gives false.
            if (Environment.Is64BitProcess || (IntPtr.Size == 4 && Is32BitProcessOn64BitProcessor()))
                return true;
            return false;
        }

        private static IsWow64ProcessDelegate GetIsWow64ProcessDelegate()
        {
            // IsWow64Process is resolved at run time rather than through a static import, so a
            // missing export yields null instead of a load failure.
            IntPtr handle = LoadLibrary("kernel32");

            if (handle != IntPtr.Zero)
            {
                IntPtr fnPtr = GetProcAddress(handle, "IsWow64Process");

                if (fnPtr != IntPtr.Zero)
                {
                    return (IsWow64ProcessDelegate)Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(IsWow64ProcessDelegate));
                }
            }

            return null;
        }

        private static Boolean Is32BitProcessOn64BitProcessor()
        {
            IsWow64ProcessDelegate fnDelegate = GetIsWow64ProcessDelegate();

            // Without the export the process cannot be running under WOW64, so the answer is
            // false.
            if (fnDelegate == null)
            {
                return false;
            }

            Boolean isWow64;
            Boolean retVal = fnDelegate.Invoke(Process.GetCurrentProcess().Handle, out isWow64);

            // A failed call is treated as "not WOW64" rather than raising an error.
            if (retVal == false)
            {
                return false;
            }

            return isWow64;
        }

        /// <summary>
        /// For x86 compactibility
        /// </summary>
        private delegate bool IsWow64ProcessDelegate([In] IntPtr handle, [Out] out bool isWow64Process);

        /// <summary>
        /// Поиск полного пути каталога с модулями
        /// </summary>
        /// <returns></returns>
        private string GetModulePath()
        {
            String modulePath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            // Scans back for the last backslash and cuts the path there, e.g. "C:\Apps\Tool.dll"
            // becomes "C:\Apps". Index 0 is never checked, and a path with no backslash is
            // returned unchanged.
            for (Int32 i = modulePath.Length - 1; i > 0; i--)
            {
                if (modulePath[i] == '\\')
                {
                    modulePath = modulePath.Substring(0, i);
                    break;
                }
            }
            return modulePath;
        }

        private String GetString(Int32 index)
        {
            String result;
            // Any index missing from the map gives an empty string, so callers never see null.
            if (!m_StringMap.TryGetValue(index, out result))
                result = "";
            return result;
        }
        #region IExtensionApplication members

        public void Initialize()
        {
            var productLcid = SystemObjects.DynamicLinker.ProductLcid;

            m_StringMap = new Dictionary<Int32, String>();
            // LCID 1049 gets the Russian strings; every other LCID falls back to English. Keys 0,
            // 5, 10 and 15 are the help file name, message caption, not-found text and tooltip
            // text.
            switch (productLcid)
            {
                case 1049:
                    m_StringMap.Add(0, String.Format("{0:S}-RU.chm", m_AppBaseName));
                    m_StringMap.Add(5, String.Format("{0:S} (Pro) Сообщение", m_AppBaseName));
                    // "%s1" is a placeholder that is replaced by the module path before the
                    // message is shown.
                    m_StringMap.Add(10, "Файл: \"%s1\" не найден.");
                    m_StringMap.Add(15, String.Format("{0:S} (Pro) с легкостью создает контуры сложных чертежей", m_AppBaseName));
                    break;
                default:
                    m_StringMap.Add(0, String.Format("{0:S}-EN.chm", m_AppBaseName));
                    m_StringMap.Add(5, String.Format("{0:S} (Pro) Message", m_AppBaseName));
                    m_StringMap.Add(10, "File: \"%s1\" is not found.");
                    m_StringMap.Add(15, String.Format("{0:S} (Pro) easily generates outline of complex drawing", m_AppBaseName));
                    break;
            }
            // This must be set before HelpFilePath is built below, and CreateRibbonPanel later
            // turns HelpFilePath into a Uri.
            TotalBoundaryHelpFileName = GetString(0);

            String platform = "86";
            if (IsOS64Bit()) platform = "64";

            m_RootPath = GetModulePath();
            // For example, root "C:\Apps", major version 24 and a 64-bit OS give
            // "C:\Apps\TotalBoundary24X64.arx".
            m_ArxModulePath = String.Format("{0:S}\\{1:S}{2:D}X{3:S}.arx", m_RootPath, m_AppBaseName, CadApplication.Version.Major, platform);
            HelpFilePath = String.Format("{0:S}\\{1:S}", m_RootPath, TotalBoundaryHelpFileName);

            // A missing module only produces a warning; ribbon setup still goes ahead.
            if (File.Exists(m_ArxModulePath))
            {
                SystemObjects.DynamicLinker.LoadModule(m_ArxModulePath, false, false);
            }
            else
            {
                String Message = GetString(10).Replace("%s1", m_ArxModulePath);
                MessageBox.Show(Message, GetString(5), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            var documents = CadApplication.DocumentManager;
            if (documents != null)
            {
                // Covers the case where the ribbon is set up only after the first drawing is
                // opened; see onDocumentCreated.
                documents.DocumentCreated += onDocumentCreated;
            }

            try
            {
                // If the ribbon palette set does not exist yet, this access throws, and the catch
                // below defers setup to the palette-set-created event.
                CurrentRibbon = RibbonServices.RibbonPaletteSet.RibbonControl;
                RibbonPaletteSet workSpace = RibbonServices.RibbonPaletteSet;
                workSpace.WorkspaceLoaded += RibbonLoaded;
                IsPalleteCreated = true;
                InitializeRibbon();
            }
            catch (System.Exception)
            {
                // The flag stays false, so InitializeRibbon does nothing until onPalletCreated
                // sets it.
                RibbonServices.RibbonPaletteSetCreated += onPalletCreated;
                IsPalleteCreated = false;
            }
        }

        public void Terminate()
        {
        }

        private void onDocumentCreated(Object sender, DocumentCollectionEventArgs e)
        {
            // Only the first open document triggers setup; documents opened later do not rebuild
            // the ribbon.
            if (CadApplication.DocumentManager.Count <= 1)
            {
                InitializeRibbon();
            }
        }

        public void InitializeRibbon()
        {
            // Without a palette set, CurrentRibbon may be unset, so nothing is built.
            if (IsPalleteCreated)
            {
                // If a tab with this alias exists, the panel goes into that tab; otherwise a
                // dedicated tab is created.
                RibbonTab ribTab = GetRibbonTab("ID_ADDINSTAB");
                if (ribTab != null) // загрузили криво, но в новой версии лоначится как надо. Пусть будет на такой случай
                {
                    // The panel is looked up by PanelId so that repeated calls do not add a second
                    // copy.
                    RibbonPanel panel = CurrentRibbon.FindPanel(PanelId, false);
                    if (panel == null)
                        ribTab.Panels.Add(CreateRibbonPanel());
                }
                else // загружаемся как положено - свой собственный таб с системными кнопками
                {
                    RibbonTab tab = CurrentRibbon.FindTab(TabId);
                    if (tab == null)
                    {
                        tab = new RibbonTab();
                        tab.Title = TabName;
                        tab.Id = TabId;
                        tab.Panels.Add(CreateRibbonPanel());
                        // The tab is added but not activated, so the user's current tab stays in
                        // front.
                        tab.IsActive = false;
                        CurrentRibbon.Tabs.Add(tab);
                    }
                }
            }
        }

        /// <summary>
        /// return Ribbontab by Alias
        /// </summary>
        /// <param name="Alias"></param>
        /// <returns></returns>
        private RibbonTab GetRibbonTab(String Alias)
        {
            RibbonTabCollection tabs = CurrentRibbon.Tabs;
            foreach (RibbonTab tab in tabs)
            {
                // Tabs with an empty Name are skipped. Aliases are compared without regard to
                // case, and the first matching tab is returned.
                if (tab.Name != String.Empty)
                {
                    System.Collections.ObjectModel.Collection<string> aliases = tab.GetAlias();
                    if (aliases != null)
                        foreach (string al in aliases)
                        {
                            if (al.ToUpper() == Alias.ToUpper())
                                return tab;
                        }
                }
            }
            return null;
        }

        /// <summary>
        /// Create TotalBoundary panel
        /// </summary>
        private RibbonPanel CreateRibbonPanel()
        {
            RibbonPanelSource panelSource = new RibbonPanelSource();
            panelSource.Title = m_AppBaseName;
            RibbonPanel panel = new RibbonPanel();
            panel.Source = panelSource;
            panelSource.Id = PanelId;

            // This needs HelpFilePath to be an absolute path, which holds only after Initialize
            // has built it.
            Uri HelpSource = new Uri(HelpFilePath);

            RibbonButton button1 = new RibbonButton();
            // The command handler matches on this Id, so changing it here without changing the
            // handler check disables the button.
            button1.Id = Btn1Id;
            button1.Text = String.Format("{0:S}\n(Pro)", m_AppBaseName);
            button1.ShowText = true;
            button1.ShowImage = true;
            button1.Image = Images.getBitmap(Resources.Tbnd16X16);
            button1.LargeImage = Images.getBitmap(Resources.Tbnd32X32);
            button1.Orientation = System.Windows.Controls.Orientation.Vertical;
            button1.Size = RibbonItemSize.Large;
            // Each button gets its own handler instance; the handler keeps no state.
            button1.CommandHandler = new RibbonCommandHandler();
            RibbonToolTip toolTip = new RibbonToolTip();
            toolTip.Title = String.Format("{0:S} (Pro)", m_AppBaseName);
            // The tooltip shows TBND as the command name, and the help topic is opened in the file
            // at HelpFilePath.
            toolTip.Command = "TBND";
            toolTip.Content = GetString(15);
            toolTip.HelpSource = HelpSource;
            toolTip.HelpTopic = "help_index";
            button1.ToolTip = toolTip;
            panelSource.Items.Add(button1);

            return panel;
        }

        /// <summary>
        /// Ribbon Commands Handler
        /// </summary>
        public class RibbonCommandHandler : System.Windows.Input.ICommand
        {
            /// <summary>
            /// The button is always enabled; CanExecute never returns false.
            /// </summary>
            public bool CanExecute(object parameter) { return true; }
            public event EventHandler CanExecuteChanged;

            public void Execute(Object parameter)
            {
                Document doc = CadApplication.DocumentManager.MdiActiveDocument;
                // Only RibbonButton parameters with Btn1Id act; anything else is ignored.
                if (parameter is RibbonButton)
                {
                    RibbonButton but = parameter as RibbonButton;
                    if (but.Id == Btn1Id)
                    {
                        // The leading underscore asks for the global command name, and the
                        // trailing space ends the command string like Enter. The arguments
                        // activate the document, do not wrap up an inactive document, and echo the
                        // command.
                        doc.SendStringToExecute("_TBND ", true, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Image helper class
        /// </summary>
        public class Images
        {
            public static BitmapImage getBitmap(System.Drawing.Bitmap image)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                // The bitmap is encoded as PNG in memory, and the stream is rewound to position 0
                // so that BitmapImage reads it from the start.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // The stream is not disposed here; the BitmapImage keeps it as its source.
                bmp.StreamSource = ms;
                bmp.EndInit();
                return bmp;
            }
        }

        #endregion
        private void RibbonLoaded(Object sender, EventArgs e)
        {
            // Runs on every workspace load; the find checks in InitializeRibbon stop the panel or
            // tab from being duplicated.
            InitializeRibbon();
        }

        private void onPalletCreated(Object sender, EventArgs e)
        {
            // WorkspaceLoaded is only hooked when Initialize did not already hook it, so the
            // handler is not attached twice.
            if (!IsPalleteCreated)
            {
                CurrentRibbon = RibbonServices.RibbonPaletteSet.RibbonControl;
                RibbonPaletteSet workSpace = RibbonServices.RibbonPaletteSet;
                workSpace.WorkspaceLoaded += RibbonLoaded;
            }
            // The ribbon itself is built later by the workspace-loaded event or by the first
            // document's creation, not here.
            IsPalleteCreated = true;
        }
    }
}
