/*
 * Reads attributes on CoveViewEnum members through reflection: the Description gives the Revit
 * view name, and two marker attributes flag views required for export and views that validation
 * checks skip. Each per-value method resolves the member name, then its field, then the attribute;
 * GetRequiredViewsForExport walks every member name and keeps those carrying the required marker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace SelsaVex.Services.Views;

public static class CoveViewExtensions
{
    public const string prefix = "3D - cove.tool";

    public static string GetRevitViewname(this CoveViewEnum value)
    {
        var name = Enum.GetName(typeof(CoveViewEnum), value);
        // Enum.GetName returns null for a value with no named member, such as an integer cast to
        // the enum, so such values throw here and in the methods below.
        if (name is null) throw new ArgumentException();
        var field = typeof(CoveViewEnum).GetField(name);
        if (field is null) throw new ArgumentException();
        var customAttribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));

        // Every member passed here must carry a Description; callers that loop over all members
        // throw on the first unannotated one.
        if (customAttribute is null)
            throw new ArgumentException($"Enum value {value} not annotated");

        return (customAttribute as DescriptionAttribute).Description;
    }

    public static bool IsToBeIgnoredInValidationChecks(this CoveViewEnum value)
    {
        var name = Enum.GetName(typeof(CoveViewEnum), value);
        if (name is null) throw new ArgumentException();
        var field = typeof(CoveViewEnum).GetField(name);
        if (field is null) throw new ArgumentException();

        var customAttribute = Attribute.GetCustomAttribute(field, typeof(CoveViewDontReportMissingOrEmptyAttribute));

        return customAttribute is not null;
    }

    public static bool IsRequiredForExport(this CoveViewEnum value)
    {
        var name = Enum.GetName(typeof(CoveViewEnum), value);
        if (name is null) throw new ArgumentException();
        var field = typeof(CoveViewEnum).GetField(name);
        if (field is null) throw new ArgumentException();

        var customAttribute = Attribute.GetCustomAttribute(field, typeof(CoveViewRequiredAttribute));

        return customAttribute is not null;
    }

    public static List<CoveViewEnum> GetRequiredViewsForExport()
    {
        var result = new List<CoveViewEnum>();

        var names = Enum.GetNames<CoveViewEnum>();
        foreach (var name in names)
        {
            var field = typeof(CoveViewEnum).GetField(name);
            if (field is null) throw new ArgumentException();

            var customAttribute = field.GetCustomAttribute<CoveViewRequiredAttribute>();

            // Values come out in the order Enum.GetNames lists the members.
            if (customAttribute is not null) result.Add(Enum.Parse<CoveViewEnum>(name));
        }

        return result;
    }
}

/// <summary>
/// Attribute that marks a view as required for export
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CoveViewRequiredAttribute : Attribute
{
    public CoveViewRequiredAttribute() : base() { }
}

/// <summary>
/// Marked views are left out of the missing and empty view reports in ViewsHelpers.
/// </summary>
public class CoveViewDontReportMissingOrEmptyAttribute : Attribute
{
    public CoveViewDontReportMissingOrEmptyAttribute() : base() { }
}
