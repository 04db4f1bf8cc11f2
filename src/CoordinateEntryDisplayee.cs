/*
 * Draws a labelled marker for one work-coordinate entry and adds its position to bounding boxes.
 * Display and ExpandToBox3d both fetch the NC environment and equipment through the stored
 * delegates on each call. Each call finds the machine position with the attacher at table buckle
 * zero. It then takes the entry offset from the Heidenhain cycle values or from the ISO coordinate
 * table, chosen by controller brand. The marker sits at the offset minus that machine position.
 */
using Hi.Disp;
using Hi.Geom;
using Hi.Machining.MachiningEquipmentUtils;
using System.Collections;
using System.Linq;

namespace Hi.Numerical {

	/// <summary>
	/// The values are used as bit indices into RenderingFlags, not as combined masks.
	/// </summary>
	[System.Flags]
	public enum CoordinateEntryRenderingFlag {
		None = 0,			
		ISO = 1,
		HeidenhainDatumPreset = 2,
		HeidenhainDatumShift = 3,
	}

	public class CoordinateEntryDisplayee : IDisplayee, IExpandToBox3d {

		System.Func<HardNcEnv> _ncEnvFunc;
		System.Func<IMachiningEquipment> _millingEquipmentSource;
		string _isoCoordinateId;
		int _heidenhainCycleDef247Q339;
		NcArgs.HeidenhainCycleDef7Arg _heidenhainCycleDef7Arg;

		public BitArray RenderingFlags {
			get => _renderingFlags;
			set => _renderingFlags = value;
		}

		public System.Func<HardNcEnv> NcEnvFunc { get => _ncEnvFunc; set => _ncEnvFunc = value; }		
		public System.Func<IMachiningEquipment> MillingEquipmentSource { get => _millingEquipmentSource; set => _millingEquipmentSource = value; }

		HardNcEnv NcEnv => NcEnvFunc?.Invoke();

		public string IsoCoordinateId { get => _isoCoordinateId; set => _isoCoordinateId = value; }
		public int HeidenhainCycleDef247Q339 { get => _heidenhainCycleDef247Q339; set => _heidenhainCycleDef247Q339 = value; }
		public NcArgs.HeidenhainCycleDef7Arg HeidenhainCycleDef7Arg { get => _heidenhainCycleDef7Arg; set => _heidenhainCycleDef7Arg = value; }

		/// <summary>
		/// Holds one bit per enum value (four), all false at first, so an ISO entry is not drawn
		/// until its bit is set.
		/// </summary>
		BitArray _renderingFlags = new BitArray(System.Enum.GetValues(typeof(CoordinateEntryRenderingFlag)).Length);

		public CoordinateEntryDisplayee(System.Func<HardNcEnv> ncEnvFunc, System.Func<IMachiningEquipment> millingEquipmentSource) {
			this.NcEnvFunc = ncEnvFunc;
			this.MillingEquipmentSource = millingEquipmentSource;
		}

		public void Display(Bind bind) {

			var ncEnv = NcEnv;
			if(ncEnv == null) return;

			var equipment = MillingEquipmentSource?.Invoke();
			Vec3d mcXyz = (equipment == null) ? null : MachiningEquipmentUtil.GetMcXyz_AttacherAtTableBuckleZero(equipment);
			if(mcXyz == null) return;

			Vec3d offsetXyz;
			string displayString;
			if(this.NcEnv.CncBrand == CncBrand.Heidenhain) {
				// There is nothing to place unless Q339 is nonzero or a cycle 7 argument is set.
				if(HeidenhainCycleDef247Q339 == 0 && HeidenhainCycleDef7Arg == null) return;
				offsetXyz = NcFlagUtil.GetHeidenhainCoordinateOffset(HeidenhainCycleDef247Q339, HeidenhainCycleDef7Arg, ncEnv);

				var cycle247 = (HeidenhainCycleDef247Q339 == 0 || RenderingFlags[(int)CoordinateEntryRenderingFlag.HeidenhainDatumPreset] == false) ? null : ("D" + HeidenhainCycleDef247Q339);
				var cycle7 = (HeidenhainCycleDef7Arg == null || RenderingFlags[(int)CoordinateEntryRenderingFlag.HeidenhainDatumShift] == false) ? null : ("#" + (HeidenhainCycleDef7Arg?.ToString() ?? "null"));
				// Absent or disabled parts are dropped, so Q339 5 with only the preset bit set
				// gives "D5". With both bits off the label is empty, but the marker is still
				// drawn.
				displayString = string.Join(" || ",
						new string[] { cycle247, cycle7 }.Where(part => part != null)
						);

			} else {
				if(this.NcEnv.IsoCoordinateTable?.TryGetValue(IsoCoordinateId, out offsetXyz) != true) return;
				if(offsetXyz == null) return;
				if(RenderingFlags[(int)CoordinateEntryRenderingFlag.ISO] == false) return;
				displayString = IsoCoordinateId ?? "null";
			}

			// 描画
			bind.ModelMatStack.Push();
				// The push and pop keep this translation from reaching anything drawn later.
				bind.ModelMatStack.Trans(offsetXyz - mcXyz);
				Flag.CoordinateDrawing.Display(bind, displayString);
			bind.ModelMatStack.Pop();
		}

		/// <summary>
		/// Uses the same offset rules as Display but ignores RenderingFlags, so entries with hidden
		/// labels still widen the box.
		/// </summary>
		public void ExpandToBox3d(Box3d dst) {
			var equipment = MillingEquipmentSource?.Invoke();
			Vec3d mcXyz = (equipment == null) ? null : MachiningEquipmentUtil.GetMcXyz_AttacherAtTableBuckleZero(equipment);
			if(mcXyz == null) return;

			var ncEnv = NcEnv;
			if(ncEnv == null) return;

			Vec3d offsetXyz;
			if(this.NcEnv.CncBrand == CncBrand.Heidenhain) {
				if(HeidenhainCycleDef247Q339 == 0 && HeidenhainCycleDef7Arg == null) return;
				offsetXyz = NcFlagUtil.GetHeidenhainCoordinateOffset(HeidenhainCycleDef247Q339, HeidenhainCycleDef7Arg, ncEnv);
			} else {
				if(ncEnv.IsoCoordinateTable?.TryGetValue(IsoCoordinateId, out offsetXyz) != true) return;
				if(offsetXyz == null) return;
			}

			dst.Expand((-mcXyz) + offsetXyz);
			return;
		}



	}

}
