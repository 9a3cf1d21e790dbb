// Stand-in for the Revit API: elements, parameters, types, hosts and instances. Written from the add-in's callers; not Autodesk's code.
// Members whose names start with "StandIn", public setters of read-only Revit properties and the
// public constructors exist so that a host program can build a model; Revit has none of them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Models Revit elements so that a host program can build a model. Each element keeps its own
    /// parameters, type id and extensible-storage entities. Related types, levels and hosts are
    /// looked up by id through the owning document. Name, ChangeTypeId, SetEntity, Parameter.Set
    /// and DirectShape's ApplicationId and SetShape hand an undo action to the document through
    /// StandInChange before they change anything. Geometry is either a set StandInSolid or is built
    /// on demand from the element's fields, as walls and floors do. A wall's build reads the
    /// windows and doors the document lists as hosted by it and cuts openings for them.
    /// </summary>
    public class Element
    {
        string name = "";
        string uniqueId;
        ElementId typeId = ElementId.InvalidElementId;
        readonly List<Parameter> parameters = new List<Parameter>();
        readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();

        public Element() { }

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        internal bool StandInDeleted;
        public bool IsValidObject => !StandInDeleted;

        public string UniqueId
        {
            get => uniqueId ?? (Document == null ? "" : Document.StandInUniqueId(Id));
            set => uniqueId = value;
        }

        public virtual string Name
        {
            get => name;
            set
            {
                string old = name;
                StandInChange(() => name = old);
                name = value ?? "";
            }
        }

        /// <summary>Stand-in: the element's category (INVALID for none).</summary>
        public BuiltInCategory StandInCategory { get; set; } = BuiltInCategory.INVALID;
        public Category Category => Document?.Settings.Categories.StandInFind((long)StandInCategory);

        public virtual ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public virtual Location Location { get; set; }

        /// <summary>Stand-in: the element's geometry in document coordinates (null: none, or built from other fields).</summary>
        public Solid StandInSolid { get; set; }

        /// <summary>The solid that geometry queries see: StandInSolid, or one built from the element's fields.</summary>
        internal Solid StandInGeometry => StandInSolid ?? StandInBuildSolid();
        protected virtual Solid StandInBuildSolid() => null;

        /// <summary>The solid that get_Geometry and exporters give (a glazed roof gives none).</summary>
        internal virtual Solid StandInDrawnGeometry => StandInGeometry;

        /// <summary>False for elements that are never drawn in a view (types, views, levels, phases, storage).</summary>
        internal virtual bool StandInIsModelElement => true;

        internal virtual bool StandInDependsOn(Element other) =>
            typeId == other.Id || LevelId == other.Id;

        public ParameterSet Parameters => new ParameterSet(parameters);

        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameters.FirstOrDefault(p => p.Id.Value == (long)parameterId);

        /// <summary>Stand-in: adds (or overwrites) a built-in parameter; no transaction needed.</summary>
        public Parameter StandInAddParameter(BuiltInParameter id, object value, StorageType storageType = StorageType.None) =>
            StandInAddParameter(new ElementId((long)id), Parameter.StandInBuiltInName(id), value, storageType);

        /// <summary>Stand-in: adds (or overwrites) a named parameter; no transaction needed.</summary>
        public Parameter StandInAddParameter(string parameterName, object value, StorageType storageType = StorageType.None) =>
            StandInAddParameter(Parameter.StandInNamedId(parameterName), parameterName, value, storageType);

        Parameter StandInAddParameter(ElementId id, string parameterName, object value, StorageType storageType)
        {
            if (storageType == StorageType.None) storageType = Parameter.StorageOf(value);
            parameters.RemoveAll(p => p.Id == id);
            var parameter = new Parameter(this, id, parameterName, storageType, value);
            parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Stand-in: sets the type id; no transaction needed.</summary>
        public ElementId StandInTypeId { get => typeId; set => typeId = value ?? ElementId.InvalidElementId; }

        public ElementId GetTypeId() => typeId;

        public Element ChangeTypeId(ElementId typeId)
        {
            var old = this.typeId;
            StandInChange(() => this.typeId = old);
            this.typeId = typeId;
            return this;
        }

        /// <summary>The element's solid; a family instance's as its symbol's geometry placed by its transform.</summary>
        public GeometryElement get_Geometry(Options options)
        {
            // The options argument is ignored here, unlike Revit, where it selects the detail
            // level, the view, computed references and non-visible objects.
            var solid = StandInDrawnGeometry;
            if (solid == null) return new GeometryElement(new GeometryObject[0]);
            if (this is Instance instance)
                return new GeometryElement(new GeometryObject[] { new GeometryInstance(
                    new GeometryElement(new[] { solid.Transformed(instance.GetTransform().Inverse) }), instance.GetTransform()) });
            return new GeometryElement(new GeometryObject[] { solid });
        }

        /// <summary>The box of the element's solid; for an element without one, its location point (a base point, say), none in a view that hides it.</summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) =>
            StandInGeometry?.GetBoundingBox()
            ?? (Location is LocationPoint lp && !IsHidden(view) ? new BoundingBoxXYZ { Min = lp.Point, Max = lp.Point } : null);

        /// <summary>The face of the element's solid that the reference names.</summary>
        public GeometryObject GetGeometryObjectFromReference(Reference reference)
        {
            var solid = StandInGeometry;
            if (reference == null || solid == null || reference.StandInIndex < 0 || reference.StandInIndex >= solid.Faces.Size)
                return null;
            return solid.Faces[reference.StandInIndex];
        }

        public bool CanBeHidden(View view) => StandInIsModelElement && view != null && view.Document == Document;

        public bool IsHidden(View view) => view != null && view.StandInHiddenElementIds.Contains(Id);

        /// <summary>
        /// Always empty in this stub; Revit returns the subelements of elements that have them.
        /// </summary>
        public IList<Subelement> GetSubelements() => new List<Subelement>();

        /// <summary>
        /// A null schema gives an empty entity here, whereas Revit throws ArgumentNullException for
        /// it.
        /// </summary>
        public Entity GetEntity(Schema schema) =>
            schema != null && entities.TryGetValue(schema.GUID, out var e) ? e.StandInCopy() : new Entity();

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
                throw new Autodesk.Revit.Exceptions.ArgumentException("The entity is not valid.");
            Guid key = entity.Schema.GUID;
            bool had = entities.TryGetValue(key, out var old);
            StandInChange(() => { if (had) entities[key] = old; else entities.Remove(key); });
            entities[key] = entity.StandInCopy();
        }

        /// <summary>Stand-in: the stored entities (copies), for saving a model.</summary>
        public IList<Entity> StandInEntities => entities.Values.Select(e => e.StandInCopy()).ToList();

        /// <summary>Guards a change of this element (when it is in a document) and records its undo.</summary>
        internal void StandInChange(Action undo) => Document?.StandInChange(undo);

        protected Element StandInLookup(ElementId id) => id == null ? null : Document?.GetElement(id);

        public override string ToString() => $"{GetType().Name} {Id}";
    }

    public class Subelement
    {
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    }

    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public class Parameter
    {
        static readonly Dictionary<string, long> namedIds = new Dictionary<string, long>();
        readonly Element owner;
        object value;

        internal Parameter(Element owner, ElementId id, string name, StorageType storageType, object value)
        {
            this.owner = owner;
            Id = id;
            Definition = new Definition(name);
            StorageType = storageType;
            this.value = value;
        }

        public ElementId Id { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public Element Element => owner;
        /// <summary>Stand-in settable.</summary>
        public bool IsReadOnly { get; set; }
        public bool HasValue => value != null;

        public double AsDouble() => StorageType == StorageType.Double && value is double d ? d : 0;
        public int AsInteger() => StorageType == StorageType.Integer && value is int i ? i : 0;
        public string AsString() => StorageType == StorageType.String ? value as string : null;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? value as ElementId ?? ElementId.InvalidElementId : ElementId.InvalidElementId;

        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.String: return value as string;
                // The internal value is written with up to three decimals in the invariant
                // culture, whereas Revit formats it in the document's display units.
                case StorageType.Double: return value is double d ? d.ToString("0.###", CultureInfo.InvariantCulture) : null;
                case StorageType.ElementId:
                    return value is ElementId id ? owner?.Document?.GetElement(id)?.Name ?? "" : null;
                case StorageType.Integer:
                    if (!(value is int i)) return null;
                    if (Id.Value == (long)BuiltInParameter.FUNCTION_PARAM && Enum.IsDefined(typeof(WallFunction), i))
                        return i == (int)WallFunction.CoreShaft ? "Core-shaft" : ((WallFunction)i).ToString();
                    return i.ToString(CultureInfo.InvariantCulture);
                default: return null;
            }
        }

        public bool Set(double value) => SetValue(StorageType.Double, value);
        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(string value) => SetValue(StorageType.String, value);
        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        /// <summary>A value of another storage type is not set (false), as in Revit.</summary>
        bool SetValue(StorageType type, object newValue)
        {
            if (IsReadOnly) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
            if (type != StorageType) return false;
            object old = value;
            owner?.StandInChange(() => value = old);
            value = newValue;
            return true;
        }

        internal static StorageType StorageOf(object value)
        {
            switch (value)
            {
                case double _: return StorageType.Double;
                case int _: return StorageType.Integer;
                case string _: return StorageType.String;
                case ElementId _: return StorageType.ElementId;
                default: throw new System.ArgumentException("Give the storage type of a parameter without a value.");
            }
        }

        internal static ElementId StandInNamedId(string name)
        {
            lock (namedIds)
            {
                if (!namedIds.TryGetValue(name, out long id)) namedIds[name] = id = 900000 + namedIds.Count;
                return new ElementId(id);
            }
        }

        internal static string StandInBuiltInName(BuiltInParameter id)
        {
            switch (id)
            {
                case BuiltInParameter.GENERIC_HEIGHT: return "Height";
                case BuiltInParameter.ALL_MODEL_TYPE_MARK: return "Type Mark";
                case BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM: return "Height Offset From Level";
                case BuiltInParameter.FUNCTION_PARAM: return "Function";
                case BuiltInParameter.ANALYTICAL_VISUAL_LIGHT_TRANSMITTANCE: return "Visual Light Transmittance";
                case BuiltInParameter.ROOM_NAME: return "Name";
                case BuiltInParameter.ROOM_LOWER_OFFSET: return "Base Offset";
                case BuiltInParameter.VIEW_PHASE: return "Phase";
                case BuiltInParameter.BASEPOINT_ANGLETON_PARAM: return "Angle to True North";
                case BuiltInParameter.DOOR_CURTAIN_WALL_TYPE_PARAM: return "Door Curtain Wall Type";
                default: return id.ToString();
            }
        }
    }

    public class ParameterSet : StandInList<Parameter>
    {
        internal ParameterSet(IEnumerable<Parameter> parameters) : base(parameters) { }
    }

    // ---- locations ----

    public class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point, double rotation = 0) { Point = point; Rotation = rotation; }
        public XYZ Point { get; }
        public double Rotation { get; }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    // ---- types ----

    public class ElementType : Element
    {
        public string FamilyName { get; set; } = "";
        internal override bool StandInIsModelElement => false;
    }

    public class HostObjAttributes : ElementType { }

    public class WallType : HostObjAttributes
    {
        public WallType() { StandInCategory = BuiltInCategory.OST_Walls; FamilyName = "Basic Wall"; }
        public WallKind Kind { get; set; } = WallKind.Basic;
        public WallFunction Function { get; set; } = WallFunction.Exterior;
        public double Width { get; set; }
    }

    public class FloorType : HostObjAttributes
    {
        public FloorType() { StandInCategory = BuiltInCategory.OST_Floors; FamilyName = "Floor"; }
    }

    public class RoofType : HostObjAttributes
    {
        public RoofType() { StandInCategory = BuiltInCategory.OST_Roofs; FamilyName = "Basic Roof"; }
    }

    public class FamilySymbol : ElementType { }

    public class PanelType : FamilySymbol
    {
        public PanelType() { StandInCategory = BuiltInCategory.OST_CurtainWallPanels; FamilyName = "System Panel"; }
    }

    // ---- hosts ----

    public class HostObject : Element { }

    public class Wall : HostObject
    {
        public Wall() { StandInCategory = BuiltInCategory.OST_Walls; }

        public WallType WallType => StandInLookup(GetTypeId()) as WallType;
        public bool Flipped { get; set; }
        public ElementId StackedWallOwnerId { get; set; } = ElementId.InvalidElementId;
        /// <summary>Null unless the wall is a curtain wall.</summary>
        public CurtainGrid CurtainGrid { get; set; }
        public double Width { get; set; }
        /// <summary>Stand-in: base offset from the wall's level (LevelId) and unconnected height, in feet.</summary>
        public double StandInBaseOffset { get; set; }
        public double StandInHeight { get; set; } = 10;

        /// <summary>BasisZ x the location line's direction, reversed when the wall is flipped.</summary>
        public XYZ Orientation
        {
            get
            {
                XYZ n = XYZ.BasisZ.CrossProduct(StandInDirection);
                return Flipped ? -n : n;
            }
        }

        internal XYZ StandInDirection
        {
            get
            {
                var curve = (Location as LocationCurve)?.Curve;
                if (curve == null) return XYZ.BasisX;
                XYZ d = curve.GetEndPoint(1) - curve.GetEndPoint(0);
                return new XYZ(d.X, d.Y, 0).Normalize();
            }
        }

        internal double StandInBaseElevation => ((StandInLookup(LevelId) as Level)?.Elevation ?? 0) + StandInBaseOffset;

        /// <summary>
        /// A box along the location line, Width thick and StandInHeight tall; curtain walls have none.
        /// Each window or door it hosts cuts an opening through it, as wide and tall as the
        /// instance's box: a hole in both side faces (a notch in their lower edge, and a gap in the
        /// bottom face, when it reaches the wall's base) lined by reveal faces. Faces: bottom (its
        /// pieces between door gaps), top, interior side, end, exterior side, end, then the reveals.
        /// </summary>
        protected override Solid StandInBuildSolid()
        {
            var curve = (Location as LocationCurve)?.Curve;
            if (curve == null || Width <= 0 || StandInHeight <= 0 || WallType?.Kind == WallKind.Curtain) return null;
            double z = StandInBaseElevation, top = z + StandInHeight;
            XYZ d = StandInDirection, a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            a = new XYZ(a.X, a.Y, z);
            b = new XYZ(b.X, b.Y, z);
            double length = new XYZ(b.X - a.X, b.Y - a.Y, 0).GetLength();
            XYZ n = XYZ.BasisZ.CrossProduct(d) * (Width / 2);
            var prism = Solid.CreatePrism(new List<XYZ> { a - n, b - n, b + n, a + n }, new XYZ(0, 0, StandInHeight));
            var openings = new List<double[]>();
            foreach (var box in (Document?.AllElements ?? Enumerable.Empty<Element>()).OfType<FamilyInstance>()
                .Where(i => i.StandInHostId == Id && (i.StandInCategory == BuiltInCategory.OST_Windows || i.StandInCategory == BuiltInCategory.OST_Doors))
                .Select(i => i.StandInGeometry?.GetBoundingBox()).Where(box => box != null))
            {
                var along = new[] { box.Min.X, box.Max.X }.SelectMany(x => new[] { box.Min.Y, box.Max.Y }.Select(y => (new XYZ(x, y, z) - a).DotProduct(d))).ToList();
                double s0 = Math.Max(0, along.Min()), s1 = Math.Min(length, along.Max()), z0 = Math.Max(z, box.Min.Z), z1 = Math.Min(top, box.Max.Z);
                if (s1 - s0 > 1e-6 && z1 - z0 > 1e-6 && (s0 > 1e-6 || s1 < length - 1e-6 || z0 > z + 1e-6 || z1 < top - 1e-6)) openings.Add(new[] { s0, s1, z0 > z + 1e-6 ? z0 : z, z1 });
            }
            if (openings.Count == 0) return prism;

            XYZ P(double s, double h, double side) => a + d * s + n * side + new XYZ(0, 0, h - z);
            var notches = openings.Where(o => o[2] <= z).OrderBy(o => o[0]).ToList();
            PlanarFace Side(double side)
            {
                var outer = new List<XYZ> { P(0, z, side) };
                foreach (var o in notches) outer.AddRange(new[] { P(o[0], z, side), P(o[0], o[3], side), P(o[1], o[3], side), P(o[1], z, side) });
                outer.AddRange(new[] { P(length, z, side), P(length, top, side), P(0, top, side) });
                var holes = openings.Except(notches).Select(o => (IList<XYZ>)new List<XYZ> { P(o[0], o[2], side), P(o[1], o[2], side), P(o[1], o[3], side), P(o[0], o[3], side) }).ToList();
                return Facing(outer, holes, n * side);
            }
            var faces = prism.Faces.Skip(1).ToList();
            faces[1] = Side(-1);
            faces[3] = Side(1);
            var cuts = new List<double> { 0 };
            foreach (var o in notches) cuts.AddRange(new[] { o[0], o[1] });
            cuts.Add(length);
            for (int i = cuts.Count - 2; i >= 0; i -= 2)
                if (cuts[i + 1] - cuts[i] > 1e-6)
                    faces.Insert(0, Facing(new List<XYZ> { P(cuts[i], z, -1), P(cuts[i + 1], z, -1), P(cuts[i + 1], z, 1), P(cuts[i], z, 1) }, null, -XYZ.BasisZ));
            foreach (var o in openings)
            {
                var c = new[] { new[] { o[0], o[2] }, new[] { o[1], o[2] }, new[] { o[1], o[3] }, new[] { o[0], o[3] } };
                XYZ middle = P((o[0] + o[1]) / 2, (o[2] + o[3]) / 2, 0);
                for (int i = o[2] <= z ? 1 : 0; i < 4; i++)
                {
                    var p = c[i]; var q = c[(i + 1) % 4];
                    var quad = new List<XYZ> { P(p[0], p[1], 1), P(q[0], q[1], 1), P(q[0], q[1], -1), P(p[0], p[1], -1) };
                    faces.Add(Facing(quad, null, middle - P((p[0] + q[0]) / 2, (p[1] + q[1]) / 2, 0)));
                }
            }
            return new Solid(faces);
        }

        /// <summary>The planar face of the loops whose normal points along <paramref name="toward"/>.</summary>
        static PlanarFace Facing(List<XYZ> outer, IList<IList<XYZ>> holes, XYZ toward)
        {
            var face = new PlanarFace(outer, holes);
            if (face.FaceNormal.DotProduct(toward) >= 0) return face;
            outer.Reverse();
            return new PlanarFace(outer, holes);
        }
    }

    public class Floor : HostObject
    {
        public Floor()
        {
            StandInCategory = BuiltInCategory.OST_Floors;
            StandInAddParameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, 0.0);
        }

        public FloorType FloorType => StandInLookup(GetTypeId()) as FloorType;

        /// <summary>Stand-in: the outline (plan points; z ignored) and thickness used when StandInSolid is null.
        /// The top lies at the level's elevation plus the height offset parameter.</summary>
        public IList<XYZ> StandInOutline { get; set; }
        public double StandInThickness { get; set; } = 1;

        protected override Solid StandInBuildSolid()
        {
            if (StandInOutline == null || StandInOutline.Count < 3 || StandInThickness <= 0) return null;
            double top = ((StandInLookup(LevelId) as Level)?.Elevation ?? 0)
                + (get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM)?.AsDouble() ?? 0);
            double bottom = top - StandInThickness;
            return Solid.CreatePrism(StandInOutline.Select(p => new XYZ(p.X, p.Y, bottom)).ToList(), new XYZ(0, 0, StandInThickness));
        }
    }

    public class RoofBase : HostObject
    {
        public RoofBase() { StandInCategory = BuiltInCategory.OST_Roofs; }
        public RoofType RoofType => StandInLookup(GetTypeId()) as RoofType;
        /// <summary>Stand-in: the curtain grids of a glazed roof (empty for a plain roof).</summary>
        public List<CurtainGrid> StandInCurtainGrids { get; } = new List<CurtainGrid>();
        /// <summary>A glazed roof's glass is its panels: the roof itself is drawn with no solid.</summary>
        internal override Solid StandInDrawnGeometry => StandInCurtainGrids.Count > 0 ? null : StandInGeometry;
    }

    public class FootPrintRoof : RoofBase
    {
        public CurtainGridSet CurtainGrids => new CurtainGridSet(StandInCurtainGrids);
    }

    public class ExtrusionRoof : RoofBase
    {
        public CurtainGridSet CurtainGrids => new CurtainGridSet(StandInCurtainGrids);
    }

    public class CurtainSystem : HostObject
    {
        public CurtainSystem() { StandInCategory = BuiltInCategory.OST_CurtaSystem; }
        public List<CurtainGrid> StandInCurtainGrids { get; } = new List<CurtainGrid>();
        public CurtainGridSet CurtainGrids => new CurtainGridSet(StandInCurtainGrids);
    }

    public class WallSweep : HostObject
    {
        public WallSweep() { StandInCategory = BuiltInCategory.OST_Cornices; }
    }

    public class Opening : Element
    {
        public Opening() { StandInCategory = BuiltInCategory.OST_ShaftOpening; }
    }

    // ---- curtain grids ----

    public class CurtainGrid
    {
        readonly List<ElementId> panelIds = new List<ElementId>();
        readonly List<CurtainCell> cells = new List<CurtainCell>();

        /// <summary>Stand-in: adds a panel and its cell outline (the cell list follows the panel list).</summary>
        public void StandInAddPanel(ElementId panelId, IList<XYZ> cellOutline)
        {
            panelIds.Add(panelId);
            cells.Add(new CurtainCell(cellOutline));
        }

        /// <summary>Stand-in: the mullions of the grid.</summary>
        public List<ElementId> StandInMullionIds { get; } = new List<ElementId>();

        public ICollection<ElementId> GetPanelIds() => panelIds.ToList();
        public ICollection<ElementId> GetMullionIds() => StandInMullionIds.ToList();
        public ICollection<CurtainCell> GetCurtainCells() => cells.ToList();
    }

    public class CurtainCell
    {
        readonly List<XYZ> outline;

        /// <summary>Stand-in: a cell bounded by one closed polygon.</summary>
        public CurtainCell(IList<XYZ> outline) { this.outline = outline.ToList(); }

        public IList<XYZ> StandInOutline => outline.AsReadOnly();

        public CurveArrArray CurveLoops
        {
            get
            {
                var loop = new CurveArray();
                for (int i = 0; i < outline.Count; i++) loop.Append(Line.CreateBound(outline[i], outline[(i + 1) % outline.Count]));
                var loops = new CurveArrArray();
                loops.Append(loop);
                return loops;
            }
        }
    }

    public class CurtainGridSet : StandInList<CurtainGrid>
    {
        internal CurtainGridSet(IEnumerable<CurtainGrid> grids) : base(grids) { }
    }

    // ---- instances ----

    public class Instance : Element
    {
        /// <summary>Stand-in: the instance's placement (its solid is already in document coordinates).</summary>
        public Transform StandInTransform { get; set; } = Transform.Identity;
        public Transform GetTransform() => StandInTransform;
        /// <summary>
        /// Same as GetTransform here; in Revit the total transform can differ, as for an import
        /// instance, where it adds the true north transform.
        /// </summary>
        public Transform GetTotalTransform() => StandInTransform;
    }

    public class FamilyInstance : Instance
    {
        public ElementId StandInHostId { get; set; } = ElementId.InvalidElementId;
        public Element Host => StandInLookup(StandInHostId);
        public FamilySymbol Symbol => StandInLookup(GetTypeId()) as FamilySymbol;
        public bool FacingFlipped { get; set; }
        public bool HandFlipped { get; set; }

        internal override bool StandInDependsOn(Element other) => base.StandInDependsOn(other) || StandInHostId == other.Id;
    }

    public class Panel : FamilyInstance
    {
        public Panel() { StandInCategory = BuiltInCategory.OST_CurtainWallPanels; }
        public PanelType PanelType => StandInLookup(GetTypeId()) as PanelType;
    }

    public class RevitLinkInstance : Instance
    {
        Document linkDocument;

        public RevitLinkInstance() { StandInCategory = BuiltInCategory.OST_RvtLinks; }

        /// <summary>Stand-in: the linked document (marked as linked); null for an unloaded link.</summary>
        public Document StandInLinkDocument
        {
            get => linkDocument;
            set { linkDocument = value; if (value != null) value.IsLinked = true; }
        }

        public Document GetLinkDocument() => linkDocument;
    }

    public class DirectShape : Element
    {
        string applicationId = "";

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            var category = categoryId == null ? null : document.Settings.Categories.StandInFind(categoryId.Value);
            if (category == null || category.CategoryType != CategoryType.Model)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The category is not a model category of the document.");
            document.StandInCheckModifiable();
            return document.AddElement(new DirectShape { StandInCategory = category.BuiltInCategory });
        }

        public string ApplicationId
        {
            get => applicationId;
            set { string old = applicationId; StandInChange(() => applicationId = old); applicationId = value ?? ""; }
        }

        public string ApplicationDataId { get; set; } = "";

        /// <summary>Keeps the faces of the given solids as the element's solid.</summary>
        public void SetShape(IList<GeometryObject> shape)
        {
            if (shape == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The shape is null.");
            // Only solids are kept; curves, meshes and points in the list are dropped without
            // error, whereas Revit's DirectShape also stores those kinds of geometry.
            var faces = shape.OfType<Solid>().SelectMany(s => s.Faces).ToList();
            var old = StandInSolid;
            StandInChange(() => StandInSolid = old);
            StandInSolid = faces.Count == 0 ? null : new Solid(faces);
        }
    }

    public class SketchPlane : Element
    {
        Plane plane;

        public static SketchPlane Create(Document document, Plane plane)
        {
            if (plane == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The plane is null.");
            document.StandInCheckModifiable();
            return document.AddElement(new SketchPlane { plane = plane });
        }

        public Plane GetPlane() => plane;
        internal override bool StandInIsModelElement => false;
    }

    public class ModelCurve : Element
    {
        public ModelCurve() { StandInCategory = BuiltInCategory.OST_Lines; }
        public Curve GeometryCurve { get; set; }
        public ElementId SketchPlaneId { get; set; } = ElementId.InvalidElementId;
    }

    public class Level : Element
    {
        public Level() { StandInCategory = BuiltInCategory.OST_Levels; }
        public double Elevation { get; set; }
        internal override bool StandInIsModelElement => false;
    }

    public class Phase : Element
    {
        internal override bool StandInIsModelElement => false;
    }

    /// <summary>The project base point or the survey point (its category tells which), at its location point.</summary>
    public class BasePoint : Element
    {
        public XYZ Position => (Location as LocationPoint)?.Point ?? XYZ.Zero;
    }
}
