/*
 * Static, settable strings with defaults, shared across the process: an assignment anywhere
 * changes what every later reader gets.
 */
namespace Ctx;

/// <summary>
/// Captions the coordinate markers draw.
/// </summary>
public static class Cfg
{
	public static string IsoCoordinateId { get; set; } = "G54";
	/// <summary>
	/// The default is the four-letter text "null", not a null reference.
	/// </summary>
	public static string IsoCoordinateIdDefaultCaption { get; set; } = "null";
	public static string DatumPreset { get; set; } = "D";
	public static string DatumShift { get; set; } = "#";
	public static string DatumShiftF { get; set; } = "null";
	public static string ItemSeperator { get; set; } = " || ";
}
