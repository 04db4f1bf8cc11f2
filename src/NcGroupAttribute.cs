/*
 * Marks an NcFlag field with the group enum type that GetNcGroupType reads back by reflection.
 */
using System;
namespace Hi.Numerical;
[AttributeUsage(System.AttributeTargets.Field)]
public class NcGroupAttribute : Attribute {
	public Type NcGroupType { get; set; }
	public NcGroupAttribute(Type ncGroup) {
		this.NcGroupType = ncGroup;
	}
}
