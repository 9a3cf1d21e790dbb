/*
 * Builds and maintains a fixed set of named Revit 3D views, each showing one slice of the model,
 * such as rooms, roofs, exterior walls or furniture. An existing view is found only by its exact
 * name. Apply renames a given View3D to the entry's name, then hides every hideable element that
 * the entry's per-element selector does not return. Each selector takes one element and returns
 * its id, plus any host that must stay visible, so a window can keep its curtain wall. The
 * combined view is rebuilt from what the other existing filtered views show at that moment, and
 * the linked-geometry view works through category visibility instead.
 */
using Autodesk.Revit.DB;

namespace SelsaVex.Models;

public class FilteredView : Enumeration
{
  /// <summary>
  /// Shared start of every view name. Names are the only key used to find existing views, so
  /// changing this or any suffix leaves views made under the old names unrecognised.
  /// </summary>
  private static readonly string Prefix = $"3D - velvono";

  public static readonly FilteredView RoomsView = new(1, $"{Prefix} x rooms");
  public static readonly FilteredView RoofView = new(2, $"{Prefix} roofs");
  public static readonly FilteredView SkylightsView = new(3, $"{Prefix} skylights");
  public static readonly FilteredView FloorsView = new(4, $"{Prefix} floors");
  public static readonly FilteredView WindowsView = new(5, $"{Prefix} windows");
  public static readonly FilteredView ExteriorWallsView = new(6, $"{Prefix} exterior walls");
  public static readonly FilteredView InteriorWallsView = new(7, $"{Prefix} interior walls");
  public static readonly FilteredView ShadingDevicesView = new(8, $"{Prefix} shading devices");
  public static readonly FilteredView SpandrelsView = new(9, $"{Prefix} spandrels");
  public static readonly FilteredView OutdoorFloorView = new(10, $"{Prefix} outdoor floors");
  public static readonly FilteredView FurnitureView = new(11, $"{Prefix} furniture");
  public static readonly FilteredView BelowGradeWallsView = new(12, $"{Prefix} below grade walls");
  public static readonly FilteredView ExteriorDoorsView = new(13, $"{Prefix} exterior doors");
  public static readonly FilteredView LinkedGeometryView = new(14, $"{Prefix} x linked geometry");
  public static readonly FilteredView CombinedView = new(15, $"{Prefix} x combined");

  public FilteredView(int id, string name) : base(id, name)
  {
  }

  /// <summary>
  /// Returns the first View3D in the document whose name equals this entry's name exactly, or null
  /// when none matches.
  /// </summary>
  public View3D? GetExistingView3D(Document document)
  {
    return new FilteredElementCollector(document)
      .WhereElementIsNotElementType()
      .OfClass(typeof(View3D))
      .OfType<View3D>()
      .FirstOrDefault(view => view.Name == Name);
  }

  /// <summary>
  /// Turns view3D into this filtered view by hiding elements. The combined and linked entries take
  /// their own paths and return early; all other entries share the hide step at the end.
  /// </summary>
  public void Apply(View3D view3D)
  {
    // The rename must come first, because the combined path finds its target view by name through
    // GetExistingFilteredViews rather than using view3D directly.
    view3D.Name = Name;
    Document document = view3D.Document;
    var shownIds = new HashSet<ElementId>();

    // Only elements that can be hidden in this view are candidates; anything else is never hidden
    // or counted.
    var elements = new FilteredElementCollector(document, view3D.Id)
      .WhereElementIsNotElementType()
      .Where(element => element.CanBeHidden(view3D)).ToList();

    if (this == CombinedView)
    {
      SetCombinedViewVisibility(document);
      return;
    }

    if (this == LinkedGeometryView)
    {
      SetLinkedViewVisibility(view3D);
      return;
    }

    // Elements with a null category are filtered out before the selector runs, so they never reach
    // shownIds and are always hidden.
    if (this == RoomsView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(RoomsViewShownElementIds).ToHashSet();
    }
    else if (this == RoofView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(RoofViewShownElementIds).ToHashSet();
    }
    else if (this == SkylightsView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(SkylightsViewShownElementIds).ToHashSet();
    }
    else if (this == FloorsView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(FloorsViewShownElementIds).ToHashSet();
    }
    else if (this == WindowsView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(WindowsViewShownElementIds).ToHashSet();
    }
    else if (this == ExteriorWallsView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(ExteriorWallsViewShownElementIds).ToHashSet();
    }
    else if (this == InteriorWallsView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(InteriorWallsViewShownElementIds).ToHashSet();
    }
    else if (this == ShadingDevicesView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(ShadingDevicesViewShownElementIds).ToHashSet();
    }
    else if (this == SpandrelsView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(SpandrelsViewShownElementIds).ToHashSet();
    }
    else if (this == OutdoorFloorView)
    {
    }
    else if (this == FurnitureView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(FurnitureViewShownElementIds).ToHashSet();
    }
    else if (this == BelowGradeWallsView)
    {
      shownIds = elements
        .Where(element => element.Category != null)
        .SelectMany(BelowGradeWallsViewShownElementIds).ToHashSet();
    }
    else if (this == ExteriorDoorsView)
    {
      shownIds = elements.Where(element => element.Category != null)
        .SelectMany(ExteriorDoorsViewShownElementIds).ToHashSet();
    }

    // For OutdoorFloorView the branch leaves shownIds empty, so every hideable element is hidden.
    // Host ids a selector adds that are not in elements simply match nothing here.
    var elementIdsToHide = elements
      .Where(element => !shownIds.Contains(element.Id))
      .Select(element => element.Id).ToList();

    // When nothing needs hiding the method returns here, so the window category settings below are
    // skipped for WindowsView too.
    if (elementIdsToHide.Count <= 0) return;

    // Apply only hides and never unhides, so elements hidden by an earlier run stay hidden even if
    // they now qualify.
    view3D.HideElements(elementIdsToHide);

    if (this == WindowsView)
    {
      // Category settings are applied after the element hide: mullion and curtain system
      // categories go hidden and window subcategories are switched back on.
      SetVisibilityInWindows(document, view3D);
      HideCategoryInWindowsView(document, view3D, elementIdsToHide);
    }
  }

  /// <summary>
  /// Makes the combined view show the union of what every other filtered view currently displays,
  /// plus all structural columns and shaft openings in the document. Unlike Apply, it both unhides
  /// and hides, so repeated runs track changes in the other views.
  /// </summary>
  private static void SetCombinedViewVisibility(Document document)
  {
    Dictionary<FilteredView, View3D> viewDictionary = GetExistingFilteredViews(document);

    View3D? combinedView = viewDictionary
      .Where(dict => dict.Key == CombinedView)
      .Select(dict => dict.Value)
      .FirstOrDefault();
    // With no view named as the combined entry, nothing is changed.
    if (combinedView == null) return;

    // The linked-geometry view is left out, and GetAllElementsByViewExceptLinks drops link
    // instances and already hidden elements, so only elements visible in each source view count.
    var elementIdsToShow = viewDictionary
      .Where(dict => dict.Key != CombinedView && dict.Key != LinkedGeometryView)
      .SelectMany(dict => GetAllElementsByViewExceptLinks(dict.Value))
      .Select(e => e.Id)
      .ToHashSet();

    IEnumerable<ElementId> columns = new FilteredElementCollector(document)
      .WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_StructuralColumns)
      .ToElements().Select(e => e.Id);
    elementIdsToShow.UnionWith(columns);


    IEnumerable<ElementId> shaftOpenings = new FilteredElementCollector(document)
      .WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_ShaftOpening)
      .ToElements().Select(e => e.Id);
    elementIdsToShow.UnionWith(shaftOpenings);


    var elements = new FilteredElementCollector(document, combinedView.Id)
      .WhereElementIsNotElementType()
      .Where(element => element.CanBeHidden(combinedView))
      .ToList();

    // Only elements whose state must change are collected. For example, a hidden wall that is now
    // shown in the exterior walls view lands in the unhide set, and a visible element found in no
    // source view lands in the hide set.
    var elementIdsToUnhide = elements
      .Where(element => elementIdsToShow.Contains(element.Id) && element.IsHidden(combinedView))
      .Select(e => e.Id)
      .ToHashSet();

    var elementIdsToHide = elements
      .Where(element => !elementIdsToShow.Contains(element.Id) && !element.IsHidden(combinedView))
      .Select(e => e.Id)
      .ToHashSet();

    if (elementIdsToUnhide.Count > 0) combinedView.UnhideElements(elementIdsToUnhide);
    if (elementIdsToHide.Count > 0) combinedView.HideElements(elementIdsToHide);
  }

  /// <summary>
  /// Leaves only the seven listed categories switched on, then hides every hideable element whose
  /// category name lacks "Link". Elements such as link instances therefore remain as the only
  /// individually visible elements.
  /// </summary>
  private static void SetLinkedViewVisibility(View3D view)
  {
    // Only categories that are visible and allow visibility control are touched; a category
    // already off stays off even if it is in the list.
    foreach (Category category in GetAllVisibleCategories(view))
    {
      bool isVisibleInLinks = category.BuiltInCategory == BuiltInCategory.OST_Walls ||
                              category.BuiltInCategory == BuiltInCategory.OST_Floors ||
                              category.BuiltInCategory == BuiltInCategory.OST_Furniture ||
                              category.BuiltInCategory == BuiltInCategory.OST_Roofs ||
                              category.BuiltInCategory == BuiltInCategory.OST_CurtainWallMullions ||
                              category.BuiltInCategory == BuiltInCategory.OST_Windows ||
                              category.BuiltInCategory == BuiltInCategory.OST_Doors;
      category.set_Visible(view, isVisibleInLinks);
    }

    // The category-name test is a case-sensitive substring match on the display name.
    var elementIdsToHide = new FilteredElementCollector(view.Document, view.Id)
      .WhereElementIsNotElementType()
      .Where(e => e.Category is not null &&
          e.CanBeHidden(view) &&
          !e.Category.Name.Contains("Link"))
      .Select(element => element.Id).ToList();

    if (elementIdsToHide.Count > 0) view.HideElements(elementIdsToHide);
  }

  // ---------------------------- Shown element IDs ----------------------------

  private static HashSet<ElementId> RoomsViewShownElementIds(Element element)
  {
    return element.Category.Id.Value != (long)BuiltInCategory.OST_Rooms
      ? []
      : [element.Id];
  }

  /// <summary>
  /// Keeps roofs without glazing. A footprint or extrusion roof is shown only when its curtain grid
  /// set is non-null and empty; any other roof class is shown as is.
  /// </summary>
  private static HashSet<ElementId> RoofViewShownElementIds(Element element)
  {
    if (element.Category.Id.Value != (long)BuiltInCategory.OST_Roofs) return [];

    var elementIds = new HashSet<ElementId> { element.Id };

    CurtainGridSet? curtainGridSet;
    if (element is FootPrintRoof footPrintRoof)
    {
      curtainGridSet = footPrintRoof.CurtainGrids;
    }
    else if (element is ExtrusionRoof extrusionRoof)
    {
      curtainGridSet = extrusionRoof.CurtainGrids;
    }
    else
    {
      return elementIds;
    }

    // A roof with curtain grids returns nothing here; SkylightsViewShownElementIds adds such roofs
    // when they host a window or panel.
    return curtainGridSet is null || !curtainGridSet.IsEmpty ? [] : elementIds;
  }

  /// <summary>
  /// Keeps windows and curtain panels that are family instances hosted by a roof. The host roof is
  /// added too when it is a footprint or extrusion roof with a non-empty curtain grid set.
  /// </summary>
  private static HashSet<ElementId> SkylightsViewShownElementIds(Element element)
  {
    var elementIds = new HashSet<ElementId> { element.Id };

    Category category = element.Category;

    var isWindows = category.Id.Value == (long)BuiltInCategory.OST_Windows;
    var isCurtainWallPanel = category.Id.Value == (long)BuiltInCategory.OST_CurtainWallPanels;

    if (!isWindows && !isCurtainWallPanel) return [];

    if (element is not FamilyInstance familyInstance) return [];

    if (familyInstance.Host is not RoofBase roof) return [];

    CurtainGridSet? curtainGridSet = null;

    if (roof is FootPrintRoof footPrintRoof)
    {
      curtainGridSet = footPrintRoof.CurtainGrids;
    }
    else if (roof is ExtrusionRoof extrusionRoof)
    {
      curtainGridSet = extrusionRoof.CurtainGrids;
    }
    if (curtainGridSet is not null && !curtainGridSet.IsEmpty)
    {
      elementIds.Add(roof.Id);
    }
    return elementIds;
  }

  private static HashSet<ElementId> FloorsViewShownElementIds(Element element)
  {
    return element.Category.Id.Value != (long)BuiltInCategory.OST_Floors
      ? []
      :
      [
        element.Id
      ];
  }

  /// <summary>
  /// Keeps windows and glazed curtain panels hosted by an exterior wall or a curtain system, adding
  /// the host when it is a curtain wall or curtain system.
  /// </summary>
  private static HashSet<ElementId> WindowsViewShownElementIds(Element element)
  {
    Category category = element.Category;

    var isCurtainWallPanel = category.Id.Value == (long)BuiltInCategory.OST_CurtainWallPanels;

    if (isCurtainWallPanel)
    {
      if (element is not Panel panel) return [];
      PanelType panelType = panel.PanelType;
      if (panelType is null) return [];
      
      var wallFunctionParameter = panelType.get_Parameter(BuiltInParameter.FUNCTION_PARAM);
      // A panel type whose function parameter has a value read as zero or less is left out; a
      // missing or valueless parameter lets the panel through. SpandrelsViewShownElementIds keeps
      // exactly the panels with a value of zero or less, so the two views split panels that have
      // the value.
      if (wallFunctionParameter is not null && wallFunctionParameter.HasValue && wallFunctionParameter.AsDouble() <= 0) return [];
    }
    
    var isWindows = category.Id.Value == (long)BuiltInCategory.OST_Windows
                    || isCurtainWallPanel;

    // Panels pass here because isWindows includes them.
    if (!isWindows) return [];

    if (element is not FamilyInstance familyInstance) return [];

    var elementIds = new HashSet<ElementId> { element.Id };

    // A window in an exterior basic wall is kept without its wall; only a curtain wall host is
    // kept as well.
    if (familyInstance.Host is Wall { WallType.Function: WallFunction.Exterior } wall)
    {
      if (wall.WallType.Kind == WallKind.Curtain) elementIds.Add(wall.Id);
      return elementIds;
    }

    if (familyInstance.Host is CurtainSystem curtainSystem)
    {
      elementIds.Add(curtainSystem.Id);
      return elementIds;
    }

    // Any other host, such as an interior wall or a roof, means the element is hidden.
    return [];
  }

  /// <summary>
  /// Keeps non-curtain exterior walls. When the wall belongs to a stacked wall, the owner is kept
  /// too, so the stacked wall is not hidden around it.
  /// </summary>
  private static HashSet<ElementId> ExteriorWallsViewShownElementIds(Element element)
  {
    var elementIds = new HashSet<ElementId> { element.Id };

    if (element is not Wall { WallType.Kind: not WallKind.Curtain, WallType.Function: WallFunction.Exterior } wall) return [];

    ElementId stackedWallOwnerId = wall.StackedWallOwnerId;
    if (stackedWallOwnerId != null && stackedWallOwnerId != ElementId.InvalidElementId)
    {
      elementIds.Add(stackedWallOwnerId);
    }

    return elementIds;
  }

  /// <summary>
  /// Keeps non-curtain walls whose type function is interior.
  /// </summary>
  private static HashSet<ElementId> InteriorWallsViewShownElementIds(Element element)
  {
    return element is Wall { WallType.Kind: not WallKind.Curtain, WallType.Function: WallFunction.Interior }
      ? [element.Id]
      : [];
  }

  /// <summary>
  /// Keeps mullions hosted by a host object, together with that host, so a mullion's curtain wall
  /// or system stays visible.
  /// </summary>
  private static HashSet<ElementId> ShadingDevicesViewShownElementIds(Element element)
  {
    return element.Category.Id.Value == (long)BuiltInCategory.OST_CurtainWallMullions &&
           element is FamilyInstance { Host: HostObject host }
      ?
      [
        element.Id, host.Id
      ]
      : [];
  }

  /// <summary>
  /// Keeps spandrel panels: panels whose type has a function value of zero or less.
  /// </summary>
  private static HashSet<ElementId> SpandrelsViewShownElementIds(Element element)
  {
    var elementIds = new HashSet<ElementId> { element.Id };

    if (element.Category.Id.Value != (long)BuiltInCategory.OST_CurtainWallPanels) return [];

    if (element is not Panel panel) return [];

    PanelType panelType = panel.PanelType;
    if (panelType is null) return [];
    
    Parameter parameter = panelType.get_Parameter(BuiltInParameter.FUNCTION_PARAM);
    if (parameter is null || !parameter.HasValue || parameter.AsDouble() > 0) return [];

    // A panel without a host object is still kept, on its own.
    if (panel.Host is not HostObject host) return elementIds;

    // Only an exterior curtain wall or a curtain system host is kept as well; other hosts are left
    // out while the panel stays.
    switch (host)
    {
      case Wall { WallType: { Function :WallFunction.Exterior, Kind: WallKind.Curtain} } wall:
        elementIds.Add(wall.Id);
        break;
      case CurtainSystem:
        elementIds.Add(host.Id);
        break;
    }

    return elementIds;
  }

  /// <summary>
  /// Keeps furniture and furniture systems.
  /// </summary>
  private static HashSet<ElementId> FurnitureViewShownElementIds(Element element)
  {
    var isFurniture = element.Category.Id.Value == (long)BuiltInCategory.OST_Furniture;

    var isFurnitureSystem = element.Category.Id.Value == (long)BuiltInCategory.OST_FurnitureSystems;

    return isFurniture || isFurnitureSystem ? [element.Id] : [];
  }

  /// <summary>
  /// Keeps non-curtain walls whose type function is foundation or retaining.
  /// </summary>
  private static HashSet<ElementId> BelowGradeWallsViewShownElementIds(Element element)
  {
    if (element is not Wall wall) return [];

    WallType wallType = wall.WallType;
    if (wallType.Kind == WallKind.Curtain) return [];

    if (wallType.Function is not (WallFunction.Foundation or WallFunction.Retaining)) return [];

    return [element.Id];
  }

  /// <summary>
  /// Keeps doors whose type has the curtain wall door parameter and a "Function" parameter whose
  /// display string is exactly "Exterior". The door must sit in an exterior wall or a curtain
  /// system. A curtain wall or curtain system host is kept as well.
  /// </summary>
  private static HashSet<ElementId> ExteriorDoorsViewShownElementIds(Element element)
  {
    if (element.Category.Id.Value != (long)BuiltInCategory.OST_Doors) return [];
    Element doorType = element.Document.GetElement(element.GetTypeId());
    
    Parameter doorFunctionParameter = doorType.get_Parameter(BuiltInParameter.DOOR_CURTAIN_WALL_TYPE_PARAM);
    if (doorFunctionParameter is null) return [];

    Parameter functionParameter = doorType.LookupParameter("Function");
    if (functionParameter is null) return [];

    // The match is on the formatted value string and is case-sensitive.
    if(functionParameter.AsValueString() != "Exterior") return [];

    if (element is not FamilyInstance familyInstance) return [];
    if (familyInstance.Host is not HostObject host) return [];

    if (host is Wall { WallType.Function: WallFunction.Exterior } wall)
    {
      var ids = new HashSet<ElementId> { element.Id };
      
      if (wall.WallType.Kind == WallKind.Curtain) ids.Add(wall.Id);

      return ids;
    }

    if(host is CurtainSystem curtainSystem)
    {
      var ids = new HashSet<ElementId> { element.Id, curtainSystem.Id };
      return ids;
    }

    return [];
  }

  /// <summary>
  /// Keeps only structural columns.
  /// </summary>
  private static HashSet<ElementId> ColumnsViewShownElementIds(Element element)
  {
    var isColumn = element.Category.Id.Value == (long)BuiltInCategory.OST_StructuralColumns;

    return isColumn ? [element.Id] : [];
  }

  /// <summary>
  /// Collects categories that are visible in the view and allow visibility control there. Any
  /// category whose checks throw is skipped silently, so the list can be shorter than the
  /// document's category set.
  /// </summary>
  internal static List<Category> GetAllVisibleCategories(View3D view)
  {
    var categories = new List<Category>();

    foreach (Category category in view.Document.Settings.Categories)
    {
      try
      {
        if (category.Id is null ||
            !category.get_Visible(view)) continue;
        if (category.get_AllowsVisibilityControl(view)) categories.Add(category);
      }
      catch
      {
        // ignored
      }
    }

    return categories;
  }

  /// <summary>
  /// For each distinct model category named "windows" (any case) among the hidden elements, sets
  /// all its valid subcategories to not hidden in the view. This changes subcategory visibility
  /// only; the hidden elements themselves stay hidden.
  /// </summary>
  internal static void HideCategoryInWindowsView(Document document, View3D view3D,
    IEnumerable<ElementId> elementIdsToHide)
  {
    var processedCategoryIds = new HashSet<ElementId>();

    foreach (ElementId elementId in elementIdsToHide)
    {
      Element element = document.GetElement(elementId);

      if (element.Category is null ||
          element.Category.CategoryType != CategoryType.Model ||
          !element.Category.Name.Equals("windows", StringComparison.InvariantCultureIgnoreCase) ||
          processedCategoryIds.Contains(element.Category.Id))
        continue;

      processedCategoryIds.Add(element.Category.Id);

      foreach (Category subCategory in element.Category.SubCategories)
      {
        if (subCategory is null || subCategory.Id == ElementId.InvalidElementId)
          continue;

        view3D.SetCategoryHidden(subCategory.Id, false);
      }
    }
  }

  /// <summary>
  /// Hides the mullion and curtain system categories in the view, then switches on the glass
  /// projection subcategory of the window category.
  /// </summary>
  internal static void SetVisibilityInWindows(Document document, View3D view3D)
  {
    Category category = Category.GetCategory(document, BuiltInCategory.OST_Windows);

    view3D.SetCategoryHidden(new ElementId(BuiltInCategory.OST_CurtainWallMullions), true);
    view3D.SetCategoryHidden(new ElementId(BuiltInCategory.OST_CurtaSystem), true);

    SetVisibilityInSubCatWindows(view3D, category);
  }

  private static void SetVisibilityInSubCatWindows(View3D view3D, Category category)
  {
    foreach (Category subCat in category.SubCategories)
    {
      if (subCat is null || subCat.Id == ElementId.InvalidElementId)
        continue;

      if (subCat.Id.Value == (long)BuiltInCategory.OST_WindowsGlassProjection)
        view3D.SetCategoryHidden(subCat.Id, false);
    }
  }

  /// <summary>
  /// Maps each filtered view entry returned by GetAll to the document's View3D with the same name;
  /// views without a matching name are dropped. ToDictionary throws if two views match the same
  /// entry.
  /// </summary>
  internal static Dictionary<FilteredView, View3D> GetExistingFilteredViews(Document document)
  {
    HashSet<FilteredView> filteredViews = GetAll<FilteredView>().ToHashSet();

    Dictionary<FilteredView, View3D> existingViewsDict =
      new FilteredElementCollector(document)
        .WhereElementIsNotElementType()
        .OfClass(typeof(View3D))
        .Cast<View3D>()
        .Select(view => new
        {
          View = view,
          FilteredView = filteredViews.FirstOrDefault(fv => view.Name == fv.Name)
        })
        .Where(tuple => tuple.FilteredView != null)
        .ToDictionary(tuple => tuple.FilteredView!, tuple => tuple.View);

    return existingViewsDict;
  }

  /// <summary>
  /// Returns elements of the view that have a category, are not RVT link instances, can be hidden
  /// and are not currently hidden. That is what the combined view treats as shown in a source view.
  /// </summary>
  internal static IEnumerable<Element> GetAllElementsByViewExceptLinks(View view)
  {
    return new FilteredElementCollector(view.Document, view.Id)
      .WhereElementIsNotElementType()
      .Where(x => x.Category is not null &&
                  x.Category.Id.Value != (long)BuiltInCategory.OST_RvtLinks &&
                  x.CanBeHidden(view) &&
                  !x.IsHidden(view));
  }
}
