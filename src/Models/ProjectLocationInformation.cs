/*
 * Reads the project base point's angle to true north and, depending on the origin type stored for
 * the document, the position of the project base point or the survey point. These two values then
 * become a transform.
 */
using Autodesk.Revit.DB;
using SelsaVex.Storages;

namespace SelsaVex.Models
{
    internal class ProjectLocationInformation
    {
        public XYZ Position { get; private set; } = XYZ.Zero;
        public double AngleToNorth { get; private set; } = 0.0;

        public static ProjectLocationInformation FromDocument(Document doc)
        {
            ProjectLocationInformation result = new ProjectLocationInformation();

            Element? element = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_ProjectBasePoint)
                .FirstElement();

            // Without a base point, both the angle and the position stay zero.
            if (element is null)
            {
                return result;
            }

            // Revit returns this angle in radians.
            result.AngleToNorth = element.get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM).AsDouble();

            OriginType originType = new ProjectInfoStorage(doc).OriginType;
            switch (originType)
            {
                // The internal origin keeps a zero position but still carries the angle.
                case var _ when originType == OriginType.InternalOrigin:
                    return result;
                case var _ when originType == OriginType.BasePoint:
                    // The point's own position, whether or not it is shown in the active view.
                    result.Position = ((BasePoint)element).Position;
                    break;
                case var _ when originType == OriginType.SurveyPoint:
                    // Unlike the base point query above, this one does not exclude element types.
                    Element? surveyPointElement = new FilteredElementCollector(doc)
                        .OfCategory(BuiltInCategory.OST_SharedBasePoint)
                        .FirstElement();
                    if (surveyPointElement is null)
                    {
                        return result;
                    }
                    result.Position = ((BasePoint)surveyPointElement).Position;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Multiply applies the translation first, so a point p maps to p plus Position, rotated
        /// clockwise about Z by AngleToNorth. With an angle of zero and Position (10,0,0), the
        /// origin maps to (10,0,0).
        /// </summary>
        public Transform AsTransform()
        {
            return Transform
                .CreateRotation(-XYZ.BasisZ, AngleToNorth)
                .Multiply(Transform.CreateTranslation(Position));
        }
    }
}
