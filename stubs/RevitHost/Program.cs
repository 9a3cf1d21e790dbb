// Stand-in for Revit as the host program: it opens a model file (see ModelFile.cs), makes it the active
// document and runs one command of the add-in by its full class name, as Revit does for a button. Not Autodesk's code.
// Usage: RevitHost.exe --model M.json --command CLASS [--view NAME] [--select 12,13] [--answers yes,ok,...]
//                      [--save OUT.json] [--addin PATH.addin]
//        RevitHost.exe --startup [--addin PATH.addin]
// The manifest defaults to the SelsaVex.addin that the add-in's build puts in src/bin/Debug/net48/.
// Exits 0 whatever the command returns; 1 when the runner itself fails, 2 for a wrong command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--startup") options["startup"] = "";
                else if (args[i].StartsWith("--") && i + 1 < args.Length) options[args[i].Substring(2)] = args[++i];
                else return Usage();
            }
            bool startup = options.ContainsKey("startup");
            if (!startup && (!options.ContainsKey("model") || !options.ContainsKey("command"))) return Usage();

            try
            {
                System.Windows.Forms.Application.EnableVisualStyles();
                string manifestPath = options.TryGetValue("addin", out var addin) ? addin : FindManifest();
                // Revit loads every AddIn entry a manifest holds, but only the first one is read
                // here, and its Assembly path is taken relative to the manifest's folder.
                var manifest = XDocument.Load(manifestPath).Root.Elements("AddIn").First();
                string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), (string)manifest.Element("Assembly"));
                // As Revit does, the add-in's folder answers for the assemblies it ships, whatever
                // version is asked for (its forms' resources name an older System.Resources.Extensions).
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                {
                    string shipped = Path.Combine(Path.GetDirectoryName(assemblyPath), new AssemblyName(e.Name).Name + ".dll");
                    return File.Exists(shipped) ? Assembly.LoadFrom(shipped) : null;
                };
                var application = new Autodesk.Revit.ApplicationServices.Application
                {
                    ActiveAddInId = new AddInId(Guid.Parse((string)manifest.Element("ClientId"))),
                };
                var assembly = Assembly.LoadFrom(assemblyPath);
                return startup
                    ? Startup(assembly, (string)manifest.Element("FullClassName"), application)
                    : Run(assembly, options, application);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"RevitHost: {ex.GetType().Name}: {ex.Message}");
                return 1;
            }
        }

        static int Run(Assembly assembly, Dictionary<string, string> options, Autodesk.Revit.ApplicationServices.Application application)
        {
            var document = ModelFile.Load(options["model"]);
            document.Application = application;
            var uiDocument = new UIDocument(document);
            var views = document.AllElements.OfType<View>().Where(v => !v.IsTemplate).ToList();
            uiDocument.ActiveView = options.TryGetValue("view", out var viewName)
                ? views.FirstOrDefault(v => v.Name == viewName) ?? throw new ArgumentException($"The model has no view named '{viewName}'.")
                : (View)views.OfType<View3D>().FirstOrDefault() ?? views.OfType<ViewPlan>().FirstOrDefault() ?? throw new ArgumentException("The model has no view.");
            if (options.TryGetValue("select", out var select))
                uiDocument.Selection.SetElementIds(select.Split(',').Select(id => new ElementId(long.Parse(id.Trim()))).ToList());
            if (options.TryGetValue("answers", out var answers))
                foreach (string answer in answers.Split(','))
                    TaskDialog.Answers.Enqueue((TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), answer.Trim(), true));

            var command = assembly.CreateInstance(options["command"]) as IExternalCommand
                ?? throw new ArgumentException($"{options["command"]} is no external command of {assembly.GetName().Name}.");
            string message = "";
            Result result;
            try
            {
                // The element set is empty and is never read again. Revit highlights the elements
                // a failed or cancelled command puts into that set and shows the returned message
                // to the user. Here the message is only printed.
                result = command.Execute(new ExternalCommandData(new UIApplication(application) { ActiveUIDocument = uiDocument }), ref message, new ElementSet());
            }
            catch (Exception ex)
            {
                // Revit reports an exception that leaves a command as a failure of the command.
                Console.WriteLine($"The command threw {ex.GetType().Name}: {ex.Message}");
                result = Result.Failed;
            }
            Console.WriteLine($"Result: {result}");
            Console.WriteLine($"Message: {message}");
            if (options.TryGetValue("save", out var save))
            {
                ModelFile.Save(document, save);
                Console.WriteLine($"Saved {save}");
            }
            return 0;
        }

        static int Startup(Assembly assembly, string className, Autodesk.Revit.ApplicationServices.Application application)
        {
            var ribbon = new UIControlledApplication(application);
            Result result;
            try
            {
                // Revit keeps the application instance and calls its OnShutdown when it closes.
                // Here OnShutdown is never called, and the process ends once the ribbon is
                // printed.
                result = ((IExternalApplication)assembly.CreateInstance(className)).OnStartup(ribbon);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"OnStartup threw {ex.GetType().Name}: {ex.Message}");
                result = Result.Failed;
            }
            PrintRibbon(ribbon);
            Console.WriteLine($"Result: {result}");
            return 0;
        }

        static void PrintRibbon(UIControlledApplication ribbon)
        {
            if (ribbon.StandInTabNames.Count == 0) Console.WriteLine("Ribbon: no tab was created");
            foreach (string tab in ribbon.StandInTabNames)
            {
                Console.WriteLine($"Tab: {tab}");
                foreach (var panel in ribbon.GetRibbonPanels(tab))
                {
                    Console.WriteLine($"  Panel: {panel.Name}");
                    foreach (var button in panel.GetItems().OfType<PushButton>())
                        Console.WriteLine($"    Button: {button.Name} \"{button.ItemText.Replace("\n", "\\n")}\" {button.ClassName}");
                }
            }
        }

        /// <summary>src/bin/Debug/net48/SelsaVex.addin, seen from the runner's own folder or from the current directory.</summary>
        static string FindManifest()
        {
            const string relative = "src/bin/Debug/net48/SelsaVex.addin";
            string own = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return new[] { Path.Combine(own, "../../../../..", relative), relative }.Select(Path.GetFullPath).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException($"No {relative} beside the runner or in the current directory; build the add-in or give --addin.");
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: RevitHost.exe --model M.json --command CLASS [--view NAME] [--select IDS] [--answers A,B] [--save OUT.json] [--addin F.addin]");
            Console.Error.WriteLine("       RevitHost.exe --startup [--addin F.addin]");
            return 2;
        }
    }
}
