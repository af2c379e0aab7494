/*
 * Selects how each image's center is located before focus stacking.
 */
namespace LanviZa.Stacking
{
	public enum CenterSearchTypes { BrightSpot, BlackRing };
}
