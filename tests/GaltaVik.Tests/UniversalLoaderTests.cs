using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using Xunit;
using CadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace GaltaVik.Tests
{
    public class UniversalLoaderTests
    {
        /// <summary>
        /// Clicking the TotalBoundary button starts the command in the active drawing
        /// </summary>
        [Fact]
        public void ExecuteSendsTbndForTheTotalBoundaryButton()
        {
            // DocumentManager is static and shared by the tests; Add makes this new drawing
            // active, so only strings sent here land in doc.
            Document doc = CadApplication.DocumentManager.Add();
            new UniversalLoader.RibbonCommandHandler().Execute(new RibbonButton { Id = "TBND_BTN_ID1" });
            // The underscore asks for the command's English name whatever the product language,
            // and the trailing space ends the command as Enter would.
            Assert.Equal(new[] { "_TBND " }, doc.SentStrings);
        }

        /// <summary>
        /// Another button, or a parameter that is no button, sends nothing
        /// </summary>
        [Fact]
        public void ExecuteSendsNothingForOtherParameters()
        {
            Document doc = CadApplication.DocumentManager.Add();
            UniversalLoader.RibbonCommandHandler handler = new UniversalLoader.RibbonCommandHandler();
            handler.Execute(new RibbonButton { Id = "OTHER_BTN_ID" });
            handler.Execute("TBND_BTN_ID1");
            Assert.Empty(doc.SentStrings);
        }

        /// <summary>
        /// The ribbon's icons load from the embedded resources at their sizes
        /// </summary>
        [Fact]
        public void RibbonIconsLoadAtTheirSizes()
        {
            Assert.Equal(new System.Drawing.Size(16, 16), Properties.Resources.Tbnd16X16.Size);
            Assert.Equal(new System.Drawing.Size(32, 32), Properties.Resources.Tbnd32X32.Size);
        }
    }
}
