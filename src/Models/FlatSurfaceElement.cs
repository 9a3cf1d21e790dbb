#nullable enable

using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace SelsaVex.Models
{
    public class FlatSurfaceElement
    {
        public long Id;
        public long? LevelId;
        public string? DerrivingElementUniqueId;
        public string? DerrivingElementCategoryName;
        public string? DerrivingElementTypeName;
        public string? DerrivingInstanceFamilyName;

        [JsonIgnore]
        public Element? element;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<long>? MergedElementIds;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? HostCutArea;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? HostId;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<long>? Doors;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<long>? Windows;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<long>? Mullions;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<long>? Panels;

        public XYZ Normal => Mesh is null ? new XYZ() : Mesh.CalculateNormal();
        public XYZ Center => Mesh is null ? new XYZ() : Mesh.CalculateCenter();

        private double? _area;
        public double Area
        {
            get => _area ?? (Mesh is null ? 0 : Mesh.CalculateArea());
            set => _area = value;
        }

        public TriangleMesh Mesh = new TriangleMesh();

        public FlatSurfaceElement()
        {
        }

        public FlatSurfaceElement(Element derivingElement)
        {
            Attach(derivingElement);
        }

        /// <summary>
        /// Takes the identity of the element (ids, names, host) and leaves the mesh as it is.
        /// </summary>
        public void Attach(Element derivingElement)
        {
            Id = derivingElement.Id.Value;
            LevelId = derivingElement.LevelId.Value;
            DerrivingElementUniqueId = derivingElement.UniqueId;
            Category? category = derivingElement.Category;
            if (category != null)
            {
                DerrivingElementCategoryName = category.Name;
            }
            ElementId elementTypeId = derivingElement.GetTypeId();
            if (elementTypeId != ElementId.InvalidElementId)
            {
                Element? elementType = derivingElement.Document.GetElement(elementTypeId);
                if (elementType != null && elementType.IsValidObject)
                {
                    DerrivingElementTypeName = elementType.Name;
                }
            }
            if (derivingElement is FamilyInstance familyInstance
                && familyInstance.Host != null
                && familyInstance.Host.Id != ElementId.InvalidElementId)
            {
                HostId = familyInstance.Host.Id.Value;
            }
            DerrivingInstanceFamilyName = derivingElement switch
            {
                FamilyInstance familyInstanceForFamilyName => familyInstanceForFamilyName.Symbol.FamilyName,
                Wall wallForFamilyName => wallForFamilyName.WallType.FamilyName,
                RoofBase roofBaseForFamilyName => roofBaseForFamilyName.RoofType.FamilyName,
                Floor floorForFamilyName => floorForFamilyName.FloorType.FamilyName,
#if REVIT2018 || REVIT2019 || REVIT2020 || REVIT2021
#else
                Opening openingForFamilyName => openingForFamilyName.Name,
#endif
                _ => derivingElement.Name
            };
        }

        public void Translate(XYZ translation)
        {
            Mesh.Vertices = Mesh.Vertices.Select(xyz => xyz.Add(translation)).ToList();
        }

        public void FilterByNormalAndAngle(XYZ direction, Double maxAngle)
        {
            List<XYZ> newVertices = new List<XYZ>();
            Dictionary<uint, uint> indexConversionDictionary = new Dictionary<uint, uint>();
            List<List<uint>> newTriangles = new List<List<uint>>();

            foreach (List<uint> triangle in Mesh.Triangles)
            {
                XYZ firstVertex = Mesh.Vertices[(int)triangle[0]];
                XYZ secondVertex = Mesh.Vertices[(int)triangle[1]];
                XYZ thirdVertex = Mesh.Vertices[(int)triangle[2]];
                XYZ triangleNormal = (secondVertex - firstVertex).CrossProduct(thirdVertex - firstVertex);
                if (!(Math.Abs(triangleNormal.AngleTo(direction)) > maxAngle))
                {
                    List<uint> newTriangle = new List<uint>();
                    foreach (uint index in triangle)
                    {
                        if (!indexConversionDictionary.ContainsKey(index))
                        {
                            XYZ vertex = Mesh.Vertices[(int)index];
                            newVertices.Add(vertex);
                            indexConversionDictionary.Add(index, (uint)newVertices.Count - 1);
                        }
                        uint newIndex = indexConversionDictionary[index];
                        newTriangle.Add(newIndex);
                    }
                    newTriangles.Add(newTriangle);
                }
            }
            Mesh.Vertices = newVertices;
            Mesh.Triangles = newTriangles;
        }

        public void FilterByZoneAreaThreshold(Double thresholdMinimalAreaSquareFeet)
        {
            List<TriangleMesh> zones = Mesh.SplitZones();
            if (zones.Count > 1)
            {
                TriangleMesh combinedTriangleMesh = new TriangleMesh();
                foreach (TriangleMesh zone in zones)
                {
                    if (!(zone.CalculateArea() < thresholdMinimalAreaSquareFeet))
                    {
                        combinedTriangleMesh.Merge(zone);
                    }
                }
                Mesh = combinedTriangleMesh;
            }
        }
    }
}
