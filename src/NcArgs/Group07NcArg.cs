/*
 * Holds one absolute XYZ position on the program coordinate for the group 07 argument.
 */
using Hi.Geom;

namespace Hi.Numerical.NcArgs;
public class Group07NcArg
{
    public vec3d_t PreAbsoluteXyzOnProgramCoordinate { get; set; }
}
