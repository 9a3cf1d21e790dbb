/*
 * Lists the kinds of 3D view. Each member's Description holds the literal view name, and
 * attributes mark some views as required and one as not reported when missing or empty.
 */
using System.ComponentModel;

using Autodesk.Revit.DB;

using SelsaVex.Models;

namespace SelsaVex.Services.Views;

public enum CoveViewEnum {
	/// <summary>
	/// These descriptions are literal text. Changing CoveViewsNames.Prefix does not change them, so
	/// the two naming sources can drift apart.
	/// </summary>
	[CoveViewRequired]
	[Description("3D - velvono roofs")] Roofs,

	[CoveViewRequired]
	[Description("3D - velvono floors")] Floors,
	[Description("3D - velvono skylights")] SkyLights,

	[CoveViewRequired]
	[Description("3D - velvono exterior walls")] ExteriorWalls,

	[CoveViewDontReportMissingOrEmpty]
	[Description("3D - velvono columns")] Columns,
	[Description("3D - velvono interior walls")] InteriorWalls,

	[CoveViewRequired]
	[Description("3D - velvono windows")] Windows,
	[Description("3D - velvono exterior doors")] ExteriorDoors,
	[Description("3D - velvono shading devices")] ShadingDevices,
	[Description("3D - velvono furniture")] Furniture,
	[Description("3D - velvono spandrels")] Spandrels,
	[Description("3D - velvono below grade walls")] BelowGradeWalls,
	[Description("3D - velvono outdoor floors")] OutdoorFloor,
	[Description("3D - velvono x linked geometry")] LinkedGeometry,
	[Description("3D - velvono x combined")] Combined,
	[Description("")] Rooms,
}
