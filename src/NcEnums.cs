/*
 * Defines the enumerations for controller brands, comment markers, interpolation modes and the NC
 * commands recognised across several controller dialects. NcFlag is the central list. Each of its
 * members has an NcLifeCycle attribute that marks it as modal or one-shot. A member may also have
 * an NcName attribute with its textual token and an NcGroup attribute naming one of the group
 * enums declared below. Each group enum repeats, with identical names and integer values, exactly
 * the NcFlag members that point to it, so a value converts between a group enum and NcFlag by a
 * plain cast.
 */
namespace Hi.Numerical;

/// <summary>
/// Values are explicit from 0, so Fanuc is what an unset CncBrand field holds.
/// </summary>
public enum CncBrand
{
    Fanuc = 0,
    Heidenhain = 1,
    Mazak = 2,
    Siemens = 3,
    Syntec = 4,
}

/// <summary>
/// Numbering starts at 1, so default(CommentMark), which is 0, matches no named member.
/// </summary>
public enum CommentMark
{
    Quote = 1,
    Semicolon = 2,
    DoubleSlash = 3,
    HeadPercent = 4,
}

/// <summary>
/// Like CommentMark this starts at 1, so the zero default is not a named mode.
/// </summary>
public enum CoordinateInterpolationMode
{
    Cartesian = 1,
    Polar = 2,
}

/// <summary>
/// Undefined is 0 and therefore the default; NcFlag uses these values to mark a code as staying in
/// effect across blocks (Modal) or applying to one block (OneShot).
/// </summary>
public enum NcLifeCycleMode
{
    Undefined = 0,
    Modal = 1,
    OneShot = 2,
}

/// <summary>
/// Unknown is 0, so an uninitialised warning scene reads as Unknown.
/// </summary>
public enum NcWarningSceneEnum
{
    Unknown = 0,
    Skip = 1,
    UnSupport = 2,
    UnExpect = 3,
    TransformFailed = 4,
}

/// <summary>
/// Values run consecutively from 0 to 97 and are reused by the group enums below, so changing a
/// value here needs the same change in the group enum that lists that member; Undefined is 92, not
/// 0, so default(NcFlag) is G00.
/// </summary>
public enum NcFlag
{
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup01))]
    G00 = 0,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup01))]
    G01 = 1,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup01))]
    G02 = 2,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup01))]
    G03 = 3,
    /// <summary>
    /// Heidenhain L and LN share group 01 with the G00 to G03 motions while being one-shot rather
    /// than modal.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcGroup(typeof(NcGroup01))]
    [NcName("L")]
    HeidenhainL = 4,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcGroup(typeof(NcGroup01))]
    [NcName("LN")]
    HeidenhainLN = 5,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcGroup(typeof(NcGroup00))]
    G04 = 6,
    /// <summary>
    /// G10p9 has a lifecycle but no NcGroup or NcName attribute, so no group enum lists it.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    G10p9 = 7,
    /// <summary>
    /// The identifier uses p where the token has a dot, because a dot cannot appear in a C# name;
    /// NcName holds the dotted form, as it does for G13p1, G43p4, G53p1 and G68p2.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup21))]
    [NcName("G12.1")]
    G12p1 = 8,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup21))]
    [NcName("G13.1")]
    G13p1 = 9,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup02))]
    G17 = 10,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup02))]
    G18 = 11,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup02))]
    G19 = 12,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup06))]
    G20 = 13,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup06))]
    G21 = 14,
    /// <summary>
    /// G28 is one-shot yet grouped with the modal motion codes in group 01.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcGroup(typeof(NcGroup01))]
    G28 = 15,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup07))]
    G40 = 16,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup07))]
    G41 = 17,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup07))]
    G42 = 18,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup08))]
    G43 = 19,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup08))]
    [NcName("G43.4")]
    G43p4 = 20,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup08))]
    G44 = 21,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup08))]
    G49 = 22,
    /// <summary>
    /// Siemens TRAFOOF and TRAORI and Heidenhain M128 and M129 sit in group 08 beside the G43
    /// family, so all eight share NcGroup08.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup08))]
    [NcName("TRAFOOF")]
    SiemensTrafoof = 23,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup08))]
    [NcName("TRAORI")]
    SiemensTraori = 24,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup08))]
    [NcName("M128")]
    HeidenhainM128 = 25,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup08))]
    [NcName("M129")]
    HeidenhainM129 = 26,
    /// <summary>
    /// G52 is the only modal member of group 00; G04, G53, G53p1 and SiemensCycle800Swivel are
    /// one-shot.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup00))]
    G52 = 27,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcGroup(typeof(NcGroup00))]
    G53 = 28,
    /// <summary>
    /// G53WithP1Flag is ungrouped, while G53 and G53p1 are in group 00; its token G53P1 uses a
    /// capital P and differs from G53.1.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("G53P1")]
    G53WithP1Flag = 29,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("SUPA")]
    SiemensSupa = 30,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcName("MCALL")]
    SiemensMcall = 31,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcGroup(typeof(NcGroup00))]
    [NcName("G53.1")]
    G53p1 = 32,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcGroup(typeof(NcGroup00))]
    [NcName("CYCLE800_SWIVEL")]
    SiemensCycle800Swivel = 33,
    /// <summary>
    /// Group 14 gathers G54Series with Heidenhain CYCL DEF 7, CYCL DEF 247, DATUM and Siemens G500.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup14))]
    G54Series = 34,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup15))]
    G60 = 35,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup15))]
    G61 = 36,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup15))]
    G62 = 37,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup15))]
    G63 = 38,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup15))]
    G64 = 39,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup14))]
    [NcName("CYCL DEF 7")]
    Heidenhain_CYCL_DEF_7 = 40,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup14))]
    [NcName("CYCL DEF 247")]
    Heidenhain_CYCL_DEF_247 = 41,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup14))]
    [NcName("G500")]
    SiemensG500 = 42,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup14))]
    [NcName("DATUM")]
    HeidenhainDatum = 43,
    /// <summary>
    /// Group 16 holds G68, G68.2 and G69 together with Siemens CYCLE800, whose one-shot swivel
    /// variant sits in group 00 instead.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup16))]
    G68 = 44,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup16))]
    [NcName("G68.2")]
    G68p2 = 45,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup16))]
    G69 = 46,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup16))]
    [NcName("CYCLE800")]
    SiemensCycle800 = 47,
    /// <summary>
    /// G70 and G71 share group 06 with G20 and G21.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup06))]
    G70 = 48,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup06))]
    G71 = 49,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup09))]
    G80 = 50,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup09))]
    G81 = 51,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup09))]
    G82 = 52,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup09))]
    G83 = 53,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup09))]
    G85 = 54,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup09))]
    G86 = 55,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup03))]
    G90 = 56,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup03))]
    G91 = 57,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup05))]
    G94 = 58,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup13))]
    G96 = 59,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup13))]
    G97 = 60,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup10))]
    G98 = 61,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroup10))]
    G99 = 62,
    /// <summary>
    /// FMAX is modal but has no group.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcName("FMAX")]
    HeidenhainFMax = 63,
    /// <summary>
    /// Of the M codes without a brand prefix, only M02 and M30 are modal; the rest, M03 to M14, are
    /// one-shot and ungrouped.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    M03 = 64,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    M04 = 65,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    M05 = 66,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    M06 = 67,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("TOOL CALL")]
    HeidenhainToolCall = 68,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("TOOL DEF")]
    HeidenhainToolDef = 69,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    M02 = 70,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    M08 = 71,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    M09 = 72,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    M13 = 73,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    M14 = 74,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    M30 = 75,
    /// <summary>
    /// SpindleStop, SpindleCw and SpindleCcw, values 76 to 78, form NcGroupSpindleRotation; Cooling
    /// after them is modal and ungrouped.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupSpindleRotation))]
    SpindleStop = 76,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupSpindleRotation))]
    SpindleCw = 77,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupSpindleRotation))]
    SpindleCcw = 78,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    Cooling = 79,
    /// <summary>
    /// PLANE RESET and PLANE SPATIAL form NcGroupHeidenhainPlane; the STAY, TURN and MOVE members
    /// that follow are one-shot and ungrouped.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupHeidenhainPlane))]
    [NcName("PLANE RESET")]
    HeidenhainPlaneReset = 80,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupHeidenhainPlane))]
    [NcName("PLANE SPATIAL")]
    HeidenhainPlaneSpatial = 81,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("STAY")]
    HeidenhainStay = 82,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("TURN")]
    HeidenhainTurn = 83,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("MOVE")]
    HeidenhainMove = 84,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("M91")]
    HeidenhainM91 = 85,
    /// <summary>
    /// M107 and M108 form their own group, as do M126 and M127 below.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupHeidenhainM107M108))]
    [NcName("M107")]
    HeidenhainM107 = 86,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupHeidenhainM107M108))]
    [NcName("M108")]
    HeidenhainM108 = 87,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupHeidenhainShortestRotaryPath))]
    [NcName("M126")]
    HeidenhainM126 = 88,
    [NcLifeCycle(NcLifeCycleMode.Modal)]
    [NcGroup(typeof(NcGroupHeidenhainShortestRotaryPath))]
    [NcName("M127")]
    HeidenhainM127 = 89,
    /// <summary>
    /// HeidenhainM140 and HeidenhainM140InitiativeF carry the same NcName, M140, so the token alone
    /// does not tell them apart; only their values 90 and 91 differ.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("M140")]
    HeidenhainM140 = 90,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    [NcName("M140")]
    HeidenhainM140InitiativeF = 91,
    /// <summary>
    /// Undefined is the only member whose lifecycle is NcLifeCycleMode.Undefined.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.Undefined)]
    Undefined = 92,
    /// <summary>
    /// RotateCoordinates through Cycle33 carry only a lifecycle attribute, with no group or name.
    /// </summary>
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    RotateCoordinates = 93,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    CoordinateRotationCancel = 94,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    HeidenhainMacro = 95,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    Cycle32 = 96,
    [NcLifeCycle(NcLifeCycleMode.OneShot)]
    Cycle33 = 97,
}

/// <summary>
/// Each member's value equals that of the same-named NcFlag member, so (NcFlag)NcGroup00.G53 yields
/// NcFlag.G53 because both are 28.
/// </summary>
public enum NcGroup00
{
    G04 = 6,
    G52 = 27,
    G53 = 28,
    G53p1 = 32,
    SiemensCycle800Swivel = 33,
}

/// <summary>
/// Mixes the modal motions G00 to G03 with the one-shot L, LN and G28.
/// </summary>
public enum NcGroup01
{
    G00 = 0,
    G01 = 1,
    G02 = 2,
    G03 = 3,
    HeidenhainL = 4,
    HeidenhainLN = 5,
    G28 = 15,
}

public enum NcGroup02
{
    G17 = 10,
    G18 = 11,
    G19 = 12,
}

public enum NcGroup03
{
    G90 = 56,
    G91 = 57,
}

/// <summary>
/// G94 is the sole member of group 05.
/// </summary>
public enum NcGroup05
{
    G94 = 58,
}

public enum NcGroup06
{
    G20 = 13,
    G21 = 14,
    G70 = 48,
    G71 = 49,
}

public enum NcGroup07
{
    G40 = 16,
    G41 = 17,
    G42 = 18,
}

/// <summary>
/// Holds the eight length-compensation and transformation members 19 to 26 in one range.
/// </summary>
public enum NcGroup08
{
    G43 = 19,
    G43p4 = 20,
    G44 = 21,
    G49 = 22,
    SiemensTrafoof = 23,
    SiemensTraori = 24,
    HeidenhainM128 = 25,
    HeidenhainM129 = 26,
}

public enum NcGroup09
{
    G80 = 50,
    G81 = 51,
    G82 = 52,
    G83 = 53,
    G85 = 54,
    G86 = 55,
}

public enum NcGroup10
{
    G98 = 61,
    G99 = 62,
}

public enum NcGroup13
{
    G96 = 59,
    G97 = 60,
}

/// <summary>
/// Values are not contiguous: 34, then 40 to 43.
/// </summary>
public enum NcGroup14
{
    G54Series = 34,
    Heidenhain_CYCL_DEF_7 = 40,
    Heidenhain_CYCL_DEF_247 = 41,
    SiemensG500 = 42,
    HeidenhainDatum = 43,
}

public enum NcGroup15
{
    G60 = 35,
    G61 = 36,
    G62 = 37,
    G63 = 38,
    G64 = 39,
}

public enum NcGroup16
{
    G68 = 44,
    G68p2 = 45,
    G69 = 46,
    SiemensCycle800 = 47,
}

public enum NcGroup21
{
    G12p1 = 8,
    G13p1 = 9,
}

/// <summary>
/// Brand-specific groups named by purpose follow the same value-sharing rule as the numbered ones.
/// </summary>
public enum NcGroupHeidenhainM107M108
{
    HeidenhainM107 = 86,
    HeidenhainM108 = 87,
}

public enum NcGroupHeidenhainPlane
{
    HeidenhainPlaneReset = 80,
    HeidenhainPlaneSpatial = 81,
}

public enum NcGroupHeidenhainShortestRotaryPath
{
    HeidenhainM126 = 88,
    HeidenhainM127 = 89,
}

/// <summary>
/// Values 76 to 78 match the SpindleStop, SpindleCw and SpindleCcw flags.
/// </summary>
public enum NcGroupSpindleRotation
{
    SpindleStop = 76,
    SpindleCw = 77,
    SpindleCcw = 78,
}
