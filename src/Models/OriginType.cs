/*
 * Defines three fixed origin choices, each with an integer id and display name, and looks one up
 * by either, returning a caller-supplied default when none matches.
 */
using Autodesk.Revit.UI;
using System.Linq;
using System.Windows;

namespace SelsaVex.Models
{
    public class OriginType : Enumeration
    {
        /// <summary>
        /// Being private, this constructor leaves the static fields below as the only instances.
        /// </summary>
        private OriginType(int id, string name) : base(id, name) { }


        public static OriginType TryParse(int id, OriginType defaultValue)
        {
            return GetAll<OriginType>().FirstOrDefault(s => s.Id == id) ?? defaultValue;
        }

        public static OriginType TryParse(string name, OriginType defaultValue)
        {
            // The == comparison is exact and case-sensitive, so "internal origin" falls back to
            // defaultValue.
            return GetAll<OriginType>().FirstOrDefault(s => s.Name == name) ?? defaultValue;
        }

        public static readonly OriginType InternalOrigin = new OriginType(0, "Internal Origin");
        public static readonly OriginType BasePoint = new OriginType(1, "Project Base Point (recommended)");
        public static readonly OriginType SurveyPoint = new OriginType(2, "Project Survey Point");
    }
}
