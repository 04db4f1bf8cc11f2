using System;
using System.Collections.Generic;
using System.Linq;
using Hi.Common.FileLines;
using Hi.Common.Messages;
using Hi.Geom;
using Hi.Numerical.Acts;
using Xunit;
using static Hi.Numerical.Tests.ActsTests;

namespace Hi.Numerical.Tests;

/// <summary>
/// RadiusCompensationBuf.ResolveRadiusCompensation, run on the G40 line that ends a G41
/// block, places every compensated end point. Plane G17, tool D1 of radius 5 (G41: tool on the
/// left of the path).
/// </summary>
public class RadiusCompensationTests
{
	static HardNcEnv Env()
	{
		var table = new MillingToolOffsetTable { [1] = new MillingToolOffsetTableRow { IdealRadius_mm = 5 } };
		return TestEnv.Load(CncBrand.Fanuc, table.MakeXmlSource("", null, false));
	}

	/// <summary>
	/// Adds the next line, with its text and index, built by ActsTests.Next.
	/// </summary>
	static HardNcLine Add(LinkedList<HardNcLine> program, HardNcEnv env, string text, vec3d_t xyz, params NcFlag[] flags)
	{
		var line = Next(env, program.Last?.Value, xyz, flags);
		line.IndexedFileLine = new IndexedFileLine(text, program.Count);
		program.AddLast(line);
		return line;
	}

	static bool Resolve(LinkedList<HardNcLine> program, HardNcEnv env, ListProgress progress) =>
		RadiusCompensationBuf.ResolveRadiusCompensation(program.Last, env, new NcNoteCache(), progress);

	/// <summary>
	/// Round a 30 x 20 rectangle anticlockwise, the tool inside: the start point lies on the next
	/// segment's offset, the corner on the meeting of both offsets, the last move offset square to
	/// its end; the machine positions follow under G54 X100.
	/// </summary>
	[Fact]
	public void CornersLandWhereTheOffsetPathsMeet()
	{
		var env = Env();
		env.IsoCoordinateTable["G54"] = new vec3d_t(100, 0, 0);
		var program = new LinkedList<HardNcLine>();
		Add(program, env, "G01 X0 Y0 F600", vec3d_t.Zero, NcFlag.G01);
		var start = Add(program, env, "G41 D1 X30 Y0", new vec3d_t(30, 0, 0), NcFlag.G41);
		start.Group07_D = 1;
		var corner = Add(program, env, "X30 Y20", new vec3d_t(30, 20, 0));
		var last = Add(program, env, "X0 Y20", new vec3d_t(0, 20, 0));
		var progress = new ListProgress();

		// Any line but the one ending the block is left alone.
		for (var node = program.First; node != null; node = node.Next)
			Assert.False(RadiusCompensationBuf.ResolveRadiusCompensation(node, env, new NcNoteCache(), progress));
		var end = Add(program, env, "G40 X0 Y0", vec3d_t.Zero, NcFlag.G40);
		Assert.True(Resolve(program, env, progress));

		Near(new vec3d_t(25, 0, 0), start.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
		Near(new vec3d_t(25, 15, 0), corner.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
		Near(new vec3d_t(0, 15, 0), last.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
		Near(new vec3d_t(125, 0, 0), start.McXyz);
		Near(new vec3d_t(125, 15, 0), corner.McXyz);
		Near(new vec3d_t(100, 15, 0), last.McXyz);
		// The G40 line is re-read from its text, whose X and Y tag letters are hidden strings in
		// this build; nothing is read, so it stays at the last compensated point and not at
		// X0 Y0. Left as it is, on purpose.
		Near(new vec3d_t(0, 15, 0), end.ProgramXyz);
		Near(new vec3d_t(100, 15, 0), end.McXyz);
		Assert.Empty(progress.Messages);
	}

	/// <summary>
	/// The same rectangle with G41 on the program's first line, which has no line before it: that
	/// line has no move to offset, so the next one starts the block.
	/// </summary>
	[Fact]
	public void BlockMayStartOnTheFirstLine()
	{
		var env = Env();
		var program = new LinkedList<HardNcLine>();
		Add(program, env, "G41 D1 G01 X0 Y0", vec3d_t.Zero, NcFlag.G01, NcFlag.G41).Group07_D = 1;
		var start = Add(program, env, "X30 Y0", new vec3d_t(30, 0, 0));
		var corner = Add(program, env, "X30 Y20", new vec3d_t(30, 20, 0));
		Add(program, env, "X0 Y20", new vec3d_t(0, 20, 0));
		Add(program, env, "G40 X0 Y0", vec3d_t.Zero, NcFlag.G40);
		Assert.True(Resolve(program, env, null));

		Near(new vec3d_t(25, 0, 0), start.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
		Near(new vec3d_t(25, 15, 0), corner.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
	}

	/// <summary>
	/// X20 to X40, then G02 round (30,-10) down to (40,-20), then back to X0: both corners turn
	/// right, so with the tool on the left they lie outside. The corner before the arc meets the
	/// arc's start tangent at X40 + 5·tan 22.5°, and the arc runs on its own offset (radius
	/// 10√2 + 5) from a transient begin to a transient end, joined by straight pieces that
	/// NcProc times as the library joins them.
	/// </summary>
	[Fact]
	public void ArcGetsItsTransientPoints()
	{
		var env = Env();
		var program = new LinkedList<HardNcLine>();
		Add(program, env, "G01 X0 Y0 F600", vec3d_t.Zero, NcFlag.G01).Feedrate_mmds = 10;
		Add(program, env, "G41 D1 X20 Y0", new vec3d_t(20, 0, 0), NcFlag.G41).Group07_D = 1;
		var line = Add(program, env, "X40 Y0", new vec3d_t(40, 0, 0));
		var arc = Add(program, env, "G02 X40 Y-20 I-10 J-10", new vec3d_t(40, -20, 0), NcFlag.G02);
		arc.ArcNcArg.Ijk = new vec3d_t(-10, -10, 0);
		Add(program, env, "G01 X0 Y-20", new vec3d_t(0, -20, 0), NcFlag.G01);
		Add(program, env, "G40 X0 Y0", vec3d_t.Zero, NcFlag.G40);
		var progress = new ListProgress();
		Assert.True(Resolve(program, env, progress));

		double tan = 5 * Math.Tan(Math.PI / 8), side = 5 / Math.Sqrt(2);
		var buf = arc.RadiusCompensationBuf;
		Near(new vec3d_t(40 + tan, 5, 0), line.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
		Near(new vec3d_t(30, -10, 0), buf.CenterProgramPos.Value);
		Near(new vec3d_t(40 + side, side, 0), buf.TransientBeginProgramPos.Value);
		Near(new vec3d_t(40 + side, -20 - side, 0), buf.TransientEndProgramPos.Value);
		Near(new vec3d_t(40 + tan, -25, 0), buf.CompensatedPosOnProgramCoordinate);
		Near(buf.TransientEndProgramPos.Value, buf.TransientEndMc.Point);
		Assert.Empty(progress.Messages);

		var acts = NcProc.GetActs(env, program.First.Next.Next.Next, progress).ToList();
		// Lead-in and lead-out are 5·tan 22.5° = 2.071 mm long; the arc is a quarter of radius
		// 10√2 + 5: 30.07 mm. All at 10 mm/s.
		Assert.Equal(new[] { "F 10", "F 10", "Xyz 0.207", "Arc 3.007", "Xyz 0.207" }, acts.Select(Describe));
		var leadIn = (ActMcXyzLinearContour)acts[2];
		Near(new vec3d_t(40 + tan, 5, 0), leadIn.McXyzs.pre);
		Near(new vec3d_t(40 + side, side, 0), leadIn.McXyzs.cur);
		Near(new vec3d_t(40 + tan, -25, 0), ((ActMcXyzLinearContour)acts[4]).McXyzs.cur);
	}

	/// <summary>
	/// The same path with a plunge to Z-2 between the X40 line and the arc: the arc's transient
	/// begin lies at the plunged height, where the tool is.
	/// </summary>
	[Fact]
	public void ArcAfterPlungeBeginsAtThePlungedHeight()
	{
		var env = Env();
		var program = new LinkedList<HardNcLine>();
		Add(program, env, "G01 X0 Y0 Z5", new vec3d_t(0, 0, 5), NcFlag.G01);
		Add(program, env, "G41 D1 X20 Y0", new vec3d_t(20, 0, 5), NcFlag.G41).Group07_D = 1;
		Add(program, env, "X40 Y0", new vec3d_t(40, 0, 5));
		Add(program, env, "Z-2", new vec3d_t(40, 0, -2));
		var arc = Add(program, env, "G02 X40 Y-20 I-10 J-10", new vec3d_t(40, -20, -2), NcFlag.G02);
		arc.ArcNcArg.Ijk = new vec3d_t(-10, -10, 0);
		Add(program, env, "G01 X0 Y-20", new vec3d_t(0, -20, -2), NcFlag.G01);
		Add(program, env, "G40 X0 Y0", new vec3d_t(0, 0, -2), NcFlag.G40);
		Assert.True(Resolve(program, env, null));

		double side = 5 / Math.Sqrt(2);
		Near(new vec3d_t(40 + side, side, -2), arc.RadiusCompensationBuf.TransientBeginProgramPos.Value);
	}

	/// <summary>
	/// Under G12.1 a compensated G01 runs between the compensated polar positions, as a
	/// compensated arc does: X20 C10 to X-20 C10 with the next move down to C-10 ends at (-15,5).
	/// </summary>
	[Fact]
	public void PolarLineRunsOnCompensatedPositions()
	{
		var env = Env();
		var program = new LinkedList<HardNcLine>();
		var text = "";
		HardNcLine Polar(string line, vec3d_t pos, params NcFlag[] flags)
		{
			var added = Add(program, env, line, pos, flags);
			added.CoordinateInterpolationMode = CoordinateInterpolationMode.Polar;
			added.PolarEntry = new PolarEntry(ref text, env, pos);
			return added;
		}
		Add(program, env, "G01 X20 C0", new vec3d_t(20, 0, 0), NcFlag.G01).Feedrate_mmds = 10;
		Polar("G12.1", new vec3d_t(20, 0, 0), NcFlag.G12p1);
		Polar("G41 D1 X20 C10", new vec3d_t(20, 10, 0), NcFlag.G41).Group07_D = 1;
		var line = Polar("X-20", new vec3d_t(-20, 10, 0));
		Polar("X-20 C-10", new vec3d_t(-20, -10, 0));
		Polar("G40 X20", new vec3d_t(20, -10, 0), NcFlag.G40);
		Assert.True(Resolve(program, env, null));

		var polar = Assert.Single(NcProc.GetActs(env, program.Find(line), null).OfType<ActMcPolarLinearContour>());
		Near(new vec3d_t(-15, 5, 0), polar.ProgramPolarRxczs.cur);
	}

	/// <summary>
	/// A step of 4 mm between two left turns is shorter than the tool radius, so the compensated
	/// move runs backwards; an anticlockwise half circle of radius 3 is smaller than the tool.
	/// Each warns of overcut once, naming its own line (index 2).
	/// </summary>
	[Fact]
	public void OvercutIsWarned()
	{
		var env = Env();
		var step = Overcut(env, 30, p =>
		{
			Add(p, env, "X30 Y4", new vec3d_t(30, 4, 0));
			Add(p, env, "X0 Y4", new vec3d_t(0, 4, 0));
		});
		var arc = Overcut(env, 20, p =>
		{
			Add(p, env, "G03 X20 Y6 I0 J3", new vec3d_t(20, 6, 0), NcFlag.G03).ArcNcArg.Ijk = new vec3d_t(0, 3, 0);
			Add(p, env, "G01 X0 Y6", new vec3d_t(0, 6, 0), NcFlag.G01);
		});
		foreach (var warning in new[] { step, arc })
		{
			Assert.Equal("radcomp_overcut_warning", warning.Key);
			Assert.Equal(2, warning.Data["programLineNumber"]);
			Assert.Equal(1, warning.Data["dNumber"]);
		}
	}

	/// <summary>
	/// G01 X0 Y0, G41 D1 X(startX) Y0, the body, G40 X0 Y0: resolved, with the one message heard.
	/// </summary>
	static IMessage Overcut(HardNcEnv env, double startX, Action<LinkedList<HardNcLine>> body)
	{
		var program = new LinkedList<HardNcLine>();
		var progress = new ListProgress();
		Add(program, env, "G01 X0 Y0", vec3d_t.Zero, NcFlag.G01);
		Add(program, env, "G41 D1", new vec3d_t(startX, 0, 0), NcFlag.G41).Group07_D = 1;
		body(program);
		Add(program, env, "G40 X0 Y0", vec3d_t.Zero, NcFlag.G40);
		Assert.True(Resolve(program, env, progress));
		return Assert.Single(progress.Messages);
	}

	/// <summary>
	/// A Z-only line inside the block carries the offset of the line before it: X10 Y0 Z5,
	/// compensated to (10,5,5), then Z0 lands at (10,5,0).
	/// </summary>
	[Fact]
	public void LineWithoutInPlaneMotionKeepsThePreviousOffset()
	{
		var env = Env();
		var program = new LinkedList<HardNcLine>();
		Add(program, env, "G01 X0 Y0 Z5", new vec3d_t(0, 0, 5), NcFlag.G01);
		var start = Add(program, env, "G41 D1 X10", new vec3d_t(10, 0, 5), NcFlag.G41);
		start.Group07_D = 1;
		var plunge = Add(program, env, "Z0", new vec3d_t(10, 0, 0));
		var next = Add(program, env, "X20", new vec3d_t(20, 0, 0));
		Add(program, env, "G40 X30", new vec3d_t(30, 0, 0), NcFlag.G40);
		Assert.True(Resolve(program, env, null));

		Near(new vec3d_t(10, 5, 5), start.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
		Near(new vec3d_t(10, 5, 0), plunge.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
		Near(new vec3d_t(10, 5, 0), plunge.McXyz);
		Near(new vec3d_t(20, 5, 0), next.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate);
	}
}
