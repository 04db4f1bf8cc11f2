/*
 * Field attribute holding the life-cycle mode that modal assignment and one-shot reset rely on.
 */
using System;
namespace Hi.Numerical;
[AttributeUsage(System.AttributeTargets.Field)]
public class NcLifeCycleAttribute : Attribute {
	public NcLifeCycleAttribute(NcLifeCycleMode ncLifeCycleMode) {
		this.NcLifeCycleMode = ncLifeCycleMode;
	}

	public NcLifeCycleMode NcLifeCycleMode { get ; set ; }
}
