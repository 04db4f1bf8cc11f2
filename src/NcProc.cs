/*
 * Turns each pair of consecutive NC lines into an ordered stream of acts: coolant and spindle
 * changes, rapid and feedrate markers, timed motion contours, dwells and tool changes. GetActs
 * resolves the previous line, falling back to the environment's reference line, and emits the
 * state-change acts. It then picks one motion builder from the current line's flags: linear or
 * tool-center-point moves, staged rapids, G28, drill cycles, arcs and helices with radius
 * compensation, or polar interpolation. The DerivativeAct overloads and CalcClActDuration time
 * each contour by dividing each axis's travel by that axis's speed and keeping the longest finite
 * result through CalcActDuration. The producers are lazy iterators, so work and warnings happen
 * only when the result is enumerated.
 */
using Hi.Common;
using Hi.Common.Messages;
using Hi.Geom;
using Hi.Numerical.Acts;
using Hi.Numerical.Args;
using Hi.Numerical.NcArgs;
using Hi.Numerical.Xyzabc;
using Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Hi.Numerical
{
    /// <summary>
    /// Holds no state of its own; every member is static and works only on the lines, environment
    /// and progress sink passed in.
    /// </summary>
    public static class NcProc
    {
        /// <summary>
        /// Raises max to numerator / divider seconds when that is longer, so repeated calls leave
        /// the slowest axis's time. Example: 10 mm at 2 mm/s gives 5 s and replaces a max of 3 s; a
        /// later 4 s result leaves it at 5 s.
        /// </summary>
        private static void CalcActDuration(double divider, double numerator, ref TimeSpan max)
        {
            double r = numerator / divider;
            // A zero divider gives infinity, or NaN when the numerator is also zero. Returning
            // here keeps such an axis from adding time and keeps TimeSpan.FromSeconds from
            // throwing on a non-finite value.
            if (double.IsFinite(r) == false)
            {
                return;
            }
            var t = TimeSpan.FromSeconds(r);
            if (max < t)
            {
                max = t;
            }
        }
        /// <summary>
        /// Treats NaN components as zero, so unset axes drop out of the length instead of making it
        /// NaN. Example: (3, NaN, 4) gives 5.
        /// </summary>
        private static double EuclideanDistance(vec3d_t v)
        {
            return Math.Sqrt(v.Enumerate().Select(f => double.IsNaN(f) ? 0 : f.Square()).Sum());
        }
        /// <summary>
        /// Mixes units: point components count as they are, and rotary components are converted by
        /// ToDeg, so one degree of rotation weighs as much as one length unit. Example: a point
        /// change of 3 with a rotation of 4 degrees (held in radians) gives 5.
        /// </summary>
        private static double EuclideanDistance(dvec3d_t dv)
        {
            return Math.Sqrt(dv.Point.Enumerate().Select(f => double.IsNaN(f) ? 0 : f.Square()).Sum()
                + dv.Normal.Enumerate().Select(f => double.IsNaN(f) ? 0 : f.ToDeg().Square()).Sum());
        }
        /// <summary>
        /// Splits the feedrate over the axes in proportion to each axis's share of the path, so
        /// every moving axis needs length / feedrate, and the duration is just that. Example: delta
        /// (3, 4, 0) at 10 mm/s gives length 5, per-axis speeds (6, 8, 0) and 0.5 s; the still Z
        /// axis yields 0 / 0 and is skipped. A zero-length move makes every ratio NaN, so the
        /// duration stays zero.
        /// </summary>
        private static void DerivativeAct(vec3d_t beginValue, vec3d_t endValue, double feedrate_mmds, out vec3d_t deltaPerSec, out TimeSpan actDuration)
        {
            vec3d_t delta = (endValue - beginValue).GetEachValueAbs();
            double length = EuclideanDistance(delta);
            actDuration = TimeSpan.Zero;
            deltaPerSec = default;
            for (int i = 0; i < 3; i++)
            {
                // NaN marks an axis with no value; it keeps its default speed and adds no time.
                if (double.IsNaN(delta.At(i)))
                {
                    continue;
                }
                var dps = feedrate_mmds * delta.At(i) / length;
                deltaPerSec[i] = dps;
                CalcActDuration(dps, delta.At(i), ref actDuration);
            }
        }
        /// <summary>
        /// Times a combined linear and rotary move with one shared length from EuclideanDistance,
        /// where rotation counts in degrees, so rotation slows the linear share. Each rotary axis
        /// gets the feedrate times its degree share, capped at MaxRotarySpeedABC_degds, and its
        /// radian travel is divided by that speed in radians per second. Example: a pure 90 degree
        /// turn at feedrate 10 gives 10 deg/s and 9 s; at feedrate 100, the 100 deg/s is capped to
        /// a maximum of 30, giving 3 s.
        /// </summary>
        private static void DerivativeAct(dvec3d_t beginMcDvec, dvec3d_t endMcDvec, HardNcEnv ncEnv, double feedrate_mmds, out TimeSpan actDuration)
        {
            dvec3d_t delta = (endMcDvec - beginMcDvec).GetEachValueAbs();
            double length = EuclideanDistance(delta);
            actDuration = TimeSpan.Zero;
            vec3d_t deltaPerSec = default;
            for (int i = 0; i < 3; i++)
            {
                if (double.IsNaN(delta.Point.At(i)))
                {
                    continue;
                }
                double dps = feedrate_mmds * delta.Point.At(i) / length;
                deltaPerSec[i] = dps;
                CalcActDuration(dps, delta.Point.At(i), ref actDuration);

            }
            for (int i = 0; i < 3; i++)
            {
                double maxV = ncEnv.MaxRotarySpeedABC_degds.At(i);
                if (double.IsNaN(delta.Normal.At(i)))
                {
                    continue;
                }
                double dps = feedrate_mmds * delta.Normal.At(i).ToDeg() / length;
                // The cap compares in degrees per second, then converts to radians because the
                // travel in delta.Normal is in radians.
                CalcActDuration(dps > maxV ? maxV.ToRad() : dps.ToRad(), delta.Normal.At(i), ref actDuration);
            }

        }
        /// <summary>
        /// MakeActMcPolarLinearContour calls this with program polar positions rather than machine
        /// ones. It first times the move with the feedrate split per axis as above, taking the
        /// length from delta.Length. It then adds a second limit on the Y travel from the speed of
        /// the third rotary axis.
        /// </summary>
        private static void DerivativeAct(vec3d_t beginMcXyz, vec3d_t endMcXyz, HardNcEnv ncEnv, double feedrate_mmds, out TimeSpan actDuration)
        {
            vec3d_t delta = (endMcXyz - beginMcXyz).GetEachValueAbs();
            actDuration = TimeSpan.Zero;
            vec3d_t deltaPerSec = default;
            double length = delta.Length;
            for (int i = 0; i < 3; i++)
            {
                if (double.IsNaN(delta.At(i)) == true)
                {
                    continue;
                }
                double dps = feedrate_mmds * delta.At(i) / length;
                deltaPerSec[i] = dps;
                CalcActDuration(dps, delta.At(i), ref actDuration);
            }
            // With no Y travel, the rotary limit has nothing to bound.
            if (delta.Y == 0.0)
            {
                return;
            }
            //【坐标轴旋转速率补偿】
            var n = GeomUtil.GetNearestPointOnLineSegment(new vec2d_t(0, 0), beginMcXyz.XY, endMcXyz.XY);
            // Multiplying the X of the segment point nearest the XY origin by the third rotary
            // axis's top speed in rad/s turns that speed into a linear Y speed at that distance;
            // the smaller of it and the Y share then times the Y travel. Example: nearest X 10
            // with 2 rad/s gives 20 mm/s; against a Y share of 30 mm/s, 40 mm of Y takes 2 s. A
            // zero or negative limit gives an infinite or negative time, which leaves the duration
            // unchanged.
            var limV = Math.Min(n.X * ncEnv.MaxRotarySpeedABC_radds.Z, deltaPerSec.y);
            CalcActDuration(limV, delta.Y, ref actDuration);
        }
        /// <summary>
        /// Builds a linear XYZ contour timed by the shared-feedrate rule; the per-axis speeds are
        /// discarded.
        /// </summary>
        private static ActMcXyzLinearContour DerivativeAct(vec3d_t beginMcXyz, vec3d_t endMcXyz, double feedrate_mmds)
        {
            DerivativeAct(beginMcXyz, endMcXyz, feedrate_mmds, out var _, out var actDuration);
            return new(new(beginMcXyz, endMcXyz), actDuration);
        }
        /// <summary>
        /// When shortest rotary is on, each end rotary angle is rewritten by MathUtil.Cycle2Pi_rad
        /// against its begin angle before timing, so the contour and its duration both use the
        /// rewritten end.
        /// </summary>
        private static ActMcXyzabcLinearContour DerivativeAct(dvec3d_t beginMcXyzabc, dvec3d_t endMcXyzabc, HardNcEnv ncEnv, double feedrate_mmds, bool enableShortestRotary)
        {
            if (enableShortestRotary == true)
            {
                endMcXyzabc = new(endMcXyzabc.Point, new(Enumerable.Range(0, 3).Select(i => MathUtil.Cycle2Pi_rad(endMcXyzabc.Normal.At(i), beginMcXyzabc.Normal.At(i), true))));
            }
            DerivativeAct(beginMcXyzabc, endMcXyzabc, ncEnv, feedrate_mmds, out TimeSpan actDuration);

            return new(new(beginMcXyzabc, endMcXyzabc), actDuration, ncEnv.XyzabcSolver);
        }
        /// <summary>
        /// Models a move where the axes run independently: each linear axis at the full feedrate
        /// and each rotary axis at its maximum speed, so each has its own finish time. The sorted
        /// distinct finish times cut the move into consecutive contours. Inside one, unfinished
        /// axes are interpolated by elapsed time over their own duration, and finished ones hold
        /// their end. Example: X 100 at 50 mm/s (2 s), Z 20 (0.4 s), others still: times {0, 0.4,
        /// 2} give a zero-time contour, then a 0.4 s piece with Z done and X 20 along, then 1.6 s
        /// to the end.
        /// </summary>
        private static IEnumerable<ActMcXyzabcLinearContour> DerivativeActByEqdsTime(dvec3d_t beginMcDvec, dvec3d_t endMcDvec, HardNcEnv ncEnv, double feedrate_mmds, bool enableShortestRotary)
        {
            if (enableShortestRotary == true)
            {
                endMcDvec = new(endMcDvec.Point, new(Enumerable.Range(0, 3).Select(i => MathUtil.Cycle2Pi_rad(endMcDvec.Normal.At(i), beginMcDvec.Normal.At(i), true))));
            }
            var diff = endMcDvec - beginMcDvec;

            var linearMapAxes = diff.GetEachValueAbs();

            //计算每个轴的时间
            TimeSpan[] durs = new TimeSpan[6];
            // Unlike the shared-feedrate overloads, each linear axis takes its travel over the
            // full feedrate, not over a proportional share.
            for (int i = 0; i < 3; i++)
            {
                if (double.IsNaN(linearMapAxes.Point.At(i)))
                {
                    continue;
                }
                CalcActDuration(feedrate_mmds, linearMapAxes.Point.At(i), ref durs[i]);
            }

            for (int i = 0; i < 3; i++)
            {
                if (double.IsNaN(linearMapAxes.Normal.At(i)))
                {
                    continue;
                }
                // Rotary axes move at their configured maximum speed regardless of the feedrate;
                // an axis whose maximum is zero gets an infinite time and is left at zero.
                CalcActDuration(ncEnv.MaxRotarySpeedABC_radds.At(i), linearMapAxes.Normal.At(i), ref durs[3 + i]);
            }

            // Nothing moves, so no contour is produced.
            if (durs.Max() == TimeSpan.Zero)
            {
                yield break;
            }
            // The set drops duplicate times, so axes finishing together share one contour. Still
            // axes put a zero time in the set, which yields a zero-duration contour first.
            var set = new SortedSet<TimeSpan>(durs);
            var lastTime = TimeSpan.Zero;
            dvec3d_t beginMc = beginMcDvec;
            foreach (var t in set)
            {

                var jogTimeSpan = t - lastTime;

                // From its own finish time on, an axis holds its end value.
                double ax = t < durs[0] ? MathUtil.Interpolate(beginMcDvec.Point.X, endMcDvec.Point.X, t / durs[0]) : endMcDvec.Point.X;
                double ay = t < durs[1] ? MathUtil.Interpolate(beginMcDvec.Point.Y, endMcDvec.Point.Y, t / durs[1]) : endMcDvec.Point.Y;
                double az = t < durs[2] ? MathUtil.Interpolate(beginMcDvec.Point.Z, endMcDvec.Point.Z, t / durs[2]) : endMcDvec.Point.Z;
                double aa = t < durs[3] ? MathUtil.Interpolate(beginMcDvec.Normal.X, endMcDvec.Normal.X, t / durs[3]) : endMcDvec.Normal.X;
                double ab = t < durs[4] ? MathUtil.Interpolate(beginMcDvec.Normal.Y, endMcDvec.Normal.Y, t / durs[4]) : endMcDvec.Normal.Y;
                double ac = t < durs[5] ? MathUtil.Interpolate(beginMcDvec.Normal.Z, endMcDvec.Normal.Z, t / durs[5]) : endMcDvec.Normal.Z;
                var end = new dvec3d_t(ax, ay, az, aa, ab, ac);
                // Chaining through beginMc makes each piece start where the previous one ended, so
                // the pieces join into one continuous path.
                yield return new ActMcXyzabcLinearContour(new(beginMc, end), jogTimeSpan, ncEnv.XyzabcSolver);
                beginMc = end;
                lastTime = t;
            }
        }
        /// <summary>
        /// Takes the longer of the cutter-location path time (its straight length over the
        /// feedrate) and each rotary axis's travel over its maximum speed in rad/s. Example: 30 mm
        /// at 10 mm/s is 3 s, and one rad of A at 0.5 rad/s is 2 s, so the result is 3 s. A rotary
        /// axis with zero maximum speed adds nothing.
        /// </summary>
        private static void CalcClActDuration(vec3d_t clDelta, vec3d_t abcDelta, double feedrate_mmds, vec3d_t maxRotarySpeed_radds, out TimeSpan actDuration)
        {
            double length = clDelta.Length;
            actDuration = TimeSpan.Zero;
            if (length != 0)
            {
                CalcActDuration(feedrate_mmds, length, ref actDuration);
            }
            for (int i = 0; i < 3; i++)
            {
                CalcActDuration(maxRotarySpeed_radds.At(i), Math.Abs(abcDelta.At(i)), ref actDuration);
            }
        }
        /// <summary>
        /// Times a move under tool center point control by the tool tip path instead of the axis
        /// travel. Both machine poses go through McToPn to a program point and normal, then each
        /// point is moved back along its normal by compensationHeight. Example: normal (0, 0, 1)
        /// and height 5 turn a point at Z 100 into 95. The contour stores the machine poses as
        /// given; when shortest rotary is on, only the timing uses the Cycle2Pi_rad end angles.
        /// </summary>
        private static ActClLinearMcXyzabcContour DerivativeAct(dvec3d_t beginMcXyzabc, dvec3d_t endMcXyzabc, HardNcEnv ncEnv, double feedrate_mmds, double compensationHeight, bool enableShortestRotary)
        {
            dvec3d_t beginPn = ncEnv.XyzabcSolver.McToPn(beginMcXyzabc);
            dvec3d_t endPn = ncEnv.XyzabcSolver.McToPn(endMcXyzabc);
            dvec3d_t beginCl = new(beginPn.Point - beginPn.Normal * compensationHeight, beginPn.Normal);
            dvec3d_t endCl = new(endPn.Point - endPn.Normal * compensationHeight, endPn.Normal);
            vec3d_t beginAbc = new(beginMcXyzabc.Normal.X, beginMcXyzabc.Normal.Y, beginMcXyzabc.Normal.Z);
            vec3d_t endAbc = enableShortestRotary == true
                ? new(MathUtil.Cycle2Pi_rad(endMcXyzabc.Normal.X, beginMcXyzabc.Normal.X, true),
                    MathUtil.Cycle2Pi_rad(endMcXyzabc.Normal.Y, beginMcXyzabc.Normal.Y, true),
                    MathUtil.Cycle2Pi_rad(endMcXyzabc.Normal.Z, beginMcXyzabc.Normal.Z, true))
                : new(endMcXyzabc.Normal.X, endMcXyzabc.Normal.Y, endMcXyzabc.Normal.Z);
            CalcClActDuration(endCl.Point - beginCl.Point, endAbc - beginAbc, feedrate_mmds, ncEnv.MaxRotarySpeedABC_radds, out TimeSpan actDuration);
            return new(new SeqPair<dvec3d_t>(beginMcXyzabc, endMcXyzabc), new SeqPair<vec3d_t>(beginCl.Point, endCl.Point), compensationHeight, actDuration, ncEnv.XyzabcSolver);
        }

        /// <summary>
        /// Builds an arc or helix contour from program positions; without a center, it warns and
        /// returns null. It works out the extra full turns and takes the plane normal with its sign
        /// set by direction. It gets radii, sweep and arc length from
        /// ActMcXyzSpiralContour.GetDerivative and warns when ArcRadialClosure.TryDescribe returns
        /// true for the radii, arc length and chord. The contour is timed as arc length over
        /// feedrate.
        /// </summary>
        private static ActMcXyzSpiralContour MakeActMcXyzSpiralContour(vec3d_t progBeginPos, vec3d_t progEndPos, vec3d_t? progCenterPos, HardNcLine ncLine, HardNcEnv ncEnv, IProgress<IMessage>? mixedProgress)
        {
            if (progCenterPos is not vec3d_t center)
            {
                mixedProgress?.ValidationWarningFmt(nameof(ProgLocalizationSettings.Ins.BeginEndRadiusMismatch),
                    FormattableStringFactory.Create(StringTable.DecodedString231(), ncLine.IndexedFileLine));
                return null;
            }
            var arcNcArg = ncLine.ArcNcArg;
            bool isCcw = NcFlagUtil.IsFlagActivated(ncLine.NcFlagBitArray, NcFlag.G03);

            int turnCount;

            if (arcNcArg.R is not double.NaN)
            {
                // With an R word, the turn count comes only from the repeat count: unset (-1)
                // gives 0 extra turns, and a count of 3 gives 2.
                turnCount = arcNcArg.RepeatCount == -1 ? 0 : arcNcArg.RepeatCount - 1;
            }
            else
            {
                int indexOfOrthogonalPlane = ncLine.ProgramOrthogonalPlaneNormal.MaxAbsDir;
                // A relative IJK component along the plane normal serves as the helix pitch; an
                // absolute IJK gives no pitch.
                double pitch = arcNcArg.IsIjkAbsolute ? double.NaN : arcNcArg.Ijk.At(indexOfOrthogonalPlane);
                if (pitch is not 0 && pitch is not double.NaN)
                {
                    // The turn count is how many whole pitches fit in the travel along the normal.
                    // Example: travel -10 with pitch -2.5 gives 4. A repeat count that disagrees
                    // only raises a warning, and the computed count is used.
                    turnCount = (int)Math.Floor((progEndPos.At(indexOfOrthogonalPlane) - progBeginPos.At(indexOfOrthogonalPlane)) / pitch);
                    if (arcNcArg.RepeatCount != -1 && turnCount != arcNcArg.RepeatCount - 1)
                    {
                        mixedProgress?.ValidationWarningFmt(nameof(ProgLocalizationSettings.Ins.LletAssignmentMayBeIncorrect),
                            FormattableStringFactory.Create(StringTable.DecodedString233(), arcNcArg.RepeatCount, turnCount));
                    }
                }
                else
                {
                    // Without a pitch or repeat count, begin and end matching in the plane within
                    // 1e-6 means one full circle; otherwise it is a partial arc with 0 turns.
                    turnCount = arcNcArg.RepeatCount == -1 ? (progBeginPos.GetVec2dByPlaneDir(indexOfOrthogonalPlane).Equals(progEndPos.GetVec2dByPlaneDir(indexOfOrthogonalPlane), 1e-6) ? 1 : 0) : arcNcArg.RepeatCount - 1;
                }
            }

            // Clockwise arcs negate the normal, so the sign of the normal carries the direction
            // into GetDerivative and the contour.
            vec3d_t orthogonalPlaneNormal = ncLine.ProgramOrthogonalPlaneNormal * (isCcw ? 1 : -1);
            vec3d_t beginDir = default, endDir = default;
            double beginRadius = default, endRadius = default, sweepAngle = default, arcLength = default;
            ActMcXyzSpiralContour.GetDerivative(progBeginPos, progEndPos, center, orthogonalPlaneNormal, turnCount,
                ref beginDir, ref beginRadius, ref endRadius, ref endDir, ref sweepAngle, ref arcLength);
            if (ArcRadialClosure.TryDescribe(beginRadius, endRadius, arcLength, (progEndPos - progBeginPos).Length, out var closureMessage, out var closureData))
            {
                mixedProgress?.ValidationWarning(StringTable.DecodedString234(), closureMessage, closureData);
            }
            // Example: 31.4 mm of arc at 10 mm/s gives 3.14 s. A zero feedrate makes this infinite
            // or NaN, which the next check turns into an exception.
            double duration_s = arcLength / ncLine.Feedrate_mmds;
            if (ncLine.Feedrate_mmds == 0d)
            {
                throw new Exception(StringTable.DecodedString235());
            }
            if (double.IsNaN(duration_s))
            {
                throw new Exception(StringTable.DecodedString236());
            }
            // The map is handed to the contour to convert program positions to machine poses
            // through the current line; the line, environment and progress sink are captured.
            Func<vec3d_t, dvec3d_t> posMap = progPos => ncLine.GetMcByProgramPos(progPos, ncEnv, null, mixedProgress, out _);
            return new(progBeginPos, progEndPos, center, orthogonalPlaneNormal, turnCount,
                  TimeSpan.FromSeconds(duration_s), posMap);
        }
        /// <summary>
        /// A null preLine makes the left side a null bool?, which never equals the current value,
        /// so a missing previous line counts as changed.
        /// </summary>
        private static bool IsFlagChanged(HardNcLine? preLine, HardNcLine curLine, NcFlag flag)
        {
            return preLine?.NcFlagBitArray[(int)flag] != curLine.NcFlagBitArray[(int)flag];
        }
        /// <summary>
        /// Compares the whole modal group rather than one flag, so a switch between two members of
        /// the group counts as a change.
        /// </summary>
        private static bool IsModalFlagChanged<TEnum>(HardNcLine? preLine, HardNcLine curLine) where TEnum : Enum
        {
            if (preLine is null)
            {
                return true;
            }
            return !NcFlagUtil.GetModalNcFlag<TEnum>(preLine.NcFlagBitArray).Equals(NcFlagUtil.GetModalNcFlag<TEnum>(curLine.NcFlagBitArray));
        }
        /// <summary>
        /// The first node of the list has no previous line, so the environment's reference start
        /// line stands in for it.
        /// </summary>
        public static IEnumerable<IAct> GetActs(HardNcEnv ncEnv, LinkedListNode<HardNcLine> ncLineNode, IProgress<IMessage>? mixedProgress)
        {
            var cur = ncLineNode.Value;
            var pre = ncLineNode.Previous?.Value ?? ncEnv.RefNcLineOnInit;
            return GetActs(ncEnv, new SeqPair<HardNcLine>(pre, cur), mixedProgress);
        }
        public static IEnumerable<IAct> GetActs(HardNcEnv ncEnv, SeqPair<HardNcLine> ncLineSeq, IProgress<IMessage>? mixedProgress)
        {
            return GetActs(ncEnv, ncLineSeq.pre, ncLineSeq.cur, mixedProgress);
        }
        /// <summary>
        /// Emits, in order: the coolant change, spindle direction and speed, a rapid or feedrate
        /// act, the motion acts of the first matching branch, and, after a rapid line, a feedrate
        /// act with the line's feedrate. Lines that match no branch and carry no group 01 motion
        /// produce only the state acts.
        /// </summary>
        public static IEnumerable<IAct> GetActs(HardNcEnv ncEnv, HardNcLine? preNcLine, HardNcLine curNcLine, IProgress<IMessage>? mixedProgress)
        {
            // Keeps the flag and position comparisons below from seeing a null previous line.
            preNcLine ??= ncEnv.RefNcLineOnInit;

            // The act carries the current line's coolant state, whether it turned on or off.
            if (IsFlagChanged(preNcLine, curNcLine, NcFlag.Cooling) == true)
            {
                yield return new ActCooling(curNcLine.NcFlagBitArray[(int)NcFlag.Cooling]);
            }

            // 本行计算上若是转数和方向均没有变化，则不生成Act
            var isSpindleSpeedChanged = (IsModalFlagChanged<NcGroupSpindleRotation>(preNcLine, curNcLine) || preNcLine?.SpindleSpeed_radds != curNcLine.SpindleSpeed_radds);
            // Direction is emitted before speed. A stopped spindle is Stop whatever the speed.
            if (isSpindleSpeedChanged == true)
            {
                // Only the three spindle states are expected; any other group value throws.
                var direction = NcFlagUtil.GetModalNcFlag<NcGroupSpindleRotation>(curNcLine.NcFlagBitArray) switch
                {
                    NcGroupSpindleRotation.SpindleStop => SpindleDirection.Stop,
                    NcGroupSpindleRotation.SpindleCw => SpindleDirection.CW,
                    NcGroupSpindleRotation.SpindleCcw => SpindleDirection.CCW,
                    _ => throw new InternalException(),
                };
                yield return new ActSpindleDirection(direction);
                // The change test compares speeds in rad/s, while the act carries the same speed
                // in rpm.
                yield return new ActSpindleSpeed()
                {
                    SpindleSpeed_rpm = curNcLine.SpindleSpeed_rpm,
                };
            }

            {
                bool enableShortestRotary = ncEnv.EnableShortestRotary;
                double compensationHeight = curNcLine.GetCompensationHeight(ncEnv, mixedProgress);
                // G00 decides the first rate act; later branches may emit further rapid or
                // feedrate acts.
                bool isRapid = NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G00);
                double feedrate_mmds;
                if (isRapid == true)
                {
                    feedrate_mmds = ncEnv.RapidFeedrate_mmds;
                    yield return new ActRapid(ncEnv.RapidFeedrate_mmds);
                }
                else
                {
                    feedrate_mmds = curNcLine.Feedrate_mmds;
                    yield return new ActFeedrate(feedrate_mmds);
                }
                // The branches are tested in order and only the first match runs. Polar
                // interpolation, tool change, G28 and the other special commands therefore take
                // precedence over plain G00 and G01 handling.
                if (curNcLine.CoordinateInterpolationMode is CoordinateInterpolationMode.Polar)
                {
                    foreach (var contour in LinearPolarInterpolation(ncEnv, preNcLine, curNcLine, mixedProgress))
                    {
                        yield return contour;
                    }
                }
                else if (NcFlagUtil.IsToolChanging(curNcLine.NcFlagBitArray) == true)
                {
                    // A tool change first makes the rapid move to the line's position, then emits
                    // the tooling act for the tool number with the environment's tooling time.
                    foreach (var contour in GetRapidLinearActs(preNcLine, curNcLine, ncEnv, enableShortestRotary))
                    {
                        yield return contour;
                    }
                    yield return new ActToolingStep(curNcLine.ToolNumber, ncEnv.ToolingTime);
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G28) == true)
                {
                    // G28 moves at rapid through the intermediate point with the line's rotary
                    // angles. The first leg is one shared-feedrate contour, dropped when its
                    // duration is zero. The second leg is split per axis by
                    // DerivativeActByEqdsTime.
                    feedrate_mmds = ncEnv.RapidFeedrate_mmds;
                    yield return new ActRapid(feedrate_mmds);
                    var intermediateMcXyz = curNcLine.ProgramToMcXyz(ncEnv, curNcLine.G28Arg.IntermediateNcXyzabc, out _, mixedProgress);
                    var intermediateMc = new dvec3d_t(intermediateMcXyz, curNcLine.McAbc_rad);
                    ActMcXyzabcLinearContour intermediateAct = DerivativeAct(preNcLine.McXyzabc, intermediateMc, ncEnv, feedrate_mmds, enableShortestRotary);
                    if (intermediateAct.ActDuration != TimeSpan.Zero)
                    {
                        yield return intermediateAct;
                    }

                    foreach (var item in DerivativeActByEqdsTime(intermediateMc, curNcLine.McXyzabc, ncEnv, ncEnv.RapidFeedrate_mmds, enableShortestRotary))
                    {
                        yield return item;
                    }
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.HeidenhainM140) == true)
                {
                    // With the initiative F flag the retreat runs at the line's feedrate,
                    // otherwise at rapid; either way it is a linear XYZ move only.
                    if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.HeidenhainM140InitiativeF) == true)
                    {
                        feedrate_mmds = curNcLine.Feedrate_mmds;
                        yield return new ActFeedrate(feedrate_mmds);
                    }
                    else
                    {
                        feedrate_mmds = ncEnv.RapidFeedrate_mmds;
                        yield return new ActRapid(feedrate_mmds);
                    }
                    yield return DerivativeAct(preNcLine.McXyz, curNcLine.McXyz, feedrate_mmds);
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G81) == true
                    || NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G82) == true
                    || NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G85) == true
                    || NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G86) == true)
                {
                    foreach (var item in GetActsByG81(preNcLine, curNcLine, ncEnv, mixedProgress))
                    {
                        yield return item;
                    }
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G83) == true)
                {
                    foreach (var item in GetActsByG83(preNcLine, curNcLine, ncEnv, mixedProgress))
                    {
                        yield return item;
                    }
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G53) == true
                  || NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.SiemensSupa) == true
                  || NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.HeidenhainM91) == true)
                {
                    // With the P1 flag the move runs at rapid, and the line's feedrate is emitted
                    // again afterwards; otherwise the move uses the rate chosen above.
                    if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G53WithP1Flag) == true)
                    {
                        feedrate_mmds = ncEnv.RapidFeedrate_mmds;
                        yield return new ActRapid(feedrate_mmds);
                        yield return DerivativeAct(preNcLine.McXyz, curNcLine.McXyz, feedrate_mmds);
                        feedrate_mmds = curNcLine.Feedrate_mmds;
                        yield return new ActFeedrate(feedrate_mmds);
                    }
                    else
                    {
                        yield return DerivativeAct(preNcLine.McXyz, curNcLine.McXyz, feedrate_mmds);
                    }
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G53p1) == true)
                {
                    foreach (var item in GetRapidLinearActs(preNcLine, curNcLine, ncEnv, enableShortestRotary))
                    {
                        yield return item;
                    }
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.SiemensCycle800Swivel) == true)
                {
                    // The swivel move is timed at rapid by the tool tip path, including the rotary
                    // travel limits.
                    yield return DerivativeAct(preNcLine.McXyzabc, curNcLine.McXyzabc, ncEnv, ncEnv.RapidFeedrate_mmds, compensationHeight, enableShortestRotary);
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G04) == true)
                {
                    // A dwell produces only a delay with the total pause time; no motion is
                    // generated.
                    yield return new ActDelay()
                    {
                        ActDuration = curNcLine.PausingNcArg.TotalPauseTime
                    };
                }
                else if (NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G00) == true && NcFlagUtil.IsToolCenterPointManagementEnabled(NcFlagUtil.GetModalNcFlag<NcGroup08>(curNcLine.NcFlagBitArray)) == false)
                {
                    foreach (var contour in GetRapidLinearActs(preNcLine, curNcLine, ncEnv, enableShortestRotary))
                    {
                        yield return contour;
                    }
                }
                else if ((NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G00) == true || NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G01) == true
                    || NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.HeidenhainL) == true || NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.HeidenhainLN) == true))
                {
                    // The feedrate act is emitted unless the line is a G00 and either the CNC
                    // brand differs from the one tested or neither the L nor the LN flag is set. A
                    // G00 under tool center point management therefore usually keeps the rapid
                    // rate.
                    if ((NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.G00)
                        && (ncEnv.CncBrand != CncBrand.Heidenhain || !NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.HeidenhainL) && !NcFlagUtil.IsFlagActivated(curNcLine.NcFlagBitArray, NcFlag.HeidenhainLN))) == false)
                    {
                        feedrate_mmds = curNcLine.Feedrate_mmds;
                        yield return new ActFeedrate(feedrate_mmds);
                    }
                    // With tool center point management, the duration follows the tool tip path;
                    // otherwise it follows the machine axis travel.
                    if (NcFlagUtil.IsToolCenterPointManagementEnabled(NcFlagUtil.GetModalNcFlag<NcGroup08>(curNcLine.NcFlagBitArray)))
                    {
                        yield return DerivativeAct(preNcLine.McXyzabc, curNcLine.McXyzabc, ncEnv, feedrate_mmds, compensationHeight, enableShortestRotary);
                    }
                    else
                    {
                        yield return DerivativeAct(preNcLine.McXyzabc, curNcLine.McXyzabc, ncEnv, feedrate_mmds, enableShortestRotary);
                    }
                }
                else if (curNcLine.IsOnArcCommand == true)
                {
                    foreach (var item in GetActsByCutterRadiusCompensation(preNcLine, curNcLine, ncEnv, mixedProgress))
                    {
                        yield return item;
                    }
                }
                else if (NcFlagUtil.HasModalFlag<NcGroup01>(curNcLine.NcFlagBitArray, out _) == true)
                {
                    // Any other group 01 motion that no branch handles stops processing with an
                    // exception naming the G code.
                    throw new InvalidProgramException($"{ProgLocalizationSettings.Ins.NcLineHasUnrecognizedCommand}G{NcFlagUtil.GetNcFlag<NcGroup01>(curNcLine.NcFlagBitArray)}" +
                        $"{ProgLocalizationSettings.Ins.PossibleCncLocaleMismatch}");
                }

                // A rapid line ends with a feedrate act for its programmed feedrate, so the last
                // rate act of the line is that feedrate.
                if (isRapid == true)
                {
                    yield return new ActFeedrate(curNcLine.Feedrate_mmds);
                }
            }
        }

        /// <summary>
        /// Rapid moves use one of two timing models, chosen by the Straight_estimatePolicy entry of
        /// the configuration table. A value of 0 gives one contour with the feedrate shared across
        /// axes; any other value gives the per-axis staged split.
        /// </summary>
        private static IEnumerable<IAct> GetRapidLinearActs(HardNcLine preLine, HardNcLine curLine, HardNcEnv ncEnv, bool enableShortestRotary)
        {
            double moveSpeed = ncEnv.RapidFeedrate_mmds;
            yield return new ActRapid(moveSpeed);
            if (ncEnv.ConfigurationTable.GetValueOrDefault("Straight_estimatePolicy") == 0)
            {
                yield return DerivativeAct(preLine.McXyzabc, curLine.McXyzabc, ncEnv, moveSpeed, enableShortestRotary);
                yield break;
            }
            foreach (var item in DerivativeActByEqdsTime(preLine.McXyzabc, curLine.McXyzabc, ncEnv, moveSpeed, enableShortestRotary))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Emits the feedrate, then the arc acts; a line with no motion in its syntax gets a plain
        /// linear contour. With radius compensation, the compensation buffer decides the path: an
        /// optional lead-in line to a transient begin point, an arc, and an optional line from a
        /// transient end point to the compensated position. Without compensation, the arc runs
        /// between the program positions around the center from ArcNcArg.
        /// </summary>
        private static IEnumerable<IAct> GetActsByCutterRadiusCompensation(HardNcLine preNcLine, HardNcLine curNcLine, HardNcEnv ncEnv, IProgress<IMessage>? mixedProgress)
        {
            double feedrate_mmds = curNcLine.Feedrate_mmds;
            yield return new ActFeedrate(feedrate_mmds);
            if (curNcLine.HasSyntaxMotion(ncEnv) == false)
            {
                yield return DerivativeAct(preNcLine.McXyzabc, curNcLine.McXyzabc, ncEnv, feedrate_mmds, ncEnv.EnableShortestRotary);
                yield break;
            }

            if (curNcLine.IsRadiusCompensationEnabled == true)
            {
                var compensateBuf = curNcLine.RadiusCompensationBuf;
                if (compensateBuf?.TransientBeginProgramPos is vec3d_t transientBegin)
                {
                    // The lead-in starts from the previous line's compensated position, or from
                    // its program position when it had no buffer.
                    yield return MakeActMcPolarLinearContour(preNcLine.McXyzabc, preNcLine.RadiusCompensationBuf?.CompensatedPosOnProgramCoordinate ?? preNcLine.ProgramPos, transientBegin,
                        curNcLine.Feedrate_mmds, ncEnv, curNcLine, mixedProgress);
                    if (compensateBuf.TransientEndProgramPos is vec3d_t transientEnd)
                    {
                        yield return MakeActMcXyzSpiralContour(transientBegin, transientEnd, compensateBuf.CenterProgramPos, curNcLine, ncEnv, mixedProgress);
                        yield return MakeActMcPolarLinearContour(compensateBuf.TransientEndMc, transientEnd, compensateBuf.CompensatedPosOnProgramCoordinate,
                            curNcLine.Feedrate_mmds, ncEnv, curNcLine, mixedProgress);
                    }
                    else
                    {
                        yield return MakeActMcXyzSpiralContour(transientBegin, compensateBuf.CompensatedPosOnProgramCoordinate, compensateBuf.CenterProgramPos, curNcLine, ncEnv, mixedProgress);
                    }
                }
                else if (compensateBuf?.TransientEndProgramPos is vec3d_t endPos)
                {
                    // With only a transient end, the arc starts at the previous compensated
                    // position, and a line then joins the transient end to this line's compensated
                    // position.
                    yield return MakeActMcXyzSpiralContour(preNcLine.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate, endPos, compensateBuf.CenterProgramPos, curNcLine, ncEnv, mixedProgress);
                    yield return MakeActMcPolarLinearContour(compensateBuf.TransientEndMc, endPos, compensateBuf.CompensatedPosOnProgramCoordinate,
                        curNcLine.Feedrate_mmds, ncEnv, curNcLine, mixedProgress);
                }
                else
                {
                    // With no transient points, the arc joins the two compensated positions
                    // directly.
                    yield return MakeActMcXyzSpiralContour(preNcLine.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate, curNcLine.RadiusCompensationBuf.CompensatedPosOnProgramCoordinate,
                        compensateBuf.CenterProgramPos, curNcLine, ncEnv, mixedProgress);
                }
            }
            else
            {
                // GetCenterOrCenterOnBeginPlane gets the center from the arc words and the G03
                // flag; the spiral builder warns and returns null when it gives none.
                var centerPos = curNcLine.ArcNcArg.GetCenterOrCenterOnBeginPlane(preNcLine.ProgramPos, curNcLine.ProgramPos, curNcLine.ProgramOrthogonalPlaneNormal, curNcLine.NcFlagBitArray[(int)NcFlag.G03]);
                yield return MakeActMcXyzSpiralContour(preNcLine.ProgramPos, curNcLine.ProgramPos, centerPos, curNcLine, ncEnv, mixedProgress);
            }
        }

        /// <summary>
        /// The line that switches polar interpolation on or off produces no motion. In polar mode,
        /// a G01 becomes one polar linear contour between compensated positions, falling back to
        /// program positions. An arc goes through the radius compensation path, and other motions
        /// produce nothing.
        /// </summary>
        private static IEnumerable<IAct> LinearPolarInterpolation(HardNcEnv ncEnv, HardNcLine preLine, HardNcLine curLine, IProgress<IMessage>? mixedProgress)
        {
            if (HardNcUtil.IsFlagChanging(curLine, preLine, NcFlag.G12p1) == true)
            {
                yield break;
            }
            if (NcFlagUtil.IsFlagActivated(curLine.NcFlagBitArray, NcFlag.G01) == true)
            {
                // Argument order picks the overload here. Passing the line before the feedrate
                // calls the polar builder directly, whereas the compensation path passes the
                // feedrate first and goes through the mode dispatcher.
                yield return MakeActMcPolarLinearContour(preLine.McXyzabc, preLine.RadiusCompensationBuf?.CompensatedPosOnProgramCoordinate ?? preLine.ProgramPos,
                    curLine.RadiusCompensationBuf?.CompensatedPosOnProgramCoordinate ?? curLine.ProgramPos, curLine, curLine.Feedrate_mmds, ncEnv, mixedProgress);
                yield break;
            }
            if (curLine.IsOnArcCommand == true)
            {
                foreach (var item in GetActsByCutterRadiusCompensation(preLine, curLine, ncEnv, mixedProgress))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Runs the cycle as one fixed sequence: rapid to the initial plane with the full machine
        /// pose, rapid down to R, feed to the bottom, a zero-feedrate dwell for the programmed
        /// time, and a rapid to the retract pose chosen by G98 or G99. G82, G85 and G86 use the
        /// same sequence, with the dwell taken from the line's cycle arguments.
        /// </summary>
        private static IEnumerable<IAct> GetActsByG81(HardNcLine preLine, HardNcLine curLine, HardNcEnv ncEnv, IProgress<IMessage>? mixedProgress)
        {
            double dwell_s = curLine.Group09NcArg.DwellTime;
            bool enableShortestRotary = ncEnv.EnableShortestRotary;
            GetDrillCyclePoses(preLine, curLine, ncEnv, out _, out var initialPlaneMc, out _, out var rPlaneMc, out _, out var bottomMc, out var retractMc, mixedProgress);

            double feedrate_mmds = ncEnv.RapidFeedrate_mmds;
            yield return new ActRapid(feedrate_mmds);
            yield return DerivativeAct(preLine.McXyzabc, initialPlaneMc, ncEnv, feedrate_mmds, enableShortestRotary);
            yield return DerivativeAct(initialPlaneMc.Point, rPlaneMc.Point, feedrate_mmds);

            feedrate_mmds = curLine.Feedrate_mmds;
            yield return new ActFeedrate(feedrate_mmds);
            yield return DerivativeAct(rPlaneMc.Point, bottomMc.Point, feedrate_mmds);

            feedrate_mmds = 0;
            yield return new ActFeedrate(feedrate_mmds);
            yield return new ActDelay(TimeSpan.FromSeconds(dwell_s));

            feedrate_mmds = ncEnv.RapidFeedrate_mmds;
            yield return new ActRapid(feedrate_mmds);
            yield return DerivativeAct(bottomMc.Point, retractMc.Point, feedrate_mmds);
        }

        /// <summary>
        /// Peck drilling. The pecks number floor(depth / Q), and each one returns to R. A leftover
        /// deeper than 1e-7 gets one final peck to the bottom. Example: a depth of 12 with Q 5
        /// gives 2 pecks plus a remaining 2.
        /// </summary>
        private static IEnumerable<IAct> GetActsByG83(HardNcLine preLine, HardNcLine curLine, HardNcEnv ncEnv, IProgress<IMessage>? mixedProgress)
        {
            bool enableShortestRotary = ncEnv.EnableShortestRotary;
            GetDrillCyclePoses(preLine, curLine, ncEnv, out _, out var initialPlaneMc, out var rPlaneProg, out var rPlaneMc, out var bottomProg, out var bottomMc, out var retractMc, mixedProgress);
            // Depth is measured along program Z from R down to the bottom, so a bottom below R
            // gives a positive depth.
            double depth = rPlaneProg.Point.Z - bottomProg.Point.Z;
            int peckCount = (int)Math.Floor(depth / curLine.Group09NcArg.PeckDepth);
            bool hasRemainder = depth - peckCount * curLine.Group09NcArg.PeckDepth > 1e-7;

            double feedrate_mmds = ncEnv.RapidFeedrate_mmds;
            yield return new ActRapid(feedrate_mmds);
            yield return DerivativeAct(preLine.McXyzabc, initialPlaneMc, ncEnv, feedrate_mmds, enableShortestRotary);
            yield return DerivativeAct(initialPlaneMc.Point, rPlaneMc.Point, feedrate_mmds);

            // The clearance above the previous peck depth, where each later peck starts, defaults
            // to 5 mm. For the brand tested here, a configuration value read in micrometres
            // replaces it, with 2000 giving 2 mm.
            double retractClearance_mm = 5d;
            if (ncEnv.CncBrand == CncBrand.Syntec && ncEnv.ConfigurationTable.TryGetValue(StringTable.DecodedString8(), out int retractClearance_um))
            {
                retractClearance_mm = 0.001 * retractClearance_um;
            }

            // Example with R at 0, Q 5 and clearance 1: peck 1 feeds from R to -5; peck 2 rapids
            // from R to -4 and feeds to -10. Each peck ends with a rapid back to R.
            for (int n = 1; n <= peckCount; n++)
            {
                dvec3d_t peckBeginMc;
                if (n > 1)
                {
                    var approachProg = new dvec3d_t(rPlaneProg);
                    approachProg.Point.z += -curLine.Group09NcArg.PeckDepth * (n - 1) + retractClearance_mm;
                    peckBeginMc = curLine.ProgramToMcPose(ncEnv, approachProg, out bool? isApproachInRange, mixedProgress);
                    if (isApproachInRange == false)
                    {
                        mixedProgress?.ValidationWarningFmt(nameof(ProgLocalizationSettings.Ins.ExceedsMcRangeFmt),
                            FormattableStringFactory.Create(StringTable.DecodedString238(), NcGroup09.G83));
                    }
                    feedrate_mmds = ncEnv.RapidFeedrate_mmds;
                    yield return new ActRapid(feedrate_mmds);
                    yield return DerivativeAct(rPlaneMc.Point, peckBeginMc.Point, feedrate_mmds);
                }
                else
                {
                    peckBeginMc = rPlaneMc;
                }

                var peckEndProg = new dvec3d_t(rPlaneProg);
                peckEndProg.Point.z -= curLine.Group09NcArg.PeckDepth * n;
                var peckEndMc = curLine.ProgramToMcPose(ncEnv, peckEndProg, out bool? isPeckEndInRange, mixedProgress);
                if (isPeckEndInRange == false)
                {
                    mixedProgress?.ValidationWarningFmt(nameof(ProgLocalizationSettings.Ins.ExceedsMcRangeFmt),
                        FormattableStringFactory.Create(StringTable.DecodedString238(), NcGroup09.G83));
                }
                feedrate_mmds = curLine.Feedrate_mmds;
                yield return new ActFeedrate(feedrate_mmds);
                yield return DerivativeAct(peckBeginMc.Point, peckEndMc.Point, feedrate_mmds);

                feedrate_mmds = ncEnv.RapidFeedrate_mmds;
                yield return new ActRapid(feedrate_mmds);
                yield return DerivativeAct(peckEndMc.Point, rPlaneMc.Point, feedrate_mmds);
            }

            // Example: a depth of 12 with Q 5 and clearance 1 leaves 2 after two pecks; the rest
            // rapids from R to -9, feeds to the bottom at -12 and rapids back to R. With no full
            // peck, it feeds straight from R.
            if (hasRemainder == true)
            {
                // After a peck, the rest starts like a peck: at the clearance above the last depth.
                var remainderBeginMc = rPlaneMc;
                if (peckCount > 0)
                {
                    var approachProg = new dvec3d_t(rPlaneProg);
                    approachProg.Point.z += -curLine.Group09NcArg.PeckDepth * peckCount + retractClearance_mm;
                    remainderBeginMc = curLine.ProgramToMcPose(ncEnv, approachProg, out _, mixedProgress);
                    feedrate_mmds = ncEnv.RapidFeedrate_mmds;
                    yield return new ActRapid(feedrate_mmds);
                    yield return DerivativeAct(rPlaneMc.Point, remainderBeginMc.Point, feedrate_mmds);
                }
                feedrate_mmds = curLine.Feedrate_mmds;
                yield return new ActFeedrate(feedrate_mmds);
                yield return DerivativeAct(remainderBeginMc.Point, bottomMc.Point, feedrate_mmds);

                feedrate_mmds = ncEnv.RapidFeedrate_mmds;
                yield return new ActRapid(feedrate_mmds);
                yield return DerivativeAct(bottomMc.Point, rPlaneMc.Point, feedrate_mmds);
            }

            // The cycle ends with a rapid from R to the retract pose; under G98 this rises to the
            // initial plane.
            feedrate_mmds = ncEnv.RapidFeedrate_mmds;
            yield return new ActRapid(feedrate_mmds);
            yield return DerivativeAct(rPlaneMc.Point, retractMc.Point, feedrate_mmds);
        }

        /// <summary>
        /// Derives the three cycle levels at the current XY with the line's rotary angles: the
        /// initial plane at the previous line's Z, R at the retract height argument, and the bottom
        /// at the drill depth. Each level is converted to a machine pose, and a false range result
        /// raises a warning, while an unknown one does not.
        /// </summary>
        private static void GetDrillCyclePoses(HardNcLine preLine, HardNcLine curLine, HardNcEnv ncEnv,
            out dvec3d_t initialPlaneProg, out dvec3d_t initialPlaneMc,
            out dvec3d_t rPlaneProg, out dvec3d_t rPlaneMc,
            out dvec3d_t bottomProg, out dvec3d_t bottomMc,
            out dvec3d_t retractMc, IProgress<IMessage>? mixedProgress)
        {
            vec3d_t preXyz = preLine.ProgramXyz;
            vec3d_t curXyz = curLine.ProgramXyz;
            initialPlaneProg = new dvec3d_t(new vec3d_t(curXyz.X, curXyz.Y, preXyz.Z), curLine.McAbc_rad);
            initialPlaneMc = curLine.ProgramToMcPose(ncEnv, initialPlaneProg, out bool? isInitialPlaneInRange, mixedProgress);
            rPlaneProg = new dvec3d_t(new vec3d_t(curXyz.X, curXyz.Y, curLine.Group09NcArg.RetractHeight), curLine.McAbc_rad);
            rPlaneMc = curLine.ProgramToMcPose(ncEnv, rPlaneProg, out bool? isRPlaneInRange, mixedProgress);
            bottomProg = new dvec3d_t(new vec3d_t(curXyz.X, curXyz.Y, curLine.Group09NcArg.DrillDepth), curLine.McAbc_rad);
            bottomMc = curLine.ProgramToMcPose(ncEnv, bottomProg, out bool? isBottomInRange, mixedProgress);

            NcGroup09 cycle = NcFlagUtil.GetModalNcFlag<NcGroup09>(curLine.NcFlagBitArray);
            if (isInitialPlaneInRange == false)
            {
                mixedProgress?.ValidationWarningFmt(StringTable.DecodedString237(), FormattableStringFactory.Create(StringTable.DecodedString238(), cycle));
            }
            if (isRPlaneInRange == false)
            {
                mixedProgress?.ValidationWarningFmt(StringTable.DecodedString239(), FormattableStringFactory.Create(StringTable.DecodedString238(), cycle));
            }
            if (isBottomInRange == false)
            {
                mixedProgress?.ValidationWarningFmt(StringTable.DecodedString240(), FormattableStringFactory.Create(StringTable.DecodedString241(), cycle));
            }

            // G98 retracts to the initial plane and G99 to R; any other group value throws.
            retractMc = NcFlagUtil.GetModalNcFlag<NcGroup10>(curLine.NcFlagBitArray) switch
            {
                NcGroup10.G98 => initialPlaneMc,
                NcGroup10.G99 => rPlaneMc,
                _ => throw new InternalException(),
            };
        }

        /// <summary>
        /// Times the move with the polar-aware DerivativeAct on positions relative to the polar
        /// entry, then shifts both ends by the entry's InitProgramPolarRxcz. The height handed to
        /// the contour is the Z of the G5x work offset plus the compensation height. Example: an
        /// offset Z of 50 with a compensation height of 10 gives 60.
        /// </summary>
        private static ActMcPolarLinearContour MakeActMcPolarLinearContour(dvec3d_t beginMcXyzabc, vec3d_t mdBeginProgramPolarPos, vec3d_t mdEndProgramPolarPos, HardNcLine ncLine, double feedrate_mmds, HardNcEnv ncEnv, IProgress<IMessage>? mixedProgress)
        {
            DerivativeAct(mdBeginProgramPolarPos, mdEndProgramPolarPos, ncEnv, feedrate_mmds, out var actDuration);
            double height = ncLine.GetG5xCoordinateOffset(ncEnv).z + ncLine.GetCompensationHeight(ncEnv, mixedProgress);
            return new(beginMcXyzabc, new(ncLine.PolarEntry.InitProgramPolarRxcz + mdBeginProgramPolarPos, ncLine.PolarEntry.InitProgramPolarRxcz + mdEndProgramPolarPos), actDuration, height, default);
        }
        /// <summary>
        /// Chooses the contour by the line's interpolation mode. Polar positions go to the polar
        /// builder. Cartesian ones are converted to machine poses and timed as a linear XYZ move
        /// with the rotary parts dropped. Any other mode throws.
        /// </summary>
        private static IActDuration MakeActMcPolarLinearContour(dvec3d_t beginMcXyzabc, vec3d_t mdBeginProgramPos, vec3d_t mdEndProgramPos, double feedrate_mmds, HardNcEnv ncEnv, HardNcLine curNcLine, IProgress<IMessage>? mixedProgress)
        {
            if (curNcLine.CoordinateInterpolationMode is CoordinateInterpolationMode.Polar)
            {
                return MakeActMcPolarLinearContour(beginMcXyzabc, mdBeginProgramPos, mdEndProgramPos, curNcLine, feedrate_mmds, ncEnv, mixedProgress);
            }
            else if (curNcLine.CoordinateInterpolationMode is CoordinateInterpolationMode.Cartesian)
            {
                var beginMc = curNcLine.GetMcByProgramPos(mdBeginProgramPos, ncEnv, null, mixedProgress, out _);
                var endMc = curNcLine.GetMcByProgramPos(mdEndProgramPos, ncEnv, null, mixedProgress, out _);
                return DerivativeAct(beginMc.Point, endMc.Point, feedrate_mmds);
            }
            else
            {
                throw new NotImplementedException(ProgLocalizationSettings.Ins.PostM160PolarCoordinateStillGCode);
            }
        }
    }
}
