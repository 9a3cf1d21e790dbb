/*
 * Holds the stair dimensions width, riser count, tread depth and landing area.
 */
namespace SelsaVex.Models;

internal class CoveStairs {
	public double Width { get; set; }
	public int NumberOfRisers { get; set; }
	public double TreadDepth { get; set; }
	public double LandingArea { get; set; }
}
