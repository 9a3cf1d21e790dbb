/*
 * Carries one room's identity, measurements and center for export, with its faces as flat surface
 * elements; the required fields must be set in the object initializer.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace SelsaVex.Models
{
    public class RoomExport
    {
        public required long LevelId;
        public required string DerrivingElementUniqueId;
        public required string Number;
        public required double Volume;
        public required double Area;
        public required double Perimeter;
        public required XYZ Center;
        public required string Name;
        public required string TypeName;
        public required double UnboundedHeight;
        public List<FlatSurfaceElement> Faces = [];
    }
}
