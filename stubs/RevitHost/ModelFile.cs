// Stand-in for Revit's model files: a model kept as a small JSON file of the host runner's own. Not Autodesk's format.
//
// { "title": "Sample", "elements": [ { "id": 1, "class": "Level", "name": "Level 1", "elevation": 0 }, ... ] }
// Lengths in feet, angles in radians, points [x, y] or [x, y, z]; elements name each other by id and keep it.
// Keys any element may have: name, category (a BuiltInCategory name; the class gives the usual one), type, level,
//   host (ids), parameters { "FUNCTION_PARAM": 1, "Mark": "A", "VIEW_PHASE": { "id": 5 } } (built-in ones by
//   their enum name), entities [ { "schema": guid, "schemaName": "...", "fields": { "data": "{}" } } ],
//   box [min, max] or faces [[p, p, p, ...], ...] (its solid), location p (a point).
// Classes and their own keys:
//   Level elevation | Phase | WallType kind, function, width | FloorType | RoofType | PanelType | FamilySymbol
//   ViewFamilyType family | Opening | BasePoint (a project base or survey point, by its category) | Element | DataStorage
//   Wall line [p, q], height, width (else the type's), baseOffset, flipped; one of a Curtain type has a grid
//     that holds the Panels and mullions hosted in it
//   Floor outline, thickness (its top at the level plus FLOOR_HEIGHTABOVELEVEL_PARAM)
//   FootPrintRoof outline, thickness (its bottom at the level plus baseOffset), glazed (a grid holds its Panels;
//     the roof then gives no geometry of its own)
//   FamilyInstance, Panel: in a wall along (the centre's distance from the line's start), sill, width, height,
//     depth (else the wall's width)
//   Room, Space number, phase, boundary [p, ...], upperLimit, limitOffset (its name and base offset are parameters)
//   View3D, ViewPlan: hiddenElements [ids], hiddenCategories [names], overrides { "id": [r, g, b] }
//   DirectShape applicationId | RevitLinkInstance path (a model file, relative to this one), offset p
// Save writes each element with the keys it was read with and, over them, what a command can change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RevitHost
{
    public static class ModelFile
    {
        static readonly Dictionary<string, Func<Element>> classes = new Dictionary<string, Func<Element>>
        {
            ["Level"] = () => new Level(), ["Phase"] = () => new Phase(), ["WallType"] = () => new WallType(),
            ["FloorType"] = () => new FloorType(), ["RoofType"] = () => new RoofType(), ["PanelType"] = () => new PanelType(),
            ["FamilySymbol"] = () => new FamilySymbol(), ["ViewFamilyType"] = () => new ViewFamilyType(),
            ["Wall"] = () => new Wall(), ["Floor"] = () => new Floor(), ["FootPrintRoof"] = () => new FootPrintRoof(),
            ["FamilyInstance"] = () => new FamilyInstance(), ["Panel"] = () => new Panel(), ["Opening"] = () => new Opening(),
            ["Room"] = () => new Room(), ["Space"] = () => new Autodesk.Revit.DB.Mechanical.Space(), ["View3D"] = () => new View3D(), ["ViewPlan"] = () => new ViewPlan(),
            ["DataStorage"] = () => new DataStorage(), ["DirectShape"] = () => new DirectShape(),
            ["RevitLinkInstance"] = () => new RevitLinkInstance(), ["BasePoint"] = () => new BasePoint(), ["Element"] = () => new Element(),
        };

        /// <summary>The JSON each element was read from.</summary>
        static readonly ConditionalWeakTable<Element, JObject> sources = new ConditionalWeakTable<Element, JObject>();

        public static Document Load(string path)
        {
            path = Path.GetFullPath(path);
            var document = Read(File.ReadAllText(path), Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            document.PathName = path;
            return document;
        }

        /// <summary>A link's path is taken relative to the current directory.</summary>
        public static Document LoadJson(string json) => Read(json, Directory.GetCurrentDirectory(), "Model");

        static Document Read(string json, string folder, string title)
        {
            var root = JObject.Parse(json);
            var document = new Document((string)root["title"] ?? title) { LoadingModel = true };
            var items = (root["elements"] ?? new JArray()).Cast<JObject>().ToList();
            var elements = items.Select(o => document.AddElement(Create(o, folder), (long)o["id"])).ToList();
            // Hosts first: their grids and solids are ready when the hosted elements are placed.
            foreach (int i in Enumerable.Range(0, items.Count).OrderBy(i => elements[i] is HostObject ? 0 : 1))
                Connect(elements[i], items[i]);
            document.LoadingModel = false;
            return document;
        }

        /// <summary>The element with what needs no other element.</summary>
        static Element Create(JObject o, string folder)
        {
            string name = (string)o["class"];
            if (name == null || !classes.TryGetValue(name, out var create))
                throw new InvalidDataException($"Element {o["id"]}: unknown class '{name}'.");
            var e = create();
            sources.Add(e, o);
            if (o["category"] != null) e.StandInCategory = Parse<BuiltInCategory>(o["category"]);
            if (o["name"] != null) e.Name = (string)o["name"];
            if (o["type"] != null) e.StandInTypeId = Id(o["type"]);
            if (o["level"] != null) e.LevelId = Id(o["level"]);
            if (o["location"] != null) e.Location = new LocationPoint(P(o["location"]));
            if (o["box"] != null) e.StandInSolid = Solid.CreateBox(P(o["box"][0]), P(o["box"][1]));
            if (o["faces"] != null) e.StandInSolid = new Solid(o["faces"].Select(f => new PlanarFace(f.Select(P).ToList())));
            foreach (var p in ((JObject)o["parameters"] ?? new JObject()).Properties()) SetParameter(e, p.Name, p.Value);
            foreach (JObject entity in o["entities"] ?? new JArray()) e.SetEntity(ReadEntity(entity));

            switch (e)
            {
                case Level level:
                    level.Elevation = D(o, "elevation");
                    break;
                case WallType wallType:
                    if (o["kind"] != null) wallType.Kind = Parse<WallKind>(o["kind"]);
                    if (o["function"] != null) wallType.Function = Parse<WallFunction>(o["function"]);
                    wallType.Width = D(o, "width");
                    break;
                case ViewFamilyType viewType:
                    if (o["family"] != null) viewType.ViewFamily = Parse<ViewFamily>(o["family"]);
                    break;
                case Wall wall:
                    wall.Location = new LocationCurve(Line.CreateBound(P(o["line"][0]), P(o["line"][1])));
                    wall.StandInHeight = D(o, "height", 10);
                    wall.StandInBaseOffset = D(o, "baseOffset");
                    wall.Flipped = (bool?)o["flipped"] ?? false;
                    break;
                case Floor floor:
                    floor.StandInOutline = o["outline"]?.Select(P).ToList();
                    floor.StandInThickness = D(o, "thickness", 1);
                    break;
                case RoofBase roof:
                    if ((bool?)o["glazed"] == true) roof.StandInCurtainGrids.Add(new CurtainGrid());
                    break;
                case FamilyInstance instance:
                    if (o["host"] != null) instance.StandInHostId = Id(o["host"]);
                    break;
                case SpatialElement room:
                    room.Number = (string)o["number"] ?? "";
                    if (o["phase"] != null) room.StandInPhaseId = Id(o["phase"]);
                    room.StandInBoundary = o["boundary"]?.Select(P).ToList();
                    if (o["limitOffset"] != null) room.StandInLimitOffset = D(o, "limitOffset");
                    break;
                case View view:
                    foreach (var id in o["hiddenElements"] ?? new JArray()) view.StandInHiddenElementIds.Add(Id(id));
                    foreach (var c in o["hiddenCategories"] ?? new JArray()) view.StandInHiddenCategoryIds.Add(new ElementId(Parse<BuiltInCategory>(c)));
                    break;
                case DirectShape shape:
                    shape.ApplicationId = (string)o["applicationId"];
                    break;
                case RevitLinkInstance link:
                    link.StandInLinkDocument = Load(Path.Combine(folder, (string)o["path"]));
                    if (o["offset"] != null) link.StandInTransform = Transform.CreateTranslation(P(o["offset"]));
                    break;
            }
            return e;
        }

        /// <summary>What needs other elements of the document: widths and grids from types, solids on levels and hosts, limits, overrides.</summary>
        static void Connect(Element e, JObject o)
        {
            var document = e.Document;
            switch (e)
            {
                case Wall wall:
                    wall.Width = o["width"] != null ? D(o, "width") : wall.WallType?.Width ?? 0;
                    if (wall.WallType?.Kind == WallKind.Curtain) wall.CurtainGrid = new CurtainGrid();
                    break;
                case RoofBase roof when o["outline"] != null:
                    double bottom = ((document.GetElement(roof.LevelId) as Level)?.Elevation ?? 0) + D(o, "baseOffset");
                    roof.StandInSolid = Solid.CreatePrism(o["outline"].Select(p => Flat(P(p), bottom)).ToList(), new XYZ(0, 0, D(o, "thickness", 1)));
                    break;
                case FamilyInstance instance:
                    var host = instance.Host;
                    if (host is Wall hostWall && o["along"] != null)
                    {
                        double baseZ = ((document.GetElement(hostWall.LevelId) as Level)?.Elevation ?? 0) + hostWall.StandInBaseOffset;
                        var cell = Cell(hostWall, D(o, "along"), D(o, "width"), baseZ + D(o, "sill"));
                        double depth = o["depth"] != null ? D(o, "depth") : hostWall.Width;
                        XYZ half = hostWall.Orientation * (depth / 2);
                        instance.StandInSolid = Solid.CreatePrism(new List<XYZ> { cell[0] - half, cell[1] - half, cell[1] + half, cell[0] + half }, new XYZ(0, 0, D(o, "height")));
                    }
                    var grid = (host as Wall)?.CurtainGrid ?? (host as RoofBase)?.StandInCurtainGrids.FirstOrDefault();
                    if (grid == null) break;
                    if (instance.StandInCategory == BuiltInCategory.OST_CurtainWallMullions) grid.StandInMullionIds.Add(instance.Id);
                    else if (instance is Panel && instance.get_BoundingBox(null) is BoundingBoxXYZ box)
                    {
                        // The cell: the panel's face along the wall, or the top of its box in a roof.
                        List<XYZ> low = null, high = null;
                        if (host is Wall w)
                        {
                            low = Cell(w, D(o, "along"), D(o, "width"), box.Min.Z);
                            high = Cell(w, D(o, "along"), D(o, "width"), box.Max.Z);
                        }
                        grid.StandInAddPanel(instance.Id, low != null ? new List<XYZ> { low[0], low[1], high[1], high[0] }
                            : new List<XYZ> { box.Min, new XYZ(box.Max.X, box.Min.Y, 0), box.Max, new XYZ(box.Min.X, box.Max.Y, 0) }.Select(p => Flat(p, box.Max.Z)).ToList());
                    }
                    break;
                case SpatialElement room when o["upperLimit"] != null:
                    room.StandInUpperLimit = document.GetElement(Id(o["upperLimit"])) as Level;
                    break;
                case View view:
                    foreach (var p in ((JObject)o["overrides"] ?? new JObject()).Properties())
                        view.SetElementOverrides(new ElementId(long.Parse(p.Name)), new OverrideGraphicSettings()
                            .SetProjectionLineColor(new Color((byte)p.Value[0], (byte)p.Value[1], (byte)p.Value[2])));
                    break;
            }
        }

        /// <summary>The two points at height z, width apart, centred at along on the wall's location line.</summary>
        static List<XYZ> Cell(Wall wall, double along, double width, double z)
        {
            var line = ((LocationCurve)wall.Location).Curve;
            XYZ start = line.GetEndPoint(0), d = Flat(line.GetEndPoint(1) - start, 0).Normalize();
            XYZ centre = Flat(start, z) + d * along;
            return new List<XYZ> { centre - d * (width / 2), centre + d * (width / 2) };
        }

        static void SetParameter(Element e, string key, JToken value)
        {
            bool builtIn = Enum.TryParse(key, out BuiltInParameter id);
            var storage = (builtIn ? e.get_Parameter(id) : e.LookupParameter(key))?.StorageType
                ?? (value.Type == JTokenType.Float ? StorageType.Double : value.Type == JTokenType.Integer ? StorageType.Integer
                    : value.Type == JTokenType.Object ? StorageType.ElementId : StorageType.String);
            object v = storage == StorageType.Double ? (double)value : storage == StorageType.Integer ? (int)value
                : storage == StorageType.ElementId ? Id(value["id"]) : (object)(string)value;
            if (builtIn) e.StandInAddParameter(id, v, storage);
            else e.StandInAddParameter(key, v, storage);
        }

        static Entity ReadEntity(JObject o)
        {
            var fields = (JObject)o["fields"];
            var guid = new Guid((string)o["schema"]);
            var schema = Schema.Lookup(guid);
            if (schema == null)
            {
                var builder = new SchemaBuilder(guid).SetSchemaName((string)o["schemaName"]);
                foreach (var f in fields.Properties())
                    builder.AddSimpleField(f.Name, f.Value.Type == JTokenType.Integer ? typeof(int) : f.Value.Type == JTokenType.Float ? typeof(double)
                        : f.Value.Type == JTokenType.Boolean ? typeof(bool) : typeof(string));
                schema = builder.Finish();
            }
            var entity = new Entity(schema);
            foreach (var f in fields.Properties())
            {
                var type = schema.GetField(f.Name)?.ValueType ?? throw new InvalidDataException($"Schema {guid} has no field '{f.Name}'.");
                if (type == typeof(int)) entity.Set(f.Name, (int)f.Value);
                else if (type == typeof(double)) entity.Set(f.Name, (double)f.Value);
                else if (type == typeof(bool)) entity.Set(f.Name, (bool)f.Value);
                else entity.Set(f.Name, (string)f.Value);
            }
            return entity;
        }

        // ---- saving ----

        /// <summary>One element a line.</summary>
        public static void Save(Document document, string path)
        {
            var lines = document.AllElements.Select(e => "    " + Write(e).ToString(Formatting.None));
            File.WriteAllText(path, "{\n  \"title\": " + JsonConvert.ToString(document.Title) + ",\n  \"elements\": [\n"
                + string.Join(",\n", lines) + "\n  ]\n}\n");
        }

        static JObject Write(Element e)
        {
            bool read = sources.TryGetValue(e, out var source);
            var o = read ? (JObject)source.DeepClone() : new JObject
            {
                ["id"] = e.Id.Value,
                ["class"] = classes.ContainsKey(e.GetType().Name) ? e.GetType().Name : "Element",
            };
            if (!read && e.StandInCategory != BuiltInCategory.INVALID) o["category"] = e.StandInCategory.ToString();
            Put(o, "name", e is SpatialElement || e.Name == "" ? null : e.Name);
            Put(o, "type", e.GetTypeId() == ElementId.InvalidElementId ? null : (JToken)e.GetTypeId().Value);
            Put(o, "level", e.LevelId == ElementId.InvalidElementId ? null : (JToken)e.LevelId.Value);
            Put(o, "parameters", new JObject(e.Parameters.Where(p => p.HasValue).Select(p => new JProperty(
                p.Id.Value < 0 && Enum.IsDefined(typeof(BuiltInParameter), (int)p.Id.Value) ? ((BuiltInParameter)p.Id.Value).ToString() : p.Definition.Name,
                p.StorageType == StorageType.Double ? (JToken)p.AsDouble() : p.StorageType == StorageType.Integer ? p.AsInteger()
                    : p.StorageType == StorageType.ElementId ? new JObject { ["id"] = p.AsElementId().Value } : (JToken)p.AsString()))));
            Put(o, "entities", new JArray(e.StandInEntities.Select(WriteEntity)));

            switch (e)
            {
                case SpatialElement room:
                    o["number"] = room.Number;
                    Put(o, "phase", room.StandInPhaseId == ElementId.InvalidElementId ? null : (JToken)room.StandInPhaseId.Value);
                    Put(o, "boundary", room.StandInBoundary == null ? null : new JArray(room.StandInBoundary.Select(J)));
                    Put(o, "upperLimit", room.StandInUpperLimit == null ? null : (JToken)room.StandInUpperLimit.Id.Value);
                    o["limitOffset"] = room.StandInLimitOffset;
                    break;
                case View view:
                    Put(o, "hiddenElements", new JArray(view.StandInHiddenElementIds.Select(id => id.Value).OrderBy(v => v)));
                    Put(o, "hiddenCategories", new JArray(view.StandInHiddenCategoryIds.Select(id => ((BuiltInCategory)id.Value).ToString())));
                    Put(o, "overrides", new JObject(view.StandInOverrides.Where(kv => kv.Value.ProjectionLineColor != null).Select(kv => new JProperty(
                        kv.Key.ToString(), new JArray(kv.Value.ProjectionLineColor.Red, kv.Value.ProjectionLineColor.Green, kv.Value.ProjectionLineColor.Blue)))));
                    break;
                case DirectShape shape:
                    o["applicationId"] = shape.ApplicationId;
                    Put(o, "faces", shape.StandInSolid == null ? null : Faces(shape.StandInSolid));
                    break;
                default:
                    if (!read && e.StandInSolid != null) o["faces"] = Faces(e.StandInSolid);
                    if (!read && e.Location is LocationPoint point) o["location"] = J(point.Point);
                    break;
            }
            return o;
        }

        /// <summary>The outer loop of each face.</summary>
        static JArray Faces(Solid solid) =>
            new JArray(solid.Faces.OfType<PlanarFace>().Select(f => new JArray(f.OuterLoop.Select(J))));

        static JObject WriteEntity(Entity entity) => new JObject
        {
            ["schema"] = entity.Schema.GUID.ToString(),
            ["schemaName"] = entity.Schema.SchemaName,
            ["fields"] = new JObject(entity.Schema.ListFields().Select(f => new JProperty(f.FieldName,
                f.ValueType == typeof(int) ? (JToken)entity.Get<int>(f) : f.ValueType == typeof(double) ? entity.Get<double>(f)
                    : f.ValueType == typeof(bool) ? entity.Get<bool>(f) : entity.Get<string>(f)))),
        };

        /// <summary>Sets the key, or drops it for null or an empty array or object.</summary>
        static void Put(JObject o, string key, JToken value)
        {
            if (value == null || value is JValue v && v.Value == null || value is JContainer c && c.Count == 0) o.Remove(key);
            else o[key] = value;
        }

        // ---- values ----

        static double D(JObject o, string key, double fallback = 0) => (double?)o[key] ?? fallback;
        static ElementId Id(JToken t) => new ElementId((long)t);
        static T Parse<T>(JToken t) where T : struct => (T)Enum.Parse(typeof(T), (string)t);
        static XYZ P(JToken t) => new XYZ((double)t[0], (double)t[1], t.Count() > 2 ? (double)t[2] : 0);
        static XYZ Flat(XYZ p, double z) => new XYZ(p.X, p.Y, z);
        static JArray J(XYZ p) => new JArray(Math.Round(p.X, 6), Math.Round(p.Y, 6), Math.Round(p.Z, 6));
    }
}
