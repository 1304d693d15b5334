/*
 * Plays AutoCAD's host in a console: it sets the language and version, opens a drawing,
 * initializes the loader plug-in, then creates the ribbon and loads its workspace. It then prints
 * the loaded modules and the ribbon's tabs, panels and buttons, clicks the TBND_BTN_ID1 button and
 * prints the strings the active drawing received.
 */
using System;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using CadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace NetLoad
{
    /// <summary>
    /// Does AutoCAD's part for the plug-in: loads it, shows its ribbon and clicks its button
    /// </summary>
    class Program
    {
        /// <summary>
        /// Runs the host with the product LCID of the first argument (1033 when none is given)
        /// </summary>
        static void Main(String[] args)
        {
            // Int32.Parse throws on a non-numeric argument.
            SystemObjects.DynamicLinker.ProductLcid = args.Length > 0 ? Int32.Parse(args[0]) : 1033;
            CadApplication.Version = new Version(24, 0);
            CadApplication.DocumentManager.Add();

            IExtensionApplication plugin = new GaltaVik.UniversalLoader();
            // Initialize runs before the palette set exists; CreateRibbonPaletteSet and
            // LoadWorkspace then raise RibbonPaletteSetCreated and WorkspaceLoaded.
            plugin.Initialize();

            RibbonPaletteSet paletteSet = RibbonServices.CreateRibbonPaletteSet();
            paletteSet.LoadWorkspace();
            // The second drawing becomes MdiActiveDocument, so its SentStrings are the ones
            // printed at the end.
            CadApplication.DocumentManager.Add();

            foreach (String module in SystemObjects.DynamicLinker.LoadedModules)
                Console.WriteLine("Module: {0}", module);
            RibbonButton totalBoundary = null;
            foreach (RibbonTab tab in paletteSet.RibbonControl.Tabs)
            {
                Console.WriteLine("Tab {0}: {1}", tab.Id, tab.Title);
                foreach (RibbonPanel panel in tab.Panels)
                {
                    Console.WriteLine("  Panel {0}: {1}", panel.Source.Id, panel.Source.Title);
                    foreach (ItemBase item in panel.Source.Items)
                    {
                        RibbonButton button = item as RibbonButton;
                        if (button == null)
                            continue;
                        Console.WriteLine("    Button {0}: {1}", button.Id, button.Text.Replace("\n", " "));
                        if (button.Id == "TBND_BTN_ID1")
                            totalBoundary = button;
                    }
                }
            }

            // Throws NullReferenceException when no button with that Id was found.
            totalBoundary.CommandHandler.Execute(totalBoundary);
            foreach (String sent in CadApplication.DocumentManager.MdiActiveDocument.SentStrings)
                Console.WriteLine("Sent: \"{0}\"", sent);
        }
    }
}
