// Stand-in for the Revit API: views, view types and graphic overrides. Written from the add-in's callers; not Autodesk's code.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        readonly HashSet<ElementId> hiddenElements = new HashSet<ElementId>();
        readonly HashSet<ElementId> hiddenCategories = new HashSet<ElementId>();
        readonly Dictionary<ElementId, OverrideGraphicSettings> overrides = new Dictionary<ElementId, OverrideGraphicSettings>();

        public View()
        {
            StandInCategory = BuiltInCategory.OST_Views;
            StandInAddParameter(BuiltInParameter.VIEW_PHASE, null, StorageType.ElementId);
        }

        /// <summary>
        /// Revit's ViewType is read-only and comes from the view itself; in this stub it can be
        /// set, and a plain View starts as Undefined.
        /// </summary>
        public ViewType ViewType { get; set; } = ViewType.Undefined;
        /// <summary>
        /// Revit's IsTemplate is read-only; in this stub it can be set freely.
        /// </summary>
        public bool IsTemplate { get; set; }

        /// <summary>Stand-in: the view's hidden elements and hidden categories (raw sets, no transaction needed).</summary>
        public ISet<ElementId> StandInHiddenElementIds => hiddenElements;
        public ISet<ElementId> StandInHiddenCategoryIds => hiddenCategories;
        public IReadOnlyDictionary<ElementId, OverrideGraphicSettings> StandInOverrides => overrides;

        internal override bool StandInIsModelElement => false;

        /// <summary>View names are unique among views of one view type.</summary>
        public override string Name
        {
            get => base.Name;
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The view name is empty.");
                if (Document != null && Document.AllElements.OfType<View>().Any(v => v != this && v.ViewType == ViewType && v.Name == value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Name must be unique. A view with the name \"" + value + "\" already exists.");
                base.Name = value;
            }
        }

        public void HideElements(ICollection<ElementId> elementIdSet)
        {
            var ids = Checked(elementIdSet);
            foreach (var id in ids)
                if (!Document.GetElement(id).CanBeHidden(this))
                    throw new Autodesk.Revit.Exceptions.ArgumentException($"Element {id} cannot be hidden in the view.");
            var added = ids.Where(hiddenElements.Add).ToList();
            StandInChange(() => added.ForEach(id => hiddenElements.Remove(id)));
        }

        public void UnhideElements(ICollection<ElementId> elementIdSet)
        {
            var removed = Checked(elementIdSet).Where(hiddenElements.Remove).ToList();
            StandInChange(() => removed.ForEach(id => hiddenElements.Add(id)));
        }

        List<ElementId> Checked(ICollection<ElementId> ids)
        {
            if (ids == null || ids.Count == 0) throw new Autodesk.Revit.Exceptions.ArgumentException("The id collection is null or empty.");
            Document.StandInCheckModifiable();
            foreach (var id in ids)
                if (Document.GetElement(id) == null)
                    throw new Autodesk.Revit.Exceptions.ArgumentException($"Element {id} does not exist in the document.");
            return ids.Distinct().ToList();
        }

        public bool GetCategoryHidden(ElementId categoryId)
        {
            CategoryOf(categoryId);
            return hiddenCategories.Contains(categoryId);
        }

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            CategoryOf(categoryId);
            bool was = hiddenCategories.Contains(categoryId);
            if (was == hide) { Document.StandInCheckModifiable(); return; }
            StandInChange(() => { if (was) hiddenCategories.Add(categoryId); else hiddenCategories.Remove(categoryId); });
            if (hide) hiddenCategories.Add(categoryId); else hiddenCategories.Remove(categoryId);
        }

        Category CategoryOf(ElementId categoryId) =>
            (categoryId == null ? null : Document?.Settings.Categories.StandInFind(categoryId.Value))
            ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a category of the view's document.");

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            if (Document.GetElement(elementId) == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
            bool had = overrides.TryGetValue(elementId, out var old);
            StandInChange(() => { if (had) overrides[elementId] = old; else overrides.Remove(elementId); });
            overrides[elementId] = overrideGraphicSettings;
        }

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) =>
            overrides.TryGetValue(elementId, out var o) ? o : new OverrideGraphicSettings();

        /// <summary>Is the element drawn in this view: a model element of the view's document, not hidden
        /// itself, and neither its category nor that category's parent hidden.</summary>
        internal bool StandInShows(Element element) =>
            element.Document == Document && element.StandInIsModelElement && !(element is ElementType)
            && !hiddenElements.Contains(element.Id) && StandInShowsCategoryOf(element);

        /// <summary>Category visibility only (used for elements of linked documents too).</summary>
        internal bool StandInShowsCategoryOf(Element element)
        {
            var category = element.Category;
            return category == null || (!hiddenCategories.Contains(category.Id)
                && (category.Parent == null || !hiddenCategories.Contains(category.Parent.Id)));
        }
    }

    public class View3D : View
    {
        public View3D() { ViewType = ViewType.ThreeD; }

        /// <summary>A new isometric 3D view named "{3D}", or "{3D 1}", "{3D 2}"... when that is taken.</summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.ThreeDimensional)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a 3D view family type of the document.");
            document.StandInCheckModifiable();
            var names = new HashSet<string>(document.AllElements.OfType<View3D>().Select(v => v.Name));
            string name = "{3D}";
            for (int i = 1; names.Contains(name); i++) name = "{3D " + i + "}";
            var view = new View3D { StandInTypeId = type.Id };
            view.Name = name;
            var phase = document.AllElements.OfType<Phase>().LastOrDefault();
            if (phase != null) view.get_Parameter(BuiltInParameter.VIEW_PHASE).Set(phase.Id);
            return document.AddElement(view);
        }
    }

    public class ViewPlan : View
    {
        public ViewPlan() { ViewType = ViewType.FloorPlan; }
        public Level GenLevel => StandInLookup(LevelId) as Level;
    }

    public class ViewFamilyType : ElementType
    {
        /// <summary>
        /// Revit's ViewFamily is read-only and comes from the type; in this stub it can be set, and
        /// it is ThreeDimensional unless set otherwise.
        /// </summary>
        public ViewFamily ViewFamily { get; set; } = ViewFamily.ThreeDimensional;
    }

    public class OverrideGraphicSettings
    {
        /// <summary>
        /// An unset colour is null in this stub, whereas Revit gives a Color whose IsValid is
        /// false.
        /// </summary>
        public Color ProjectionLineColor { get; private set; }

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color;
            return this;
        }
    }
}
