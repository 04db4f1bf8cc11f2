using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Hi.Common.Messages;
using Hi.Numerical;

namespace Hi.Numerical.Tests;

/// <summary>
/// Environments loaded the way saved ones are, and a progress that keeps what it hears.
/// </summary>
static class TestEnv
{
	/// <summary>
	/// An environment of the make, home at the origin, rapid 6000 mm/min (100 mm/s).
	/// </summary>
	public static HardNcEnv Load(CncBrand brand = CncBrand.Fanuc, params object[] more)
	{
		HardNcEnv.Reg();
		var xml = new XElement(HardNcEnv.XName,
			new XElement("CncBrand", brand),
			new XElement("HomeMc", "0,0,0"),
			new XElement("EnableShortestRotary", true),
			new XElement("RapidFeedrate_mmdmin", 6000),
			more);
		return new HardNcEnv(xml, "", null, null);
	}
}

/// <summary>
/// Keeps every message reported to it, at once.
/// </summary>
class ListProgress : IProgress<IMessage>
{
	public List<IMessage> Messages { get; } = new();
	public void Report(IMessage value) => Messages.Add(value);
}
