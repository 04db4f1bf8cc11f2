/*
 * Carries the spatial A, B and C angles in radians for a tilted working plane, together with the
 * matrix for that tilt. The angles can be changed after construction, but the matrix cannot.
 */
using Hi.Geom;
using Localization;

namespace Hi.Numerical.NcArgs {
    public class HeidenhainPlaneSpatialArg : IHeidenhainPlaneArg, ITiltPlaneNcArg {
        vec3d_t
            spatialAbcRad
            ;
        /// <summary>
        /// Assigned only in the constructor and exposed read-only, so later edits to the angles
        /// leave this matrix unchanged.
        /// </summary>
        readonly mat4d_t
            tiltingTransformation
            ;

        public vec3d_t SpatialABC_rad {
            get { return spatialAbcRad; }
            set { spatialAbcRad = value; }
        }
        public mat4d_t TiltingTransformation {
            get {
                return tiltingTransformation;
            }
        }

        public HeidenhainPlaneSpatialArg(vec3d_t spatialABC_rad, mat4d_t tiltingTransformation) {
            this.SpatialABC_rad = spatialABC_rad;
            this.tiltingTransformation = tiltingTransformation;
        }

        /// <summary>
        /// Prints the angles and the matrix, each after a label from the string table.
        /// </summary>
        public override string ToString() => $"{StringTable.DecodedString274()}{StringTable.DecodedString273()}{SpatialABC_rad}{StringTable.DecodedString229()}{TiltingTransformation}";
    }
}
