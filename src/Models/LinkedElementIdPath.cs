/*
 * Identifies an element reached through nested Revit links: each id but the last names a link
 * instance, looked up in the document the previous link opened, and the last id names the target.
 * Paths resolve their element or link transforms and compare by raw id values, so they work as
 * dictionary keys.
 */
using Autodesk.Revit.DB;

namespace SelsaVex.Models;

internal class LinkedElementIdPath
{
    public readonly List<ElementId> ElementIds = [];

    public LinkedElementIdPath(IEnumerable<ElementId> elementIds)
    {
        ElementIds.AddRange(elementIds);
    }

    public override string ToString()
    {
        return string.Join("/", ElementIds.Select(id => id.ToString()));
    }

    public Element? GetElement(Document rootDocument)
    {
        Document current = rootDocument;
        foreach (ElementId id in ElementIds.Take(ElementIds.Count - 1))
        {
            // A missing or non-link element stops the walk with null rather than throwing.
            if (current.GetElement(id) is not RevitLinkInstance linkInstance)
            {
                return null;
            }
            current = linkInstance.GetLinkDocument();
        }
        return current.GetElement(ElementIds[^1]);
    }

    public Transform? GetFirstLinkTotalTransform(Document rootDocument)
    {
        // Only the outermost link's transform is used; a single-id path means the element lives in
        // the root document, so the result is identity.
        return ElementIds.Count > 1
            ? (rootDocument.GetElement(ElementIds[0]) as RevitLinkInstance)?.GetTotalTransform()
            : Transform.Identity;
    }

    /// <summary>
    /// Composes the transforms of every link on the path, outermost first, so points of the
    /// target element map into the root document; a single-id path yields identity.
    /// </summary>
    public Transform GetLinkTransform(Document rootDocument)
    {
        Document current = rootDocument;
        Transform transform = Transform.Identity;
        foreach (ElementId id in ElementIds.Take(ElementIds.Count - 1))
        {
            // Unlike GetElement, this cast throws when the id names an element that is not a link
            // instance.
            var linkInstance = (RevitLinkInstance)current.GetElement(id);
            transform = transform.Multiply(linkInstance.GetTotalTransform());
            current = linkInstance.GetLinkDocument();
        }
        return transform;
    }

    public override bool Equals(object? obj)
    {
        if (obj is not LinkedElementIdPath other) return false;
        if (ElementIds.Count != other.ElementIds.Count) return false;

        return ElementIds.Zip(other.ElementIds, (left, right) => left.Value == right.Value).All(pair => pair);
    }

    public override int GetHashCode()
    {
        // Seeding with the count and folding the values in order keeps the hash consistent with
        // the ordered comparison in Equals.
        int hash = ElementIds.Count.GetHashCode();
        foreach (var id in ElementIds)
        {
            hash = HashCode.Combine(hash, id.Value.GetHashCode());
        }
        return hash;
    }
}
