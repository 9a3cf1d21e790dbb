/*
 * Checks whether a Revit 3D view yields any geometry by running a custom export over it, and pairs
 * a created 3D view with the view kind, export kind and element predicate it was made with.
 */
using Autodesk.Revit.DB;
using SelsaVex.Models;
using SelsaVex.Services;
using System;
using System.Collections.Generic;

namespace SelsaVex.Services.Views;

internal static class CoveViewGeometryPresentExtension
{
    public static bool ViewHasGeometry(this Document document, View3D view)
    {
        ElementsCounterContext context = new(document, view);
        // Export errors do not abort the run, so one failing element doesn't stop the check.
        using var exporter = new CustomExporter(document, context)
        {
            IncludeGeometricObjects = true,
            ShouldStopOnError = false
        };
        exporter.Export([view.Id]);
        // The flag is read only after Export returns, once the exporter has finished feeding the
        // context.
        return context.HasGeometries;
    }
}

internal class CoveViewCreationInformation
{
    internal CoveViewEnum ViewType { get; set; }
    internal CoveExportType ExportType { get; set; }
    internal Func<Element, HashSet<ElementId>, bool> ElementFilter { get; set; }
    public CoveViewCreationInformation()
    {

    }
} 

internal class CoveView
{
    public View3D RevitView { get; private set; }
    public CoveViewCreationInformation CreationInformation { get; private set; }

    public CoveView(View3D revitView, CoveViewCreationInformation creationInformation)
    {
        RevitView = revitView;
        CreationInformation = creationInformation;
    }
}
