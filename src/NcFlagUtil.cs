/*
 * Reads and updates NC state held as a BitArray whose indices are NcFlag numeric values. Per-flag
 * metadata (life cycle, group type, display name) comes by reflection from attributes on the
 * NcFlag enum fields. Modal assignment sets one flag and clears the other modal flags of its
 * group, and ResetOneShotFlag clears one-shot flags. Query helpers derive motion mode,
 * compensation amounts and tilt transforms from the bits, looking up tool offsets and datum tables
 * as needed. Group enums must share NcFlag's member names and numbers, because their names are
 * looked up as NcFlag fields and their values are cast to bit indices.
 */
using Hi.Common;
using Hi.Common.Messages;
using Hi.Geom;
using Hi.Numerical.NcArgs;
using Hi.Numerical.Xyzabc;
using Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace Hi.Numerical;
public static class NcFlagUtil {
	/// <summary>
	/// Finds the NcFlag field with the same name and reads its NcLifeCycleAttribute; a field
	/// without that attribute yields Undefined.
	/// </summary>
	public static NcLifeCycleMode GetNcLifeCycleMode(this NcFlag flag) {
		return (typeof(NcFlag).GetField(flag.ToString()).GetCustomAttribute(typeof(NcLifeCycleAttribute)) as NcLifeCycleAttribute)?.NcLifeCycleMode ?? NcLifeCycleMode.Undefined;
	}

	/// <summary>
	/// For each member of T that is modal in NcFlag, sets its bit only if it equals
	/// assigningNcGroupFlag and clears it otherwise. Non-modal members keep their bits. For
	/// example, assigning G91 in NcGroup03 sets the G91 bit and clears G90. The array is changed in
	/// place and returned for chaining.
	/// </summary>
	public static BitArray ModalExclusiveAssign<T>(this BitArray ncFlagBitArray, T assigningNcGroupFlag) where T : struct, Enum {
		foreach (var eachNcGroupFlag in Enum.GetValues<T>()) {
			// 引数のncFlagのGroupのうち、「モーダル」でないフラグを除く。(＝constのように用いる)
			if (typeof(NcFlag).GetField(eachNcGroupFlag.ToString()).GetCustomAttribute<NcLifeCycleAttribute>()?.NcLifeCycleMode != NcLifeCycleMode.Modal) { continue; }

			// The cast goes through object because a generic T cannot be cast straight to int;
			// unboxing needs T's underlying type to be int.
			ncFlagBitArray[(int)(object)eachNcGroupFlag] = ((int)(object)assigningNcGroupFlag == (int)(object)eachNcGroupFlag);
		}
		return ncFlagBitArray;
	}
	/// <summary>
	/// Returns null when the flag's field has no NcGroupAttribute.
	/// </summary>
	public static Type GetNcGroupType(NcFlag ncFlag) => typeof(NcFlag).GetField(ncFlag.ToString()).GetCustomAttribute<NcGroupAttribute>()?.NcGroupType;


	/// <summary>
	/// Takes the group from the flag's NcGroupAttribute instead of a type parameter, so the flag
	/// must carry that attribute. A non-modal flag throws SystemException before any bit changes.
	/// </summary>
	public static BitArray ModalExclusiveAssign(this BitArray ncFlagBitArray, NcFlag assigningNcFlag) {
		if (typeof(NcFlag).GetField(assigningNcFlag.ToString()).GetCustomAttribute<NcLifeCycleAttribute>().NcLifeCycleMode != NcLifeCycleMode.Modal) {
			throw new SystemException(StringTable.DecodedString176() + assigningNcFlag + StringTable.DecodedString211() + StringTable.DecodedString212());
		}
		foreach (var eachNcFlag in GetNcGroupType(assigningNcFlag).GetEnumValues()) {
			// モーダルを探す
			if (typeof(NcFlag).GetField(eachNcFlag.ToString()).GetCustomAttribute<NcLifeCycleAttribute>().NcLifeCycleMode != NcLifeCycleMode.Modal) { continue; }
			ncFlagBitArray[(int)eachNcFlag] = ((int)assigningNcFlag == (int)eachNcFlag);
		}
		return ncFlagBitArray;
	}

	/// <summary>
	/// Clears the bit of every NcFlag marked OneShot and leaves all other bits as they are. Each
	/// NcFlag member must carry NcLifeCycleAttribute, because the attribute is dereferenced without
	/// a null check.
	/// </summary>
	public static BitArray ResetOneShotFlag(this BitArray ncFlagBitArray) {
		foreach (NcFlag eachNcFlag in Enum.GetValues(typeof(NcFlag))) {
			NcLifeCycleMode ncLifeCycleMode = (eachNcFlag.GetType().GetField(eachNcFlag.ToString()).GetCustomAttribute(typeof(NcLifeCycleAttribute)) as NcLifeCycleAttribute).NcLifeCycleMode;

			if (ncLifeCycleMode != NcLifeCycleMode.OneShot) { continue; }
			ncFlagBitArray[(int)eachNcFlag] = false;

		}
		return ncFlagBitArray;
	}

	#region flag参照

	/// <summary>
	/// Returns the first set modal member in enum declaration order. T's values index the bit
	/// array, so they must share NcFlag's numbers.
	/// </summary>
	public static bool HasModalFlag<T>(this BitArray ncFlagBitArray, out T dst) where T : Enum {
		foreach (T eachNcFlag in Enum.GetValues(typeof(T))) {
			var ncLifeCycleMode = typeof(NcFlag).GetField(eachNcFlag.ToString()).GetCustomAttribute(typeof(NcLifeCycleAttribute)) as NcLifeCycleAttribute;
			// A member without the attribute gives null, which differs from Modal, so it is
			// skipped.
			if (ncLifeCycleMode?.NcLifeCycleMode != NcLifeCycleMode.Modal) { continue; }
			if (!ncFlagBitArray[(int)(object)eachNcFlag]) { continue; }
			dst = eachNcFlag;
			return true;
		}
		dst = default;
		return false;
	}

	/// <summary>
	/// Returns default(T), the member numbered 0, when no modal bit is set, so a caller cannot tell
	/// that case apart from member 0 being set; HasModalFlag separates the two.
	/// </summary>
	public static T GetModalNcFlag<T>(this BitArray ncFlagBitArray) where T : Enum {
		if (ncFlagBitArray.HasModalFlag(out T ret)) { return ret; }
		return default;
	}

	public static IEnumerable<NcFlag> GetNcFlags(this BitArray ncFlagBitArray) {
		// Keeps every set bit except Undefined. The BitArray must be longer than the largest
		// NcFlag value, or the indexer throws ArgumentOutOfRangeException.
		return Enum.GetValues(typeof(NcFlag)).Cast<int>().Where(a => ncFlagBitArray[a] && a != (int)NcFlag.Undefined).Cast<NcFlag>();
	}

	/// <summary>
	/// Unlike HasModalFlag, this ignores the life cycle. It returns the first member of T, in the
	/// ascending value order of Enum.GetValues, whose bit is set, or default when none is set.
	/// </summary>
	public static T GetNcFlag<T>(this BitArray ncFlagBitArray) {
		foreach (T eachNcFlag in Enum.GetValues(typeof(T))) {
			if (ncFlagBitArray[(int)(object)eachNcFlag]) {
				return eachNcFlag;
			}
		}
		return default;
	}

	public static string ToNcFlagString(this BitArray ncFlagBitArray) {
		return string.Join(StringTable.DecodedString181(), ncFlagBitArray.GetNcFlags());
	}

	#endregion

	/// <summary>
	/// G90 treats v as absolute and G91 adds v to preV; for example, preV 10 and v 5 give 5 under
	/// G90 and 15 under G91. A NaN v passes through unchanged here.
	/// </summary>
	public static double GetValue(this NcGroup03 group03Flag, double v, double preV) {

		return group03Flag switch {
			NcGroup03.G90 => v,
			NcGroup03.G91 => preV + v,
			_ => throw new InternalException(group03Flag + StringTable.DecodedString213()),
		};
	}

	/// <summary>
	/// A NaN v marks an omitted axis: G90 keeps preV and G91 adds 0. For example, preV 10 and v NaN
	/// give 10 in both modes. Any other mode throws.
	/// </summary>
	static double GetNcUnit(NcGroup03 group03Flag, double v, double preV) {
		return group03Flag switch {
			NcGroup03.G90 => double.IsNaN(v) ? preV : v,
			NcGroup03.G91 => preV + (double.IsNaN(v) ? 0 : v),
			_ => throw new InternalException(group03Flag + StringTable.DecodedString213()),
		};
	}
	/// <param name="group03Flag"></param>
	/// <param name="syntexPosition">構文上のNc座標。</param>
	/// <param name="preProgramPosition">直前のNc座標。</param>
	/// <exception cref="Hi.Common.InternalException"></exception>
	public static vec3d_t GetNcFromSyntax(this NcGroup03 group03Flag, vec3d_t syntexPosition, vec3d_t preProgramPosition) {
		// Each axis is resolved on its own, so only the axes left out keep their previous values.
		return new (GetNcUnit(group03Flag, syntexPosition.x, preProgramPosition.x),
			GetNcUnit(group03Flag, syntexPosition.y, preProgramPosition.y),
			GetNcUnit(group03Flag, syntexPosition.z, preProgramPosition.z));
	}
	/// <summary>
	/// 絶対値または相対値→直前のNC移動下での絶対値に変換する。
	/// </summary>
	/// <param name="group03Flag"></param>
	/// <param name="syntexXyz">syntax上のxyz。(G21なら mm単位、G20ならinch単位のNC値)</param>
	/// <param name="preNcXyz">直前のxyz。(G21なら mm単位、G20ならinch単位のNC値)</param>
	/// <exception cref="Hi.Common.InternalException"></exception>
	public static vec3d_t GetNcXyzFromSyntax(this NcGroup03 group03Flag, vec3d_t syntexXyz, vec3d_t preNcXyz) {
		return group03Flag.GetNcFromSyntax(syntexXyz, preNcXyz);
	}

	/// <summary>
	/// Point and Normal are each resolved against their previous values by the same absolute or
	/// incremental rule.
	/// </summary>
	public static dvec3d_t GetNcXyzabcFromSyntax(this NcGroup03 group03Flag, dvec3d_t syntexXyzabc, dvec3d_t preNcXyzabc) {
		return new (
			group03Flag.GetNcFromSyntax(syntexXyzabc.Point, preNcXyzabc.Point),
			group03Flag.GetNcFromSyntax(syntexXyzabc.Normal, preNcXyzabc.Normal));
	}

	/// <summary>
	/// A block counts as a tool change when either the M06 bit or the HeidenhainToolCall bit is
	/// set.
	/// </summary>
	public static bool IsToolChanging(this BitArray ncFlagBitArray) => ncFlagBitArray[(int)NcFlag.M06] || ncFlagBitArray[(int)NcFlag.HeidenhainToolCall];

	/// <summary>
	/// G17等のnc値から、XYZ平面のZ軸方向にあたるベクトルを返す。
	/// </summary>
	/// <param name="ncFlag"></param>
	public static vec3d_t GetPlaneNormal(this NcGroup02 ncFlag) {
		return ncFlag switch {
			NcGroup02.G17 => new (0, 0, 1),
			NcGroup02.G18 => new (0, 1, 0),
			NcGroup02.G19 => new (1, 0, 0),
			_ => throw new InternalException(ncFlag + StringTable.DecodedString214()),
		};
	}
	/// <summary>
	/// G17等のnc値(G17～G19)から、
	/// G17なら2
	/// G18なら1、
	/// G19なら0
	/// を返す。
	/// </summary>
	/// <param name="ncFlag"></param>
	public static int GetPlaneDir(this NcGroup02 ncFlag) {
		// The index is the position of the nonzero component in GetPlaneNormal's vector; for
		// example, G17 gives (0,0,1) and index 2.
		return ncFlag switch {
			NcGroup02.G17 => 2,
			NcGroup02.G18 => 1,
			NcGroup02.G19 => 0,
			_ => throw new InternalException(ncFlag + StringTable.DecodedString215()),
		};
	}

	/// <summary>
	/// 工具方向に対して工具と機械の位置関係を補償する機能が有効かどうか。
	/// </summary>
	public static bool IsToolCenterPointManagementEnabled(this NcGroup08 flag) {
		// Only G43p4, SiemensTraori and HeidenhainM128 return true. Members not listed here throw.
		return flag switch {
			NcGroup08.G43 => false,
			NcGroup08.G43p4 => true,
			NcGroup08.G44 => false,
			NcGroup08.G49 => false,
			NcGroup08.SiemensTrafoof => false,
			NcGroup08.SiemensTraori => true,
			NcGroup08.HeidenhainM128 => true,
			NcGroup08.HeidenhainM129 => false,
			_ => throw new InternalException(flag + StringTable.DecodedString216()),
		};
	}

	/// <summary>
	/// 工具方向に対して工具と機械の位置関係を補償する機能が有効かどうか。
	/// </summary>
	public static bool IsToolCenterPointManagementEnabled(this BitArray ncFlagBitArray) {
		// The non-short-circuit | reads all three bits and gives the same result as ||. It is true
		// for exactly the three flags that return true in the group overload.
		return ncFlagBitArray[(int)NcFlag.G43p4] | ncFlagBitArray[(int)NcFlag.SiemensTraori] | ncFlagBitArray[(int)NcFlag.HeidenhainM128];
	}

	/// <summary>
	/// H of 0 means no offset and returns 0 without a lookup. An id missing from the table reports
	/// a configuration warning through iProgress and returns 0.
	/// </summary>
	static double GetMillingToolCompensationHeightMm(int H, MillingToolOffsetTable millingToolOffsetTable, IProgress<IMessage> iProgress) {
		if (H == 0) { return 0d; }
		if (!millingToolOffsetTable.TryGetValue(H, out var row)) {
			MessageUtil.ConfigurationWarningFmt(iProgress,
				StringTable.DecodedString217(),
				FormattableStringFactory.Create(StringTable.DecodedString218(), H),
				null);
			return default;
		}
		return row.FullHeight_mm;
	}

	#region 工具長補正量Hからの算出

	/// <summary>
	/// 工具長補正有効(G43,G43p4,G44)→補正量がある。
	/// 工具長取消(G49)なら補正量ゼロ。
	/// </summary>
	/// <param name="ncFlagBitArray"></param>
	/// <param name="H"></param>
	/// <param name="millingToolOffsetTable"></param>
	/// <param name="cncBrand"></param>
	/// <param name="mixedProgress"></param>
	public static double GetCompensationHeight(this BitArray ncFlagBitArray, int H, MillingToolOffsetTable millingToolOffsetTable, CncBrand cncBrand, IProgress<IMessage> mixedProgress) {
		// For Heidenhain, the flag bits are not checked and the height from H is always taken as
		// positive.
		if (cncBrand == CncBrand.Heidenhain) { return GetMillingToolCompensationHeightMm(H, millingToolOffsetTable, mixedProgress); }
		// The checks run in this order, so if G43 and G44 were both set, the positive height would
		// win. SiemensTrafoof also takes the positive height here.
		if (ncFlagBitArray[(int)NcFlag.G43] || ncFlagBitArray[(int)NcFlag.G43p4] || ncFlagBitArray[(int)NcFlag.SiemensTrafoof] || ncFlagBitArray[(int)NcFlag.SiemensTraori]) {
			return GetMillingToolCompensationHeightMm(H, millingToolOffsetTable, mixedProgress);
		}
		if (ncFlagBitArray[(int)NcFlag.G44]) {
			// G44 negates the table height; for example, a height of 50 returns -50.
			return -GetMillingToolCompensationHeightMm(H, millingToolOffsetTable, mixedProgress);
		}
		if (ncFlagBitArray[(int)NcFlag.G49]) {
			// 補正なし
			return 0;
		}
		// Reached only when none of G43, G43p4, SiemensTrafoof, SiemensTraori, G44 or G49 is set.
		throw new InternalException(StringTable.DecodedString219());
	}
	/// <summary>
	/// 工具径補正量Dからの算出
	/// </summary>
	/// <param name="ncFlagBitArray"></param>
	/// <param name="D"></param>
	/// <param name="millingToolOffsetTable"></param>
	/// <param name="cncBrand"></param>
	/// <param name="mixedProgress"></param>
	public static double GetCompensationRadius(this BitArray ncFlagBitArray, int D, MillingToolOffsetTable millingToolOffsetTable, CncBrand cncBrand, IProgress<IMessage>? mixedProgress) {
		// 工具径補正OFF→ゼロ
		if (ncFlagBitArray[(int)NcFlag.G40]) { return 0; }

		// 工具整索引
		if ( D == 0 ) { return 0; }

		// A missing D returns 0, and a warning is reported only when a progress sink is given.
		if (!millingToolOffsetTable.TryGetValue(D, out var row)) {
			if (mixedProgress != null) {
				MessageUtil.ConfigurationWarningFmt(mixedProgress, StringTable.DecodedString220(), FormattableStringFactory.Create(StringTable.DecodedString221(), D), null);
			}
			return 0;
		}
		var toolR = row.FullRadius_mm;
		// G41 gives the positive radius and G42 the negative one; for example, a radius of 5 gives
		// 5 or -5.
		if (ncFlagBitArray[(int)NcFlag.G41]) { return toolR; }
		if (ncFlagBitArray[(int)NcFlag.G42]) { return toolR * -1; }
		// Reached when neither G40, G41 nor G42 is set and D is nonzero.
		throw new InternalException(StringTable.DecodedString219());
	}
	#endregion
	#region g69での座標取得
	/// <summary>
	/// ヘイデンハインの指定のうち「複数ある機能のどれかが有効ならXYZオフセット加算」に加算される量。
	/// </summary>
	/// <param name="heidenhainCycleDef247Q339"></param>
	/// <param name="heidenhainCycleDef7Arg"></param>
	/// <param name="ncEnv"></param>
	public static vec3d_t GetHeidenhainCoordinateOffset(int heidenhainCycleDef247Q339, HeidenhainCycleDef7Arg? heidenhainCycleDef7Arg, HardNcEnv ncEnv) {
		// A preset id missing from the table becomes the zero vector. For a nonzero id, that zero
		// is written back into the shared table so later calls find it; id 0 is never stored.
		if (!ncEnv.HeidenhainDatumPresetTable.TryGetValue(heidenhainCycleDef247Q339, out var datumPresetVec)) {
			datumPresetVec = vec3d_t.Zero;
			if (heidenhainCycleDef247Q339 != 0) {
				ncEnv.HeidenhainDatumPresetTable[heidenhainCycleDef247Q339] = datumPresetVec;
			}
		}
		// The attacher position must already be set on ncEnv, or the call throws.
		vec3d_t datumShiftVec, attacherMc = ncEnv.AttacherAtMcZeroOnTableCoordinate ?? throw new InvalidOperationException(StringTable.DecodedString170());

		if (heidenhainCycleDef7Arg is null) {
			// With no Cycle Def 7 argument, the result is minus the preset minus the attacher. For
			// example, preset (10,0,0) and attacher (0,0,5) give (-10,0,-5).
			datumShiftVec = -datumPresetVec - attacherMc;
		}
		else {
			// A DatumTableId of -1 means the shift comes from SyntaxShift. Any other id is looked
			// up in the shift table, using the same zero-and-store rule as the preset table.
			if (heidenhainCycleDef7Arg.DatumTableId != -1) {
				if (!ncEnv.HeidenhainDatumShiftTable.TryGetValue(heidenhainCycleDef7Arg.DatumTableId, out datumShiftVec)) {
					datumShiftVec = vec3d_t.Zero;
					if (heidenhainCycleDef7Arg.DatumTableId != 0) {
						ncEnv.HeidenhainDatumShiftTable[heidenhainCycleDef7Arg.DatumTableId] = datumShiftVec;
					}
				}
				datumShiftVec += -datumPresetVec - attacherMc;
			}
			else {
				// When the shift comes from the syntax, SyntaxShift must be present, or the call
				// throws.
				datumShiftVec = -datumPresetVec + (heidenhainCycleDef7Arg.SyntaxShift ?? throw new InvalidOperationException(StringTable.DecodedString222())) - attacherMc;
			}
		}
		return datumShiftVec;
	}

	/// <summary>
	/// G69座標をとる。
	/// </summary>
	/// <param name="hasSiemensG500"></param>
	/// <param name="isoCoordinateId"></param>
	public static vec3d_t GetCoordinateOffset(bool hasSiemensG500, string isoCoordinateId, int heidenhainCycleDef247Q339, HeidenhainCycleDef7Arg? heidenhainCycleDef7Arg, HardNcEnv ncEnv) {

		// Siemens G500 takes precedence over the brand and gives a zero offset. Otherwise
		// Heidenhain uses its datum tables and every other brand reads the ISO table by id.
		return
			hasSiemensG500
				? vec3d_t.Zero
				:
			ncEnv.CncBrand == CncBrand.Heidenhain
				? GetHeidenhainCoordinateOffset(heidenhainCycleDef247Q339, heidenhainCycleDef7Arg, ncEnv)
				: ncEnv.IsoCoordinateTable[isoCoordinateId];
	}
	#endregion

	public static bool IsToolNormalTiltable(this BitArray ncFlagBitArray) {
		return ncFlagBitArray[(int)NcFlag.G68p2] || ncFlagBitArray[(int)NcFlag.HeidenhainPlaneSpatial] || ncFlagBitArray[(int)NcFlag.SiemensCycle800];
	}


	/// <param name="ncFlagBitArray"></param>
	/// <param name="ncArgGroup16"></param>
	/// <param name="ncGroup02flagForG68"></param>
	/// <param name="coordinateConverterForG68p2"></param>
	/// <param name="isG68p2Successed"></param>
	public static mat4d_t GetTiltMat4d(this BitArray ncFlagBitArray, ITiltPlaneNcArg ncArgGroup16,
		NcGroup02 ncGroup02flagForG68,
		IMachineKinematics? coordinateConverterForG68p2,
		out bool? isG68p2Successed) {

		// Checks run in a fixed priority and the first match decides. isG68p2Successed is non-null
		// only on the G68p2 branch. ncArgGroup16 has to be the argument type that matches the
		// winning flag.
		if (ncFlagBitArray[(int)NcFlag.G68]) {
			isG68p2Successed = null;
			return (ncArgGroup16 as NcArgG68).GetTransformation(
				ncGroup02flagForG68);

		}
		else if (ncFlagBitArray[(int)NcFlag.G68p2]) {
			isG68p2Successed = (ncArgGroup16 as NcArgG68p2).GetTransformation(coordinateConverterForG68p2, out var mat);
			return mat;
		}
		else if (ncFlagBitArray[(int)NcFlag.SiemensCycle800]) {
			isG68p2Successed = null;
			// Falls back to the identity matrix when the argument is not an NcArgCycle800.
			return (ncArgGroup16 as NcArgCycle800)?.GetTableToFeatureMat4d() ?? mat4d_t.Idt;
		}
		else if (ncFlagBitArray[(int)NcFlag.HeidenhainPlaneReset]) {
			isG68p2Successed = null;
			return mat4d_t.Idt;
		}
		else if (ncFlagBitArray[(int)NcFlag.HeidenhainPlaneSpatial]) {
			isG68p2Successed = null;
			return (ncArgGroup16 as HeidenhainPlaneSpatialArg).TiltingTransformation;
		}
		else if (ncArgGroup16 is NcArgSiemensFrame siemensFrame) {
			isG68p2Successed = null;
			return siemensFrame.GetTransformation();
		}
		else if (ncFlagBitArray[(int)NcFlag.G69]) {
			isG68p2Successed = null;
			return mat4d_t.Idt;
		}
		else {
			throw new InternalException(StringTable.DecodedString223());
		}
	}
	public static bool IsFlagActivated(this BitArray ncFlagBitArray, NcFlag ncFlag) {
		return ncFlagBitArray[(int)ncFlag];
	}

	/// <summary>
	/// Coordinateが絶対値
	/// </summary>
	public static bool IsAbsolutePositioning(this BitArray ncFlagBitArray) {
		// Positioning counts as absolute whenever the G91 bit is clear, even if G90 is not set.
		return !ncFlagBitArray[(int)NcFlag.G91];
	}

	/// <summary>
	/// 現在のNCフラグは、「早送り」の動作指令であるか
	/// </summary>
	/// <param name="ncFlagBitArray"></param>
	public static bool IsRapid(this BitArray ncFlagBitArray) {
		// 座標変換でなければ、「移動」した扱いに変更。
		// ※RotateCoordinatesの時だけ、RotationCancelでエラーを出すようにしただけ。
		if (ncFlagBitArray[(int)NcFlag.RotateCoordinates] || ncFlagBitArray[(int)NcFlag.CoordinateRotationCancel]) {
			return false;
		}

		// While G80 is clear, a canned cycle is modal and the block is not treated as rapid.
		if (!ncFlagBitArray[(int)NcFlag.G80]) { return false; }

		// G00 and the Heidenhain macro and Cycle32/Cycle33 flags all count as rapid moves.
		return ncFlagBitArray[(int)NcFlag.G00] || ncFlagBitArray[(int)NcFlag.HeidenhainMacro] || ncFlagBitArray[(int)NcFlag.Cycle32] || ncFlagBitArray[(int)NcFlag.Cycle33];
	}

	/// <summary>
	/// マクロか
	/// モーダルの（つまり、続きで判定が必要となる）任意サイクルか。
	/// </summary>
	public static bool IsMacro(this BitArray ncFlagBitArray) {
		// A clear G80 bit means a modal cycle is still active, so the result is true.
		if (!ncFlagBitArray[(int)NcFlag.G80]) { return true; }
		if (ncFlagBitArray[(int)NcFlag.HeidenhainMacro] || ncFlagBitArray[(int)NcFlag.Cycle32] || ncFlagBitArray[(int)NcFlag.Cycle33]) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// 現在のNCフラグは、「単純に」「主軸速度」または「送り速度」で「移動させる」動作指令であるか
	/// </summary>
	public static bool IsOnSimpleMachiningMode(this BitArray ncFlagBitArray) {
		// The rotation flags count as simple machining, which matches their exclusion in IsRapid.
		return ncFlagBitArray[(int)NcFlag.G01] || ncFlagBitArray[(int)NcFlag.G02] || ncFlagBitArray[(int)NcFlag.G03] || ncFlagBitArray[(int)NcFlag.CoordinateRotationCancel] || ncFlagBitArray[(int)NcFlag.RotateCoordinates];
	}

	public static bool IsOnArcCommand(this BitArray ncFlagBitArray) {
		return ncFlagBitArray[(int)NcFlag.G02] || ncFlagBitArray[(int)NcFlag.G03];
	}

	/// <summary>
	/// 工具長補正が「効いている」状態であるか
	/// </summary>
	public static bool IsHeightCompensationEnabled(this BitArray ncFlagBitArray) {
		// G44 counts as enabled, while G49, SiemensTrafoof and HeidenhainM129 do not.
		return ncFlagBitArray[(int)NcFlag.G43] | ncFlagBitArray[(int)NcFlag.G43p4] | ncFlagBitArray[(int)NcFlag.G44] | ncFlagBitArray[(int)NcFlag.SiemensTraori] | ncFlagBitArray[(int)NcFlag.HeidenhainM128];

	}

	/// <summary>
	/// 工具径補正が「効いている」状態であるか
	/// </summary>
	public static bool IsRadiusCompensationEnabled(this BitArray ncFlagBitArray) => !ncFlagBitArray[(int)NcFlag.G40];

	/// <summary>
	/// 工具長or径補正が効いているか
	/// </summary>
	public static bool IsRadiusOrHeightCompensationEnabled(this BitArray ncFlagBitArray) {
		return ncFlagBitArray.IsRadiusCompensationEnabled() || ncFlagBitArray.IsHeightCompensationEnabled();
	}

	/// <summary>
	/// Members without NcLifeCycleAttribute are skipped by the null pattern before their mode is
	/// compared.
	/// </summary>
	public static NcFlag[] GetFlags(this NcLifeCycleMode ncLifeCycleMode) =>
			Enum.GetValues<NcFlag>().Where(flag => typeof(NcFlag).GetField(flag.ToString()).GetCustomAttribute<NcLifeCycleAttribute>() is not null and var nlca && nlca.NcLifeCycleMode == ncLifeCycleMode).ToArray();


	/// <summary>
	/// Falls back to the enum member name when the field has no NcNameAttribute.
	/// </summary>
	public static string GetNcName(this NcFlag flag) => typeof(NcFlag).GetField(flag.ToString()).GetCustomAttribute<NcNameAttribute>()?.Name ?? flag.ToString();
}
