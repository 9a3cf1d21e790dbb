/*
 * Builds the names of the 3D views by joining a shared prefix with a suffix for each building
 * part.
 */
namespace SelsaVex.Models;
public class CoveViewsNames {
	/// <summary>
	/// Every name below is a computed property read from this mutable static, so changing Prefix
	/// renames all of them at once. With the default prefix, Roof reads "3D - velvono roofs".
	/// </summary>
	public static string Prefix = "3D - velvono";
	public static string Roof => Prefix + " roofs";
	public static string Floors => Prefix + " floors";
	public static string Skylights => Prefix + " skylights";
	public static string ExteriorWalls => Prefix + " exterior walls";
	public static string Columns => Prefix + " columns";
	public static string InteriorWalls => Prefix + " interior walls";
	public static string Windows => Prefix + " windows";
	public static string ExteriorDoors => Prefix + " exterior doors";
	public static string ShadingDevices => Prefix + " shading devices";
	public static string Furniture => Prefix + " furniture";
	public static string Spandrels => Prefix + " spandrels";
	public static string BelowGradeWalls => Prefix + " below grade walls";
	public static string OutdoorFloor => Prefix + " outdoor floors";
	public static string LinkedGeometry => Prefix + " x linked geometry";
	public static string Combined => Prefix + " x combined";
}
