/*
 * Holds four shared colors, each built once, when the struct is first used, by passing three
 * numbers to Utils.createColorFromHSB.
 */
using UnityEngine;
using Zalnerio;

public struct AppColors
{
	public static readonly Color blue = Utils.createColorFromHSB(196, 100, 95);
	public static readonly Color pink = Utils.createColorFromHSB(296, 33, 98);
    public static readonly Color pink2 = Utils.createColorFromHSB(331, 54, 99);
	public static readonly Color yellow = Utils.createColorFromHSB(50, 100, 90);
}
