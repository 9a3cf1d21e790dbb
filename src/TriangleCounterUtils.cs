using SelsaVex.Models;

namespace SelsaVex
{

    /// <summary>
    /// Used to verify triangles count in the exporter context
    /// </summary>
    public class TriangleCounterUtils
    {
        /// <summary>
        /// The last-view count holds only the most recent batch, while the total accumulates across
        /// all types.
        /// </summary>
        long LastViewTriangleCount;
        bool LastIgnored;
        CoveExportType LastType;
        long TotalTriangleCount;
        /// <summary>
        /// The default constructor for TriangleCounter
        /// </summary>
        internal TriangleCounterUtils()
        {
            LastViewTriangleCount = 0;
            // Starting as ignored means a type that never receives triangles reports as ignored.
            LastIgnored = true;
            TotalTriangleCount = 0;
            LastType = null;
        }

        /// <summary>
        /// Set the type. Must be called before verification.
        /// </summary>
        /// <param name="exportType">The type</param>
        internal void SetType(CoveExportType exportType)
        {
            LastType = exportType;
            // Changing type clears the per-view state but keeps the running total.
            LastViewTriangleCount = 0;
            LastIgnored = true;
        }

        /// <summary>
        /// Add Triangles for the current type
        /// </summary>
        /// <param name="nmbTriangle">Number of triangles</param>
        internal void AddTriangles(long nmbTriangle)
        {
            LastIgnored = false;
            LastViewTriangleCount = nmbTriangle;
            // The total is never reduced by IgnoreTriangles, so ignored batches stay counted.
            TotalTriangleCount += nmbTriangle;
        }

        /// <summary>
        /// Tell the export to ignore recent triangle count
        /// </summary>
        internal void IgnoreTriangles()
        {
            LastIgnored = true;
            LastViewTriangleCount = 0;
        }

        /// <summary>
        /// Last triangle count if it should be ignored.
        /// </summary>
        /// <param name="exportType"></param>
        /// <returns></returns>
        internal bool? LastTrianglesIgnored(CoveExportType exportType)
        {
            // Null means the queried type is not the current one, as opposed to false, which means
            // not ignored.
            if (!VerifyType(exportType))
            {
                return null;
            }
            return LastIgnored;
        }

        /// <summary>
        /// Report last view triangle count
        /// </summary>
        /// <returns>Triangle count</returns>
        internal long ReportLastViewTriangleCount()
        {
            return LastViewTriangleCount;
        }

        /// <summary>
        /// Report all triangles the counter saved so far
        /// </summary>
        /// <returns>Triangle count</returns>
        internal long ReportTotalTriangleCount()
        {
            return TotalTriangleCount;
        }

        
        private bool VerifyType(CoveExportType exportType)
        {
            // Throws if exportType is null; with no type set yet it returns false.
            return exportType.Equals(LastType);
        }
    }
}
