using Autodesk.Revit.DB;

namespace SelsaVex
{
	internal class ProjectLocationInformation
	{
		public double AngleToNorth { get; private set; }

		public XYZ Position { get; private set; } = XYZ.Zero;

		public static ProjectLocationInformation FromDocument(Document doc)
		{
			var output = new ProjectLocationInformation();

			


			//This post introduces some scary hard-coded numbers for categories, be careful!
			//https://forums.autodesk.com/t5/revit-api-forum/enum-obsolete-warning-when-using-builtincategory-ot-basepoints-and/td-p/10368191
			var basePoint = new FilteredElementCollector(doc).OfCategory((BuiltInCategory)(-2001271))
				.FirstElement();
			// Without a base point, both the angle and the position stay zero.
			if (basePoint == null) return output;


			var angleToNorthParam = (BuiltInParameter)(-1150194);
			var angleToNorthParamElement = basePoint.get_Parameter(angleToNorthParam);
			// Revit returns this angle in radians.
			var rotation = angleToNorthParamElement.AsDouble();
			output.AngleToNorth = rotation;

			var coveOriginType = ProjectInfoStorageExtensible.GetCoveOriginType(doc);

			// The internal origin keeps Position at XYZ.Zero, but the rotation still applies.
			if (coveOriginType == ProjectInfoStorageExtensible.CoveOriginType.InternalOrigin)
			{
				return output;
			}

			if (coveOriginType == ProjectInfoStorageExtensible.CoveOriginType.BasePoint)
			{
				output.Position = ((BasePoint)basePoint).Position;
			}
			else if (coveOriginType == ProjectInfoStorageExtensible.CoveOriginType.SurveyPoint)
			{
				var surveyPoint = new FilteredElementCollector(doc).OfCategory((BuiltInCategory)(-2001272))
					.FirstElement();
				// Without a survey point, the rotation is kept and the position stays zero.
				if (surveyPoint == null) return output;
				output.Position = ((BasePoint)surveyPoint).Position;
			}

			return output;
		}

		/// <summary>
		///     Gets the transformation based on the current selection for the Revit link.
		///     Rotation is first, then offset, because the rotation is applied around the 0,0,0 of the shape
		/// </summary>
		/// <returns></returns>
		public Transform AsTransform()
		{
			// Rotating about -Z turns a positive AngleToNorth clockwise when seen from above.
			var t = Transform.CreateRotation(-XYZ.BasisZ, AngleToNorth);
			t = t.Multiply(Transform.CreateTranslation(Position));
			return t;
		}
	}
}
