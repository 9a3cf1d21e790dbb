/*
 * Returns, as a new list on each call, the integer ids of two Revit built-in categories: curtain
 * wall mullions and curtain systems.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace SelsaVex
{
    public class CategoriesHideInWindowsView
    {
        public static List<int> HideCategories()
        {
            List<int> hideCategories = new List<int>() { (int)BuiltInCategory.OST_CurtainWallMullions, (int)BuiltInCategory.OST_CurtaSystem };
            return hideCategories;
        }
    }
}
