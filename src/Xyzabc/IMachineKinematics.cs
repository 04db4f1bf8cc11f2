namespace Hi.Numerical.Xyzabc;

/// <summary>
/// Which rotary axes a machine has, as a tilted plane needs to know.
/// </summary>
public interface IMachineKinematics
{
	bool IsAxisAExisted();
	bool IsAxisBExisted();
	bool IsAxisCExisted();
}
