using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Hi.Common;
using Hi.Geom;
using Hi.Numerical.Acts;
using Hi.Numerical.Xyzabc;
using Xunit;

namespace Hi.Numerical.Tests;

/// <summary>
/// NcProc.GetActs turns each line of a program, with the line before it, into timed acts.
/// The test environment rapids at 100 mm/s and its home is the machine origin.
/// </summary>
public class ActsTests
{
	/// <summary>
	/// The next line of a program, as the block reader would leave it: the previous line's modal
	/// state, F, S, D and H carried over with its one-shot flags cleared, then the given flags set
	/// and, when given, the absolute XYZ words written and the machine position resolved from them.
	/// </summary>
	internal static HardNcLine Next(HardNcEnv env, HardNcLine pre, vec3d_t? xyz, params NcFlag[] flags)
	{
		var line = new HardNcLine(env);
		if (pre != null)
		{
			line.NcFlagBitArray = new BitArray(pre.NcFlagBitArray).ResetOneShotFlag();
			line.Feedrate_mmds = pre.Feedrate_mmds;
			line.SpindleSpeed_rpm = pre.SpindleSpeed_rpm;
			line.Group07_D = pre.Group07_D;
			line.Group08_H = pre.Group08_H;
			line.ProgramXyz = pre.ProgramXyz;
		}
		foreach (var flag in flags)
		{
			if (flag.GetNcLifeCycleMode() == NcLifeCycleMode.Modal && NcFlagUtil.GetNcGroupType(flag) != null)
				line.NcFlagBitArray.ModalExclusiveAssign(flag);
			else
				line.NcFlagBitArray[(int)flag] = true;
		}
		if (xyz is vec3d_t p)
		{
			line.ProgramXyz = p;
			line.SyntaxXyz = p;
		}
		line.McXyzabc = line.GetMcByProgramPos(line.ProgramXyz, env, null, null, out _);
		return line;
	}

	internal static void Near(vec3d_t expected, vec3d_t actual) =>
		Assert.True((expected - actual).Length < 1e-6, $"expected {expected}, got {actual}");

	/// <summary>
	/// One short word per act: its kind and its rate or its duration in seconds (3 decimals).
	/// </summary>
	internal static string Describe(IAct act)
	{
		string Secs(IActDuration d) => Math.Round(d.ActDuration.TotalSeconds, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
		return act switch
		{
			ActCooling a => $"Cooling {a.IsCoolingOn}",
			ActSpindleDirection a => $"Spindle {a.SpindleDirection}",
			ActSpindleSpeed a => FormattableString.Invariant($"S {a.SpindleSpeed_rpm}"),
			ActRapid a => FormattableString.Invariant($"Rapid {a.Feedrate_mmds}"),
			ActFeedrate a => FormattableString.Invariant($"F {a.Feedrate_mmds}"),
			ActMcXyzabcLinearContour a => "Xyzabc " + Secs(a),
			ActMcXyzLinearContour a => "Xyz " + Secs(a),
			ActMcXyzSpiralContour a => "Arc " + Secs(a),
			ActClLinearMcXyzabcContour a => "Cl " + Secs(a),
			ActMcPolarLinearContour a => "Polar " + Secs(a),
			ActDelay a => "Delay " + Secs(a),
			ActToolingStep a => "Tool " + Secs(a),
			_ => act.GetType().Name,
		};
	}

	/// <summary>
	/// Machine XYZ at the begin and end of a straight move.
	/// </summary>
	static (vec3d_t Begin, vec3d_t End) Ends(IAct act) => act switch
	{
		ActMcXyzabcLinearContour a => (a.McXyzabcs.pre.Point, a.McXyzabcs.cur.Point),
		ActMcXyzLinearContour a => (a.McXyzs.pre, a.McXyzs.cur),
		_ => throw new ArgumentException(act.ToString()),
	};

	static List<IAct> Acts(HardNcEnv env, HardNcLine pre, HardNcLine cur, ListProgress progress = null) =>
		NcProc.GetActs(env, pre, cur, progress).ToList();

	[Fact]
	public void ProgramTurnsIntoTimedActsLineByLine()
	{
		var env = TestEnv.Load();
		var program = new LinkedList<HardNcLine>();
		// N1 M08 M03 S1000 G00 X10 Y0 Z0 F600: from home, 10 mm at the rapid 100 mm/s.
		var n1 = Next(env, null, new vec3d_t(10, 0, 0), NcFlag.Cooling, NcFlag.SpindleCw);
		n1.SpindleSpeed_rpm = 1000;
		n1.Feedrate_mmds = 10;
		program.AddLast(n1);
		// N2 G03 X0 Y10 I-10 J0: a quarter circle of radius 10 about the origin, 5π mm at 10 mm/s.
		var n2 = Next(env, n1, new vec3d_t(0, 10, 0), NcFlag.G03);
		n2.ArcNcArg.Ijk = new vec3d_t(-10, 0, 0);
		program.AddLast(n2);
		// N3 M09 M05 G01 X3 Y14: a move of (3,4,0), length 5 at 10 mm/s.
		var n3 = Next(env, n2, new vec3d_t(3, 14, 0), NcFlag.G01, NcFlag.SpindleStop);
		n3.NcFlagBitArray[(int)NcFlag.Cooling] = false;
		program.AddLast(n3);

		var progress = new ListProgress();
		var acts = new List<List<IAct>>();
		for (var node = program.First; node != null; node = node.Next)
			acts.Add(NcProc.GetActs(env, node, progress).ToList());

		Assert.Equal(new[] { "Cooling True", "Spindle CW", "S 1000", "Rapid 100", "Rapid 100", "Xyzabc 0.1", "F 10" }, acts[0].Select(Describe));
		Assert.Equal(new[] { "F 10", "F 10", "Arc 1.571" }, acts[1].Select(Describe));
		// A stopped spindle is Stop whatever S holds.
		Assert.Equal(new[] { "Cooling False", "Spindle Stop", "S 1000", "F 10", "F 10", "Xyzabc 0.5" }, acts[2].Select(Describe));

		// The first line starts from the environment's initial line, at home.
		Near(vec3d_t.Zero, Ends(acts[0][5]).Begin);
		var arc = Assert.IsType<ActMcXyzSpiralContour>(acts[1][2]);
		Near(vec3d_t.Zero, arc.ProgramCenter);
		Assert.Equal(0.5 * Math.PI, arc.ActDuration.TotalSeconds, 6);
		Assert.Equal(0.5, ((IActDuration)acts[2][5]).ActDuration.TotalSeconds, 9);
		Near(new vec3d_t(0, 10, 0), Ends(acts[2][5]).Begin);
		Near(new vec3d_t(3, 14, 0), Ends(acts[2][5]).End);
		Assert.Empty(progress.Messages);
	}

	/// <summary>
	/// An arc's time is its length over the feed: clockwise the long way, a closed circle as one
	/// turn, R with L adding turns, a helix with its rise; unequal radii warn; no feed throws.
	/// </summary>
	[Fact]
	public void ArcTakesItsLengthOverTheFeed()
	{
		var env = TestEnv.Load();
		ActMcXyzSpiralContour Arc(vec3d_t end, NcFlag g, Action<HardNcLine> set, ListProgress progress = null)
		{
			var pre = Next(env, null, new vec3d_t(10, 0, 0), NcFlag.G01);
			pre.Feedrate_mmds = 10;
			var cur = Next(env, pre, end, g);
			cur.ArcNcArg.Ijk = new vec3d_t(-10, 0, 0);
			set?.Invoke(cur);
			return Assert.Single(Acts(env, pre, cur, progress).OfType<ActMcXyzSpiralContour>());
		}
		// G02 from (10,0) to (0,10) about the origin goes three quarters round: 15π mm.
		Assert.Equal(1.5 * Math.PI, Arc(new vec3d_t(0, 10, 0), NcFlag.G02, null).ActDuration.TotalSeconds, 6);
		// Begin and end alike: one full turn, 2π·10 / 10.
		var circle = Arc(new vec3d_t(10, 0, 0), NcFlag.G03, null);
		Assert.Equal(1, circle.Turns);
		Assert.Equal(2 * Math.PI, circle.ActDuration.TotalSeconds, 6);
		// G03 R10 L2: the quarter plus one more turn.
		var repeated = Arc(new vec3d_t(0, 10, 0), NcFlag.G03, l => l.ArcNcArg = new() { R = 10, RepeatCount = 2 });
		Near(vec3d_t.Zero, repeated.ProgramCenter);
		Assert.Equal(2.5 * Math.PI, repeated.ActDuration.TotalSeconds, 6);
		// A helix rising 5 over the quarter: sqrt((5π)² + 5²) mm.
		Assert.Equal(Math.Sqrt(25 * Math.PI * Math.PI + 25) / 10, Arc(new vec3d_t(0, 10, 5), NcFlag.G03, null).ActDuration.TotalSeconds, 6);
		// End radius 12 against begin radius 10: warned, the act still made.
		var progress = new ListProgress();
		Arc(new vec3d_t(0, 12, 0), NcFlag.G03, null, progress);
		Assert.Single(progress.Messages);
		Assert.Throws<Exception>(() => Arc(new vec3d_t(0, 10, 0), NcFlag.G03, l => l.Feedrate_mmds = 0));
	}

	/// <summary>
	/// Under "Straight_estimatePolicy" 0 (Fanuc's default) a rapid is one straight move; otherwise
	/// each axis runs at the rapid rate by itself and the move is cut where an axis finishes.
	/// </summary>
	[Fact]
	public void RapidIsStraightUnderPolicy0ElsePerAxisPieces()
	{
		List<IAct> Rapid(HardNcEnv env) => Acts(env, Next(env, null, vec3d_t.Zero), Next(env, null, new vec3d_t(10, 20, 0)));

		var straight = Rapid(TestEnv.Load());
		Assert.Equal(new[] { "Rapid 100", "Rapid 100", "Xyzabc 0.224", "F 0" }, straight.Select(Describe));

		var policy1 = new XElement("ConfigurationTable", new XElement("Data", new XAttribute("Key", "Straight_estimatePolicy"), 1));
		var pieces = Rapid(TestEnv.Load(CncBrand.Fanuc, policy1));
		// Still axes finish at 0 s (a zero-length first piece), X at 0.1 s, Y at 0.2 s.
		Assert.Equal(new[] { "Rapid 100", "Rapid 100", "Xyzabc 0", "Xyzabc 0.1", "Xyzabc 0.1", "F 0" }, pieces.Select(Describe));
		Near(new vec3d_t(10, 10, 0), Ends(pieces[3]).End);
		Near(new vec3d_t(10, 20, 0), Ends(pieces[4]).End);
		// The zero-length piece stays at the start, and the next piece begins there.
		Near(vec3d_t.Zero, Ends(pieces[2]).End);
		Near(vec3d_t.Zero, Ends(pieces[3]).Begin);
	}

	/// <summary>
	/// From (0,0,50) to a hole at X10 with R 2 and bottom Z-10 at F 5: rapid over, rapid to R,
	/// feed down, dwell, rapid out; G98 back to the initial plane, G99 to R, neither throws.
	/// Every move begins where the one before it ended.
	/// </summary>
	[Fact]
	public void G81RapidsFeedsDwellsThenRetracts()
	{
		var env = TestEnv.Load();
		var pre = Next(env, null, new vec3d_t(0, 0, 50));
		pre.Feedrate_mmds = 5;
		HardNcLine Hole(NcFlag? retract)
		{
			var cur = Next(env, pre, new vec3d_t(10, 0, -10), NcFlag.G81);
			cur.Group09NcArg = new() { DrillDepth = -10, RetractHeight = 2, DwellTime = 1.5 };
			cur.NcFlagBitArray[(int)NcFlag.G98] = false;
			if (retract is NcFlag r)
				cur.NcFlagBitArray[(int)r] = true;
			return cur;
		}

		var g98 = Acts(env, pre, Hole(NcFlag.G98));
		Assert.Equal(new[] { "Rapid 100", "Rapid 100", "Xyzabc 0.1", "Xyz 0.48", "F 5", "Xyz 2.4", "F 0", "Delay 1.5", "Rapid 100", "Xyz 0.6", "F 5" },
			g98.Select(Describe));
		AssertChain(g98, new vec3d_t(0, 0, 50), new vec3d_t(10, 0, 50));
		Assert.Equal("Xyz 0.12", Describe(Acts(env, pre, Hole(NcFlag.G99))[^2]));
		Assert.Throws<InternalException>(() => Acts(env, pre, Hole(null)));
	}

	/// <summary>
	/// G83 from R 2 to Z-10 (depth 12) with Q 5: two pecks, each back to R, the second rapiding down
	/// to the default 5 mm clearance above the first peck (R - 5 + 5 = R); then the rest of 2 mm,
	/// rapiding down to 5 mm above the second peck and feeding 7 mm; then the retract to the
	/// initial plane (G98), which begins at R, where the tool is.
	/// </summary>
	[Fact]
	public void G83PecksTwiceThenFeedsTheRest()
	{
		var env = TestEnv.Load();
		var pre = Next(env, null, new vec3d_t(0, 0, 50));
		pre.Feedrate_mmds = 5;
		var cur = Next(env, pre, new vec3d_t(10, 0, -10), NcFlag.G83);
		cur.Group09NcArg = new() { DrillDepth = -10, RetractHeight = 2, PeckDepth = 5 };

		var acts = Acts(env, pre, cur);
		var described = acts.Select(Describe).ToList();
		Assert.Equal(new[] {
			"Rapid 100", "Rapid 100", "Xyzabc 0.1", "Xyz 0.48",
			"F 5", "Xyz 1", "Rapid 100", "Xyz 0.05",
			"Rapid 100", "Xyz 0", "F 5", "Xyz 2", "Rapid 100", "Xyz 0.1",
			"Rapid 100", "Xyz 0.05", "F 5", "Xyz 1.4", "Rapid 100", "Xyz 0.12" }, described.Take(20));
		Assert.Equal(new[] { "Rapid 100", "F 5" }, new[] { described[20], described[22] });
		Near(new vec3d_t(10, 0, -3), Ends(acts[5]).End);
		Near(new vec3d_t(10, 0, -8), Ends(acts[11]).End);
		Near(new vec3d_t(10, 0, -3), Ends(acts[15]).End);
		AssertChain(acts, new vec3d_t(0, 0, 50), new vec3d_t(10, 0, 50));
	}

	/// <summary>
	/// The straight moves among the acts join end to begin, from start to end.
	/// </summary>
	static void AssertChain(IEnumerable<IAct> acts, vec3d_t start, vec3d_t end)
	{
		var at = start;
		foreach (var (begin, stop) in acts.Where(a => a is ActMcXyzabcLinearContour or ActMcXyzLinearContour).Select(Ends))
		{
			Near(at, begin);
			at = stop;
		}
		Near(end, at);
	}

	/// <summary>
	/// A tool change wins over the G01 mode: it rapids to the change position, then takes the
	/// environment's tooling time. G04 only dwells.
	/// </summary>
	[Fact]
	public void ToolChangeAndDwellWinOverTheMotionMode()
	{
		var env = TestEnv.Load(CncBrand.Fanuc, new XElement("ToolingTime", XmlConvert.ToString(TimeSpan.FromSeconds(7))));
		var pre = Next(env, null, vec3d_t.Zero, NcFlag.G01);
		pre.Feedrate_mmds = 10;

		var change = Next(env, pre, new vec3d_t(0, 0, 100), NcFlag.M06);
		change.ToolNumber = 5;
		var acts = Acts(env, pre, change);
		Assert.Equal(new[] { "F 10", "Rapid 100", "Xyzabc 1", "Tool 7" }, acts.Select(Describe));
		Assert.Equal(5, ((ActToolingStep)acts[3]).ToolNumber);

		var dwell = Next(env, pre, null, NcFlag.G04);
		dwell.PausingNcArg.TotalPauseTime = TimeSpan.FromSeconds(2.5);
		Assert.Equal(new[] { "F 10", "Delay 2.5" }, Acts(env, pre, dwell).Select(Describe));
	}

	/// <summary>
	/// G28 rapids straight to its intermediate point (a program position, here under G54 at
	/// X100), then to the reference point with each axis at the rapid rate.
	/// </summary>
	[Fact]
	public void G28GoesHomeThroughItsIntermediatePoint()
	{
		var env = TestEnv.Load();
		env.IsoCoordinateTable["G54"] = new vec3d_t(100, 0, 0);
		var pre = Next(env, null, vec3d_t.Zero);
		pre.Feedrate_mmds = 10;
		var cur = Next(env, pre, null, NcFlag.G28);
		cur.G28Arg.IntermediateNcXyz = new vec3d_t(0, 0, 20);
		cur.McXyz = vec3d_t.Zero;

		var acts = Acts(env, pre, cur);
		// Z 20 mm takes 0.2 s and X 100 mm 1 s, so the way home is cut at 0.2 s.
		Assert.Equal(new[] { "Rapid 100", "Rapid 100", "Xyzabc 0.2", "Xyzabc 0", "Xyzabc 0.2", "Xyzabc 0.8", "F 10" }, acts.Select(Describe));
		Near(new vec3d_t(100, 0, 0), Ends(acts[2]).Begin);
		Near(new vec3d_t(100, 0, 20), Ends(acts[2]).End);
		Near(vec3d_t.Zero, Ends(acts[5]).End);
	}

	/// <summary>
	/// G53 moves to a machine position at the modal rate; with P1 it rapids and the feed is then
	/// restored.
	/// </summary>
	[Fact]
	public void G53MovesOnMachineCoordinates()
	{
		var env = TestEnv.Load();
		env.IsoCoordinateTable["G54"] = new vec3d_t(100, 0, 0);
		var pre = Next(env, null, vec3d_t.Zero, NcFlag.G01);
		pre.Feedrate_mmds = 10;
		HardNcLine G53(params NcFlag[] flags)
		{
			var cur = Next(env, pre, null, flags);
			cur.McXyz = new vec3d_t(100, 0, 30);
			return cur;
		}

		var plain = Acts(env, pre, G53(NcFlag.G53));
		Assert.Equal(new[] { "F 10", "Xyz 3" }, plain.Select(Describe));
		Near(new vec3d_t(100, 0, 0), Ends(plain[1]).Begin);
		Near(new vec3d_t(100, 0, 30), Ends(plain[1]).End);
		Assert.Equal(new[] { "F 10", "Rapid 100", "Xyz 0.3", "F 10" },
			Acts(env, pre, G53(NcFlag.G53, NcFlag.G53WithP1Flag)).Select(Describe));
	}

	/// <summary>
	/// Under G43.4 a C turn of 90° with the attacher at X10 swings the cutter location, 100 below it
	/// (H1), from (10,0) to (0,10): √200 mm at 10 mm/s, slower than the C axis's 0.25 s. Under G43
	/// the same move is timed on the machine path, the 90° counted as 90 mm.
	/// </summary>
	[Fact]
	public void TcpmMoveIsTimedOnTheCutterLocation()
	{
		var table = new MillingToolOffsetTable { [1] = new MillingToolOffsetTableRow { IdealHeight_mm = 100 } };
		var env = TestEnv.Load(CncBrand.Fanuc, table.MakeXmlSource("", null, false));
		env.XyzabcSolver = new XyzabcSolver(false, false, true, vec3d_t.Zero);
		List<IAct> Turn(NcFlag heightMode)
		{
			var pre = Next(env, null, null, NcFlag.G01, heightMode);
			pre.Group08_H = 1;
			pre.Feedrate_mmds = 10;
			pre.McXyzabc = new dvec3d_t(10, 0, 0, 0, 0, 0);
			var cur = Next(env, pre, null);
			cur.McXyzabc = new dvec3d_t(10, 0, 0, 0, 0, Math.PI / 2);
			return Acts(env, pre, cur);
		}

		var tcpm = Turn(NcFlag.G43p4);
		Assert.Equal(new[] { "F 10", "F 10", "Cl 1.414" }, tcpm.Select(Describe));
		var cl = (ActClLinearMcXyzabcContour)tcpm[2];
		Assert.Equal(100, cl.CompensationHeight);
		Near(new vec3d_t(10, 0, -100), cl.Cls.pre);
		Assert.Equal(Math.Sqrt(200), (cl.Cls.cur - cl.Cls.pre).Length, 9);
		Assert.Equal(new[] { "F 10", "F 10", "Xyzabc 9" }, Turn(NcFlag.G43).Select(Describe));
	}

	/// <summary>
	/// Heidenhain M140 (retract along the tool axis) moves at the rapid rate, or at the feed when
	/// it carries its own F.
	/// </summary>
	[Fact]
	public void HeidenhainM140Retracts()
	{
		var env = TestEnv.Load(CncBrand.Heidenhain);
		env.XyzabcSolver = new XyzabcSolver(false, false, false, vec3d_t.Zero);
		var pre = Next(env, null, vec3d_t.Zero, NcFlag.G01);
		pre.Feedrate_mmds = 10;
		List<IAct> M140(params NcFlag[] flags)
		{
			var cur = Next(env, pre, null, flags);
			cur.McXyz = new vec3d_t(0, 0, 50);
			return Acts(env, pre, cur);
		}

		Assert.Equal(new[] { "F 10", "Rapid 100", "Xyz 0.5" }, M140(NcFlag.HeidenhainM140).Select(Describe));
		Assert.Equal(new[] { "F 10", "F 10", "Xyz 5" }, M140(NcFlag.HeidenhainM140, NcFlag.HeidenhainM140InitiativeF).Select(Describe));
	}

	/// <summary>
	/// The G12.1 line itself makes no move; the G01 after it runs on polar program positions,
	/// radius 10 to 4 at 10 mm/s, at the height of the work offset (G54 Z50).
	/// </summary>
	[Fact]
	public void PolarLineRunsOnPolarPositions()
	{
		var env = TestEnv.Load();
		env.IsoCoordinateTable["G54"] = new vec3d_t(0, 0, 50);
		var text = "";
		var pre = Next(env, null, new vec3d_t(10, 0, 0), NcFlag.G01);
		pre.Feedrate_mmds = 10;
		var on = Next(env, pre, null, NcFlag.G12p1);
		on.CoordinateInterpolationMode = CoordinateInterpolationMode.Polar;
		on.PolarEntry = new PolarEntry(ref text, env, new vec3d_t(10, 0, 0));
		var move = Next(env, on, null);
		move.CoordinateInterpolationMode = CoordinateInterpolationMode.Polar;
		move.PolarEntry = new PolarEntry(ref text, env, new vec3d_t(4, 0, 0));

		Assert.Equal(new[] { "F 10" }, Acts(env, pre, on).Select(Describe));
		var acts = Acts(env, on, move);
		Assert.Equal(new[] { "F 10", "Polar 0.6" }, acts.Select(Describe));
		var polar = (ActMcPolarLinearContour)acts[1];
		Assert.Equal(50, polar.Height);
		Near(new vec3d_t(10, 0, 0), polar.ProgramPolarRxczs.pre);
		Near(new vec3d_t(4, 0, 0), polar.ProgramPolarRxczs.cur);
		Near(new vec3d_t(10, 0, 50), polar.BeginMcXyzabc.Point);
	}
}
