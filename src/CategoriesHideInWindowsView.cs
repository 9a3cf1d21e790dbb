using System.Collections.Generic;

namespace SelsaVex
{
    public class CategoriesHideInWindowsView
    {
        /// <summary>
        /// A new list is built on each call, so callers may change it freely.
        /// </summary>
        public static List<int> HideCategories()
        {
            List<int> hideCategories = new List<int>() { -2000171, -2000340 };
            return hideCategories;
        }
    }
}
