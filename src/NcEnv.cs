/*
 * Holds the machine-controller settings that NC processing reads: CNC brand, home and tool-change
 * positions, tool offset and coordinate tables, stroke and speed limits, and brand-specific
 * tables. An instance is built either by the brand constructor, which first requires a zero status
 * from the native core library, or from XML through a factory that the static constructor
 * registers. MakeXmlSource writes the settings back under the newest tags, which the XML
 * constructor reads first, so a saved environment loads again. Values are kept internally in mm,
 * rad, rad/s and mm/s, and converted to degrees, rpm and mm/min at the XML boundary. Heidenhain
 * setups use the datum preset and shift tables, while every other brand uses IsoCoordinateTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using Hi.Common;
using Hi.Common.Messages;
using Hi.Common.PathUtils;
using Hi.Common.XmlUtils;
using Hi.Geom;
using Hi.Numerical.Xyzabc;
using static Hi.Geom.MathUtil;

namespace Hi.Numerical;

public class NcEnv : IMakeXmlSource {
	#region Properties

	/// <summary>
	/// A nonzero result makes the brand constructor throw, with the message taken from
	/// IsoNC_GetHaspStatusString.
	/// </summary>
	[DllImport("core.dll")]
	static extern int IsoNC_GetHaspStatus ( );

	[DllImport("core.dll", CharSet = CharSet.Ansi)]
	static extern string IsoNC_GetHaspStatusString ( );

	/// <summary>
	/// Assigned only through the CoordinateConverter setter, which also refreshes
	/// AttacherAtMcZeroOnTableCoordinate. While it is null, every IsAxis?Existed query reports
	/// false.
	/// </summary>
	private ICoordinateConverter coordinateConverter;

	private CncBrand cncBrand;
	public CncBrand CncBrand {
		get => cncBrand;
		set {
			// Returning early when the brand is unchanged skips OnCncBrandChanged, so the
			// constructors call it themselves.
			if ( cncBrand == value ) {
				return;
			}

			cncBrand = value;

			OnCncBrandChanged();
		}
	}

	private Vec3d homeMc = Vec3d.Zero;
	public Vec3d HomeMc {
		get => homeMc;
		set => homeMc = value;
	}

	/// <summary>
	/// Stays null until it is set. The getter then builds a value from the current HomeMc, so the
	/// tool-change position follows home until it is given its own value.
	/// </summary>
	private Vec3d toolingMcXyz; // mm
	public Vec3d ToolingMcXyz {
		get => toolingMcXyz ?? new Vec3d( HomeMc );
		set => toolingMcXyz = value;
	}

	private Vec3d toolingMcAbc_rad; // rad
	public Vec3d ToolingMcAbc_rad {
		get => toolingMcAbc_rad ?? new Vec3d( 0, 0, 0 );
		set => toolingMcAbc_rad = value;
	}

	/// <summary>
	/// Converts per component, so a stored pi/2 rad reads back as 90. The XML form stores this
	/// degree view.
	/// </summary>
	public Vec3d ToolingMcAbc_deg {
		get => ToolingMcAbc_rad
			.GetTransform( ToDeg );
		set => ToolingMcAbc_rad = value
			.GetTransform( ToRad );
	}

	private IsoCoordinateTable isoCoordinateTable = new IsoCoordinateTable();
	public IsoCoordinateTable IsoCoordinateTable {
		// If the table is set to null, the next read creates a fresh empty table, so readers never
		// get null.
		get => isoCoordinateTable ?? ( isoCoordinateTable = new IsoCoordinateTable() );
		set => isoCoordinateTable = value;
	}

	private bool isIdealOffsetDependentOnToolHouse = true;
	public bool IsIdealOffsetDependentOnToolHouse {
		get => isIdealOffsetDependentOnToolHouse;
		set => isIdealOffsetDependentOnToolHouse = value;
	}

	private MillingToolOffsetTable millingToolOffsetTable = new();
	public MillingToolOffsetTable MillingToolOffsetTable {
		get => millingToolOffsetTable;
		set => millingToolOffsetTable = value;
	}

	/// <summary>
	/// Seeded with keys 1 to 20, each holding a new Vec3d. A table loaded from XML replaces the
	/// whole dictionary, so after loading, the key set is whatever the file lists.
	/// </summary>
	private Dictionary<int, Vec3d> heidenhainDatumPresetTable = Enumerable
		.Range( 1, 20 )
		.ToDictionary( q => q, q => new Vec3d() );

	public Dictionary<int, Vec3d> HeidenhainDatumPresetTable {
		get => heidenhainDatumPresetTable;
		private set => heidenhainDatumPresetTable = value;
	}

	private Dictionary<int, Vec3d> heidenhainDatumShiftTable = Enumerable
		.Range( 1, 20 )
		.ToDictionary( q => q, q => new Vec3d() );

	public Dictionary<int, Vec3d> HeidenhainDatumShiftTable {
		get => heidenhainDatumShiftTable;
		private set => heidenhainDatumShiftTable = value;
	}

	public ICoordinateConverter CoordinateConverter {
		get => coordinateConverter;
		set {
			coordinateConverter = value;
			// Passes the machine origin with all three rotations at zero through the converter and
			// keeps the resulting point. A null converter leaves the coordinate null.
			AttacherAtMcZeroOnTableCoordinate = coordinateConverter?.McToAttacherPn( new DVec3d( 0, 0, 0, 0, 0, 0 ) ).Point;
		}
	}

	private bool setToolHeightCompensationOnFeatureNormal;
	public bool SetToolHeightCompensationOnFeatureNormal {
		get => setToolHeightCompensationOnFeatureNormal;
		set => setToolHeightCompensationOnFeatureNormal = value;
	}

	private bool enableShortestRotary = true;
	public bool EnableShortestRotary {
		get => enableShortestRotary;
		set => enableShortestRotary = value;
	}

	private bool enableArcCornerRadiusCompensation = false;
	public bool EnableArcCornerRadiusCompensation {
		get => enableArcCornerRadiusCompensation;
		set => enableArcCornerRadiusCompensation = value;
	}

	private Vec3d attacherAtMcZeroOnTableCoordinate;
	public Vec3d AttacherAtMcZeroOnTableCoordinate {
		get => attacherAtMcZeroOnTableCoordinate;
		private set => attacherAtMcZeroOnTableCoordinate = value;
	}

	public bool IsAxisAExisted => CoordinateConverter?.IsAxisAExisted() ?? false;

	public bool IsAxisBExisted => CoordinateConverter?.IsAxisBExisted() ?? false;

	public bool IsAxisCExisted => CoordinateConverter?.IsAxisCExisted() ?? false;

	/// <summary>
	/// dir 0, 1 and 2 select A, B and C. Any other value throws, with dir as the message.
	/// </summary>
	public Boolean IsAxisExisted ( int dir ) {
		switch ( dir ) {
			case 0:
				return IsAxisAExisted;
			case 1:
				return IsAxisBExisted;
			case 2:
				return IsAxisCExisted;
			default:
				throw new Exception( dir.ToString() );
		}
	}

	/// <summary>
	/// Defaults to the infinite box, so CheckStrokeLimit reports nothing until limits are set.
	/// </summary>
	private Box3d strokeLimitXyz_mm = Box3d.InfiniteBox;
	public Box3d StrokeLimitXyz_mm {
		get => strokeLimitXyz_mm;
		set => strokeLimitXyz_mm = value;
	}

	private Box3d strokeLimitAbc_rad = Box3d.InfiniteBox;
	public Box3d StrokeLimitAbc_rad {
		get => strokeLimitAbc_rad;
		set => strokeLimitAbc_rad = value;
	}

	/// <summary>
	/// A degree view that is used only for XML. Each read builds a new Box3d from the radian
	/// limits.
	/// </summary>
	private Box3d StrokeLimitAbc_deg {
		get => new Box3d( StrokeLimitAbc_rad.Min.GetTransform( ToDeg ), StrokeLimitAbc_rad.Max.GetTransform( ToDeg ) );
		set => StrokeLimitAbc_rad = new Box3d( value.Min.GetTransform( ToRad ), value.Max.GetTransform( ToRad ) );
	}

	private Vec3d maxRotarySpeedABC_radds = Vec3d.All( Convert_rpm_To_radds( 60 ) );
	public Vec3d MaxRotarySpeedABC_radds {
		get => maxRotarySpeedABC_radds;
		set => maxRotarySpeedABC_radds = value;
	}

	public Vec3d MaxRotarySpeedABC_degds {
		get => MaxRotarySpeedABC_radds
			.GetTransform( ToDeg );
		set => MaxRotarySpeedABC_radds = value
			.GetTransform( ToRad );
	}

	private Vec3d MaxRotarySpeedABC_rpm {
		get => MaxRotarySpeedABC_radds.GetTransform( Convert_radds_To_rpm );
		set => MaxRotarySpeedABC_radds = value.GetTransform( Convert_rpm_To_radds );
	}

	private double maxSpindleSpeed_rpm = 60000;
	public double MaxSpindleSpeed_rpm {
		get => maxSpindleSpeed_rpm;
		set => maxSpindleSpeed_rpm = value;
	}

	/// <summary>
	/// Default rapid rate is 20000 mm/min, stored in mm/s. RapidFeedrate_mmdmin converts it back
	/// for XML.
	/// </summary>
	private double rapidFeedrate_mmds = Convert_mmdmin_To_mmds( 20000 );
	public double RapidFeedrate_mmds {
		get => rapidFeedrate_mmds;
		set => rapidFeedrate_mmds = value;
	}

	public double RapidFeedrate_mmdmin {
		get => Convert_mmds_To_mmdmin( RapidFeedrate_mmds );
		set => RapidFeedrate_mmds = Convert_mmdmin_To_mmds( value );
	}

	private TimeSpan toolingTime = TimeSpan.Zero;
	public TimeSpan ToolingTime {
		get => toolingTime;
		set => toolingTime = value;
	}

	/// <summary>
	/// Enabled for every brand except Heidenhain.
	/// </summary>
	public Boolean EnableIntegerShrinkOnPositionCommand => CncBrand != CncBrand.Heidenhain;

	private Byte fanucPara5003;
	public Byte FanucPara5003 {
		get => fanucPara5003;
		set => fanucPara5003 = value;
	}

	/// <summary>
	/// Maps CTag keys to integers. OnCncBrandChanged adds brand defaults here. The XML constructor
	/// may replace the whole dictionary, which readonly allows inside a constructor.
	/// </summary>
	private readonly Dictionary<String, int> configurationTable = new Dictionary<String, int>();

	public Dictionary<String, int> ConfigurationTable => configurationTable;

	/// <summary>
	/// TryAdd only adds a key that is absent, so values loaded from XML or set by callers are kept,
	/// and repeated calls change nothing. Only Syntec, Fanuc and Heidenhain add an entry, and
	/// entries added for an earlier brand stay.
	/// </summary>
	private void OnCncBrandChanged () {
		if ( CncBrand == CncBrand.Syntec ) {
			ConfigurationTable.TryAdd( CTag.BStringNoInt32, 5000 );
		}
		if ( CncBrand == CncBrand.Fanuc ) {
			ConfigurationTable.TryAdd( CTag.BFanucNoInt32, 0 );
		}
		if ( CncBrand == CncBrand.Heidenhain ) {
			ConfigurationTable.TryAdd( CTag.BHeidenhainNoInt32, 1 );
		}
	}

	private int heidenhainMasterAxisDir;
	public int HeidenhainMasterAxisDir {
		get => heidenhainMasterAxisDir;
		set => heidenhainMasterAxisDir = value;
	}

	/// <summary>
	/// Maps 0, 1, 2 to 'A', 'B', 'C' and back. Any other value throws ArgumentException in either
	/// direction.
	/// </summary>
	public char HeidenhainMasterAxisChar {
		get => HeidenhainMasterAxisDir switch {
			0 => 'A',
			1 => 'B',
			2 => 'C',
			_ => throw new ArgumentException()
		};
		set => HeidenhainMasterAxisDir = value switch {
			'A' => 0,
			'B' => 1,
			'C' => 2,
			_ => throw new ArgumentException()
		};
	}

	private NcLine refNcLineOnInit;
	public NcLine RefNcLineOnInit {
		// Created on first read as an NcLine bound to this environment, and kept for later reads.
		get => refNcLineOnInit ?? ( refNcLineOnInit = new NcLine( this ) );
		set => refNcLineOnInit = value;
	}

	public String CommentSymbol {
		get {
			// Fanuc, Siemens and Syntec return "(" and Heidenhain returns ";". Any other brand
			// throws NotImplementedException.
			return CncBrand switch {
				CncBrand.Fanuc => "(",
				CncBrand.Siemens => "(",
				CncBrand.Syntec => "(",
				CncBrand.Heidenhain => ";",
				_ => throw new NotImplementedException()
			};
		}
	}

	#endregion

	#region Constructors
	static NcEnv () {
		// Registers the XML constructor under XName so XFactory can build an NcEnv from an
		// element. The extra args are ignored.
		XFactory.Regs.Add( XName, ( src, baseDirectory, relFile, args ) => new NcEnv( src, baseDirectory, relFile ) );
	}

	public NcEnv ( CncBrand cncBrand = CncBrand.Fanuc ) {
		// The check runs before any state is set, so a nonzero status leaves no usable instance.
		if ( IsoNC_GetHaspStatus() != 0 ) {
			throw new UnauthorizedAccessException( IsoNC_GetHaspStatusString() );
		}
		CncBrand = cncBrand;
		// Covers the case where the requested brand equals the field's default value, in which
		// case the setter returned without seeding defaults.
		OnCncBrandChanged();
	}

	public static string XName => CTag.BNcEnvNoInt32;

	/// <summary>
	/// This path does not run the native status check. The brand is read first because the
	/// Heidenhain/ISO branch at the end depends on it.
	/// </summary>
	public NcEnv ( XElement src, string baseDirectory, string relFile ) {
		string path = PathUtil.CombineWithFolderExtension( baseDirectory, relFile );

		if ( src.Element( CTag.BCncBrandNoInt32 ) != null ) {
			CncBrand = Enum.Parse<CncBrand>( src.Element( CTag.BCncBrandNoInt32 ).Value );
		}

		// Prefers the newer home tag and falls back to the older one. If neither element exists,
		// reading Value on null throws.
		if ( src.Element( CTag.BHomeMcNoInt32 ) != null ) {
			HomeMc = new Vec3d( src.Element( CTag.BHomeMcNoInt32 ).Value );
		}
		else {
			HomeMc = new Vec3d( src.Element( CTag.BHomeNoInt32 ).Value );
		}

		// A missing element or empty text leaves the value unset. The tooling-center tag is
		// applied after the tool-house tag and overwrites the same ToolingMcXyz when both are
		// present.
		src.Element( CTag.BToolingMcXyzNoInt32 )?.Value?.SelfInvoke( SetToolHouse );

		src.Element( CTag.BToolingMcAbcNoInt32 )?.Value?.SelfInvoke( SetToolHouseRotaryPosition );

		src.Element( CTag.BToolingCenterNoInt32 )?.Value?.SelfInvoke( SetToolingCenter );

		if ( src.Element( CTag.BIsIdealOffsetDependentOnToolHouseNoInt32 ) != null ) {
			IsIdealOffsetDependentOnToolHouse = XmlConvert.ToBoolean( src.Element( CTag.BIsIdealOffsetDependentOnToolHouseNoInt32 ).Value );
		}

		if ( src.Element( MillingToolOffsetTable.XName ) != null ) {
			MillingToolOffsetTable = XFactory.Gen<MillingToolOffsetTable>( src.Element( MillingToolOffsetTable.XName ), path );
		}

		// Runs the setter with the current field value, so AttacherAtMcZeroOnTableCoordinate is
		// derived from it.
		CoordinateConverter = coordinateConverter;

		// Tries three tags in order and uses the first one present. If none is present, the value
		// is false.
		SetToolHeightCompensationOnFeatureNormal =
			src.Element( CTag.BSetToolHeightCompensationOnFeatureNormalNoInt32 ) != null ? bool.Parse( src.Element( CTag.BSetToolHeightCompensationOnFeatureNormalNoInt32 ).Value ) :
			src.Element( CTag.BSetToolOffsetToFeatureNormalNoInt32 ) != null ? bool.Parse( src.Element( CTag.BSetToolOffsetToFeatureNormalNoInt32 ).Value ) :
			src.Element( CTag.BSetFeatureNormalNoInt32 ) != null ? bool.Parse( src.Element( CTag.BSetFeatureNormalNoInt32 ).Value ) :
			false;

		// This element is required; if it is absent, reading its Value throws.
		EnableShortestRotary = bool.Parse( src.Element( CTag.BEnableShortestRotaryNoInt32 ).Value );

		// If the element is absent, the text of CTag.BFalseNoInt32 is parsed instead.
		EnableArcCornerRadiusCompensation = bool.Parse( src.Element( CTag.BEnableArcCornerRadiusCompensationNoInt32 )?.Value ?? CTag.BFalseNoInt32 );
		// A box under the newer tag is taken as is. The older tags are tried only as a fallback,
		// and on that path a reversed-pole result becomes the infinite box.
		if ( src.Element( CTag.BStrokeLimitXyzNoInt32 ) != null ) {
			StrokeLimitXyz_mm = new Box3d( src.Element( CTag.BStrokeLimitXyzNoInt32 ).GetFirstChildElement() );
		}
		else {
			if ( src.Element( CTag.BCncLimitXyzNoInt32 ) != null ) {
				StrokeLimitXyz_mm = new Box3d( src.Element( CTag.BCncLimitXyzNoInt32 ).GetFirstChildElement() );
			}
			else if ( src.Element( CTag.BMachineContinueDownNoInt32 ) != null ) {
				StrokeLimitXyz_mm = new Box3d( src.Element( CTag.BMachineContinueDownNoInt32 ).GetFirstChildElement() );
			}
			if ( StrokeLimitXyz_mm.IsReversedPoleBox ) {
				StrokeLimitXyz_mm = Box3d.InfiniteBox;
			}
		}
		// Limits are written in degrees and converted to radians by StrokeLimitAbc_deg. The
		// reversed-pole reset applies only to the older tag.
		if ( src.Element( CTag.BStrokeLimitAbcNoInt32 ) != null ) {
			StrokeLimitAbc_deg = new Box3d( src.Element( CTag.BStrokeLimitAbcNoInt32 ).GetFirstChildElement() );
		}
		else if ( src.Element( CTag.BCncLimitAbcNoInt32 ) != null ) {
			StrokeLimitAbc_deg = new Box3d( src.Element( CTag.BCncLimitAbcNoInt32 ).GetFirstChildElement() );
			if ( StrokeLimitAbc_deg.IsReversedPoleBox ) {
				StrokeLimitAbc_deg = Box3d.InfiniteBox;
			}
		}

		// The rpm vector is stored as rad/s.
		if ( src.Element( CTag.BMaxRotarySpeedAbcRpmNoInt32 ) != null ) {
			MaxRotarySpeedABC_rpm = new Vec3d( src.Element( CTag.BMaxRotarySpeedAbcRpmNoInt32 ).Value );
		}

		if ( src.Element( CTag.BMaxSpindleSpeedNoInt32 ) != null ) {
			MaxSpindleSpeed_rpm = XmlConvert.ToDouble( src.Element( CTag.BMaxSpindleSpeedNoInt32 ).Value );
		}

		// This element is required; the mm/min value is stored as mm/s.
		RapidFeedrate_mmdmin = XmlConvert.ToDouble( src.Element( CTag.BRapidFeedrateMmdminNoInt32 ).Value );

		// Prefers an XML duration and falls back to a plain number of seconds.
		if ( src.Element( CTag.BToolingTimeNoInt32 ) != null ) {
			ToolingTime = XmlConvert.ToTimeSpan( src.Element( CTag.BToolingTimeNoInt32 ).Value );
		}
		else if ( src.Element( CTag.BToolingTimeSecNoInt32 ) != null ) {
			ToolingTime = TimeSpan.FromSeconds( XmlConvert.ToDouble( src.Element( CTag.BToolingTimeSecNoInt32 ).Value ) );
		}

		if ( src.Element( CTag.BConfigurationDigraphNoInt32 ) != null ) {
			// Replaces the whole table. A repeated item attribute makes ToDictionary throw
			// ArgumentException.
			configurationTable = src.Element( CTag.BConfigurationDigraphNoInt32 ).Elements( CTag.BDictByPairNoInt32 ).ToDictionary( x => x.Attribute( CTag.Bat_ItemNoInt32 ).Value, x => XmlConvert.ToInt32( x.Value ) );
		}

		// Runs after the table is loaded, so loaded values win and only a missing brand default is
		// added.
		OnCncBrandChanged();

		if ( CncBrand == CncBrand.Heidenhain ) {
			if ( src.Element( CTag.BHeidenhainMasterAxisCharNoInt32 ) != null ) {
				// Uses the first character of the text. Empty text yields '\0', which the setter
				// rejects with ArgumentException.
				HeidenhainMasterAxisChar = src.Element( CTag.BHeidenhainMasterAxisCharNoInt32 ).Value.FirstOrDefault();
			}
			if ( src.Element( CTag.BHeidenhainDatumPresetTableNoInt32 ) != null ) {
				HeidenhainDatumPresetTable = src.Element( CTag.BHeidenhainDatumPresetTableNoInt32 )
					.Elements( CTag.BDictByPairNoInt32 ).ToDictionary( x => XmlConvert.ToInt32( x.Attribute( CTag.Bat_ItemNoInt32 ).Value ), x => Vec3d.ParseByCsv( x.Value ) );
			}
			if ( src.Element( CTag.BHeidenhainDatumShiftTableNoInt32 ) != null ) {
				HeidenhainDatumShiftTable = src.Element( CTag.BHeidenhainDatumShiftTableNoInt32 )
					.Elements( CTag.BDictByPairNoInt32 ).ToDictionary( x => XmlConvert.ToInt32( x.Attribute( CTag.Bat_ItemNoInt32 ).Value ), x => Vec3d.ParseByCsv( x.Value ) );
			}
		}
		else {
			// Reads the current table tag, or the BMCoord element when that tag is absent.
			if ( src.Element( IsoCoordinateTable.XName ) != null ) {
				IsoCoordinateTable = new IsoCoordinateTable( src.Element( IsoCoordinateTable.XName ) );
			}
			else {
				IsoCoordinateTable = new IsoCoordinateTable( src.Element( CTag.BMCoord ) );
			}
		}
	}
	#endregion



	#region Methods

	public XElement MakeXmlSource ( string baseDirectory, string relFile, bool exhibitionOnly ) {
		var path = PathUtil.CombineWithFolderExtension( baseDirectory, relFile );
		// Writes the settings under the newest tags, but home goes under BHomeNoInt32, which the
		// constructor reads as a fallback. Angles are written in degrees, speeds in rpm and the
		// feedrate in mm/min. A null offset table adds nothing, because XElement skips null
		// content.
		var src = new XElement( XName,
			new XElement( CTag.BCncBrandNoInt32, CncBrand ),
			new XElement( CTag.BHomeNoInt32, HomeMc ),
			new XElement( CTag.BToolingMcXyzNoInt32, ToolingMcXyz ),
			new XElement( CTag.BToolingMcAbcNoInt32, ToolingMcAbc_deg ),
			new XElement( CTag.BIsIdealOffsetDependentOnToolHouseNoInt32, IsIdealOffsetDependentOnToolHouse ),
			MillingToolOffsetTable?.MakeXmlSource( path, null, exhibitionOnly ),
			new XElement( CTag.BSetToolHeightCompensationOnFeatureNormalNoInt32, SetToolHeightCompensationOnFeatureNormal ),
			new XElement( CTag.BEnableShortestRotaryNoInt32, EnableShortestRotary ),
			new XElement( CTag.BEnableArcCornerRadiusCompensationNoInt32, EnableArcCornerRadiusCompensation ),
			new XElement( CTag.BStrokeLimitXyzNoInt32, StrokeLimitXyz_mm?.MakeXmlSource( path, null, exhibitionOnly ) ),
			new XElement( CTag.BStrokeLimitAbcNoInt32, StrokeLimitAbc_deg?.MakeXmlSource( path, null, exhibitionOnly ) ),
			new XElement( CTag.BMaxRotarySpeedAbcRpmNoInt32, MaxRotarySpeedABC_rpm.ToString() ),
			new XElement( CTag.BMaxSpindleSpeedNoInt32, MaxSpindleSpeed_rpm ),
			new XElement( CTag.BRapidFeedrateMmdminNoInt32, RapidFeedrate_mmdmin ),
			new XElement( CTag.BToolingTimeNoInt32, ToolingTime ),
			new XElement( CTag.BConfigurationDigraphNoInt32,
				from q in ConfigurationTable select new XElement( CTag.BDictByPairNoInt32, new XAttribute( CTag.Bat_ItemNoInt32, q.Key ), q.Value ) ) );
		// Mirrors the constructor's branch, writing the Heidenhain tables as CSV or the ISO
		// coordinate table.
		if ( CncBrand == CncBrand.Heidenhain ) {
			src.Add( new XElement( CTag.BHeidenhainMasterAxisCharNoInt32, HeidenhainMasterAxisChar ) );
			src.Add( new XElement( CTag.BHeidenhainDatumPresetTableNoInt32,
				from q in HeidenhainDatumPresetTable select new XElement( CTag.BDictByPairNoInt32, new XAttribute( CTag.Bat_ItemNoInt32, q.Key ), q.Value.CsvText ) ) );
			src.Add( new XElement( CTag.BHeidenhainDatumShiftTableNoInt32,
				from q in HeidenhainDatumShiftTable select new XElement( CTag.BDictByPairNoInt32, new XAttribute( CTag.Bat_ItemNoInt32, q.Key ), q.Value.CsvText ) ) );
		}
		else {
			src.Add( IsoCoordinateTable.MakeXmlSource( path, null, exhibitionOnly ) );
		}
		return src;
	}

	public bool CheckStrokeLimit ( DVec3d mcXyzabc_mm_rad, IMessageHost messageKit ) {
		// Null input returns false without adding any message.
		if ( mcXyzabc_mm_rad == null ) {
			return false;
		}

		bool checkResult = true;
		// Bounds are inclusive, and every axis is checked, so all violations are reported. For
		// example, X = 510 with limits -500..500 adds "X 510 -500 500" and gives a result of
		// false.
		for ( int dir = 0; dir < 3; dir++ ) {
			if ( mcXyzabc_mm_rad.Point.At( dir ) < StrokeLimitXyz_mm.Min.At( dir ) ||
				mcXyzabc_mm_rad.Point.At( dir ) > StrokeLimitXyz_mm.Max.At( dir ) ) {
				checkResult = false;
				messageKit.AddError( $"{( char ) ( 'X' + dir )} {mcXyzabc_mm_rad.Point.At( dir ):0.#} {StrokeLimitXyz_mm.Min.At( dir ):0.#} {StrokeLimitXyz_mm.Max.At( dir ):0.#} " );
			}
		}

		// Rotary axes are checked only when Normal is present. They are compared in radians but
		// reported in degrees.
		if ( mcXyzabc_mm_rad.Normal != null ) {
			for ( int dir = 0; dir < 3; dir++ ) {
				if ( mcXyzabc_mm_rad.Normal.At( dir ) < StrokeLimitAbc_rad.Min.At( dir ) ||
					mcXyzabc_mm_rad.Normal.At( dir ) > StrokeLimitAbc_rad.Max.At( dir ) ) {
					checkResult = false;
					messageKit.AddError( $"{( char ) ( 'A' + dir )} {mcXyzabc_mm_rad.Normal.At( dir ).ToDeg():0.#} {StrokeLimitAbc_rad.Min.At( dir ).ToDeg():0.#} {StrokeLimitAbc_rad.Max.At( dir ).ToDeg():0.#} " );
				}
			}
		}

		return checkResult;
	}

	/// <summary>
	/// Empty or null text is ignored, and the current value is kept.
	/// </summary>
	private void SetToolHouse ( string text ) {
		if ( !string.IsNullOrEmpty( text ) ) {
			ToolingMcXyz = new Vec3d( text );
		}
	}

	private void SetToolHouseRotaryPosition ( string text ) {
		if ( !string.IsNullOrEmpty( text ) ) {
			ToolingMcAbc_deg = new Vec3d( text );
		}
	}

	/// <summary>
	/// Writes the same ToolingMcXyz as SetToolHouse. Because the constructor calls it later, its
	/// value wins when both tags are present.
	/// </summary>
	private void SetToolingCenter ( string text ) {
		if ( !string.IsNullOrEmpty( text ) ) {
			ToolingMcXyz = new Vec3d( text );
		}
	}
	#endregion
}
