/*
 * Field attribute giving the display name that GetNcName prefers over the enum name.
 */
using System;

namespace Hi.Numerical;
[AttributeUsage(System.AttributeTargets.Field)]
public class NcNameAttribute : Attribute {
	public NcNameAttribute(string name) {
		this.Name = name;
	}

	public string Name { get; set; }
}
