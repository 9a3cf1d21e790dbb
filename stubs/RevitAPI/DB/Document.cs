// Stand-in for the Revit API: documents, categories, transactions, the application. Written from the add-in's callers; not Autodesk's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        readonly SortedDictionary<long, Element> elements = new SortedDictionary<long, Element>();
        long nextId = 1;
        /// <summary>
        /// Every document here starts in imperial units. In Revit, a document's units come from its
        /// file or template.
        /// </summary>
        Units units = new Units(UnitSystem.Imperial);
        internal Transaction OpenTransaction;

        /// <summary>Stand-in: an empty document.</summary>
        public Document(string title)
        {
            Title = title ?? "";
            Settings = new Settings(this);
            Create = new Autodesk.Revit.Creation.Document(this);
        }

        /// <summary>
        /// Title, PathName, IsValidObject and IsLinked have setters in this stub. In Revit they are
        /// read-only and come from the opened file.
        /// </summary>
        public string Title { get; set; }
        public string PathName { get; set; } = "";
        public bool IsValidObject { get; set; } = true;
        public bool IsLinked { get; set; }
        public bool IsModifiable => OpenTransaction != null;
        public Settings Settings { get; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; set; } = new Autodesk.Revit.ApplicationServices.Application();
        public Autodesk.Revit.Creation.Document Create { get; }
        /// <summary>
        /// This property can be set in the stub. Revit's Document.ActiveView is read-only, and a
        /// view is made active through UIDocument.ActiveView.
        /// </summary>
        public View ActiveView { get; set; }

        /// <summary>Stand-in: while true, model changes need no open transaction (a loader building the model).</summary>
        public bool LoadingModel { get; set; }

        /// <summary>
        /// Stand-in: adds an element and gives it its id (the given one when positive, else the next
        /// free one). Needs no transaction; inside one, a rollback removes it again.
        /// </summary>
        public T AddElement<T>(T element, long id = 0) where T : Element
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (element.Document != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The element already belongs to a document.");
            if (id <= 0) id = nextId;
            if (elements.ContainsKey(id)) throw new Autodesk.Revit.Exceptions.ArgumentException($"Element id {id} is already used.");
            nextId = Math.Max(nextId, id + 1);
            element.Id = new ElementId(id);
            element.Document = this;
            element.StandInDeleted = false;
            elements.Add(id, element);
            StandInLog(() => { elements.Remove(id); element.StandInDeleted = true; });
            return element;
        }

        /// <summary>Stand-in: every element of the document, by id.</summary>
        public IEnumerable<Element> AllElements => elements.Values.ToList();

        public Element GetElement(ElementId id) =>
            id != null && elements.TryGetValue(id.Value, out var e) ? e : null;

        public Element GetElement(string uniqueId) =>
            uniqueId == null ? null : elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

        /// <summary>Deletes the element and what depends on it (hosted elements, instances of a type, elements on a level).</summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var first = GetElement(elementId) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
            StandInCheckModifiable();
            var doomed = new List<Element> { first };
            for (int i = 0; i < doomed.Count; i++)
                foreach (var e in elements.Values)
                    if (!doomed.Contains(e) && e.StandInDependsOn(doomed[i])) doomed.Add(e);
            foreach (var e in doomed)
            {
                long id = e.Id.Value;
                elements.Remove(id);
                e.StandInDeleted = true;
                if (ActiveView == e) ActiveView = null;
                StandInLog(() => { elements[id] = e; e.StandInDeleted = false; });
            }
            return doomed.Select(e => e.Id).ToList();
        }

        public Units GetUnits() => units;

        public void SetUnits(Units value)
        {
            var old = units;
            StandInChange(() => units = old);
            units = value ?? throw new ArgumentNullException(nameof(value));
        }

        public PlanTopology get_PlanTopology(Level level, Phase phase) => new PlanTopology(this, level, phase);

        // ---- transaction plumbing ----

        internal void StandInCheckModifiable()
        {
            if (!LoadingModel && OpenTransaction == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "Modification of the document is forbidden. Typically, this is because there is no open transaction.");
        }

        internal void StandInLog(Action undo) => OpenTransaction?.StandInUndo.Add(undo);

        /// <summary>Guards a model change and records how to undo it.</summary>
        internal void StandInChange(Action undo)
        {
            StandInCheckModifiable();
            StandInLog(undo);
        }

        internal string StandInUniqueId(ElementId id)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // The GUID part is a hash of the title, so it is the same for every element here
                // and changes whenever Title changes. In Revit, that part is not taken from the
                // title.
                var guid = new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Title ?? "")));
                return $"{guid}-{id.Value:x8}";
            }
        }
    }

    public class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }
        public Categories Categories { get; }
    }

    public class Categories : IEnumerable<Category>
    {
        readonly List<Category> top = new List<Category>();
        readonly Dictionary<long, Category> byId = new Dictionary<long, Category>();

        internal Categories(Document document)
        {
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic == BuiltInCategory.INVALID || bic == BuiltInCategory.OST_WindowsGlassProjection) continue;
                // Every other enum member becomes a top-level category here, with Glass projection
                // as the only subcategory. In Revit, many of these values are subcategories or are
                // not in the document's category list.
                var c = new Category(bic, NameOf(bic), TypeOf(bic), null);
                top.Add(c);
                byId[(long)bic] = c;
            }
            var glass = new Category(BuiltInCategory.OST_WindowsGlassProjection, "Glass projection", CategoryType.Model, byId[(long)BuiltInCategory.OST_Windows]);
            byId[(long)glass.BuiltInCategory] = glass;
            top.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
        }

        static string NameOf(BuiltInCategory bic)
        {
            switch (bic)
            {
                case BuiltInCategory.OST_Walls: return "Walls";
                case BuiltInCategory.OST_Windows: return "Windows";
                case BuiltInCategory.OST_Doors: return "Doors";
                case BuiltInCategory.OST_Floors: return "Floors";
                case BuiltInCategory.OST_Roofs: return "Roofs";
                case BuiltInCategory.OST_Lines: return "Lines";
                case BuiltInCategory.OST_Furniture: return "Furniture";
                case BuiltInCategory.OST_Stairs: return "Stairs";
                case BuiltInCategory.OST_GenericModel: return "Generic Models";
                case BuiltInCategory.OST_Rooms: return "Rooms";
                case BuiltInCategory.OST_CurtainWallPanels: return "Curtain Panels";
                case BuiltInCategory.OST_CurtainWallMullions: return "Curtain Wall Mullions";
                case BuiltInCategory.OST_Cornices: return "Wall Sweeps";
                case BuiltInCategory.OST_Levels: return "Levels";
                case BuiltInCategory.OST_Views: return "Views";
                case BuiltInCategory.OST_CurtaSystem: return "Curtain Systems";
                case BuiltInCategory.OST_ShaftOpening: return "Shaft Openings";
                case BuiltInCategory.OST_Toposolid: return "Toposolid";
                case BuiltInCategory.OST_FurnitureSystems: return "Furniture Systems";
                case BuiltInCategory.OST_BuildingPad: return "Pads";
                case BuiltInCategory.OST_ProjectBasePoint: return "Project Base Point";
                case BuiltInCategory.OST_SharedBasePoint: return "Survey Point";
                case BuiltInCategory.OST_StructuralColumns: return "Structural Columns";
                case BuiltInCategory.OST_RvtLinks: return "RVT Links";
                case BuiltInCategory.OST_Mass: return "Mass";
                case BuiltInCategory.OST_MEPSpaces: return "Spaces";
                // Names outside this table are the enum name without its four-character prefix.
                // Revit uses its own display names for those categories.
                default: return bic.ToString().Substring(4);
            }
        }

        static CategoryType TypeOf(BuiltInCategory bic) =>
            bic == BuiltInCategory.OST_Levels || bic == BuiltInCategory.OST_Views ? CategoryType.Annotation : CategoryType.Model;

        public int Size => top.Count;
        public bool IsEmpty => top.Count == 0;

        public Category get_Item(BuiltInCategory categoryId) =>
            byId.TryGetValue((long)categoryId, out var c) ? c : null;

        public Category get_Item(string name) => top.FirstOrDefault(c => c.Name == name);

        /// <summary>Stand-in: the category or subcategory with this id, or null.</summary>
        internal Category StandInFind(long id) => byId.TryGetValue(id, out var c) ? c : null;

        public IEnumerator<Category> GetEnumerator() => top.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Category
    {
        readonly List<Category> subCategories = new List<Category>();

        internal Category(BuiltInCategory bic, string name, CategoryType type, Category parent)
        {
            BuiltInCategory = bic;
            Id = new ElementId(bic);
            Name = name;
            CategoryType = type;
            Parent = parent;
            parent?.subCategories.Add(this);
        }

        public ElementId Id { get; }
        public string Name { get; }
        public CategoryType CategoryType { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public Category Parent { get; }
        public CategoryNameMap SubCategories => new CategoryNameMap(subCategories);

        public static Category GetCategory(Document document, BuiltInCategory categoryId) =>
            document.Settings.Categories.get_Item(categoryId);

        /// <summary>Link visibility is set on its own page in Revit, not through the category.</summary>
        public bool get_AllowsVisibilityControl(View view) => BuiltInCategory != BuiltInCategory.OST_RvtLinks;

        public bool get_Visible(View view) => !view.GetCategoryHidden(Id);

        public void set_Visible(View view, bool visible) => view.SetCategoryHidden(Id, !visible);
    }

    public class CategoryNameMap : StandInList<Category>
    {
        internal CategoryNameMap(IEnumerable<Category> categories) : base(categories) { }
        public bool Contains(string name) => items.Any(c => c.Name == name);
        public Category get_Item(string name) => items.FirstOrDefault(c => c.Name == name);
    }

    public class Transaction : IDisposable
    {
        readonly Document document;
        string name;
        TransactionStatus status = TransactionStatus.Uninitialized;
        internal readonly List<Action> StandInUndo = new List<Action>();

        public Transaction(Document document) : this(document, null) { }

        public Transaction(Document document, string name)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.name = name;
        }

        public string GetName() => name;
        public TransactionStatus GetStatus() => status;

        public TransactionStatus Start() => Start(name);

        public TransactionStatus Start(string transactionName)
        {
            if (status != TransactionStatus.Uninitialized)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            if (string.IsNullOrEmpty(transactionName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The transaction does not have a valid name.");
            if (document.OpenTransaction != null || document.IsLinked || !document.IsValidObject)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException(
                    "Starting a new transaction is not permitted. Another transaction is open, or the document cannot be modified.");
            name = transactionName;
            document.OpenTransaction = this;
            status = TransactionStatus.Started;
            return status;
        }

        /// <summary>
        /// This stub always reports Committed. Revit's Commit runs regeneration and failure
        /// handling and can return RolledBack or another status instead.
        /// </summary>
        public TransactionStatus Commit()
        {
            EnsureStarted();
            StandInUndo.Clear();
            document.OpenTransaction = null;
            status = TransactionStatus.Committed;
            return status;
        }

        public TransactionStatus RollBack()
        {
            EnsureStarted();
            for (int i = StandInUndo.Count - 1; i >= 0; i--) StandInUndo[i]();
            StandInUndo.Clear();
            document.OpenTransaction = null;
            status = TransactionStatus.RolledBack;
            return status;
        }

        void EnsureStarted()
        {
            if (status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    public class AddInId
    {
        readonly Guid guid;
        public AddInId(Guid val) { guid = val; }
        public Guid GetGUID() => guid;
        public override string ToString() => guid.ToString();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>
        /// This stub takes the operating system login. Revit's Username is the user name set in
        /// Revit's own options.
        /// </summary>
        public string Username { get; set; } = Environment.UserName;
        /// <summary>Stand-in: the host sets it to the running add-in's id.</summary>
        public Autodesk.Revit.DB.AddInId ActiveAddInId { get; set; } = new Autodesk.Revit.DB.AddInId(Guid.Empty);
        /// <summary>
        /// This is a fixed value here. Revit reports the version that is actually running.
        /// </summary>
        public string VersionNumber { get; set; } = "2025";
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        readonly Autodesk.Revit.DB.Document document;
        internal Document(Autodesk.Revit.DB.Document document) { this.document = document; }

        /// <summary>An unplaced room in the phase, named "Room", with the next free number.</summary>
        public Room NewRoom(Phase phase)
        {
            if (phase == null || phase.Document != document)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The phase does not belong to this document.");
            document.StandInCheckModifiable();
            int number = document.AllElements.OfType<SpatialElement>()
                .Select(r => int.TryParse(r.Number, out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            var room = new Room { Number = number.ToString(), StandInPhaseId = phase.Id };
            return document.AddElement(room);
        }

        /// <summary>Places an unplaced room in the circuit and returns it.</summary>
        public Room NewRoom(Room room, PlanCircuit circuit)
        {
            if (room == null || room.Document != document || circuit == null || circuit.Topology.Document != document)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The room or the circuit does not belong to this document.");
            if (room.Location != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The room is already placed.");
            document.StandInCheckModifiable();
            room.StandInPlace(circuit.Topology.Level, circuit.StandInBoundary);
            circuit.IsRoomLocated = true;
            return room;
        }

        /// <summary>
        /// This stub does not check that the curve lies in the sketch plane. Revit throws an
        /// ArgumentException when it does not.
        /// </summary>
        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
        {
            if (curve == null || sketchPlane == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve or the sketch plane is null.");
            document.StandInCheckModifiable();
            return document.AddElement(new ModelCurve { GeometryCurve = curve, SketchPlaneId = sketchPlane.Id });
        }
    }
}
