/*
 * Extends the tilt-plane argument with a settable spatial ABC angle vector in radians.
 */
using Hi.Geom;

namespace Hi.Numerical.NcArgs;

public interface IHeidenhainPlaneArg : ITiltPlaneNcArg
{
    vec3d_t SpatialABC_rad { get; set; }
}
