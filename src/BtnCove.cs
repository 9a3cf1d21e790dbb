/*
 * Registers the add-in's Revit ribbon at startup: one custom tab holding one panel of five push
 * buttons, each pointing by full class name at a command in this same assembly, with icons read
 * from embedded PNG resources. It also subscribes to the Options dialog event so that the export
 * options page opens wider. Any failure during setup is shown in a message box and reported to
 * Revit as a cancelled startup. Shutdown does nothing.
 */
using System;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Reflection;
using SelsaVex.Events;
using System.Windows;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace SelsaVex
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class BtnCove : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            try {
                // The lambda stays attached for the whole Revit session, so the page is adjusted
                // every time the Options dialog opens, not just once.
                application.DisplayingOptionsDialog += (s, e) => this.UpdateExportOptionsPage(e);

                string tabName = Globals.TAB_NAME;
                string panelName = Globals.PANEL_NAME;
                // Revit throws if a tab with this name already exists in the session. The catch
                // below then cancels startup before any button is added.
                application.CreateRibbonTab(tabName);
                RibbonPanel ribbonPanel;
                ribbonPanel = application.CreateRibbonPanel(tabName, panelName);
                PushButton button;
                const string buttonDataId1 = "cmdCoveExportCurrentView";
                const string buttonDataId2 = "cmdCoveAuth";
                const string buttonDataId3 = "cmdCoveExportAllViews";
                const string buttonDataId4 = "cmdCoveConfig";
                const string buttonDataId5 = "cmdCoveLink";
                // Revit loads the class named by the last argument from the assembly at the given
                // path only when the button is clicked, so a misspelt name fails at click time
                // rather than here. Buttons appear in the order they are added, which is 1, 5, 2,
                // 3, 4 by their ids.
                PushButtonData d1 = new PushButtonData(buttonDataId1, "Export\nCurrent\nView", Assembly.GetExecutingAssembly().Location, "SelsaVex.EventMain");
                button = ribbonPanel.AddItem(d1) as PushButton;
                button.ToolTip = "Export the current 3D view to cove.tool.";
                button.LongDescription = "If the 3D view or Elements have the proper Cove Parameters applied, will export that view to the cove.tool for analysis.";
                // A missing resource does not stop startup: the loader shows a dialog and returns
                // null, and the button is left without that icon.
                button.Image = LoadPngImgSource("SelsaVex.Resources.icon-cove.tool-16.png");
                button.LargeImage = LoadPngImgSource("SelsaVex.Resources.icon-cove.tool-32.png");
                PushButtonData d5 = new PushButtonData(buttonDataId5, "Link to\nProject", Assembly.GetExecutingAssembly().Location, "SelsaVex.SwitchProject");
                button = ribbonPanel.AddItem(d5) as PushButton;
                button.ToolTip = "Link to an existing or new cove.tool project.";
                button.LongDescription = "Link the Revit model to an existing cove.tool project, or create a new project. This is required for exporting to cove.tool.";
                button.Image = LoadPngImgSource("SelsaVex.Resources.file-link-16.png");
                button.LargeImage = LoadPngImgSource("SelsaVex.Resources.file-link-32.png");
                PushButtonData d2 = new PushButtonData(buttonDataId2, "Login", Assembly.GetExecutingAssembly().Location, "SelsaVex.UpdateCreds");
                button = ribbonPanel.AddItem(d2) as PushButton;
                button.ToolTip = "Login to your cove.tool account.";
                button.LongDescription = "Login to your cove.tool account to take advantage of climate and product data tailored to your project. Required for exporting data to cove.tool for analysis.";
                button.Image = LoadPngImgSource("SelsaVex.Resources.icon-log-in.png");
                button.LargeImage = LoadPngImgSource("SelsaVex.Resources.icon-log-in.png");
                PushButtonData d3 = new PushButtonData(buttonDataId3, "Export\nAll\nViews", Assembly.GetExecutingAssembly().Location, "SelsaVex.ExportAll");
                button = ribbonPanel.AddItem(d3) as PushButton;
                button.ToolTip = "Export all enabled 3D views to cove.tool.";
                button.LongDescription = "If the 3D views or Elements have the proper Cove Parameters applied, will export all enabled 3D views to the cove.tool for analysis.";
                button.Image = LoadPngImgSource("SelsaVex.Resources.icon-cove.tool-16.png");
                button.LargeImage = LoadPngImgSource("SelsaVex.Resources.icon-cove.tool-32.png");
                PushButtonData d4 = new PushButtonData(buttonDataId4, "Config", Assembly.GetExecutingAssembly().Location, "SelsaVex.EventConfig");
                button = ribbonPanel.AddItem(d4) as PushButton;
                button.ToolTip = "More options for configuring the plugin.";
                button.LongDescription = "Click this button to access more configuration options for the plugin.";
                button.Image = LoadPngImgSource("SelsaVex.Resources.icon-config-16.png");
                button.LargeImage = LoadPngImgSource("SelsaVex.Resources.icon-config-32.png");
            } catch (Exception e) {
                // ToString gives the exception type, message and stack trace, and Cancelled tells
                // Revit the application did not start.
                MessageBox.Show(e.ToString(), "Startup Error");
                return Result.Cancelled;
            }
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Resource names are the default namespace and folder joined to the file name with dots,
        /// as in the calls above. A name that is not found makes GetManifestResourceStream return
        /// null, BitmapFrame.Create then throws, and the catch turns that into a debug dialog and a
        /// null image.
        /// </summary>
        private static System.Windows.Media.ImageSource LoadPngImgSource(
             string sourceName)
        {
            try {
                System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                System.IO.Stream s = a.GetManifestResourceStream(sourceName);
                return BitmapFrame.Create(s);
            } catch {
                TaskDialog.Show("DEBUGSTR", "ImgError: " + sourceName);
                return null;
            }
        }

        /// <summary>
        /// Widens the Options dialog by 100 units, but only while its current page is the export
        /// options page. Any exception, such as the dialog view not being a FileOptionsDialog, is
        /// swallowed so the dialog still opens.
        /// </summary>
        private void UpdateExportOptionsPage(DisplayingOptionsDialogEventArgs e)
        {
            try
            {
                var page = e.GetCurrentPage() as ExportOptionsPage;
                if (page != null)
                {
                    var fileDialog = ((Autodesk.Revit.UI.FileOptionsDialog)(e.DialogView));
                    fileDialog.Width += 100;
                }
            }
            catch
            {
                //do nothing 
            }
        }
    }
}
