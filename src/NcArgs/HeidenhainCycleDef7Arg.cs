/*
 * Holds a cycle argument that is either an explicit shift vector or a datum table id.
 */
using Hi.Geom;
using Localization;

namespace Hi.Numerical.NcArgs {

    public class HeidenhainCycleDef7Arg : IHeidenhainBlockCacheArg {
        private int datumTableId = -1;

        public int DatumTableId { get => datumTableId; set => datumTableId = value; }

        public vec3d_t? SyntaxShift;

        public override string ToString() {
            // A set shift vector wins over the table id, so only one of them is printed.
            if (SyntaxShift.HasValue)
                return SyntaxShift.Value.ToString(StringTable.DecodedString260());
            return $"{StringTable.DecodedString118()}{DatumTableId}";
        }
    }
}
