/*
 * Draws a coordinate-system marker at the position of one named entry in the environment's ISO
 * coordinate table, and grows a bounding box by that same position. Display and ExpandToBox3d
 * share the lookup: a null environment, a missing table or key, a null entry or a null mapped
 * position each end the call with no effect. GetAnchor gives the machining chain's anchor.
 */
using System;
using Hi.Machining.MachiningEquipmentUtils;
using Hi.Mech.Topo;

namespace Hi.Numerical
{
    public class IsoCoordinateEntryDisplayee : IAnchoredDisplayee
    {
        /// <summary>
        /// Key into IsoCoordinateTable, also used as the marker caption.
        /// </summary>
        public string IsoCoordinateId { get; set; } = Ctx.Cfg.IsoCoordinateId;

        public Func<HardNcEnv> NcEnvFunc { get; set; }

        public Func<Machining.MachiningEquipmentUtils.IMachiningEquipment> MillingEquipmentFunc { get; set; }

        public IsoCoordinateEntryDisplayee(
            Func<HardNcEnv> ncEnvFunc,
            Func<Machining.MachiningEquipmentUtils.IMachiningEquipment> millingEquipmentSource)
        {
            NcEnvFunc = ncEnvFunc;
            MillingEquipmentFunc = millingEquipmentSource;
        }

        public void Display(Disp.Bind bind)
        {
            var ncEnv = NcEnvFunc?.Invoke();
            if (ncEnv == null)
            {
                return;
            }

            // Use IsoCoordinateTable.
            if (ncEnv.IsoCoordinateTable?.TryGetValue(IsoCoordinateId, out var pos) != true || pos == null)
            {
                return;
            }
            // Falls back to the configured default caption when the id is null.
            var caption = IsoCoordinateId ?? Ctx.Cfg.IsoCoordinateIdDefaultCaption;

            // Equipment maps the table entry to a position; with no equipment nothing is drawn.
            var posIso = MillingEquipmentFunc?.Invoke()?.GetIsoCoordinatePosition(pos);
            if (posIso == null)
            {
                return;
            }

            // Push and Pop confine the translation to this marker's drawing.
            bind.ModelMatStack.Push();
            bind.ModelMatStack.Trans(posIso);
            Disp.Flag.CoordinateDrawing.Display(bind, caption);
            bind.ModelMatStack.Pop();
        }

        public void ExpandToBox3d(Geom.Box3d dst)
        {
            var ncEnv = NcEnvFunc?.Invoke();
            if (ncEnv == null)
            {
                return;
            }

            // Use IsoCoordinateTable.
            if (ncEnv.IsoCoordinateTable?.TryGetValue(IsoCoordinateId, out var pos) != true || pos == null)
            {
                return;
            }

            var posIso = MillingEquipmentFunc?.Invoke()?.GetIsoCoordinatePosition(pos);
            if (posIso == null)
            {
                return;
            }

            // Expands by the same mapped position Display translates to, so the box covers the
            // marker's origin.
            dst.Expand(posIso);
        }

        public Mech.Topo.Anchor GetAnchor()
        {
            var mEquip = MillingEquipmentFunc?.Invoke();
            if (mEquip == null) return null;

            var machChain = mEquip.GetMachiningChain();
            if (machChain == null) return null;

            // Unlike the Heidenhain displayee, which anchors on the table buckle, this anchors on
            // the machining chain itself.
            return machChain.GetAnchor();
        }
    }
}
