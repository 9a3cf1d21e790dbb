/*
 * Post-processes the rooms and floors lists taken from the export table.
 * MergeFloorChunksToSingleMesh folds each room's floor faces into a single face whose mesh absorbs
 * the others and whose MergedElementIds records their ids. Each Check method shows a modal
 * ExportForm when its condition holds and returns false unless the user confirms with OK,
 * otherwise true.
 */
using SelsaVex.Extensions;
using System.Collections;
using System.Windows.Forms;

namespace SelsaVex.Models
{
    public class CoveFloorAndRoom {
        List<CoveRoom> Rooms { get; set; }
        List<FlatSurfaceElement> Floors { get; set; }

        /// <summary>
        /// A missing key, or a value of another type, leaves Rooms or Floors null, and every method
        /// then treats that list as absent.
        /// </summary>
        public CoveFloorAndRoom(System.Collections.Hashtable exportData) {
            Rooms = exportData["rooms"] as List<CoveRoom>;
            Floors = exportData["floors"] as List<FlatSurfaceElement>;
        }

        public void MergeFloorChunksToSingleMesh()
        {
            if (Rooms != null) {
                foreach (var room in Rooms) {
                if (room.Faces != null) {
                    var floors = room.Faces.Where(floor => floor.DerrivingElementCategoryName == "Floors").ToList();
                    if (floors.Count > 1) {
                    
                        // Keeps every non-floor face and only the first floor face, in their
                        // original order. Example: faces [Wall, FloorA, FloorB, FloorC] become
                        // [Wall, FloorA], and FloorA.MergedElementIds gains A, B and C plus any
                        // ids B or C had already merged.
                        room.Faces = room.Faces.Where(floor => floor.DerrivingElementCategoryName != "Floors" || floor == floors[0]).ToList();
                        var first = floors[0];
                        if ( first.MergedElementIds == null) first.MergedElementIds = new List<long>();
                        first.MergedElementIds.Add(first.Id);
                        foreach (var elem in floors) {
                            if (elem == first) continue;
                            first.Mesh.Merge(elem.Mesh);
                            first.MergedElementIds.Add(elem.Id);
                            if ( elem.MergedElementIds != null) first.MergedElementIds.AddRange(elem.MergedElementIds);
                        }
                    }
                } 
                }
            }
        }
        /// <summary>
        /// Checks both the top-level floors list and the floor faces inside rooms, and any
        /// non-empty MergedElementIds triggers the prompt.
        /// </summary>
        public bool CheckIfAnyMergedFloors() {
            bool showWarningExportForm = ((Floors?.Any(x => x.MergedElementIds?.Count > 0)) ?? false)
            || ((Rooms?.Any(x => x.Faces != null && x.Faces.Any(y => y.DerrivingElementCategoryName == "Floors" && y.MergedElementIds?.Count > 0))) ?? false);

            if (showWarningExportForm) {
                var message = "There are merged floors available wich means that they will have incorrect id's. Are you sure you want to continue to export";
                using var dataForm = new ExportForm(message);
                dataForm.ShowDialog();
                if (dataForm.DialogResult != DialogResult.OK) {
                    return false;
                }
                }
            return true;
        } 
        /// <summary>
        /// The prompt appears only when no room has a floor face, which includes an empty Rooms
        /// list. A single room with a floor suppresses it, and a null Rooms never prompts.
        /// </summary>
        public bool CheckIfAnyWithoutRooms() {
            bool showWarningExportForm = false;
            if (Rooms != null) {
                bool anyRoomHasFloor = false;
                foreach (var room in Rooms) {
                    if (room.Faces != null) {
                        foreach (var face in room.Faces) {
                            if (face.DerrivingElementCategoryName == "Floors") {
                                anyRoomHasFloor = true;
                            }
                        }  
                    }
                }
                showWarningExportForm |= !anyRoomHasFloor;
            }

            if (showWarningExportForm) {
                var message = "There are rooms that don't include any floors. Are you sure that you want to continue.";
                using var dataForm = new ExportForm(message);
                dataForm.ShowDialog();
                if (dataForm.DialogResult != DialogResult.OK) {
                    return false;
                }
            }
            return true;
        }
    }
}
