/*
 * A single shared instance, Ins, holds settable English default texts; changing a property on it
 * changes what every later reader gets.
 */
namespace Localization;

/// <summary>
/// Message texts of the NC processing, keyed by property name.
/// </summary>
public class ProgLocalizationSettings
{
	public static ProgLocalizationSettings Ins { get; } = new ProgLocalizationSettings();

	public string BeginEndRadiusMismatch { get; set; } = "The arc's begin and end radii do not give a centre.";
	public string ExceedsMcRangeFmt { get; set; } = "A position of the cycle lies outside the machine's stroke limits.";
	public string LletAssignmentMayBeIncorrect { get; set; } = "The L word may not match the helix pitch.";
	public string PostM160PolarCoordinateStillGCode { get; set; } = "The coordinate interpolation mode is not supported.";
	/// <summary>
	/// This text ends with ": " and the next begins with ". ", so they read as a prefix and a
	/// suffix around appended text.
	/// </summary>
	public string NcLineHasUnrecognizedCommand { get; set; } = "The NC line has an unrecognized command: ";
	public string PossibleCncLocaleMismatch { get; set; } = ". The controller make may not match the program.";
}
