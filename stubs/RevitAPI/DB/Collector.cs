// Stand-in for the Revit API: FilteredElementCollector and element filters. Written from the add-in's callers; not Autodesk's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Filters are kept and applied when the collector is walked, over the document as it is then.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Func<IEnumerable<Element>> source;
        readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            if (document == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The document is null.");
            source = () => document.AllElements;
        }

        /// <summary>The elements drawn in the view.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            if (!(document?.GetElement(viewId) is View view))
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view of the document.");
            source = () => document.AllElements.Where(view.StandInShows);
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            if (document == null || elementIds == null || elementIds.Count == 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The input element id collection is empty.");
            var ids = elementIds.ToList();
            source = () => ids.Select(document.GetElement).Where(e => e != null).Distinct().OrderBy(e => e.Id.Value).ToList();
        }

        FilteredElementCollector Add(Func<Element, bool> filter)
        {
            filters.Add(filter);
            return this;
        }

        public FilteredElementCollector WhereElementIsElementType() => Add(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Add(e => !(e is ElementType));
        /// <summary>
        /// This stub accepts any type. Revit's OfClass throws for some API subclasses such as Room,
        /// which must be collected as SpatialElement instead.
        /// </summary>
        public FilteredElementCollector OfClass(Type type) => Add(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Add(e => e.StandInCategory == category);
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Add(e => (long)e.StandInCategory == categoryId.Value);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter.PassesFilter);

        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public Element FirstElement() => this.FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => this.Count();

        public IEnumerator<Element> GetEnumerator()
        {
            if (filters.Count == 0)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "The collector does not have a filter applied. Extraction or iteration of elements is not permitted without a filter.");
            return source().Where(e => filters.All(f => f(e))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly long categoryId;
        public ElementCategoryFilter(BuiltInCategory category) { categoryId = (long)category; }
        public ElementCategoryFilter(ElementId categoryId) { this.categoryId = categoryId.Value; }
        public override bool PassesFilter(Element element) => (long)element.StandInCategory == categoryId;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        readonly HashSet<BuiltInCategory> categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { this.categories = new HashSet<BuiltInCategory>(categories); }
        public override bool PassesFilter(Element element) => categories.Contains(element.StandInCategory);
    }

    /// <summary>Passes elements whose bounding box meets the outline.</summary>
    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        readonly Outline outline;
        readonly double tolerance;
        public BoundingBoxIntersectsFilter(Outline outline) : this(outline, 0) { }
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) { this.outline = outline; this.tolerance = tolerance; }

        public override bool PassesFilter(Element element)
        {
            var box = element.get_BoundingBox(null);
            return box != null && outline.Intersects(new Outline(box.Min, box.Max), tolerance);
        }
    }
}
