using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Hi.Geom;
using Hi.Numerical;
using Hi.Numerical.Acts;

// 1. The licence check: without a key the environment refuses to be built.
try
{
	_ = new HardNcEnv(CncBrand.Fanuc);
}
catch (UnauthorizedAccessException e)
{
	Console.WriteLine($"new HardNcEnv(...) refused: {e.Message}");
}

// 2. An environment loaded the way a saved one is: home at Z 50, rapid 6000 mm/min (100 mm/s),
// tool change 5 s, all work offsets at zero.
HardNcEnv.Reg();
var env = new HardNcEnv(XElement.Parse(@"
<MillHardNcEnv>
  <CncBrand>Fanuc</CncBrand>
  <HomeMc>0,0,50</HomeMc>
  <EnableShortestRotary>true</EnableShortestRotary>
  <RapidFeedrate_mmdmin>6000</RapidFeedrate_mmdmin>
  <ToolingTime>PT5S</ToolingTime>
</MillHardNcEnv>"), "", null, null);

// 3. A short program, one block at a time; each block carries the modal state of the one before.
var program = new LinkedList<HardNcLine>();
HardNcLine Block(NcFlag motion, vec3d_t? xyz, Action<HardNcLine> set = null)
{
	var pre = program.Last?.Value ?? env.RefNcLineOnInit;
	var line = new HardNcLine(env)
	{
		NcFlagBitArray = new BitArray(pre.NcFlagBitArray).ResetOneShotFlag(),
		Feedrate_mmds = pre.Feedrate_mmds,
		SpindleSpeed_rpm = pre.SpindleSpeed_rpm,
		ToolNumber = pre.ToolNumber,
		ProgramXyz = pre.ProgramXyz,
	};
	if (NcFlagUtil.GetNcLifeCycleMode(motion) == NcLifeCycleMode.Modal)
		line.NcFlagBitArray.ModalExclusiveAssign(motion);
	else
		line.NcFlagBitArray[(int)motion] = true;
	line.SyntaxXyz = xyz ?? vec3d_t.All(double.NaN);
	set?.Invoke(line);
	line.ProgramXyz = NcFlagUtil.GetModalNcFlag<NcGroup03>(line.NcFlagBitArray).GetNcXyzFromSyntax(line.SyntaxXyz, line.ProgramXyz);
	line.McXyzabc = line.GetMcByProgramPos(line.ProgramXyz, env, null, null, out _);
	program.AddLast(line);
	return line;
}

Block(NcFlag.G00, new vec3d_t(10, 20, 5), o =>
{
	o.NcFlagBitArray.ModalExclusiveAssign(NcFlag.SpindleCw);
	o.SpindleSpeed_rpm = 3000;
});
Block(NcFlag.G01, new vec3d_t(40, 60, 5), o => o.Feedrate_mmds = 10);
Block(NcFlag.G03, new vec3d_t(30, 70, double.NaN), o => o.ArcNcArg.Ijk = new vec3d_t(-10, 0, double.NaN));
Block(NcFlag.G81, new vec3d_t(30, 70, double.NaN), o =>
{
	o.Feedrate_mmds = 5;
	o.Group09NcArg.RetractHeight = 2;
	o.Group09NcArg.DrillDepth = -10;
});
Block(NcFlag.M06, null, o =>
{
	o.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G80);
	o.ToolNumber = 2;
});

// 4. The timed acts of each block.
var total = TimeSpan.Zero;
for (var node = program.First; node != null; node = node.Next)
{
	Console.WriteLine($"Block {string.Join(" ", node.Value.NcFlagBitArray.GetNcFlags().Select(NcFlagUtil.GetNcName))}");
	foreach (var act in NcProc.GetActs(env, node, null))
	{
		Console.WriteLine($"  {act}");
		if (act is IActDuration timed) total += timed.ActDuration;
	}
}
Console.WriteLine($"Total time {total.TotalSeconds:0.###} s");
