using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;

using SelsaVex.Models;

namespace SelsaVex
{
    class StairsHelper
    {
        public Document Document;
        public StairsHelper(Document doc)
        {
            Document = doc;
        }
        public IEnumerable<CoveStairs> GetStairsInfo()
        {
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(Document);
            IEnumerable<Element> stairsEl = filteredElementCollector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Stairs).ToElements();
            IEnumerable<Stairs> stairs = GetStairsFromElement(stairsEl);
            return CreateCoveStairs(stairs);
        }
        /// <summary>
        /// Get Revit Stairs from a nested Elements
        /// </summary>
        /// <param name="listStairsEl">List of Nested Element</param>
        /// <returns>List of Revit Stairs</returns>
        private IEnumerable<Stairs> GetStairsFromElement(IEnumerable<Element> listStairsEl)
        {
            List<Stairs> result = new List<Stairs>();
            foreach (Element el in listStairsEl)
            {
                // Only component-built stairs have runs and landings; others are skipped.
                if (!Stairs.IsByComponent(Document, el.Id)) continue;
                Stairs stair = el as Stairs;
                ElementId multiId = stair.MultistoryStairsId;
                // A stair that belongs to a multistory stair is replaced by every stair in that
                // group, once for the group however many of its members are reached.
                if (multiId == ElementId.InvalidElementId) result.Add(stair);
                else if (!result.Any(added => added.MultistoryStairsId == multiId)) result.AddRange(GetStairsFromMultistory(multiId));

            }
            return result;
        }
        /// <summary>
        /// Calculate Total Landing Area of a Revit Stairs
        /// </summary>
        /// <param name="stairs">Revit Stairs</param>
        /// <returns>Total Landing Area value</returns>
        private double CalculateLandingArea(Stairs stairs)
        {
            // Each landing's footprint is measured on its own and the areas are summed, so separate
            // landings are not taken as holes of the first.
            List<CurveLoop> loops = new List<CurveLoop>();
            foreach (ElementId id in stairs.GetStairsLandings())
            {
                StairsLanding landing = (StairsLanding)Document.GetElement(id);
                loops.Add(landing.GetFootprintBoundary());
            }
            return loops.Sum(loop => ExporterIFCUtils.ComputeAreaOfCurveLoops(new List<CurveLoop> { loop }));
        }
        /// <summary>
        /// GetAllStairs from a MultistoryStairs Element
        /// </summary>
        /// <param name="multiId">ElementId of MultistoryStairs element</param>
        /// <returns>List of Revit Stairs</returns>
        private IEnumerable<Stairs> GetStairsFromMultistory(ElementId multiId)
        {
            MultistoryStairs multistory = Document.GetElement(multiId) as MultistoryStairs;
            List<Stairs> result = new List<Stairs>();
            foreach (ElementId stairsId in multistory.GetAllStairsIds())
            {
                Stairs stair = multistory.Document.GetElement(stairsId) as Stairs;
                foreach (Subelement sub in stair.GetSubelements())
                {
                    // A stair is added once for each subelement whose type matches the stair's own
                    // type, so it can appear several times or not at all.
                    if (sub.TypeId.IntegerValue == stair.GetTypeId().IntegerValue)
                    {
                        result.Add(stair);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Create a list of CoveStairs object, based on Revit Stairs
        /// </summary>
        /// <param name="lstStairs">List of Revit Stairs</param>
        /// <returns>List of CoveStairs</returns>
        private IEnumerable<CoveStairs> CreateCoveStairs(IEnumerable<Stairs> lstStairs)
        {
            List<CoveStairs> result = new List<CoveStairs>();
            foreach (Stairs stair in lstStairs)
            {
                CoveStairs coveStair = new CoveStairs();
                coveStair.NumberOfRisers = stair.ActualRisersNumber;
                coveStair.TreadDepth = stair.ActualTreadDepth;
                // Width comes from the first run only; a stair with no runs throws here.
                StairsRun run = Document.GetElement(stair.GetStairsRuns().First()) as StairsRun;
                coveStair.Width = run.ActualRunWidth;
                coveStair.LandingArea = CalculateLandingArea(stair);
                result.Add(coveStair);
            }
            return result;
        }
    }
}
