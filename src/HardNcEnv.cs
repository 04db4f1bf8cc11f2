/*
 * Holds the machine-side settings that numerical-control processing reads: controller brand, home
 * and tooling positions, stroke limits, speed limits, coordinate and tool-offset tables, and
 * brand-specific tables. Reg adds the creation entries for this type and the tables it contains to
 * an XFactory. The XML constructor reads settings in the same units and element names that
 * MakeXmlSource writes, so an instance survives a save/load round trip. Several properties keep
 * one stored unit and convert on access, such as radians behind degrees and mm/s behind mm/min.
 * Constructing through the brand constructor first asks the native core.dll for its status and
 * refuses to build an instance when that status is non-zero.
 */
using Hi.Common.Extenders;
using Hi.Geom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Hi.Numerical
{
    /// <summary>
    /// Each setting has one backing field, and unit-variant properties convert through it, so the
    /// degree, rpm and mm/min properties never hold separate values.
    /// </summary>
    public class HardNcEnv : Hi.Common.XmlUtils.IMakeXmlSource
    {
        #region unmanaged方法

        /// <summary>
        /// Native status query; the brand constructor treats any non-zero return as a refusal.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("core.dll")]
        private static extern int IsoNC_GetHaspStatus();

        /// <summary>
        /// Native call that writes the status text into the given buffer, whose capacity is passed
        /// alongside it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("core.dll")]
        private static extern void IsoNC_GetHaspStatusString(System.Text.StringBuilder info, int infomacity);
        #endregion unmanaged方法


        /// <summary>
        /// A null factory falls back to XFactory.Default. The contained table types are registered
        /// before the two generator keys for this type, one being XName and the other taken from
        /// the string table, so both keys build the instance through the XML constructor.
        /// </summary>
        public static void Reg(Hi.Common.XmlUtils.XFactory factory = null)
        {
            if (factory == null)
            {
                factory = Hi.Common.XmlUtils.XFactory.Default;
            }

            MillingToolOffsetTable.Reg(factory);
            Geom.Box3d.Reg(factory);
            NcParsers.Dependencys.Generic.IsoCoordinateTable.Reg(factory);

            factory.Generators.TryAdd(HardNcEnv.XName, (element, baseDirectory, relFile, progress, args) => new HardNcEnv(element, baseDirectory, relFile, progress));
            factory.Generators.TryAdd(Localization.StringTable.DecodedString6(), (element, baseDirectory, relFile, progress, args) => new HardNcEnv(element, baseDirectory, relFile, progress));
        }

        #region CncBrand

        private CncBrand _cncBrand;

        /// <summary>
        /// Changing the brand adds that brand's default ConfigurationTable entries. Assigning the
        /// current value returns early, so no defaults are added in that case.
        /// </summary>
        public CncBrand CncBrand { get => _cncBrand; set { if (_cncBrand == value) return; _cncBrand = value; this.AddDefault_ConfigurationTable_Data(); } }

        #endregion CncBrand

        #region d. 機構工件安裝

        #region HomeMc


        private vec3d_t _home = vec3d_t.Zero;
        public vec3d_t HomeMc { get => _home; set => _home = value; }

        #endregion HomeMc

        #region ToolingMcXyz

        /// <summary>
        /// Null means "not set", and MakeXmlSource writes the element only when this has a value.
        /// </summary>
        private vec3d_t? _toolingMcXyz;

        public vec3d_t ToolingMcXyz
        {
            // When unset, reads as (NaN, NaN, 0), which marks X and Y as unknown.
            get => _toolingMcXyz ?? new vec3d_t(double.NaN, double.NaN, 0); set => _toolingMcXyz = value;
        }

        #endregion ToolingMcXyz

        #region ToolingMcAbc_rad


        private vec3d_t? _toolingMcAbc_rad;

        /// <summary>
        /// When unset, all three angles read as NaN.
        /// </summary>
        public vec3d_t ToolingMcAbc_rad { get => _toolingMcAbc_rad ?? new vec3d_t(double.NaN, double.NaN, double.NaN); set => _toolingMcAbc_rad = value; }

        /// <summary>
        /// Stored in radians. For example, assigning (90, 0, 180) degrees stores about (1.5708, 0,
        /// 3.1416).
        /// </summary>
        public vec3d_t ToolingMcAbc_deg { get => ToolingMcAbc_rad.GetTransform(MathUtil.ToDeg); set => ToolingMcAbc_rad = value.GetTransform(MathUtil.ToRad); }
        #endregion ToolingMcAbc_rad

        #region IsoCoordinateTable

        NcParsers.Dependencys.Generic.IsoCoordinateTable _isoCoordinateTable = new NcParsers.Dependencys.Generic.IsoCoordinateTable();
        /// <summary>
        /// The getter recreates an empty table if the field was set to null, so callers always get
        /// an instance.
        /// </summary>
        public NcParsers.Dependencys.Generic.IsoCoordinateTable IsoCoordinateTable { get => _isoCoordinateTable ??= new NcParsers.Dependencys.Generic.IsoCoordinateTable(); set => _isoCoordinateTable = value; }
        #endregion IsoCoordinateTable


        #region MillingToolOffsetTable
        MillingToolOffsetTable _millingToolOffsetTable = new MillingToolOffsetTable();
        public MillingToolOffsetTable MillingToolOffsetTable { get => _millingToolOffsetTable; set => _millingToolOffsetTable = value; }
        #endregion

        #region Heidenhain

        /// <summary>
        /// Keys 1 to 20 start at zero vectors. Loading from XML replaces the whole dictionary, so
        /// keys missing from the file are gone afterwards.
        /// </summary>
        private Dictionary<int, vec3d_t> _heidenhainDatumPresetTable = Enumerable.Range(1, 20).ToDictionary(o => o, o => vec3d_t.Zero);
        public Dictionary<int, vec3d_t> HeidenhainDatumPresetTable { get => _heidenhainDatumPresetTable; private set => this._heidenhainDatumPresetTable = value; }

        private Dictionary<int, vec3d_t> _heidenhainDatumShiftTable = Enumerable.Range(1, 20).ToDictionary(o => o, o => vec3d_t.Zero);
        public Dictionary<int, vec3d_t> HeidenhainDatumShiftTable { get => _heidenhainDatumShiftTable; private set => this._heidenhainDatumShiftTable = value; }

        #endregion Heidenhain
        #endregion d. 機構工件安裝

        #region XyzabcSolver
        private Xyzabc.XyzabcSolver _xyzabcSolver;
        /// <summary>
        /// Setting a solver also caches where machine zero (all six coordinates 0) lands through
        /// McToPn. Setting null clears that cached point.
        /// </summary>
        public Xyzabc.XyzabcSolver XyzabcSolver { get => _xyzabcSolver; set { _xyzabcSolver = value; this.AttacherAtMcZeroOnTableCoordinate = _xyzabcSolver?.McToPn(new dvec3d_t(0, 0, 0, 0, 0, 0)).Point; } }
        #endregion XyzabcSolver


        #region EnableShortestRotary

        private bool _enableShortestRotary = true;

        public bool EnableShortestRotary { get => _enableShortestRotary; set => _enableShortestRotary = value; }
        #endregion EnableShortestRotary


        #region EnableArcCornerRadiusCompensation

        private bool _enableArcCornerRadiusCompensation = false;

        public bool EnableArcCornerRadiusCompensation { get => _enableArcCornerRadiusCompensation; set => _enableArcCornerRadiusCompensation = value; }
        #endregion EnableArcCornerRadiusCompensation


        #region TableMcZero
        private vec3d_t? _attacherAtMcZeroOnTableCoordinate;
        public vec3d_t? AttacherAtMcZeroOnTableCoordinate { get => _attacherAtMcZeroOnTableCoordinate; private set => _attacherAtMcZeroOnTableCoordinate = value; }
        #endregion TableMcZero



        #region IsAxisAExisted
        /// <summary>
        /// Reports false when no solver is set, and the same holds for B and C below.
        /// </summary>
        public bool IsAxisAExisted => XyzabcSolver?.IsAxisAExisted() ?? false;
        #endregion IsAxisAExisted

        #region IsAxisBExisted
        public bool IsAxisBExisted => XyzabcSolver?.IsAxisBExisted() ?? false;
        #endregion IsAxisBExisted

        #region IsAxisCExisted
        public bool IsAxisCExisted => XyzabcSolver?.IsAxisCExisted() ?? false;
        #endregion IsAxisCExisted

        #region IsAxisExisted
        /// <summary>
        /// Maps 0 to A, 1 to B and 2 to C. Any other index throws.
        /// </summary>
        public bool IsAxisExisted(int dir)
        {
            return dir switch
            {
                0 => IsAxisAExisted,
                1 => IsAxisBExisted,
                2 => IsAxisCExisted,
                _ => throw new Exception("")
            };
        }
        #endregion IsAxisExisted


        #region StrokeLimitXyz_mm


        /// <summary>
        /// Starts as InfiniteBox, which is also where the XML reader resets a reversed-pole box.
        /// </summary>
        private box3d_t _xyzStrokeLimit_mm = box3d_t.InfiniteBox;

        public box3d_t StrokeLimitXyz_mm { get => _xyzStrokeLimit_mm; set => _xyzStrokeLimit_mm = value; }

        #endregion StrokeLimitXyz_mm


        #region AbcStrokeLimit_rad


        private box3d_t _abcStrokeLimit_rad = box3d_t.InfiniteBox;

        public box3d_t StrokeLimitAbc_rad { get => _abcStrokeLimit_rad; set => _abcStrokeLimit_rad = value; }

        /// <summary>
        /// Kept private but named, so the XML element name for the ABC limits is in degrees while
        /// the stored box stays in radians.
        /// </summary>
        private box3d_t StrokeLimitAbc_deg
        {
            get => new box3d_t(this.StrokeLimitAbc_rad.Min.GetTransform(MathUtil.ToDeg), this.StrokeLimitAbc_rad.Max.GetTransform(MathUtil.ToDeg));
            set => this.StrokeLimitAbc_rad = new box3d_t(value.Min.GetTransform(MathUtil.ToRad), value.Max.GetTransform(MathUtil.ToRad));
        }
        #endregion AbcStrokeLimit_rad


        #region MaxRotarySpeedABC_radds


        /// <summary>
        /// Default is 60 rpm, which is one revolution per second, or about 6.283 rad/s, on each of
        /// A, B and C.
        /// </summary>
        private vec3d_t _maxRotarySpeed_radds = vec3d_t.All(MathUtil.Convert_rpm_To_radds(60));

        public vec3d_t MaxRotarySpeedABC_radds { get => _maxRotarySpeed_radds; set => _maxRotarySpeed_radds = value; }
        #endregion MaxRotarySpeedABC_radds


        #region MaxRotarySpeedABC_degds


        public vec3d_t MaxRotarySpeedABC_degds { get => this.MaxRotarySpeedABC_radds.GetTransform(MathUtil.ToDeg); set => this.MaxRotarySpeedABC_radds = value.GetTransform(MathUtil.ToRad); }
        #endregion MaxRotarySpeedABC_degds

        #region MaxRotarySpeedABC_rpm
        /// <summary>
        /// Private rpm view used only for the XML element, so files carry rpm while the stored
        /// value stays in rad/s.
        /// </summary>
        private vec3d_t MaxRotarySpeedABC_rpm { get => this.MaxRotarySpeedABC_radds.GetTransform(MathUtil.Convert_radds_To_rpm); set => this.MaxRotarySpeedABC_radds = value.GetTransform(MathUtil.Convert_rpm_To_radds); }
        #endregion MaxRotarySpeedABC_rpm


        #region MaxSpindleSpeed_rpm


        private double _maxSpindleSpeed_rpm = 60000.0;

        public double MaxSpindleSpeed_rpm { get => _maxSpindleSpeed_rpm; set => _maxSpindleSpeed_rpm = value; }

        #endregion MaxSpindleSpeed_rpm


        #region RapidFeedrate_mmds


        /// <summary>
        /// Default is 20000 mm/min, about 333.3 mm/s.
        /// </summary>
        private double _rapidFeedrate_mmds = MathUtil.Convert_mmdmin_To_mmds(20000);

        public double RapidFeedrate_mmds { get => _rapidFeedrate_mmds; set => _rapidFeedrate_mmds = value; }
        #endregion RapidFeedrate_mmds


        #region RapidFeedrate_mmdmin

        public double RapidFeedrate_mmdmin { get => (MathUtil.Convert_mmds_To_mmdmin(this.RapidFeedrate_mmds)); set => this.RapidFeedrate_mmds = MathUtil.Convert_mmdmin_To_mmds(value); }
        #endregion RapidFeedrate_mmdmin


        #region ToolingTime


        private TimeSpan _toolingTime = TimeSpan.Zero;

        public TimeSpan ToolingTime { get => _toolingTime; set => _toolingTime = value; }
        #endregion ToolingTime

        #region EnableIntegerShrinkOnPositionCommand


        private bool _enableIntegerShrinkOnPositionCommand = false;

        public bool EnableIntegerShrinkOnPositionCommand { get => _enableIntegerShrinkOnPositionCommand; set => _enableIntegerShrinkOnPositionCommand = value; }
        #endregion EnableIntegerShrinkOnPositionCommand



        #region FanucPara5003


        private byte _fanucPara5003 = 0;

        public byte FanucPara5003 { get => _fanucPara5003; set => _fanucPara5003 = value; }
        #endregion FanucPara5003


        #region ConfigurationTable

        /// <summary>
        /// Read-only reference, but the XML constructor replaces the field itself, so the
        /// dictionary an earlier caller held may no longer be the live one.
        /// </summary>
        readonly Dictionary<string, int> _configurationTable = new Dictionary<string, int>();
        public Dictionary<string, int> ConfigurationTable => _configurationTable;

        /// <summary>
        /// Adds one brand-specific default key per brand with TryAdd, so a value already present
        /// (for example loaded from XML) is kept. Brands other than Syntec, Fanuc and Heidenhain
        /// get nothing.
        /// </summary>
        private void AddDefault_ConfigurationTable_Data()
        {
            if (this.CncBrand == CncBrand.Syntec)
            {
                this.ConfigurationTable.TryAdd("ShaftAxisCount", 5000);
                return;
            }
            if (this.CncBrand == CncBrand.Fanuc)
            {
                this.ConfigurationTable.TryAdd("Straight_estimatePolicy", 0);
                return;
            }
            if (this.CncBrand == CncBrand.Heidenhain)
            {
                this.ConfigurationTable.TryAdd("HeidenhainMasterAxisDir", 1);
                return;
            }
        }
        #endregion ConfigurationTable


        #region HeidenhainMasterAxisDir


        /// <summary>
        /// Axis index 0, 1 or 2. The field starts at 0, which reads as 'A' through
        /// HeidenhainMasterAxisChar.
        /// </summary>
        private int _heidenhainMasterAxisDir;

        public int HeidenhainMasterAxisDir { get => _heidenhainMasterAxisDir; set => _heidenhainMasterAxisDir = value; }


        /// <summary>
        /// Converts between the index and the letters A, B and C. Any other index or letter throws
        /// ArgumentException.
        /// </summary>
        public char HeidenhainMasterAxisChar
        {
            get =>
                HeidenhainMasterAxisDir switch
                {
                    0 => 'A',
                    1 => 'B',
                    2 => 'C',
                    _ => throw new ArgumentException(Localization.StringTable.DecodedString11()),
                }
                ;
            set => HeidenhainMasterAxisDir = value switch
            {
                'A' => 0,
                'B' => 1,
                'C' => 2,
                _ => throw new ArgumentException(Localization.StringTable.DecodedString12()),
            };
        }
        #endregion


        #region RefNcLineOnInit


        private HardNcLine _refNcLineOnInit = null;

        /// <summary>
        /// Created on first read with this environment passed in, then reused until replaced.
        /// </summary>
        public HardNcLine RefNcLineOnInit { get => _refNcLineOnInit ??= new HardNcLine(this); set => _refNcLineOnInit = value; }
        #endregion RefNcLineOnInit


        #region CommentSymbol

        /// <summary>
        /// Fanuc, Siemens and Syntec share one symbol and Heidenhain uses another. Any other brand
        /// throws NotSupportedException.
        /// </summary>
        public string CommentSymbol
        {
            get => this.CncBrand switch
            {
                CncBrand.Fanuc => Localization.StringTable.DecodedString3(),
                CncBrand.Siemens => Localization.StringTable.DecodedString3(),
                CncBrand.Syntec => Localization.StringTable.DecodedString3(),
                CncBrand.Heidenhain => Localization.StringTable.DecodedString2(),
                _ => throw new NotSupportedException(),
            };
        }
        #endregion CommentSymbol


        public HardNcEnv(CncBrand cncBrand = CncBrand.Fanuc)
        {
            // Fails before any field is set. The status text is read into a 1024-capacity buffer
            // and becomes the exception message.
            if (IsoNC_GetHaspStatus() != 0)
            {
                System.Text.StringBuilder info = new System.Text.StringBuilder(1024);
                IsoNC_GetHaspStatusString(info, info.Capacity);
                throw new UnauthorizedAccessException(info.ToString());
            }

            this.CncBrand = cncBrand;
            // Needed because the CncBrand setter skips the defaults when the requested brand
            // equals the field's initial value. TryAdd makes the call harmless when the setter
            // already ran.
            this.AddDefault_ConfigurationTable_Data();
        }
        #region XName


        public static string XName => "MillHardNcEnv";

        #endregion XName
        /// <summary>
        /// The brand is read first so that later brand checks and the Heidenhain/ISO branch see it.
        /// Elements named HomeMc, EnableShortestRotary and RapidFeedrate_mmdmin are read without a
        /// null check, and for non-Heidenhain files a coordinate table element is read too.
        /// </summary>
        public HardNcEnv(XElement src, string baseDirectory, string relFile, System.IProgress<Common.Messages.IMessage> progress)
        {
            // Resolved from baseDirectory and relFile, then passed to the nested tool-offset table
            // reader.
            string baseDir = Common.PathUtils.PathUtil.GetFileDirectory(baseDirectory, relFile);
            if (src.Element(nameof(CncBrand)) != null)
            {
                this.CncBrand = Enum.Parse<CncBrand>(src.Element(nameof(CncBrand)).Value);
            }

            // An alternately named home element takes priority. Otherwise the HomeMc element is
            // used.
            if (src.Element(Localization.StringTable.DecodedString15()) != null)
            {
                this.HomeMc = new vec3d_t(src.Element(Localization.StringTable.DecodedString15()).Value);
            }
            else
            {
                this.HomeMc = new vec3d_t(src.Element(nameof(HomeMc)).Value);
            }

            // An empty element is ignored, so the position stays unset and reads as NaN.
            src.Element(nameof(ToolingMcXyz))?.Value?.InvokeSelf((o) =>
            {
                if (!string.IsNullOrEmpty(o))
                {
                    ToolingMcXyz = new vec3d_t(o);
                }
            });
            src.Element(nameof(ToolingMcAbc_deg))?.Value?.InvokeSelf((o) =>
            {
                if (!string.IsNullOrEmpty(o))
                {
                    ToolingMcAbc_deg = new vec3d_t(o);
                }
            });
            // Read after ToolingMcXyz, so when both elements hold text this element's value wins.
            src.Element("ToolingTableToMCOffset")?.Value?.InvokeSelf((o) =>
            {
                if (!string.IsNullOrEmpty(o))
                {
                    ToolingMcXyz = new vec3d_t(o);
                }
            });

            if (src.Element(MillingToolOffsetTable.XName) != null)
            {
                this.MillingToolOffsetTable = Common.XmlUtils.XFactory.Gen<MillingToolOffsetTable>(src.Element(MillingToolOffsetTable.XName), baseDir, progress, true);
            }

            this.EnableShortestRotary = bool.Parse(src.Element(nameof(EnableShortestRotary)).Value);
            // Optional flags default to false when their element is absent, while
            // EnableShortestRotary above has no such default.
            this.EnableArcCornerRadiusCompensation = bool.Parse(src.Element(nameof(EnableArcCornerRadiusCompensation))?.Value ?? bool.FalseString);

            this.EnableIntegerShrinkOnPositionCommand = bool.Parse(src.Element(nameof(EnableIntegerShrinkOnPositionCommand))?.Value ?? bool.FalseString);

            // The current element name is used first, then two older names. Only the older names
            // reset a reversed-pole box to InfiniteBox.
            if (src.Element(nameof(StrokeLimitXyz_mm)) != null)
            {
                this.StrokeLimitXyz_mm = new box3d_t(Common.XmlUtils.XmlUtil.GetFirstChildElement(src.Element(nameof(StrokeLimitXyz_mm))));
            }
            else
            {
                if (src.Element("xyzStrokeLimit_mm") != null)
                {
                    this.StrokeLimitXyz_mm = new box3d_t(Common.XmlUtils.XmlUtil.GetFirstChildElement(src.Element("xyzStrokeLimit_mm")));
                }
                else if (src.Element("xyz_StrokeLimit_mm") != null)
                {
                    this.StrokeLimitXyz_mm = new box3d_t(Common.XmlUtils.XmlUtil.GetFirstChildElement(src.Element("xyz_StrokeLimit_mm")));
                }

                if (StrokeLimitXyz_mm.IsReversedPoleBox)
                {
                    this.StrokeLimitXyz_mm = box3d_t.InfiniteBox;
                }
            }
            if (src.Element(nameof(StrokeLimitAbc_deg)) != null)
            {
                // The value is parsed as degrees and converted to radians by the private setter.
                this.StrokeLimitAbc_deg = new box3d_t(Common.XmlUtils.XmlUtil.GetFirstChildElement(src.Element(nameof(StrokeLimitAbc_deg))));
            }
            else if (src.Element("AbcStrokeLimit_rad") != null)
            {
                // This element's contents also go through the degree setter, so they are converted
                // from degrees as well.
                this.StrokeLimitAbc_deg = new box3d_t(Common.XmlUtils.XmlUtil.GetFirstChildElement(src.Element("AbcStrokeLimit_rad")));
                if (this.StrokeLimitAbc_deg.IsReversedPoleBox)
                {
                    this.StrokeLimitAbc_deg = box3d_t.InfiniteBox;
                }
            }

            if (src.Element(nameof(MaxRotarySpeedABC_rpm)) != null)
            {
                this.MaxRotarySpeedABC_rpm = new vec3d_t(src.Element(nameof(MaxRotarySpeedABC_rpm)).Value);
            }

            if (src.Element(nameof(MaxSpindleSpeed_rpm)) != null)
            {
                this.MaxSpindleSpeed_rpm = System.Xml.XmlConvert.ToDouble(src.Element(nameof(MaxSpindleSpeed_rpm)).Value);
            }

            // The file holds mm/min. For example, 12000 becomes 200 mm/s.
            this.RapidFeedrate_mmdmin = System.Xml.XmlConvert.ToDouble(src.Element(nameof(RapidFeedrate_mmdmin)).Value);

            if (src.Element(nameof(ToolingTime)) != null)
            {
                // Uses the XML duration format that MakeXmlSource writes. The fallback element
                // holds plain seconds, where "90" becomes 1 minute 30 seconds.
                this.ToolingTime = System.Xml.XmlConvert.ToTimeSpan(src.Element(nameof(ToolingTime)).Value);
            }
            else if (src.Element("ToolingTime_s") != null)
            {
                this.ToolingTime = TimeSpan.FromSeconds(System.Xml.XmlConvert.ToDouble(src.Element("ToolingTime_s").Value));
            }

            if (src.Element(nameof(ConfigurationTable)) != null)
            {
                // Replaces the dictionary that the CncBrand setter filled with defaults. Duplicate
                // Key attributes make ToDictionary throw.
                this._configurationTable = src.Element(nameof(ConfigurationTable)).Elements("Data").ToDictionary(o => o.Attribute("Key").Value, o => System.Xml.XmlConvert.ToInt32(o.Value));
            }
            // Runs after the replacement so that a brand default missing from the file is added
            // back, while values from the file are kept.
            this.AddDefault_ConfigurationTable_Data();

            if (this.CncBrand == CncBrand.Heidenhain)
            {
                if (src.Element(nameof(HeidenhainMasterAxisDir)) != null)
                {
                    // Only the first character is used, for example "B" sets index 1. An empty
                    // element yields '\0', which the setter rejects.
                    this.HeidenhainMasterAxisChar = src.Element(nameof(HeidenhainMasterAxisDir)).Value.FirstOrDefault();
                }
                if (src.Element(nameof(HeidenhainDatumPresetTable)) != null)
                {
                    this.HeidenhainDatumPresetTable = src.Element(nameof(HeidenhainDatumPresetTable)).Elements("Data").ToDictionary(o => System.Xml.XmlConvert.ToInt32(o.Attribute("Key").Value), o => vec3d_t.ParseByCsv(o.Value));
                }
                if (src.Element(nameof(HeidenhainDatumShiftTable)) != null)
                {
                    this.HeidenhainDatumShiftTable = src.Element(nameof(HeidenhainDatumShiftTable)).Elements("Data").ToDictionary(o => System.Xml.XmlConvert.ToInt32(o.Attribute("Key").Value), o => vec3d_t.ParseByCsv(o.Value));
                }
            }
            else
            {
                if (src.Element(NcParsers.Dependencys.Generic.IsoCoordinateTable.XName) != null)
                {
                    this.IsoCoordinateTable = new NcParsers.Dependencys.Generic.IsoCoordinateTable(src.Element(NcParsers.Dependencys.Generic.IsoCoordinateTable.XName));
                }
                else
                {
                    // When neither coordinate table element is present, the constructor receives
                    // null from src.Element.
                    this.IsoCoordinateTable = new NcParsers.Dependencys.Generic.IsoCoordinateTable(src.Element("NcCoordinateTable"));
                }
            }
        }
        /// <summary>
        /// Writes values in the units the XML constructor expects: degrees for angles and limits,
        /// rpm for rotary speed, and mm/min for the rapid feedrate. Null entries, such as unset
        /// tooling positions, add no element.
        /// </summary>
        public XElement MakeXmlSource(string baseDirectory, string relFile, bool exhibitionOnly)
        {
            string baseDir = Hi.Common.PathUtils.PathUtil.GetFileDirectory(baseDirectory, relFile);
            XElement dst = new XElement(XName,
                new XElement(nameof(this.CncBrand), this.CncBrand),
                new XElement(nameof(this.HomeMc), this.HomeMc),
                this._toolingMcXyz.HasValue ? new XElement(nameof(this.ToolingMcXyz), this.ToolingMcXyz) : null,
                this._toolingMcAbc_rad.HasValue ? new XElement(nameof(this.ToolingMcAbc_deg), this.ToolingMcAbc_deg) : null,
                this.MillingToolOffsetTable?.MakeXmlSource(baseDir, null, exhibitionOnly),
                new XElement(nameof(this.EnableShortestRotary), this.EnableShortestRotary),
                new XElement(nameof(this.EnableArcCornerRadiusCompensation), this.EnableArcCornerRadiusCompensation),
                new XElement(nameof(this.EnableIntegerShrinkOnPositionCommand), this.EnableIntegerShrinkOnPositionCommand),
                new XElement(nameof(this.StrokeLimitXyz_mm), (this.StrokeLimitXyz_mm).MakeXmlSource()),
                new XElement(nameof(this.StrokeLimitAbc_deg), (this.StrokeLimitAbc_deg).MakeXmlSource()),
                new XElement(nameof(this.MaxRotarySpeedABC_rpm), (MaxRotarySpeedABC_rpm).ToString()),
                new XElement(nameof(this.MaxSpindleSpeed_rpm), this.MaxSpindleSpeed_rpm),
                new XElement(nameof(this.RapidFeedrate_mmdmin), this.RapidFeedrate_mmdmin),
                new XElement(nameof(this.ToolingTime), this.ToolingTime),
                new XElement(nameof(this.ConfigurationTable), this.ConfigurationTable.Select(o => new XElement("Data", new XAttribute("Key", o.Key), o.Value)))
                );
            // This branch matches the reader: Heidenhain writes the master axis letter and both
            // datum tables, and other brands write the ISO coordinate table.
            if (this.CncBrand == CncBrand.Heidenhain)
            {
                dst.Add(new XElement(nameof(this.HeidenhainMasterAxisDir), this.HeidenhainMasterAxisChar));
                // Each entry becomes a Data element keyed by its number, with the vector written
                // as CSV text that vec3d_t.ParseByCsv reads back.
                dst.Add(new XElement(nameof(this.HeidenhainDatumPresetTable), this.HeidenhainDatumPresetTable.Select(o => new XElement("Data", new XAttribute("Key", o.Key), o.Value.CsvText))));
                dst.Add(new XElement(nameof(this.HeidenhainDatumShiftTable), this.HeidenhainDatumShiftTable.Select(o => new XElement("Data", new XAttribute("Key", o.Key), o.Value.CsvText))));
            }
            else
            {
                dst.Add(this.IsoCoordinateTable.MakeXmlSource(baseDir, null, exhibitionOnly));
            }
            return dst;
        }
        /// <summary>
        /// Checks every axis instead of stopping at the first failure, so each violating axis gets
        /// its own message. For example, X = 510 with limits 0~500 reports X and returns false. A
        /// NaN coordinate passes, because both comparisons are false.
        /// </summary>
        public bool CheckStrokeLimit(dvec3d_t mcXyzabc_mm_rad, System.IProgress<Common.Messages.IMessage> mixedProgress)
        {
            bool result = true;
            for (int i = 0; i < 3; i++)
            {
                // The bounds are inclusive, so a value equal to Min or Max passes.
                if (mcXyzabc_mm_rad.Point.At(i) < this.StrokeLimitXyz_mm.Min.At(i) || mcXyzabc_mm_rad.Point.At(i) > this.StrokeLimitXyz_mm.Max.At(i))
                {
                    result = false;
                    Common.Messages.MessageUtil.ValidationErrorFmt(mixedProgress, "", $"{(char)('X' + i)} axis out off stroke limit({mcXyzabc_mm_rad.Point.At(i)}/{this.StrokeLimitXyz_mm.Min.At(i)}~{this.StrokeLimitXyz_mm.Max.At(i)})!");
                }
            }
            for (int i = 0; i < 3; i++)
            {
                // The comparison uses the radian limits directly, so no conversion error enters
                // the check itself.
                if (mcXyzabc_mm_rad.Normal.At(i) < this.StrokeLimitAbc_rad.Min.At(i) || mcXyzabc_mm_rad.Normal.At(i) > this.StrokeLimitAbc_rad.Max.At(i))
                {
                    result = false;
                    // Angles are checked in radians but reported in degrees.
                    Common.Messages.MessageUtil.ValidationErrorFmt(mixedProgress, "", $"{(char)('A' + i)} axis out off stroke limit({MathUtil.ToDeg(mcXyzabc_mm_rad.Normal.At(i))}/{MathUtil.ToDeg(this.StrokeLimitAbc_rad.Min.At(i))}~{MathUtil.ToDeg(this.StrokeLimitAbc_rad.Max.At(i))})!");
                }
            }

            return result;
        }
    }
}
