using Hi.Geom;
using Hi.Mech.Topo;

namespace Hi.Machining.MachiningEquipmentUtils;

/// <summary>
/// The machine model, handed in by the coordinate markers' caller.
/// </summary>
public interface IMachiningEquipment
{
	/// <summary>
	/// The machine position where the table buckle is at zero; null when unknown.
	/// </summary>
	vec3d_t? GetMachinePositionAtTableBuckleZero();

	/// <summary>
	/// Where a work offset entry lies in the model.
	/// </summary>
	vec3d_t GetIsoCoordinatePosition(vec3d_t isoCoordinateEntry);

	IMachiningChain GetMachiningChain();
}

/// <summary>
/// The machine's kinematic chain from the table to the spindle.
/// </summary>
public interface IMachiningChain
{
	ITableBuckle GetTableBuckle();
	Anchor GetAnchor();
}

/// <summary>
/// Where the workpiece fixture is buckled onto the table.
/// </summary>
public interface ITableBuckle
{
	Anchor GetAnchor();
}
