/*
 * Gathers helpers that tie the open Revit document to the web service: reading and writing
 * per-document project values through ProjectInfoStorage, making sure an API token exists, sending
 * JSON GET and POST requests, paging through the project list, and counting triangles across
 * export views. Requests are built by SetupRequest and carry the token that GetApiToken stored
 * when asked. They come back either as parsed JSON or as a Hashtable with an "error" key, and
 * callers tell the two apart by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using SelsaVex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.IO;
using System.Net;

namespace SelsaVex
{
    class Utils
    {
        /// <summary>
        /// Passes an empty string and false to ProjectInfoStorage.Get, the pattern this class uses
        /// for reads, and returns whatever it puts in the out value.
        /// </summary>
        public static string GetStoredValue(string key)
        {
            string val;
            ProjectInfoStorage.Get(key, "", out val, false);
            return val;
        }

        /// <summary>
        /// The last argument to ProjectInfoStorage.Get is false for the plain read of the id and
        /// true where a value is being recorded. The building type call runs before any check, so
        /// it happens even when the user later answers No to relinking.
        /// </summary>
        public static void SetProjectInfo(string projectId, string projectName, string buildingType)
        {
            string _result;
            // project id
            ProjectInfoStorage.Get("project_id", projectId, out _result, false);
            // building type
            string _buildingType;
            ProjectInfoStorage.Get("building_type", buildingType, out _buildingType, true);
            // If the id is equal to the one already held, the document is already linked to this
            // project and nothing more is done.
            if (_result != projectId)
            {
                // An empty stored id means there is no link yet, so the new one is written without
                // asking.
                if (!String.IsNullOrEmpty(_result))
                {
                    TaskDialog dlgAlreadyLinked = new TaskDialog("Already Linked") {
                        MainInstruction = string.Format("This document is already linked to a cove.tool project: {0}", GetStoredValue("project_name")),
                        MainContent = "Are you sure you want to link to a different cove.tool project?",
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                        DefaultButton = TaskDialogResult.No
                    };
                    TaskDialogResult tdRes = dlgAlreadyLinked.Show();
                    // Choosing No, which is also the default button, returns with the stored id
                    // and name left as they were.
                    if (tdRes == TaskDialogResult.No) {
                        return;
                    }
                }
                ProjectInfoStorage.Get("project_id", projectId, out _result, true);
                ProjectInfoStorage.Get("project_name", projectName, out _result, true);
            }
        }


        public static void GetProjectInfo(out String projectId, out String projectName)
        {
            ProjectInfoStorage.Get("project_id", "", out projectId, false);
            ProjectInfoStorage.Get("project_name", "", out projectName, false);
        }

        /// <summary>
        /// Shows the login form when no token is held or when the caller forces it. Returns
        /// Cancelled only if that form closes with anything but OK. A stored token is not checked
        /// against the server here.
        /// </summary>
        public static Result CheckAuth(bool forceUpdateAuth = false)
        {
            Result result = Result.Succeeded;
            if (String.IsNullOrEmpty(UserInfoStorage.ApiToken))
            {
                forceUpdateAuth = true;
            }

            if (forceUpdateAuth)
            {
                AuthForm authForm = new AuthForm();
                if (authForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    result = Result.Cancelled;
                }
            }

            return result;
        }

        /// <summary>
        /// Sign in to cove API, and receive an API token.
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        /// <returns>true if valid token received</returns>
        public static bool GetApiToken(string username, string password)
        {
            bool result = false;
            Hashtable data = new Hashtable();
            data.Add("username", username);
            data.Add("password", password);

            // No token is sent and no extra fields are added for sign-in. On a failed request
            // PostRequest returns the error Hashtable, whose missing "token" key indexes to null.
            // A wrong password therefore ends in the branch that clears the stored token and
            // returns false.
            dynamic postResponse = PostRequest("auth/signin", data, false);
            if (postResponse != null)
            {
                string responseToken = (string)postResponse["token"];
                if (string.IsNullOrEmpty(responseToken))
                {
                    UserInfoStorage.ApiToken = null;
                    result = false;
                }
                else
                {
                    UserInfoStorage.ApiToken = responseToken;
                    // The username recorded is Revit's user name read through Globals.DbDoc, not
                    // the one typed into the form.
                    ProjectInfoStorage.Get("username", Globals.DbDoc.Application.Username, out _, true);
                    result = true;
                }
            }
            
            return result ;
        }

        /// <summary>
        /// With addToken set, three keys are added to the caller's Hashtable. Hashtable.Add throws
        /// if a key is already present, so a table that already holds si_units, source or
        /// project_id, or one reused for a second call, fails here.
        /// </summary>
        public static dynamic PostRequest(string path, Hashtable data, bool addToken)
        {
            HttpWebRequest httpWebRequest = SetupRequest(path, "POST");
            if (addToken)
            {
                string projectId = GetStoredValue("project_id");
                httpWebRequest.Headers.Add("Authorization", "Token " + UserInfoStorage.ApiToken);
                data.Add("si_units", false);
                data.Add("source", "revit-" + Globals.VERSION);
                data.Add("project_id", projectId);
            }

            // Only writing the body is guarded here; reading the reply and its HTTP errors are
            // handled by ResponseData.
            try
            {
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    string json = JsonConvert.SerializeObject(data);
                    streamWriter.Write(json);
                }
            }
            catch (WebException wEx)
            {
                // statusCode stays 0 when the server never answered, as with a timeout or a failed
                // name lookup. ProtocolError means an HTTP error status came back.
                int statusCode = 0;
                if (wEx.Status == WebExceptionStatus.ProtocolError)
                {
                    using (wEx.Response)
                        statusCode = (int)((HttpWebResponse)wEx.Response).StatusCode;
                }

                return ErrorData(wEx.Message, statusCode);
            }

            return ResponseData(httpWebRequest);
        }

        public static dynamic GetRequest(string path)
        {
            HttpWebRequest httpWebRequest = SetupRequest(path, "GET");
            // The token header is always added, even when no token is stored.
            httpWebRequest.Headers.Add("Authorization", "Token " + UserInfoStorage.ApiToken);
            return ResponseData(httpWebRequest);
        }
        
        public static bool GetProjects(out List<CoveProject> allProjects, out string error)
        {
            allProjects = new List<CoveProject>();
            error = null;

            int limit = 100;
            int offset = 0;
            int total = -1;

            // total starts at -1 so that at least one page is requested. For a total of 250 the
            // offsets go 0, 100, 200 with page sizes 100, 100, 51, and the loop stops when offset
            // reaches 251.
            while (total == -1 || offset < total)
            {
                // On the first pass the total is not known yet, so a full page is asked for. After
                // that, for a total of 250 and an offset of 100, it asks for min(100, 151) = 100.
                int numToFetch = total == -1 ? limit : Math.Min(limit, total - offset + 1);
                string path = $"projects?limit={numToFetch}&offset={offset}";
                dynamic response = GetRequest(path);
                // Successful replies are parsed JSON objects, so only the error table from
                // ResponseData matches this type test. Pages fetched before an error stay in
                // allProjects, but false is returned.
                if (response.GetType() == typeof(Hashtable) && response["error"] != null)
                {
                    // A 401 is recognised by the text of the WebException message that ErrorData
                    // stored.
                    if (response["error"].ToString().Contains("The remote server returned an error: (401) Unauthorized"))
                    {
                        error = "Please update login credentials";
                    }
                    else
                    {
                        error = response["error"];
                    }

                    return false;
                }

                JArray listResponse = response["data"];
                // A total of 0 ends the loop after the first request, since the offset then
                // exceeds it.
                total = response["pagination"]["total"];
                List<object> convertedList = listResponse.ToObject<List<object>>();
                List<CoveProject> newProjects = new List<CoveProject>();
                newProjects = convertedList.Select(entry => ((JObject)entry)?.ToObject<CoveProject>()).ToList();
                if (newProjects.Count > 0)
                {
                    allProjects.AddRange(newProjects);
                }

                // The offset advances by the amount requested, not the amount returned.
                offset += numToFetch;
            }

            return true;
        }

        /// <summary>
        /// Get a list of available cove.tool projects.
        /// </summary>
        /// <param name="projects">List of projects</param>
        /// <param name="error">error string if not successful</param>
        /// <returns>True if operation succeeded</returns>
        public static bool GetProjectsOld(out List<CoveProject> projects, out string error)
        {
            // Makes one request with no paging parameters. If "data" is missing or not an array,
            // projects stays null and the method still returns true.
            projects = null;
            error = null;
            string path = $"projects";
            dynamic response = GetRequest(path);
            if (response.GetType() == typeof(Hashtable) && response["error"] != null)
            {
                if (response["error"].ToString().Contains("The remote server returned an error: (401) Unauthorized"))
                {
                    error = "Please update login credentials";
                }
                else
                {
                    error = response["error"];
                }

                return false;
            }
            else
            {
                try
                {
                    var listResponse = response["data"] as JArray;
                    projects = listResponse?.Select(entry => entry as JObject)?.Select(entry => entry?.ToObject<CoveProject>())?.ToList();
                }
                catch (Exception ex) { error = ex.Message; return false; }
            }

            return true;
        }

        private static HttpWebRequest SetupRequest(string path, string method)
        {
            string api = Globals.API_URL;
            // The path is appended to API_URL as is, with no separator inserted. Both GET and POST
            // declare a JSON content type.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(api + path);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = method;
            return httpWebRequest;
        }

        /// <summary>
        /// GetResponse throws a WebException for HTTP error statuses as well as for connection
        /// failures, so both end up as the same error table. A successful body is parsed without a
        /// target type, giving Json.NET tokens that callers index dynamically.
        /// </summary>
        private static dynamic ResponseData(HttpWebRequest httpWebRequest)
        {
            dynamic resultData = null;
            HttpWebResponse httpResponse = null;
            try
            {
                httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException wEx)
            {
                
                int statusCode = 0;
                if (wEx.Status == WebExceptionStatus.ProtocolError)
                {
                    using (wEx.Response)
                        statusCode = (int)((HttpWebResponse)wEx.Response).StatusCode;
                }

                return ErrorData(wEx.Message, statusCode);
            }

            using (httpResponse)
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                resultData = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
            }

            return resultData;
        }

        /// <summary>
        /// Both request paths return errors in this two-key shape. Callers detect it by its
        /// Hashtable type and its "error" entry.
        /// </summary>
        private static Hashtable ErrorData(string message, int statusCode)
        {
            Hashtable resultData = new Hashtable();
            resultData["error"] = message;
            resultData["statusCode"] = statusCode;
            return resultData;
        }

        /// <summary>
        /// Adds up the triangles of every face of every solid in each non-type element visible in
        /// the view found for each export type, skipping types with no view. An element shown in
        /// several of those views is counted once per view. Instances contribute only the solids
        /// directly in their symbol geometry; instances nested deeper are not descended into.
        /// </summary>
        public static long GetExportAllTriangleCount(Document doc)
        {
            long result = 0;
            var enabledExports = SelsaVex.Models.Enumeration.GetAll<CoveExportType>();
            foreach (CoveExportType exportType in enabledExports)
            {
                Services.Views.CoveView curView = Services.Views.CoveViewHelpers.GetCoveViewForType(doc, exportType, false);
                if (curView == null) { continue; }
                View3D curView3D = curView.RevitView;
                // Passing the view id limits the collector to elements visible in that view.
                var validItems = new FilteredElementCollector(curView3D.Document, curView3D.Id)
                    .WhereElementIsNotElementType()
                    .ToElements();
                foreach (Element e in validItems)
                {
                    Autodesk.Revit.DB.GeometryElement baseGeometryElement = e.get_Geometry(new Options());
                    if (baseGeometryElement != null)
                    {
                        foreach (GeometryObject go in baseGeometryElement)
                        {
                            Autodesk.Revit.DB.Solid solid = go as Autodesk.Revit.DB.Solid;
                            Autodesk.Revit.DB.GeometryInstance instance = go as Autodesk.Revit.DB.GeometryInstance;

                            if (solid != null)
                            {
                                foreach (var face in solid.Faces)
                                {
                                    var mesh = face as Face;
                                    // A face that fails to triangulate adds 0, here and in the
                                    // instance branch below.
                                    result += mesh.Triangulate()?.NumTriangles ?? 0;
                                }
                            }
                            else if (instance != null)
                            {
                                // SymbolGeometry is in the symbol's own coordinates, which does
                                // not change the triangle count.
                                var instanceGeomElement = instance.SymbolGeometry;
                                foreach (GeometryObject instGO in instanceGeomElement)
                                {
                                    Autodesk.Revit.DB.Solid s = instGO as Autodesk.Revit.DB.Solid;
                                    if (s != null)
                                    {
                                        foreach (var face in s.Faces)
                                        {
                                            var mesh = face as Face;
                                            result += mesh.Triangulate()?.NumTriangles ?? 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
