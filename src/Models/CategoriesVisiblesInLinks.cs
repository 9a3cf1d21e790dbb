/*
 * Gives the categories shown for linked models, once as display names read from a document and
 * once as built-in category values.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace SelsaVex.Models
{
    public class CategoriesVisiblesInLinks
    {
        public Document Document;

        public CategoriesVisiblesInLinks(Document document) 
        {
            Document = document;
        }

        /// <summary>
        /// Names are read from Document, so they are the names that document gives to the seven
        /// categories.
        /// </summary>
        public List<string> CategoriesVisibles()
        {
            var result = new List<string>()
            {
            Category.GetCategory(Document, BuiltInCategory.OST_Walls).Name,
            Category.GetCategory(Document, BuiltInCategory.OST_Floors).Name,
            Category.GetCategory(Document, BuiltInCategory.OST_Furniture).Name,
            Category.GetCategory(Document, BuiltInCategory.OST_Roofs).Name,
            Category.GetCategory(Document, BuiltInCategory.OST_CurtainWallMullions).Name,
            Category.GetCategory(Document, BuiltInCategory.OST_Windows).Name,
            Category.GetCategory(Document, BuiltInCategory.OST_Doors).Name,
            };

            return result;
        }

        /// <summary>
        /// Holds eight entries: the seven categories named above plus OST_Toposolid, which has no
        /// name in the list above, so the two lists differ in length and cannot be matched by
        /// index.
        /// </summary>
        public List<BuiltInCategory> BuiltInCategoryVisibles()
        {
            var result = new List<BuiltInCategory>()
            {
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Furniture,
            BuiltInCategory.OST_Roofs,
            BuiltInCategory.OST_CurtainWallMullions,
            BuiltInCategory.OST_Windows,
            BuiltInCategory.OST_Doors,
            BuiltInCategory.OST_Toposolid,
            };

            return result;
        }
    }
}
