/*
 * Draws a coordinate-system marker for the Heidenhain datum given by a preset number and a
 * datum-shift argument, and reports the same point when a bounding box is grown. Display and
 * ExpandToBox3d run the same guards (a Heidenhain environment, a table-buckle position, at least
 * one datum input) and compute the same point, the coordinate offset minus the table-buckle zero
 * position, so the drawn marker and the box stay in step. GetAnchor supplies the table buckle's
 * anchor.
 */
using System;
using System.Linq;
using Hi.Machining.MachiningEquipmentUtils;
using Hi.Mech.Topo;

namespace Hi.Numerical
{
    public class HeidenhainCoordinateEntryDisplayee : IAnchoredDisplayee
    {
        public bool ShowHeidenhainDatumPreset { get; set; } = true;
        public bool ShowHeidenhainDatumShift { get; set; } = true;

        public Func<HardNcEnv> NcEnvFunc { get; set; }

        public Func<Machining.MachiningEquipmentUtils.IMachiningEquipment> MillingEquipmentFunc { get; set; }

        /// <summary>
        /// Preset number, where zero means no preset, both for the early return and for whether a
        /// preset caption is built.
        /// </summary>
        public int HeidenhainCycleDef247Q339 { get; set; } = 0;

        public NcArgs.HeidenhainCycleDef7Arg HeidenhainCycleDef7Arg { get; set; } = null;

        public HeidenhainCoordinateEntryDisplayee(
            Func<HardNcEnv> ncEnvFunc,
            Func<Machining.MachiningEquipmentUtils.IMachiningEquipment> millingEquipmentSource)
        {
            NcEnvFunc = ncEnvFunc;
            MillingEquipmentFunc = millingEquipmentSource;
        }

        public void Display(Disp.Bind bind)
        {
            var ncEnv = NcEnvFunc?.Invoke();
            if (ncEnv == null || NcEnvFunc?.Invoke()?.CncBrand != CncBrand.Heidenhain)
            {
                return;
            }

            var posOfTableBuckle = MillingEquipmentFunc?.Invoke()?.GetMachinePositionAtTableBuckleZero();
            if (posOfTableBuckle == null)
            {
                return;
            }

            // With neither a preset nor a shift there is no datum to show, so nothing is drawn and
            // the offset is never computed.
            if (HeidenhainCycleDef247Q339 == 0 && HeidenhainCycleDef7Arg == null)
            {
                return;
            }

            var posOffset = NcFlagUtil.GetHeidenhainCoordinateOffset(HeidenhainCycleDef247Q339, HeidenhainCycleDef7Arg, ncEnv);
            string presetCaption = null, shiftCaption = null;
            if (HeidenhainCycleDef247Q339 != 0 && ShowHeidenhainDatumPreset)
            {
                presetCaption = $"{Ctx.Cfg.DatumPreset}{HeidenhainCycleDef247Q339}";
            }
            if (HeidenhainCycleDef7Arg != null && ShowHeidenhainDatumShift)
            {
                shiftCaption = Ctx.Cfg.DatumShift + (HeidenhainCycleDef7Arg?.ToString() ?? Ctx.Cfg.DatumShiftF);
            }
            // Null parts are dropped before joining, so with only a preset of 3 the caption is
            // DatumPreset followed by 3 with no separator; the separator appears only when both
            // parts exist.
            var caption = string.Join(Ctx.Cfg.ItemSeperator, new[] { presetCaption, shiftCaption }.Where(x => x != null).ToArray());

            // Push and Pop bracket the translation so the model matrix is restored for whatever is
            // drawn after this displayee.
            bind.ModelMatStack.Push();
            bind.ModelMatStack.Trans(posOffset - posOfTableBuckle);
            Disp.Flag.CoordinateDrawing.Display(bind, caption);
            bind.ModelMatStack.Pop();
        }

        public void ExpandToBox3d(Geom.Box3d dst)
        {
            var ncEnv = NcEnvFunc?.Invoke();
            if (ncEnv == null || NcEnvFunc?.Invoke()?.CncBrand != CncBrand.Heidenhain)
            {
                return;
            }

            var posOfTableBuckle = MillingEquipmentFunc?.Invoke()?.GetMachinePositionAtTableBuckleZero();
            if (posOfTableBuckle == null)
            {
                return;
            }

            if (HeidenhainCycleDef247Q339 == 0 && HeidenhainCycleDef7Arg == null)
            {
                return;
            }
            var posOffset = NcFlagUtil.GetHeidenhainCoordinateOffset(HeidenhainCycleDef247Q339, HeidenhainCycleDef7Arg, ncEnv);
            // Same point as the translation in Display, so the box matches where the marker is
            // drawn.
            dst.Expand(-posOfTableBuckle + posOffset);
        }

        /// <summary>
        /// Returns null as soon as the equipment, its machining chain or its table buckle is
        /// missing.
        /// </summary>
        public Mech.Topo.Anchor GetAnchor()
        {
            var mEquip = MillingEquipmentFunc?.Invoke();
            if (mEquip == null) return null;

            var machChain = mEquip.GetMachiningChain();
            if (machChain == null) return null;

            var tableBuckle = machChain.GetTableBuckle();
            if (tableBuckle == null) return null;

            return tableBuckle.GetAnchor();
        }
    }
}
