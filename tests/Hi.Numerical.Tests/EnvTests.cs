/*
 * Exercises HardNcEnv's machine settings: saving to XML and loading back, reading older element
 * names, per-make default configuration entries, the Heidenhain master-axis letter mapping,
 * stroke-limit checks and the effect of assigning an XYZABC solver. Reload writes the environment
 * with MakeXmlSource and builds a new one from that element, so a round-trip assertion passes only
 * when its field is both written and read. Box and Config build the XML fragments that are passed
 * to TestEnv.Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Hi.Common.Messages;
using Hi.Geom;
using Hi.Numerical.Xyzabc;
using Xunit;

namespace Hi.Numerical.Tests;

public class EnvTests
{
	/// <summary>
	/// Round-trips through XML by handing the environment's own element to the constructor, with
	/// empty and null for the other arguments, the same way FileErrorsThrow builds one directly.
	/// </summary>
	static HardNcEnv Reload(HardNcEnv env) => new(env.MakeXmlSource("", null, false), "", null, null);

	/// <summary>
	/// The lo value fills all three min coordinates and hi fills all three max ones, so Box(10,
	/// -10) gives a reversed box.
	/// </summary>
	static XElement Box(double lo, double hi) => new box3d_t(vec3d_t.All(lo), vec3d_t.All(hi)).MakeXmlSource();

	/// <summary>
	/// Builds a ConfigurationTable element with one Data child per pair, holding the key as an
	/// attribute and the integer as content.
	/// </summary>
	static XElement Config(params (string Key, int Value)[] data) =>
		new("ConfigurationTable", data.Select(o => new XElement("Data", new XAttribute("Key", o.Key), o.Value)));

	/// <summary>
	/// Compares component by component to nine decimal places, for values that may not come back
	/// bit for bit, such as the ABC limits and the rotary speeds.
	/// </summary>
	static void Near(vec3d_t expected, vec3d_t actual)
	{
		for (int i = 0; i < 3; i++)
			Assert.Equal(expected[i], actual[i], 9);
	}

	[Fact]
	public void FanucSettingsSurviveTheFile()
	{
		var env = TestEnv.Load();
		env.IsoCoordinateTable["G55"] = new vec3d_t(1, 2, 3);
		env.MillingToolOffsetTable[7] = new MillingToolOffsetTableRow { IdealHeight_mm = 100, AxialWear_mm = 0.2, IdealRadius_mm = 5, RadialWear_mm = 0.01 };
		env.StrokeLimitXyz_mm = new box3d_t(new vec3d_t(-500, -400, -300), new vec3d_t(500, 400, 0));
		env.StrokeLimitAbc_rad = new box3d_t(new vec3d_t(-1, -2, -3), new vec3d_t(1, 2, 3));
		env.MaxRotarySpeedABC_radds = new vec3d_t(1, 2, 3);
		// This is set in mm/min and is read back below as 200 mm/s (12000 / 60).
		env.RapidFeedrate_mmdmin = 12000;
		env.ToolingTime = TimeSpan.FromSeconds(4.5);
		env.ConfigurationTable["Straight_estimatePolicy"] = 1;
		env.ConfigurationTable["Extra"] = 7;

		var back = Reload(env);

		Assert.Equal(CncBrand.Fanuc, back.CncBrand);
		// The loaded table keeps its full set of 15 ISO entries, not just the G55 written above.
		Assert.Equal(15, back.IsoCoordinateTable.Count);
		Assert.Equal(new vec3d_t(1, 2, 3), back.IsoCoordinateTable["G55"]);
		// Only tool 7 was added, so the loaded table has exactly one row.
		var row = Assert.Single(back.MillingToolOffsetTable).Value;
		Assert.Equal((5, 0.01, 100, 0.2), (row.IdealRadius_mm, row.RadialWear_mm, row.IdealHeight_mm, row.AxialWear_mm));
		Assert.Equal(env.StrokeLimitXyz_mm.Min, back.StrokeLimitXyz_mm.Min);
		Assert.Equal(env.StrokeLimitXyz_mm.Max, back.StrokeLimitXyz_mm.Max);
		Near(env.StrokeLimitAbc_rad.Min, back.StrokeLimitAbc_rad.Min);
		Near(env.StrokeLimitAbc_rad.Max, back.StrokeLimitAbc_rad.Max);
		Near(new vec3d_t(1, 2, 3), back.MaxRotarySpeedABC_radds);
		Assert.Equal(200, back.RapidFeedrate_mmds, 9);
		Assert.Equal(TimeSpan.FromSeconds(4.5), back.ToolingTime);
		Assert.Equal(new Dictionary<string, int> { ["Straight_estimatePolicy"] = 1, ["Extra"] = 7 }, back.ConfigurationTable);
	}

	[Fact]
	public void HeidenhainSettingsSurviveTheFile()
	{
		var env = TestEnv.Load(CncBrand.Heidenhain);
		// 'C' maps to direction index 2, which is the value asserted after the reload.
		env.HeidenhainMasterAxisChar = 'C';
		env.HeidenhainDatumPresetTable[3] = new vec3d_t(10, 0, 0);
		env.HeidenhainDatumShiftTable[2] = new vec3d_t(1, 2, 3);
		// Loading replaces the whole table, so a key missing from the file stays missing.
		env.HeidenhainDatumShiftTable.Remove(20);

		var back = Reload(env);

		Assert.Equal(CncBrand.Heidenhain, back.CncBrand);
		Assert.Equal(2, back.HeidenhainMasterAxisDir);
		Assert.Equal(env.HeidenhainDatumPresetTable, back.HeidenhainDatumPresetTable);
		Assert.Equal(env.HeidenhainDatumShiftTable, back.HeidenhainDatumShiftTable);
		Assert.False(back.HeidenhainDatumShiftTable.ContainsKey(20));
	}

	[Fact]
	public void OlderNamesLoad()
	{
		var legacy = TestEnv.Load(CncBrand.Fanuc,
			new XElement("xyzStrokeLimit_mm", Box(10, -10)),
			new XElement("AbcStrokeLimit_rad", Box(-90, 90)),
			new XElement("ToolingTime_s", 2.5));
		// A reversed box under an older name becomes infinite.
		Assert.Equal(box3d_t.InfiniteBox.Min, legacy.StrokeLimitXyz_mm.Min);
		Assert.Equal(box3d_t.InfiniteBox.Max, legacy.StrokeLimitXyz_mm.Max);
		// The older ABC element holds degrees despite its name.
		Near(vec3d_t.All(Math.PI / 2), legacy.StrokeLimitAbc_rad.Max);
		Assert.Equal(TimeSpan.FromSeconds(2.5), legacy.ToolingTime);

		// The other older XYZ name, given a proper box, is read as written: max 10 on each axis.
		var older = TestEnv.Load(CncBrand.Fanuc, new XElement("xyz_StrokeLimit_mm", Box(-10, 10)));
		Assert.Equal(vec3d_t.All(10), older.StrokeLimitXyz_mm.Max);

		// Under the current name a reversed box is kept as read.
		var current = TestEnv.Load(CncBrand.Fanuc, new XElement("StrokeLimitXyz_mm", Box(10, -10)));
		Assert.Equal(vec3d_t.All(10), current.StrokeLimitXyz_mm.Min);
	}

	[Fact]
	public void FileErrorsThrow()
	{
		HardNcEnv.Reg();
		var noRapid = new XElement(HardNcEnv.XName,
			new XElement("HomeMc", "0,0,0"),
			new XElement("EnableShortestRotary", true));
		// An environment element with no rapid feedrate fails during construction with
		// NullReferenceException.
		Assert.Throws<NullReferenceException>(() => new HardNcEnv(noRapid, "", null, null));
		// A letter or an empty value for the master axis direction throws ArgumentException while
		// loading.
		Assert.Throws<ArgumentException>(() => TestEnv.Load(CncBrand.Heidenhain, new XElement("HeidenhainMasterAxisDir", "X")));
		Assert.Throws<ArgumentException>(() => TestEnv.Load(CncBrand.Heidenhain, new XElement("HeidenhainMasterAxisDir", "")));
	}

	[Fact]
	public void EachMakeGetsItsDefaultConfigurationWithoutOverwriting()
	{
		Assert.Equal(0, TestEnv.Load(CncBrand.Fanuc).ConfigurationTable["Straight_estimatePolicy"]);
		Assert.Equal(5000, TestEnv.Load(CncBrand.Syntec).ConfigurationTable["ShaftAxisCount"]);
		Assert.Equal(1, TestEnv.Load(CncBrand.Heidenhain).ConfigurationTable["HeidenhainMasterAxisDir"]);

		// A loaded table keeps its own value for the make's default key (2, not 0) and keeps its
		// extra keys.
		var loaded = TestEnv.Load(CncBrand.Fanuc, Config(("Straight_estimatePolicy", 2), ("Other", 9)));
		Assert.Equal(new Dictionary<string, int> { ["Straight_estimatePolicy"] = 2, ["Other"] = 9 }, loaded.ConfigurationTable);

		// If the file lacks the make's key, the default 5000 is added next to the loaded entry.
		var missing = TestEnv.Load(CncBrand.Syntec, Config(("Other", 9)));
		Assert.Equal(new Dictionary<string, int> { ["ShaftAxisCount"] = 5000, ["Other"] = 9 }, missing.ConfigurationTable);

		// Switching the make adds the new make's entry and keeps the old one.
		loaded.CncBrand = CncBrand.Heidenhain;
		Assert.Equal(2, loaded.ConfigurationTable["Straight_estimatePolicy"]);
		Assert.Equal(1, loaded.ConfigurationTable["HeidenhainMasterAxisDir"]);
	}

	[Fact]
	public void MasterAxisCharMapsAbc()
	{
		var env = TestEnv.Load(CncBrand.Heidenhain);
		// A, B and C map to 0, 1 and 2 in both directions. Any other letter throws on set, and a
		// direction outside 0 to 2 throws on get.
		foreach (var (c, dir) in new[] { ('A', 0), ('B', 1), ('C', 2) })
		{
			env.HeidenhainMasterAxisChar = c;
			Assert.Equal(dir, env.HeidenhainMasterAxisDir);
			Assert.Equal(c, env.HeidenhainMasterAxisChar);
		}
		Assert.Throws<ArgumentException>(() => env.HeidenhainMasterAxisChar = 'X');
		env.HeidenhainMasterAxisDir = 3;
		Assert.Throws<ArgumentException>(() => env.HeidenhainMasterAxisChar);
	}

	[Fact]
	public void StrokeLimitReportsEveryAxisOutOfRange()
	{
		var env = TestEnv.Load();
		env.StrokeLimitXyz_mm = new box3d_t(vec3d_t.All(-100), vec3d_t.All(100));
		env.StrokeLimitAbc_rad = new box3d_t(vec3d_t.All(-Math.PI / 2), vec3d_t.All(Math.PI / 2));
		var progress = new ListProgress();

		// X at 150 and A at π are both outside the ±100 mm and ±π/2 rad limits, so both axes are
		// reported, not just the first. The A value and its limits appear in degrees in the
		// message (π gives 180, ±π/2 gives ±90).
		Assert.False(env.CheckStrokeLimit(new dvec3d_t(150, 0, 0, Math.PI, 0, 0), progress));

		Assert.Equal(new[] { "X axis out off stroke limit(150/-100~100)!", "A axis out off stroke limit(180/-90~90)!" },
			progress.Messages.Select(m => m.Text));
		Assert.All(progress.Messages, m => Assert.Equal(MessageSeverity.Error, m.Severity));
		// A passing check adds no message, so the count stays at the two from the failing check.
		Assert.True(env.CheckStrokeLimit(new dvec3d_t(50, -50, 0, 0.5, 0, -0.5), progress));
		Assert.Equal(2, progress.Messages.Count);
	}

	[Fact]
	public void StrokeLimitBoundsAreInclusiveAndNanPasses()
	{
		var env = TestEnv.Load();
		env.StrokeLimitXyz_mm = new box3d_t(vec3d_t.All(-100), vec3d_t.All(100));
		env.StrokeLimitAbc_rad = new box3d_t(vec3d_t.All(-1), vec3d_t.All(1));
		var progress = new ListProgress();
		// Values equal to a bound pass, and NaN components are not reported.
		Assert.True(env.CheckStrokeLimit(new dvec3d_t(100, -100, double.NaN, 1, -1, double.NaN), progress));
		Assert.Empty(progress.Messages);
		// A loaded environment without limits accepts any position.
		Assert.True(TestEnv.Load().CheckStrokeLimit(new dvec3d_t(1e9, -1e9, 0, 100, 0, 0), progress));
	}

	[Fact]
	public void SolverSetsAttacherAndRotaryAxes()
	{
		var env = TestEnv.Load();
		// The three flags become IsAxisExisted for indices 0, 1 and 2 in order, and the vector
		// becomes the attacher position.
		env.XyzabcSolver = new XyzabcSolver(true, false, true, new vec3d_t(0, 0, 100));
		Assert.Equal(new vec3d_t(0, 0, 100), env.AttacherAtMcZeroOnTableCoordinate);
		Assert.Equal(new[] { true, false, true }, new[] { 0, 1, 2 }.Select(env.IsAxisExisted));
	}

	[Fact]
	public void NoSolverClearsAttacherAndBadAxisThrows()
	{
		var env = TestEnv.Load();
		env.XyzabcSolver = new XyzabcSolver(true, true, true, new vec3d_t(0, 0, 100));
		// Removing the solver clears the attacher and reports no rotary axis. Index 3 is out of
		// range and throws.
		env.XyzabcSolver = null;
		Assert.Null(env.AttacherAtMcZeroOnTableCoordinate);
		Assert.Equal(new[] { false, false, false }, new[] { 0, 1, 2 }.Select(env.IsAxisExisted));
		Assert.Throws<Exception>(() => env.IsAxisExisted(3));
	}
}
