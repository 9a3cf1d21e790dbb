using Autodesk.Revit.DB;
using System;

namespace SelsaVex
{
    public static class Globals
    {
        public static Document DbDoc { get; set; }
        public static String VERSION
        {
            get
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return $"{version.Major}.{version.Minor}.{version.Build}";
            }
        }
        public static String API_URL
        {
            get
            {
                // Evaluated on every access, so a change to IsStaging applies to the next request.
                // An api_url setting points every request at another server, such as a local one.
                return UserInfoStorage.ApiUrl ?? (UserInfoStorage.IsStaging ? "https://app-staging.velvono.example/api/v2/" : "https://app.velvono.example/api/v2/");
            }
        }
        public static String TAB_NAME { get { return "SelsaVex"; } }
        public static String PANEL_NAME { get { return "Export"; } }
        public static long MAXTRIANGLE { get { return 50000; } }

        // File paths for Cove.tool Export
        public static String VELVONO_DIRECTORY_NAME { get { return ".cove.tool"; } }
    }
}
