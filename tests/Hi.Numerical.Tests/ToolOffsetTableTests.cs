/*
 * Checks MillingToolOffsetTable: rows written to XML and read back keep their keys and values, and
 * full height and radius are the ideal values less their wear. A hand-built XML whose entries
 * repeat a key yields one row from the last entry, with unset values at zero. Filling from a tool
 * house keeps only the rows whose key has a tool, sets their ideal height and radius from it and
 * leaves wear alone; a diameter basis gives radius zero.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Hi.Common.XmlUtils;
using Hi.Machining;
using Hi.Milling.Cutters;
using Hi.Milling.MillingTools;
using Localization;
using Xunit;

namespace Hi.Numerical.Tests;

public class ToolOffsetTableTests
{
	[Fact]
	public void RowsSurviveTheFileAndWearIsSubtracted()
	{
		HardNcEnv.Reg();
		var table = new MillingToolOffsetTable
		{
			[1] = new MillingToolOffsetTableRow { IdealHeight_mm = 100, AxialWear_mm = 0.2, IdealRadius_mm = 5, RadialWear_mm = 0.05 },
			[12] = new MillingToolOffsetTableRow { IdealHeight_mm = 80.5 },
		};

		var back = XFactory.Gen<MillingToolOffsetTable>(table.MakeXmlSource("", null, false), "", null, true);

		Assert.Equal(new[] { 1, 12 }, back.Keys);
		// 100 height less 0.2 axial wear gives 99.8, compared to nine decimal places.
		Assert.Equal(99.8, back[1].FullHeight_mm, 9);
		// 5 radius less 0.05 radial wear gives 4.95.
		Assert.Equal(4.95, back[1].FullRadius_mm, 9);
		Assert.Equal((0d, 0d, 80.5, 0d), (back[12].IdealRadius_mm, back[12].RadialWear_mm, back[12].IdealHeight_mm, back[12].AxialWear_mm));
	}

	[Fact]
	public void ReadingRowsLeavesMissingValuesAtZeroAndTakesTheLastDuplicate()
	{
		// Entry builds one keyed entry holding a row element with the given value elements.
		XElement Entry(int key, params XElement[] values) =>
			new(StringTable.DecodedString35(), new XAttribute(StringTable.DecodedString204(), key), new XElement(MillingToolOffsetTableRow.XName, values));
		var table = new MillingToolOffsetTable(new XElement(MillingToolOffsetTable.XName,
			Entry(4, new XElement(StringTable.DecodedString209(), 50)),
			Entry(4, new XElement(StringTable.DecodedString210(), 0.3))));

		var row = Assert.Single(table).Value;
		// Only the second entry's value, 0.3 in the axial wear, survives; the first entry's 50 is
		// gone with it.
		Assert.Equal((0d, 0d, 0d, 0.3), (row.IdealRadius_mm, row.RadialWear_mm, row.IdealHeight_mm, row.AxialWear_mm));
	}

	/// <summary>
	/// Tool 1 is a milling tool 80 long whose profile is widest at R 6; tool 2 is a plain
	/// MachiningTool without a cutter.
	/// </summary>
	static MachiningToolHouse House() => new()
	{
		[1] = new MillingTool
		{
			SpindleMountToToolTipLength = 80,
			Cutter = new MillingCutter { ShaperProfile = new ShaperProfile { ZrList = new List<(double Z, double R)> { (0, 0), (2, 6), (30, 6), (31, 4) } } },
		},
		[2] = new MachiningTool(),
	};

	[Fact]
	public void ToolHouseSetsIdealHeightAndRadiusAndDropsOtherRows()
	{
		var table = new MillingToolOffsetTable
		{
			[1] = new MillingToolOffsetTableRow { AxialWear_mm = 0.1 },
			[2] = new MillingToolOffsetTableRow { IdealRadius_mm = 3 },
			[9] = new MillingToolOffsetTableRow { IdealHeight_mm = 60 },
		};

		table.UpdateIdealMillingToolOffsetTableByToolHouse(House());

		// Row 9 has no tool under its key in the house, so it is dropped.
		Assert.Equal(new[] { 1, 2 }, new SortedSet<int>(table.Keys));
		// Height 80 comes from the mount-to-tip length, radius 6 from the profile, and the wear of
		// 0.1 is kept.
		Assert.Equal((80d, 6d, 0.1), (table[1].IdealHeight_mm, table[1].IdealRadius_mm, table[1].AxialWear_mm));
		// A tool that is not a milling tool has no length, and without a cutter its radius is left as it was.
		Assert.True(double.IsNaN(table[2].IdealHeight_mm));
		Assert.Equal(3, table[2].IdealRadius_mm);
	}

	[Fact]
	public void DiameterBasisSetsRadiusZero()
	{
		var table = new MillingToolOffsetTable { [1] = new MillingToolOffsetTableRow { IdealRadius_mm = 6 } };

		table.UpdateIdealMillingToolOffsetTableByToolHouse(House(), RadiusOffsetBasis.DiameterDivisionByTwo);

		// With the diameter basis the height is still set to 80, but the radius 6 becomes 0.
		Assert.Equal((80d, 0d), (table[1].IdealHeight_mm, table[1].IdealRadius_mm));
	}
}
