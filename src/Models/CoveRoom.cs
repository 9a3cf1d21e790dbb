/*
 * Holds measured data for one room: its level, number, name, type, size figures, center point,
 * unbounded height and a list of flat faces.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace SelsaVex.Models;

internal class CoveRoom {
	public int LevelId { get; set; }

	public string DerrivingElementUniqueId { get; set; }

	public string Number { get; set; }

	public double Volume { get; set; }

	public double Area { get; set; }

	public double Perimeter { get; set; }

	public XYZ Center { get; set; }

	public string Name { get; set; }

	public string TypeName { get; set; }

	/// <summary>
	/// Starts as an empty list, so faces can be added without a null check.
	/// </summary>
	public List<FlatSurfaceElement> Faces { get; set; } = [];

	public double UnboundedHeight { get; set; }
}
