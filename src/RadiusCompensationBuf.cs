/*
 * Holds one line's cutter radius compensation results: the compensated point, transient begin and
 * end points for arcs, and the arc centre. ResolveRadiusCompensation runs on the line where
 * compensation turns off. It walks back to the line where compensation turned on, then forward
 * again. For each line with in-plane motion it finds the incoming and outgoing directions, offsets
 * them by the compensation radius along their normals, intersects the offset lines at corners and
 * converts the points to machine coordinates. Lines without in-plane motion carry the previous
 * offset. Overcut warnings go to the progress sink. The cancelling line is then rebuilt from the
 * last compensated machine position.
 */
using Hi.Common;
using Hi.Common.Messages;
using Hi.NcParsers;
using System;
using System.Collections.Generic;
using Hi.Geom;
using Localization;

namespace Hi.Numerical;
public class RadiusCompensationBuf
{
	/// <summary>
	/// In-plane moves or direction vectors of this length or less count as no motion.
	/// </summary>
	private const double PerpendicularEpsilon = 1e-9;

	/// <summary>
	/// 工具軌跡設計誤差を除去するための補正座標。
	/// 径補正用バッファがNull出ないということは、その座標が径補正除去運動が計算されたということを意味する。
	/// 具体的には、コーナでない点、円弧の開始点ではない点、終点である。
	/// </summary>
	public vec3d_t CompensatedPosOnProgramCoordinate { get; set; }
	/// <summary>
	/// 過渡的な座標を表す。円弧と円弧の間で生じる過渡的な座標。
	/// 円弧と直線の間には過渡的な座標は生じないので、Nullになる。
	/// </summary>
	public vec3d_t? TransientBeginProgramPos { get; set; }
	/// <summary>
	/// This is the machine-coordinate counterpart of TransientBeginProgramPos, and the two are set
	/// together. TransientEndMc pairs with TransientEndProgramPos in the same way.
	/// </summary>
	public dvec3d_t TransientBeginMc { get; set; }
	public vec3d_t? TransientEndProgramPos { get; set; }
	public dvec3d_t TransientEndMc { get; set; }
	/// <summary>
	/// It is set for each compensated arc before offsets are computed.
	/// OptimalModeValidateConnectionMove throws if it is null for an arc.
	/// </summary>
	public vec3d_t? CenterProgramPos { get; set; }

	public RadiusCompensationBuf()
	{

	}

	public override string ToString()
	{
		return $"補完座標{CompensatedPosOnProgramCoordinate},開始過渡{TransientBeginProgramPos}、終了過渡{TransientEndProgramPos},中心{CenterProgramPos}";
	}

	/// <summary>
	/// A start is a line with compensation on whose previous line has it off or does not exist, so
	/// a first node with compensation on counts as a start.
	/// </summary>
	private static bool IsRadiusCompensationStart(LinkedListNode<HardNcLine> hardNcDataNodePointer)
	{
		var prevNode = hardNcDataNodePointer.Previous;
		var prevCompensated = prevNode is not null && NcFlagUtil.IsRadiusCompensationEnabled(prevNode.Value.NcFlagBitArray);
		return !prevCompensated && NcFlagUtil.IsRadiusCompensationEnabled(hardNcDataNodePointer.Value.NcFlagBitArray);
	}
	/// <summary>
	/// An end needs a previous line with compensation on, so the first node of a list is never an
	/// end.
	/// </summary>
	private static bool IsRadiusCompensationEnd(LinkedListNode<HardNcLine> hardNcDataNodePointer)
	{
		var prevNode = hardNcDataNodePointer.Previous;
		var prevCompensated = prevNode is not null && NcFlagUtil.IsRadiusCompensationEnabled(prevNode.Value.NcFlagBitArray);
		return prevCompensated && !NcFlagUtil.IsRadiusCompensationEnabled(hardNcDataNodePointer.Value.NcFlagBitArray);
	}

	/// <summary>
	/// This is the index of the axis normal to the working plane. Polar interpolation always uses
	/// Z.
	/// </summary>
	private static int GetMaxDof(HardNcLine line)
	{
		if (line.CoordinateInterpolationMode != CoordinateInterpolationMode.Polar)
		{
			return line.ProgramOrthogonalPlaneNormal.MaxAbsDir;
		}
		else
		{
			//Polarの場合はZを採る。
			return 2;
		}
	}

	/// <summary>
	/// Works on a copy and zeroes one component, projecting the vector onto the working plane. For
	/// example, (3,4,5) with dof 2 gives (3,4,0).
	/// </summary>
	private static vec3d_t RemoveDof(vec3d_t vec, int dof)
	{
		var res = new vec3d_t(vec);
		res[dof] = 0.0;
		return res;
	}

	/// <summary>
	/// A null direction passes through as null, so callers can tell that no direction was found.
	/// </summary>
	private static vec3d_t? Cross(int n, vec3d_t? v)
	{
		if (v is null) return null;
		return new vec3d_t(n, 1d, 0d, 0d).GetCross(v.Value);
	}

	/// <summary>
	/// A list's first non-arc line has no line before it, so it has no in-plane motion.
	/// </summary>
	private static bool EnableRadComp(LinkedListNode<HardNcLine> hardNcDataNode, HardNcEnv env)
	{
		var curr = hardNcDataNode.Value;
		// A line whose syntax has no motion is never compensated.
		if (!curr.HasSyntaxMotion(env)) return false;
		// Arcs count even when their in-plane chord is zero, as in a full circle.
		if (NcFlagUtil.IsOnArcCommand(curr.NcFlagBitArray)) return true;
		var prevProgramPos = hardNcDataNode.Previous?.Value.ProgramPos ?? curr.ProgramPos;
		// A pure plunge returns false. For example, (0,0,0) to (0,0,5) on the XY plane leaves a
		// length of 0 once Z is removed.
		return RemoveDof(curr.ProgramPos - prevProgramPos, GetMaxDof(curr)).Length > PerpendicularEpsilon;
	}

	/// <summary>
	/// Returns the unit in-plane direction in which this line arrives at its end point. For an arc
	/// this is the tangent at its end. For a line it is the projected direction from the begin
	/// point to the line's compensated position.
	/// </summary>
	private static vec3d_t? CalcTransientTrajectory(vec3d_t currPosOnProgramCoordinate, vec3d_t? precedingSegmentTransientTrajectory, LinkedListNode<HardNcLine> hardNcDataNode, HardNcEnv env)
	{
		// A line without in-plane motion inherits the preceding direction, so directions chain
		// across Z-only lines.
		if (!EnableRadComp(hardNcDataNode, env)) return precedingSegmentTransientTrajectory;

		var curr = hardNcDataNode.Value;

		vec3d_t? trajectory;
		if (curr.NcFlagBitArray[(int)NcGroup01.G02] || curr.NcFlagBitArray[(int)NcGroup01.G03])
		{
			//次の動作がArcだった場合は自身の終点からの中心位置を求める
			//適切な径補正後終点座標を推測するために、ひとまずcurrPosを起点に中心を求める。前のセグ終点を起点にしても、変わらない。
			var centerOrCenterOnBeginPlane = curr.ArcNcArg.GetCenterOrCenterOnBeginPlane(currPosOnProgramCoordinate, curr.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate, curr.ProgramOrthogonalPlaneNormal, curr.NcFlagBitArray[(int)NcGroup01.G03]);

			//平面法線
			var programOrthogonalPlaneNormal = curr.ProgramOrthogonalPlaneNormal;

			//平面法線ベクトル ×（始点→終点ベクトル）で「終点法線ベクトル」を求める
			var tangent = centerOrCenterOnBeginPlane - curr.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate;
			//plane normal has a direction, so left and right hand well be decided by rotation direction.
			tangent = tangent.GetCross(programOrthogonalPlaneNormal * (curr.NcFlagBitArray[(int)NcGroup01.G03] ? 1 : -1));

			// The radius vector from the end point to the centre, crossed with the signed normal,
			// gives the end tangent. G03 and G02 flip the sign of the normal.
			trajectory = tangent.GetNormalized();
		}
		else
		{
			// For example, a move from (0,0,0) to (10,0,3) on the XY plane projects to (10,0,0),
			// giving the direction (1,0,0).
			var v = RemoveDof(curr.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate - currPosOnProgramCoordinate, GetMaxDof(curr));
			if (v.Length <= PerpendicularEpsilon) return precedingSegmentTransientTrajectory;

			//過渡動作考慮の終点＝次区間径補正位置に対して垂直ベクトル
			trajectory = v.GetNormalized();
		}
		return trajectory;
	}
	/// <summary>
	/// Returns the unit in-plane direction in which this line leaves its begin point. For an arc
	/// this is the tangent at the begin point. For a line it is the projected direction to its
	/// compensated position.
	/// </summary>
	private static vec3d_t? CalcNextTransientTrajectory(vec3d_t beginPosOnProgramCoordinate, vec3d_t? precedingSegmentTransientTrajectory, LinkedListNode<HardNcLine> hardNcDataNode, HardNcEnv env)
	{
		if (!EnableRadComp(hardNcDataNode, env)) return precedingSegmentTransientTrajectory;
		var curr = hardNcDataNode.Value;
		// If the line has no buffer, the begin point stands in as the compensated position.
		var compensatedPos = curr.RadiusCompensationBuf?.CompensatedPosOnProgramCoordinate ?? beginPosOnProgramCoordinate;

		vec3d_t? trajectory;
		if (curr.NcFlagBitArray[(int)NcGroup01.G02] || curr.NcFlagBitArray[(int)NcGroup01.G03])
		{
			//次の動作がArcだった場合は自身の終点からの中心位置を求める
			var centerOrCenterOnBeginPlane = curr.ArcNcArg.GetCenterOrCenterOnBeginPlane(beginPosOnProgramCoordinate, compensatedPos, curr.ProgramOrthogonalPlaneNormal, curr.NcFlagBitArray[(int)NcGroup01.G03]);

			//平面法線
			var programOrthogonalPlaneNormal = curr.ProgramOrthogonalPlaneNormal;

			// Here the radius vector runs from the begin point, so the cross product gives the
			// start tangent rather than the end tangent.
			var tangent = centerOrCenterOnBeginPlane - beginPosOnProgramCoordinate;
			//plane normal has a direction, so left and right hand well be decided by rotation direction.
			tangent = tangent.GetCross(programOrthogonalPlaneNormal * (curr.NcFlagBitArray[(int)NcGroup01.G03] ? 1 : -1));

			trajectory = tangent.GetNormalized();
		}
		else
		{
			var v = RemoveDof(compensatedPos - beginPosOnProgramCoordinate, GetMaxDof(curr));
			if (v.Length <= PerpendicularEpsilon) return precedingSegmentTransientTrajectory;

			//過渡動作考慮の終点＝次区間径補正位置に対して垂直ベクトル
			trajectory = v.GetNormalized();
		}
		return trajectory;
	}
	/// <summary>
	/// Skips lines without in-plane motion. The result can be end itself.
	/// </summary>
	private static LinkedListNode<HardNcLine> NextTransientTrajectoryNode(LinkedListNode<HardNcLine> src, LinkedListNode<HardNcLine> end, HardNcEnv env)
	{
		var n = src.Next;
		while (n != end && !EnableRadComp(n, env)) n = n.Next;
		return n;
	}
	/// <summary>
	/// Adds the previous line's in-plane offset (its compensated minus its program position) to
	/// this line's program position. For example, a previous line at (10,0,0) compensated to
	/// (10,-2,0), followed by a line at (10,0,-5), gives (10,-2,-5). The node must have a previous
	/// line.
	/// </summary>
	private static void CarryPrevOffset(LinkedListNode<HardNcLine> node, HardNcEnv env, NcNoteCache ncLineCache, IProgress<IMessage>? mixedProgress)
	{
		var prevLine = node.Previous.Value;
		var prevProgramPos = prevLine.ProgramPos;
		var prevCompensatedPos = prevLine.RadiusCompensationBuf?.CompensatedPosOnProgramCoordinate ?? prevProgramPos;
		var compensatedPosOnProgramCoordinate = node.Value.ProgramPos + RemoveDof(prevCompensatedPos - prevProgramPos, GetMaxDof(node.Value));
		node.Value.RadiusCompensationBuf!.CompensatedPosOnProgramCoordinate = compensatedPosOnProgramCoordinate;

		// The machine position follows the new compensated point.
		node.Value.McXyzabc = node.Value.GetMcByProgramPos(compensatedPosOnProgramCoordinate, env, ncLineCache, mixedProgress, out var _);
	}

	/// <summary>
	/// Only reports an overcut warning and changes no geometry. It does nothing without a message
	/// sink or in polar mode.
	/// </summary>
	private static void OptimalModeValidateConnectionMove(LinkedListNode<HardNcLine> node, vec3d_t currProgramPos, vec3d_t entryProgramPos, vec3d_t exitProgramPos, double radius, int dNumber, IProgress<IMessage>? messageContainer)
	{
		if (messageContainer is null) return;
		var curr = node.Value;
		if (curr.CoordinateInterpolationMode == CoordinateInterpolationMode.Polar) return;

		var absRadius = Math.Abs(radius);
		var maxDof = GetMaxDof(curr);
		bool ok;
		string msg;
		Dictionary<string, object?> data;

		if (NcFlagUtil.IsOnArcCommand(curr.NcFlagBitArray))
		{
			// An arc relies on CenterProgramPos, which ResolveRadiusCompensation sets before
			// calling this.
			var center = curr.RadiusCompensationBuf.CenterProgramPos ?? throw new InvalidOperationException(StringTable.DecodedString249());
			ok = RadiusCompInterference.TryDescribeArc(entryProgramPos, exitProgramPos, center, maxDof, absRadius, dNumber, out msg, out data);
		}
		else
		{
			var prevCompensatedPos = node.Previous?.Value.RadiusCompensationBuf?.CompensatedPosOnProgramCoordinate ?? currProgramPos;
			// For a line, it compares the programmed move with the compensated move, which starts
			// from the previous line's compensated point.
			ok = RadiusCompInterference.TryDescribeLinear(entryProgramPos - currProgramPos, exitProgramPos - prevCompensatedPos, maxDof, absRadius, dNumber, out msg, out data);
		}

		if (ok)
		{
			// The line number is -1 when the line has no file line.
			data["programLineNumber"] = curr.IndexedFileLine?.LineIndex ?? -1;
			data["programLine"] = curr.IndexedFileLine?.Line;
			MessageUtil.ValidationWarning(messageContainer, "radcomp_overcut_warning", msg, data);
		}
	}

	/// <summary>
	/// Returns false unless srcNode is the line where compensation turns off. Otherwise it writes
	/// compensated positions for every line from the block's start to srcNode and returns true.
	/// </summary>
	public static bool ResolveRadiusCompensation(LinkedListNode<HardNcLine> srcNode, HardNcEnv ncEnv, NcNoteCache ncLineCache, IProgress<IMessage>? mixedProgress)
	{
		if (!IsRadiusCompensationEnd(srcNode)) return false;

		var endNode = srcNode;

		var startNode = srcNode.Previous;
		while (startNode is not null && !IsRadiusCompensationStart(startNode)) startNode = startNode.Previous;
		// The radius and D number come from the block's start line.
		var radius = startNode.Value.GetCompensationRadius(ncEnv.CncBrand, ncEnv.MillingToolOffsetTable, mixedProgress);

		var dNumber = startNode.Value.Group07_D;
		vec3d_t? lastDirection;
		// lastDirection holds the last placed direction. Null means no segment is placed yet, so the
		// next compensated line is treated as the block's first.
		lastDirection = null;
		var currNode = startNode;
		while (currNode != endNode)
		{
			// A node with no previous line uses its own position, so its incoming move has zero
			// length.
			vec3d_t prevProgramPos = currNode.Previous?.Value.ProgramPos ?? currNode.Value.ProgramPos;
			vec3d_t currProgramPos = currNode.Value.ProgramPos;
			// A line without in-plane motion only carries the offset, and only after some
			// direction has been placed.
			if (!EnableRadComp(currNode, ncEnv))
			{
				//径補正対象座標が存在しない場合、前座標即ち前コーナ位置を一つ前の本当のコーナ位置（始点終点の内部の場合は補正位置）で上書きし、この位置から前座標の補正後座標を再計算する。
				if (lastDirection is not null) CarryPrevOffset(currNode, ncEnv, ncLineCache, mixedProgress);

				currNode = currNode.Next;
			}
			else//径補正対象座標
			{
				// The next moving line supplies the outgoing direction at this line's end.
				var nextMotionNode = NextTransientTrajectoryNode(currNode, endNode, ncEnv);

				if (NcFlagUtil.IsOnArcCommand(currNode.Value.NcFlagBitArray))
				{
					// The arc centre is found before any offset so that validation and transients
					// can use it.
					currNode.Value.RadiusCompensationBuf!.CenterProgramPos = currNode.Value.ArcNcArg.GetCenterOrCenterOnBeginPlane(prevProgramPos, currNode.Value.RadiusCompensationBuf?.CompensatedPosOnProgramCoordinate ?? prevProgramPos, currNode.Value.ProgramOrthogonalPlaneNormal, currNode.Value.NcFlagBitArray[(int)NcGroup01.G03]);
				}

				// This is read before lastDirection is overwritten below.
				var isFirstSegment = lastDirection is null;
				// currDirection is this line's direction and nextDirection the next compensated
				// line's; crossing each with the axis gives its offset normal.
				var maxDof = GetMaxDof(currNode.Value);
				//径補正設計偏移は、前座標のための偏移と次座標のための偏移を分けて作成する。
				//区間が変わるごとに方向ベクトルlastDirectionは変化する。
				var currDirection = CalcTransientTrajectory(prevProgramPos, lastDirection, currNode, ncEnv);
				// Updating lastDirection first means that, if the next moving line yields no
				// direction, nextDirection falls back to currDirection.
				lastDirection = currDirection;
				var currOffsetNormal = Cross(maxDof, currDirection);

				// lastDirection ends as the outgoing direction and serves as the preceding
				// direction in the next iteration.
				var nextDirection = CalcNextTransientTrajectory(currProgramPos, lastDirection, nextMotionNode, ncEnv);
				lastDirection = nextDirection;
				var nextOffsetNormal = Cross(maxDof, nextDirection);


				//allocate and set optiml mode buffer
				if (isFirstSegment)
				{
					//start
					// The first line prefers the next line's normal so the entry point lies on
					// that segment's offset. With no direction at all, the block stays in its
					// start state.
					var offsetNormal = nextOffsetNormal ?? currOffsetNormal;
					// If neither direction exists, lastDirection is reset so that the next line is
					// treated as the first again.
					if (offsetNormal is null)
					{
						lastDirection = null;
						currNode = currNode.Next;
						continue;
					}
					// The entry point is offset by the radius along the normal. A negative radius
					// puts it on the opposite side.
					currNode.Value.RadiusCompensationBuf!.CompensatedPosOnProgramCoordinate = currProgramPos + offsetNormal.Value * radius;
					currNode.Value.McXyzabc = currNode.Value.GetMcByProgramPos(currNode.Value.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate, ncEnv, ncLineCache, mixedProgress, out var _);
				}
				else
				{
					// After the first segment, both directions and both normals must exist.
					if (currDirection is null || nextDirection is null || currOffsetNormal is null || nextOffsetNormal is null) throw new InvalidOperationException($"計算した次区間開始偏移と前区間終了偏移がない{currNode.Value.IndexedFileLine}{StringTable.DecodedString178()}");

					// For unit vectors, the squared cross product is sin²θ, so this branch needs
					// the turn to exceed about 0.057°. Parallel and opposite directions take the
					// else branch.
					if (currDirection.Value.GetCross(nextDirection.Value).LengthSquare > 1e-6)
					{
						var currOffsetEnd = currProgramPos + currOffsetNormal.Value * radius;
						var nextOffsetBegin = currProgramPos + nextOffsetNormal.Value * radius;
						// The corner is where the two offset lines meet. For example, take
						// directions (1,0,0) and (0,1,0) with normals (0,1,0) and (-1,0,0), radius
						// 1, at (10,0,0). The offset lines y=1 and x=9 meet at (9,1,0).
						var cornerPos = GeomUtil.GetRayIntersection(currOffsetEnd, currDirection.Value, nextOffsetBegin, -nextDirection.Value);

						// An arc is validated against its own offset end, and a line against the
						// corner.
						OptimalModeValidateConnectionMove(currNode, prevProgramPos, currProgramPos, NcFlagUtil.IsOnArcCommand(currNode.Value.NcFlagBitArray) ? currOffsetEnd : cornerPos, radius, dNumber, mixedProgress);

						if (NcFlagUtil.IsOnArcCommand(currNode.Value.NcFlagBitArray))
						{
							// An arc ends on its own offset, and the move to the corner becomes a
							// transient.
							currNode.Value.RadiusCompensationBuf!.TransientEndProgramPos = currOffsetEnd;
							currNode.Value.RadiusCompensationBuf!.TransientEndMc = currNode.Value.GetMcByProgramPos(currOffsetEnd, ncEnv, ncLineCache, mixedProgress, out var _);
						}

						currNode.Value.RadiusCompensationBuf!.CompensatedPosOnProgramCoordinate = cornerPos;
						currNode.Value.McXyzabc = currNode.Value.GetMcByProgramPos(cornerPos, ncEnv, ncLineCache, mixedProgress, out var _);

						if (NcFlagUtil.IsOnArcCommand(nextMotionNode.Value.NcFlagBitArray) && NcFlagUtil.IsRadiusCompensationEnabled(nextMotionNode.Value.NcFlagBitArray))
						{
							// Lines between have no in-plane motion, but may move Z.
							var transientBegin = nextMotionNode.Previous.Value.ProgramPos + nextOffsetNormal.Value * radius;
							nextMotionNode.Value.RadiusCompensationBuf!.TransientBeginProgramPos = transientBegin;
							nextMotionNode.Value.RadiusCompensationBuf!.TransientBeginMc = nextMotionNode.Value.GetMcByProgramPos(transientBegin, ncEnv, ncLineCache, mixedProgress, out var _);
						}
					}
					else
					{
						// With no turn there is no corner, so the plain offset of this line's end
						// is used.
						var offsetPos = currProgramPos + currOffsetNormal.Value * radius;

						OptimalModeValidateConnectionMove(currNode, prevProgramPos, currProgramPos, offsetPos, radius, dNumber, mixedProgress);

						currNode.Value.RadiusCompensationBuf!.CompensatedPosOnProgramCoordinate = offsetPos;
						currNode.Value.McXyzabc = currNode.Value.GetMcByProgramPos(offsetPos, ncEnv, ncLineCache, mixedProgress, out var _);
					}
				}
				currNode = currNode.Next;
			}
		}
		// The cancelling line is rebuilt only after every line in the block has its compensated
		// machine position.
		CalcEndPosition(endNode, ncEnv, ncLineCache, mixedProgress);

		return true;
	}


	private static void CalcEndPosition(LinkedListNode<HardNcLine> end, HardNcEnv env, NcNoteCache ncLineCache, IProgress<IMessage>? mixedProgress)
	{
		// Starts from the previous line's machine position. It then re-reads the XYZ words from
		// the line text without its comment and resolves program and machine positions again.
		end.Value.McXyzabc = new(end.Previous.Value.McXyzabc);
		end.Value.UpdateProgramXyzFromMc(env, ncLineCache, mixedProgress);
		var lineText = HardNcUtil.GrabComment(end.Value.IndexedFileLine.Line, env.CncBrand, out var _);
		var xyz = HardNcUtil.GrabDoubleXYZ(ref lineText, env.EnableIntegerShrinkOnPositionCommand);
		(end.Value.McXyz, end.Value.ProgramXyz) = end.Value.ResolveProgramAndMc(env, xyz, end.Value.McAbc_rad, ncLineCache, mixedProgress);
	}
}
