// Stand-in for the Revit API: the user interface (commands, ribbon, task dialogs, selection). Written from the add-in's callers; not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        /// <summary>Stand-in: the host builds it around its UIApplication.</summary>
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
        public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
    }

    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        /// <summary>Stand-in settable: the host sets the active document.</summary>
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Autodesk.Revit.UI.Selection.Selection(document);
        }

        public Document Document { get; }

        /// <summary>Setting it makes the view the document's active view.</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (value == null || value.Document != Document || value.IsTemplate)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not a view of this document that can be activated.");
                if (Document.IsModifiable)
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The active view cannot be changed while a transaction is open.");
                Document.ActiveView = value;
            }
        }

        public Autodesk.Revit.UI.Selection.Selection Selection { get; }
    }

    public class UIControlledApplication
    {
        readonly Dictionary<string, List<RibbonPanel>> tabs = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(Autodesk.Revit.ApplicationServices.Application application) { ControlledApplication = application; }

        public Autodesk.Revit.ApplicationServices.Application ControlledApplication { get; }

        public event EventHandler<Autodesk.Revit.UI.Events.DisplayingOptionsDialogEventArgs> DisplayingOptionsDialog;

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName) || tabs.ContainsKey(tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab name is empty or a tab with this name already exists.");
            tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!tabs.TryGetValue(tabName ?? "", out var panels))
                throw new Autodesk.Revit.Exceptions.ArgumentException("No tab with this name exists.");
            if (panels.Any(p => p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A panel with this name already exists in the tab.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            tabs.TryGetValue(tabName ?? "", out var panels) ? panels.ToList() : throw new Autodesk.Revit.Exceptions.ArgumentException("No tab with this name exists.");

        /// <summary>Stand-in: the tabs created so far.</summary>
        public IList<string> StandInTabNames => tabs.Keys.ToList();

        /// <summary>Stand-in: raises DisplayingOptionsDialog as Revit does when its Options dialog opens.</summary>
        public void StandInRaiseDisplayingOptionsDialog(Autodesk.Revit.UI.Events.DisplayingOptionsDialogEventArgs e) =>
            DisplayingOptionsDialog?.Invoke(this, e);
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Revit's AddItem also takes other item data, such as pulldown and split buttons; this
            // stub throws for anything but PushButtonData.
            if (!(itemData is PushButtonData data))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in ribbon takes push buttons only.");
            if (items.Any(i => i.Name == data.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("An item with this name already exists in the panel.");
            var button = new PushButton(data);
            items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public class RibbonItem
    {
        internal RibbonItem(string name) { Name = name; }
        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data.Name)
        {
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            Image = data.Image;
            LargeImage = data.LargeImage;
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        ContextualHelp help;
        protected ButtonData(string name, string text) : base(name) { Text = text; }
        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
        public void SetContextualHelp(ContextualHelp contextualHelp) => help = contextualHelp;
        public ContextualHelp GetContextualHelp() => help;
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public enum ContextualHelpType { Url, ChmFile, ContextId, Help }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; set; }
    }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

    /// <summary>
    /// Stand-in: Show prints the dialog to Console.Out and answers from <see cref="Answers"/> (filled
    /// by the host); with no queued answer it takes the default button, else the first button
    /// offered (Ok when there is none). Every dialog shown is recorded in <see cref="Shown"/>.
    /// </summary>
    public class TaskDialog
    {
        /// <summary>Stand-in: answers for the next dialogs, in order.</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();

        /// <summary>Stand-in: the dialogs shown so far (title, text, answer).</summary>
        public static List<(string Title, string Text, TaskDialogResult Answer)> Shown { get; } = new List<(string, string, TaskDialogResult)>();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string FooterText { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.None;
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();

        public TaskDialogResult Show()
        {
            string text = string.Join("\n", new[] { MainInstruction, MainContent, FooterText }.Where(t => !string.IsNullOrEmpty(t)));
            TaskDialogResult answer;
            lock (Answers)
            {
                if (Answers.Count > 0) answer = Answers.Dequeue();
                else if (DefaultButton != TaskDialogResult.None) answer = DefaultButton;
                else answer = FirstButton(CommonButtons);
                Shown.Add((Title, text, answer));
            }
            Console.Out.WriteLine($"[TaskDialog] {Title}");
            if (text.Length > 0) Console.Out.WriteLine(text);
            Console.Out.WriteLine($"[TaskDialog answer] {answer}");
            return answer;
        }

        static TaskDialogResult FirstButton(TaskDialogCommonButtons buttons)
        {
            if (buttons.HasFlag(TaskDialogCommonButtons.Ok)) return TaskDialogResult.Ok;
            if (buttons.HasFlag(TaskDialogCommonButtons.Yes)) return TaskDialogResult.Yes;
            if (buttons.HasFlag(TaskDialogCommonButtons.No)) return TaskDialogResult.No;
            if (buttons.HasFlag(TaskDialogCommonButtons.Cancel)) return TaskDialogResult.Cancel;
            if (buttons.HasFlag(TaskDialogCommonButtons.Retry)) return TaskDialogResult.Retry;
            if (buttons.HasFlag(TaskDialogCommonButtons.Close)) return TaskDialogResult.Close;
            return TaskDialogResult.Ok;
        }
    }

    /// <summary>
    /// Invented for BtnCove's options-dialog handler (e.DialogView is cast to it); Revit has no such
    /// type. Nothing in the stand-in creates one.
    /// </summary>
    public class FileOptionsDialog
    {
        public double Width { get; set; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class DisplayingOptionsDialogEventArgs : EventArgs
    {
        readonly List<string> tabs = new List<string>();

        public int PagesCount => tabs.Count;
        public bool Cancel { get; set; }

        /// <summary>
        /// The extension argument is ignored and only the tab name is kept, whereas Revit adds the
        /// extension's control as a page of the Options dialog.
        /// </summary>
        public void AddTab(string newTabName, object tabbedDialogExtension) => tabs.Add(newTabName);

        /// <summary>Invented for BtnCove's handler: Revit's event arguments have no such member. Always null here.</summary>
        public object GetCurrentPage() => null;

        /// <summary>Invented for BtnCove's handler: Revit's event arguments have no such member. Always null here.</summary>
        public object DialogView => null;
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        readonly Document document;
        List<ElementId> ids = new List<ElementId>();

        internal Selection(Document document) { this.document = document; }

        public ICollection<ElementId> GetElementIds() => ids.Where(id => document.GetElement(id) != null).ToList();

        /// <summary>
        /// A null collection clears the selection in this stub, whereas Revit throws for a null
        /// argument.
        /// </summary>
        public void SetElementIds(ICollection<ElementId> elementIds) => ids = (elementIds ?? new List<ElementId>()).ToList();
    }
}

namespace Autodesk.Revit.DB
{
    public class ElementSet : StandInList<Element>
    {
        /// <summary>
        /// Returns nothing in this stub, whereas Revit's Insert returns whether the element was
        /// added; in both, an element already in the set is not added again.
        /// </summary>
        public void Insert(Element element) { if (!items.Contains(element)) items.Add(element); }
    }
}
