/*
 * Checks the two display markers that draw a work-coordinate entry on a machine:
 * IsoCoordinateEntryDisplayee for a named ISO entry, and HeidenhainCoordinateEntryDisplayee for a
 * preset and shift pair. Both get the environment and the equipment through delegates. The stub
 * Equipment, Chain and Buckle classes return fixed values, so the drawn position, the bounding box
 * and the anchor can be predicted. Bind and Box3d collect what Display and ExpandToBox3d produce,
 * and tests assert on those collections.
 */
using Hi.Disp;
using Hi.Geom;
using Hi.Machining.MachiningEquipmentUtils;
using Hi.Mech.Topo;
using Hi.Numerical.NcArgs;
using Hi.Numerical.Xyzabc;
using Xunit;

namespace Hi.Numerical.Tests;

public class MarkerTests
{
	/// <summary>
	/// Stub table buckle with its own named anchor, so a test can tell which anchor a marker
	/// returns.
	/// </summary>
	class Buckle : ITableBuckle
	{
		public Anchor Anchor = new() { Name = "buckle" };
		public Anchor GetAnchor() => Anchor;
	}

	/// <summary>
	/// Stub chain with public fields, so a test can replace or null the buckle.
	/// </summary>
	class Chain : IMachiningChain
	{
		public Buckle Buckle = new();
		public Anchor Anchor = new() { Name = "chain" };
		public ITableBuckle GetTableBuckle() => Buckle;
		public Anchor GetAnchor() => Anchor;
	}

	/// <summary>
	/// Buckle zero at (5,5,5); an ISO entry lies 100 along X from its table value.
	/// </summary>
	class Equipment : IMachiningEquipment
	{
		/// <summary>
		/// Chain and BuckleZero are fields so tests can set them to null and reach the branches
		/// that draw nothing.
		/// </summary>
		public Chain Chain = new();
		public vec3d_t? BuckleZero = new vec3d_t(5, 5, 5);
		public vec3d_t? GetMachinePositionAtTableBuckleZero() => BuckleZero;
		/// <summary>
		/// Adds 100 to X, so the ISO marker's G55 entry (1,2,3) is drawn at (101,2,3).
		/// </summary>
		public vec3d_t GetIsoCoordinatePosition(vec3d_t entry) => entry + new vec3d_t(100, 0, 0);
		public IMachiningChain GetMachiningChain() => Chain;
	}

	/// <summary>
	/// Sets up a Heidenhain environment whose solver places the attacher 100 along Z, with preset 3
	/// at (10,0,0) and shift 2 at (1,2,3). The expected drawing position in the preset test is
	/// traced from these values.
	/// </summary>
	static HardNcEnv Heidenhain()
	{
		var env = TestEnv.Load(CncBrand.Heidenhain);
		env.XyzabcSolver = new XyzabcSolver(false, false, false, new vec3d_t(0, 0, 100));
		env.HeidenhainDatumPresetTable[3] = new vec3d_t(10, 0, 0);
		env.HeidenhainDatumShiftTable[2] = new vec3d_t(1, 2, 3);
		return env;
	}

	[Fact]
	public void IsoMarkerDrawsItsEntryWhereTheEquipmentPutsIt()
	{
		var env = TestEnv.Load();
		env.IsoCoordinateTable["G55"] = new vec3d_t(1, 2, 3);
		var equipment = new Equipment();
		var marker = new IsoCoordinateEntryDisplayee(() => env, () => equipment) { IsoCoordinateId = "G55" };
		var bind = new Bind();
		var box = new Box3d();

		marker.Display(bind);
		marker.ExpandToBox3d(box);

		Assert.Equal(("G55", new vec3d_t(101, 2, 3)), Assert.Single(bind.Drawn));
		// After drawing, the model transform is back at zero.
		Assert.Equal(vec3d_t.Zero, bind.ModelMatStack.Current);
		Assert.Equal(new vec3d_t(101, 2, 3), box.Box.Value.Min);
		Assert.Equal(new vec3d_t(101, 2, 3), box.Box.Value.Max);
		// The ISO marker anchors to the chain, not to the buckle.
		Assert.Same(equipment.Chain.Anchor, marker.GetAnchor());
	}

	[Fact]
	public void IsoMarkerSkipsUnknownEntryAndDrawsNothingWithoutEquipment()
	{
		var env = TestEnv.Load();
		var bind = new Bind();
		var box = new Box3d();

		var unknown = new IsoCoordinateEntryDisplayee(() => env, () => new Equipment()) { IsoCoordinateId = "G99" };
		unknown.Display(bind);
		unknown.ExpandToBox3d(box);
		// A null environment also draws nothing.
		new IsoCoordinateEntryDisplayee(() => null, () => new Equipment()).Display(bind);
		Assert.Empty(bind.Drawn);
		Assert.Null(box.Box);

		var noEquipment = new IsoCoordinateEntryDisplayee(() => env, () => null);
		Assert.Null(noEquipment.GetAnchor());
		noEquipment.Display(bind);
		noEquipment.ExpandToBox3d(box);
		Assert.Empty(bind.Drawn);
		Assert.Null(box.Box);
	}

	[Fact]
	public void HeidenhainMarkerDrawsPresetAndShiftFromTheBuckle()
	{
		var env = Heidenhain();
		var equipment = new Equipment();
		var marker = new HeidenhainCoordinateEntryDisplayee(() => env, () => equipment)
		{
			HeidenhainCycleDef247Q339 = 3,
			HeidenhainCycleDef7Arg = new HeidenhainCycleDef7Arg { DatumTableId = 2 },
		};
		var bind = new Bind();
		var box = new Box3d();

		marker.Display(bind);
		marker.ExpandToBox3d(box);

		// Offset (-9,2,-97) as in GetHeidenhainCoordinateOffset's example, less the buckle zero (5,5,5).
		var at = new vec3d_t(-14, -3, -102);
		// The caption shows the preset id and then the cycle-7 text, joined by the separator.
		Assert.Equal(("D3 || #" + marker.HeidenhainCycleDef7Arg, at), Assert.Single(bind.Drawn));
		Assert.Equal(at, box.Box.Value.Min);
		Assert.Equal(at, box.Box.Value.Max);
		// The Heidenhain marker anchors to the buckle, not to the chain.
		Assert.Same(equipment.Chain.Buckle.Anchor, marker.GetAnchor());
	}

	[Fact]
	public void HeidenhainCaptionLeavesOutHiddenParts()
	{
		var env = Heidenhain();
		var bind = new Bind();
		var marker = new HeidenhainCoordinateEntryDisplayee(() => env, () => new Equipment())
		{
			HeidenhainCycleDef247Q339 = 3,
			HeidenhainCycleDef7Arg = new HeidenhainCycleDef7Arg { DatumTableId = 2 },
			ShowHeidenhainDatumPreset = false,
		};
		marker.Display(bind);
		marker.ShowHeidenhainDatumShift = false;
		marker.Display(bind);
		marker.HeidenhainCycleDef7Arg = null;
		marker.ShowHeidenhainDatumPreset = true;
		marker.Display(bind);

		// The three captions are: shift only, then nothing when both parts are hidden, then preset
		// only once the cycle-7 argument is removed.
		Assert.Equal(new[] { "#" + new HeidenhainCycleDef7Arg { DatumTableId = 2 }, "", "D3" }, bind.Drawn.ConvertAll(d => d.Caption));
	}

	[Fact]
	public void HeidenhainMarkerDrawsNothingWithoutEquipmentDatumOrMake()
	{
		var fanuc = TestEnv.Load();
		var env = Heidenhain();
		var noBuckleZero = new Equipment { BuckleZero = null };
		var noChain = new Equipment();
		noChain.Chain = null;
		var bind = new Bind();
		var box = new Box3d();
		// Four ways to draw nothing: no equipment, no buckle zero, no preset id, and a Fanuc
		// environment.
		var markers = new[]
		{
			new HeidenhainCoordinateEntryDisplayee(() => env, () => null) { HeidenhainCycleDef247Q339 = 3 },
			new HeidenhainCoordinateEntryDisplayee(() => env, () => noBuckleZero) { HeidenhainCycleDef247Q339 = 3 },
			new HeidenhainCoordinateEntryDisplayee(() => env, () => new Equipment()),
			new HeidenhainCoordinateEntryDisplayee(() => fanuc, () => new Equipment()) { HeidenhainCycleDef247Q339 = 3 },
		};
		foreach (var marker in markers)
		{
			marker.Display(bind);
			marker.ExpandToBox3d(box);
		}
		Assert.Empty(bind.Drawn);
		Assert.Null(box.Box);

		Assert.Null(markers[0].GetAnchor());
		Assert.Null(new HeidenhainCoordinateEntryDisplayee(() => env, () => noChain).GetAnchor());
		// A chain without a buckle also leaves the marker with no anchor.
		noChain.Chain = new Chain { Buckle = null };
		Assert.Null(new HeidenhainCoordinateEntryDisplayee(() => env, () => noChain).GetAnchor());
	}
}
