using System;
using System.Collections.Generic;
using Utils;
using UnityEngine;

/// <summary>
/// Abstract class of a spline curve. Save/load utilities are inherited from SaveDataContainer abstract class.
/// </summary>
public abstract class Bezier : SaveDataContainer<Bezier.BezierSaveData> {
	[Serializable]
    public class BezierSaveData : SaveableObject {
        //! Control points of the curve
	    public Vector3[] m_points;
        //! Normals of the curve (one per curve)
        public Vector3[] m_normals;
        //! Curvatures of the curve (one per curve)
        public float[] m_curvatures;
        //! Widths of the curve (one per curve)
        public float[] m_widths;
        //! Mode of the curves (one per curve)
	    public ControlPointMode[] m_modes;
        //! Is Th curve a loop?
	    public bool m_loop;

		/// <summary>
		/// Returns current save data version number.
		/// </summary>
	    public override int GetCurrentVersionNumber() {
            // Must match the branches in SetFromSaveData: version 1 added normals, 2 curvatures, 3
            // widths.
            return 3;
        }
    }

    //! Enum for control points modes in a curve
	public enum ControlPointMode {
		Free,
		Aligned,
		Mirrored,
		Projected
	}

    [SerializeField]
	private Vector3[] m_points;
    [SerializeField]
    private Vector3[] m_normals;
    [SerializeField]
    private float[] m_curvatures;
    [SerializeField]
    private float[] m_widths;
    [SerializeField]
	private ControlPointMode[] m_modes;
    [SerializeField]
	protected bool m_loop;

    private const ControlPointMode m_defaultMode = ControlPointMode.Aligned;

	protected int m_controlPointsPerCurveCount = 4;

	public int ControlPointCount {
		get {
			return m_points != null ? m_points.Length : 0;
		}
	}

	public int CurveCount {
		get {
			// Curves share end points, so each one adds (points per curve - 1) points. Open: 7
			// points with 4 per curve gives (7-1)/3 = 2 curves. A loop has no separate closing
			// point: 9 points gives 9/3 = 3 curves.
			return m_points != null ? (Loop ? m_points.Length : (m_points.Length - 1)) / (m_controlPointsPerCurveCount - 1) : 0;
		}
	}

	//! Flag to determine if the tangents position must be enforced automatically when moving control points
	public bool AutoEnforce {
		private get;
		set;
	}

	//! Property to access the loop flag. Setting it forces a recompute of the control points
	public bool Loop {
		get {
			return m_loop;
		}
		set {
			if (m_loop == value) {
				return;
			}
			m_loop = value;

			if (value) {
				// A looped spline keeps its last per-curve entry equal to the first, so values
				// stay continuous across the seam.
				m_normals[m_normals.Length - 1] = m_normals[0];
				m_curvatures[m_curvatures.Length - 1] = m_curvatures[0];
				m_widths[m_widths.Length - 1] = m_widths[0];

                m_modes[m_modes.Length - 1] = m_modes[0];

                // Closing the loop appends (points per curve - 2) tangent points. The final curve
                // then ends on point 0 through index wrapping. With 4 per curve, 7 points become
                // 9.
                Array.Resize(ref m_points, m_points.Length + (m_controlPointsPerCurveCount - 2));
				for (int i = m_controlPointsPerCurveCount - 2; i > 0; i--) {
                    // The new tangents are placed at the midpoint between the first point and the
                    // last end point, which gives a flat closing curve until they are edited.
                    m_points[m_points.Length - i] = (m_points[0] + m_points[m_points.Length - (m_controlPointsPerCurveCount - 1)]) * 0.5f;
				}
			}
			else if (ControlPointCount >= m_controlPointsPerCurveCount - 2){
				// Per-curve arrays keep their length here, so the entry that mirrored the first
				// value becomes the end value of the open spline.
				Array.Resize(ref m_points, m_points.Length - (m_controlPointsPerCurveCount - 2));
			}
		}
	}

    /// <summary>
    /// Return the number of control points per curve
    /// </summary>
	public int ControlPointsPerCurveCount {
		get {
			return m_controlPointsPerCurveCount;
		}
		set {
			// Values below 2 are rejected. Every index calculation divides by (value - 1), so 1
			// would divide by zero.
			if (value < 2){
				Debug.LogError("Invalid control points number for bezier curve. Must be at least 2.");
				return;
			}
			m_controlPointsPerCurveCount = value;
		}
	}

    public override int GetFileCompatibilityVersion() {
        return 0;
    }

    public override void BuildSaveData(ref BezierSaveData saveData) {
        saveData.m_points = m_points;
        saveData.m_normals = m_normals;
        saveData.m_curvatures = m_curvatures;
        saveData.m_widths = m_widths;
        saveData.m_modes = m_modes;
        saveData.m_loop = m_loop;
    }

    public override void SetFromSaveData(BezierSaveData saveData) {
        if (saveData != null) {
            m_points = saveData.m_points;
            m_modes = saveData.m_modes;
            m_loop = saveData.m_loop;
            // Fields added in later save versions are filled with defaults when loading older
            // data. Arrays are sized from the modes, which every version has.
            if (saveData.GetSerializedVersionNumber() > 0) {
                m_normals = saveData.m_normals;
            } else {
                m_normals = new Vector3[m_modes.Length];
                for (int i = 0; i < m_normals.Length; ++i) {
                    m_normals[i] = Vector3.up;
                }
            }
            if (saveData.GetSerializedVersionNumber() > 1) {
                m_curvatures = saveData.m_curvatures;
            } else {
                m_curvatures = new float[m_modes.Length];
                for (int i = 0; i < m_curvatures.Length; ++i) {
                    m_curvatures[i] = 0f;
                }
            }
            if (saveData.GetSerializedVersionNumber() > 2) {
                m_widths = saveData.m_widths;
            } else {
                m_widths = new float[m_modes.Length];
                for (int i = 0; i < m_widths.Length; ++i) {
                    m_widths[i] = 16f;
                }
            }
        } else {
            // Without save data, a straight default curve is built along x at 1, 11, 21, 31 when
            // there are 4 points per curve.
            Vector3[] points = new Vector3[m_controlPointsPerCurveCount];

            for (int i = 0; i < m_controlPointsPerCurveCount; ++i) {
                points[i] = new Vector3((i * 10) + 1, 0f, 0f);
            }

            SetInitialCurve(points);
        }
    }

    public void Awake() {
        // Default single straight curve, with one normal, curvature, width and mode per end.
        m_points = new Vector3[m_controlPointsPerCurveCount];

        for (int i = 0; i < m_controlPointsPerCurveCount; ++i) {
            m_points[i] = new Vector3((i * 10) + 1, 0f, 0f);
        }
        m_normals = new Vector3[] { Vector3.up, Vector3.up };
        m_curvatures = new float[] { 0f, 0f };
        m_widths = new float[] { 16f, 16f };
        m_modes = new ControlPointMode[] { ControlPointMode.Aligned, ControlPointMode.Aligned };
    }

	/// <summary>
	/// Returns the spline position at a given time t
	/// </summary>
	public Vector3 GetPoint (float t) {
		int startIndex;
		GlobalToLocalT(out startIndex, ref t);
        
		return transform.TransformPoint(GetPoint(startIndex, t));
	}

    /// <summary>
    /// Returns the spline velocity at a given time t
    /// </summary>
    public Vector3 GetVelocity (float t) {
		int startIndex;
		GlobalToLocalT(out startIndex, ref t);

        // Subtracting the position turns a transformed point back into a direction, keeping
        // rotation and scale but dropping translation.
        return transform.TransformPoint(GetFirstDerivative(startIndex, t)) - transform.position;
	}
    /// <summary>
    /// Returns the spline acceleration at a given time t
    /// </summary>
    public Vector3 GetAcceleration(float t) {
        int startIndex;
        GlobalToLocalT(out startIndex, ref t);

        return GetAcceleration(startIndex, t);
    }

    /// <summary>
    /// Returns the spline normal at a given time t
    /// </summary>
	public Vector3 GetNormal(float t) {
		int startIndex;
		GlobalToLocalT(out startIndex, ref t);

		return transform.TransformDirection(GetNormal(startIndex, t));
	}

    /// <summary>
    /// Returns the spline normal at a given time t from a given control point index
    /// </summary>
    public Vector3 GetNormal (int startIndex, float t) {
        // Curve index of the segment starting at control point startIndex; with 4 points per
        // curve, startIndex 6 gives curve 2.
        int curveIndex = startIndex / (m_controlPointsPerCurveCount - 1);
        Vector3 startTangent = (GetControlPoint(startIndex + 1) - GetControlPoint(startIndex));
        Vector3 endTangent = (GetControlPoint(startIndex + ControlPointsPerCurveCount - 1) - GetControlPoint(startIndex + ControlPointsPerCurveCount - 2));
        Vector3 direction = GetDirection(startIndex, t);

        // Each stored normal belongs to a curve end. It is turned from that end's tangent onto the
        // current direction, so it follows the bend before the two ends are blended.
        Vector3 startNormal = Quaternion.FromToRotation(startTangent, direction) * m_normals[curveIndex];
        // The end normal is the next curve's entry. In a loop the last curve wraps to entry 0,
        // which holds the same value as the last entry.
        Vector3 endNormal = Quaternion.FromToRotation(endTangent, direction) * m_normals[ ((curveIndex < CurveCount - 1 && Loop) || (curveIndex <= CurveCount - 1 && !Loop)) ? curveIndex + 1 : 0];

        // slerp t to get more stable results
        return Vector3.Slerp(startNormal, endNormal, t);
    }

    /// <summary>
    /// Returns the spline normal at a given curve index
    /// </summary>
    public Vector3 GetNormal (int index) {
        index = index >= 0 && index < m_normals.Length ? index : ComputeCurveIndex(index);
        return m_normals[index];
    }

    /// <summary>
    /// Sets the spline normal at a given curve index
    /// </summary>
    public void SetNormal (int index, Vector3 normal) {
        index = index >= 0 && index < m_normals.Length ? index : ComputeCurveIndex(index);
        m_normals[index] = normal;
    }

    /// <summary>
    /// Returns the spline curvature at a given time t
    /// </summary>
    public float GetCurvature (float t) {
        int startIndex;
        GlobalToLocalT(out startIndex, ref t);

        return GetCurvature(startIndex, t);
    }

    /// <summary>
    /// Returns the spline curvature at a given time t given a control point index
    /// </summary>
    public float GetCurvature (int startIndex, float t) {
        int curveIndex = startIndex / (m_controlPointsPerCurveCount - 1);

        return Mathf.Lerp(GetCurvature(curveIndex), GetCurvature(curveIndex + 1), t);
    }

    /// <summary>
    /// Returns the spline curvature at a given curve index
    /// </summary>
    public float GetCurvature (int index) {
        index = index >= 0 && index < m_normals.Length ? index : ComputeCurveIndex(index);
        return m_curvatures[index];
    }

    /// <summary>
    /// Sets the spline curvature at a given curve index
    /// </summary>
    public void SetCurvature (int index, float curvature) {
        index = index >= 0 && index < m_normals.Length ? index : ComputeCurveIndex(index);
        m_curvatures[index] = curvature;
    }

    /// <summary>
    /// Returns the spline width at a given time t
    /// </summary>
    public float GetWidth (float t) {
        int startIndex;
        GlobalToLocalT(out startIndex, ref t);

        return GetWidth(startIndex, t);
    }

    /// <summary>
    /// Returns the spline width at a given time t given a control point index
    /// </summary>
    public float GetWidth (int startIndex, float t) {
        int curveIndex = startIndex / (m_controlPointsPerCurveCount - 1);

        return Mathf.Lerp(GetWidth(curveIndex), GetWidth(curveIndex + 1), t);
    }

    /// <summary>
    /// Returns the spline width at a given curve index
    /// </summary>
    public float GetWidth (int index) {
        index = index >= 0 && index < m_normals.Length ? index : ComputeCurveIndex(index);
        return m_widths[index];
    }

    /// <summary>
    /// Sets the spline width at a given curve index
    /// </summary>
    public void SetWidth (int index, float width) {
        index = index >= 0 && index < m_normals.Length ? index : ComputeCurveIndex(index);
        m_widths[index] = width;
    }
    
    /// <summary>
	/// Return the spline tangent vector to the spline curve at a given time t
	/// </summary>
	public Vector3 GetDirection (float t) {
		return GetVelocity(t).normalized;
	}

    /// <summary>
    /// Return the spline tangent vector to the spline curve at a given time t given a control point index
    /// </summary>
    public Vector3 GetDirection (int startIndex, float t) {
        return transform.TransformPoint(GetFirstDerivative(startIndex, t)) - transform.position;
    }

    /// <summary>
    /// Return the spline acceleration vector at a given time t given a control point index
    /// </summary>
    public Vector3 GetAcceleration (int startIndex, float t) {
        return transform.TransformPoint(GetSecondDerivative(startIndex, t)) - transform.position;
    }

    /// <summary>
    /// Converts the time t into a global time ie time over all the control points
    /// </summary>
    public float LocalToGlobalT (int refIndex, float t) {
        return (t + (ComputePointIndex(refIndex) / (m_controlPointsPerCurveCount - 1))) / CurveCount;
    }

    /// <summary>
    /// Converts the global time t into a local time ie relative to curve index with t in [0; 1]
    /// </summary>
	public void GlobalToLocalT (out int curveIndex, ref float t) {
		curveIndex = 0;

		if (t >= 1f) {
			t = 1f;
			// t at or past 1 maps to the end of the last curve, which starts at Length - points
			// per curve. This is only the last curve's start when the spline is open.
			curveIndex = m_points.Length - m_controlPointsPerCurveCount;
		} else {
			// Example with 3 curves and 4 points each: t = 0.5 gives 1.5, so curve 1 with local t
			// 0.5 and start index 3.
			t = Mathf.Clamp01(t) * CurveCount;
			curveIndex = (int)t;
			t -= curveIndex;
			curveIndex *= (m_controlPointsPerCurveCount - 1);
		}
	}

    /// <summary>
    /// Compute the point index relative to the control points ie in [0; ControlPointCount] from even non-linear index
    /// </summary>
    public int ComputePointIndex(int index) {
		if (index < ControlPointCount && index >= 0) {
			return index;
		}
		if (m_loop) {
			// Looped indices wrap in both directions. With 9 points, 9 maps to 0 and -1 maps to 8.
			// A negative index below -ControlPointCount still comes out negative.
			return index >= ControlPointCount && ControlPointCount != 0 ? index % ControlPointCount : ControlPointCount + index;
		}
		// Out-of-range indices on an open spline give -1, and callers that index arrays with it
		// will throw.
		return -1;
	}
    /// <summary>
    /// Compute the point index relative to the control points ie in [0; ControlPointCount] from a section index
    /// </summary>
    public int ComputePointIndexFromSection (int sectionIndex) {
        return ComputePointIndex(sectionIndex * (ControlPointsPerCurveCount - 1));
    }
    /// <summary>
    /// Compute the curve index relative to the curves ie in [0; CurveCount] from a control point index
    /// </summary>
    public int ComputeCurveIndex(int index) {
        if (index < CurveCount && index >= 0) {
            return index;
        }
        if (m_loop) {
            // Same wrapping rule as ComputePointIndex, but over curves. The open case returns -1.
            return index >= CurveCount ? index % CurveCount : CurveCount + index;
        }
        return -1;
    }

    #region Control Points Access And Edit

    /// <summary>
    /// Returns a given control point from its index
    /// </summary>
    public Vector3 GetControlPoint(int index) {
		// An out-of-range index is caught here and gives Vector3.zero instead of throwing. Tangent
		// lookups at spline ends depend on this.
		try {
			return m_points[ComputePointIndex(index)];
		} catch (Exception) {}
		return Vector3.zero;
	}

    /// <summary>
    /// Sets the given control point
    /// </summary>
    /// <param name="index">Index of the control point</param>
    /// <param name="point">Position in local coordinate</param>
    public void SetControlPoint(int index, Vector3 point, bool moveNeighbourTangents = false, bool enforceSplineTangents = false) {
		// Only end points (multiples of points per curve - 1) carry their neighbouring tangents
		// along, so the curve shape around them moves rigidly.
		if (moveNeighbourTangents && index % (m_controlPointsPerCurveCount - 1) == 0) {
			Vector3 delta = point - m_points[index];
			if (m_loop) {
				if (index == 0) {
					m_points[1] += delta;
					m_points[m_points.Length - 2] += delta;
					m_points[m_points.Length - 1] = point;
				} else if (index == m_points.Length - 1) {
					m_points[0] = point;
					m_points[1] += delta;
					m_points[index - 1] += delta;
				} else {
					m_points[index - 1] += delta;
					m_points[index + 1] += delta;
				}
			} else {
				if (index > 0) {
					m_points[index - 1] += delta;
				}
				if (index + 1 < m_points.Length) {
					m_points[index + 1] += delta;
				}
			}
		}
		// The point itself is written last and through the wrapping index, so looped indices past
		// the end also land.
		m_points[ComputePointIndex(index)] = point;
		if (enforceSplineTangents) {
			EnforceModeAroundPoint (index);
		}
	}

    /// <summary>
    /// Enforces the control point modes around a given point index
    /// </summary>
    public void EnforceModeAroundPoint (int index) {
		// Moving an end point may change the tangents on both sides, so every junction is
		// re-enforced. Moving a tangent only propagates outward from it: ascending on one side,
		// descending on the other.
		if (index % (m_controlPointsPerCurveCount - 1) == 0) {
			for (int i = 0; i < m_points.Length; i += (m_controlPointsPerCurveCount - 1)) {
				EnforceMode(i);
			}
		} else {
            for (int i = index + 1; i < m_points.Length; i += (m_controlPointsPerCurveCount - 1)) {
                EnforceMode(i, true);
            }
            for (int i = index - 1; i >= 0; i -= (m_controlPointsPerCurveCount - 1)) {
                EnforceMode(i, false, true);
            }
        }
	}

    /// <summary>
    /// Returns the control point mode relatively to a given index
    /// </summary>
    public ControlPointMode GetControlPointMode(int index) {
        return m_modes[ComputePointIndex(index + 1) / (m_controlPointsPerCurveCount - 1)];
    }

    /// <summary>
    /// Sets the control point mode relatively to a given index
    /// </summary>
    public void SetControlPointMode(int index, ControlPointMode mode) {
        // Uses the same tangent-to-junction mapping as EnforceMode, so passing the index of either
        // tangent beside a junction selects that junction.
        int modeIndex = ComputePointIndex(index + 1) / (m_controlPointsPerCurveCount - 1);
        m_modes[modeIndex] = mode;

        // In a loop the first and last mode entries describe the same seam junction and must stay
        // equal.
        if (m_loop) {
            if (modeIndex == 0) {
                m_modes[m_modes.Length - 1] = mode;
            } else if (modeIndex == m_modes.Length - 1) {
                m_modes[0] = mode;
            }
        }

        // Re-enforces every junction from its first outgoing tangent (1, 4, 7, ... with 4 per
        // curve).
        for (int i = 1; i < m_points.Length - 1; i += (m_controlPointsPerCurveCount - 1)) {
            EnforceMode(i);
        }
    }

    /// <summary>
    /// Enforces the spline tangents ie middle control points of a curve so the mode is respected.
    /// </summary>
    private void EnforceMode (int index, bool forceAscending = false, bool forceDescending = false) {
        if (!AutoEnforce) {
            return;
        }
        
		// Maps a tangent index to its junction: with 4 per curve, tangents 2 and 4 both give mode
		// 1, the junction at point 3.
		int modeIndex = (index + 1) / (m_controlPointsPerCurveCount - 1);
		ControlPointMode mode = m_modes[modeIndex];
		// Free junctions are left alone. On an open spline the first and last entries have no
		// opposite tangent to enforce.
		if (mode == ControlPointMode.Free || (!m_loop && (modeIndex == 0 || modeIndex == m_modes.Length - 1))) {
			return;
		}

		int middleIndex = modeIndex * (m_controlPointsPerCurveCount - 1);
		int fixedIndex, enforcedIndex, tanThirdIndex;

		// The tangent on the side being edited stays fixed and the opposite one is recomputed.
		// Indices wrap around the loop seam.
		if (forceAscending || (!forceDescending && index <= middleIndex)) {
			fixedIndex = middleIndex - 1;
			if (fixedIndex < 0) {
				fixedIndex = m_points.Length - 1;
			}
			enforcedIndex = middleIndex + 1;
			if (enforcedIndex >= m_points.Length) {
				enforcedIndex = 1;
			}
			tanThirdIndex = middleIndex + 2;
			if (tanThirdIndex >= m_points.Length) {
				tanThirdIndex -= m_points.Length;
			}
		} else {
			fixedIndex = middleIndex + 1;
			if (fixedIndex >= m_points.Length) {
				fixedIndex = 1;
			}
			enforcedIndex = middleIndex - 1;
			if (enforcedIndex < 0) {
				enforcedIndex = m_points.Length - 1;
			}
			tanThirdIndex = middleIndex - 2;
			if (tanThirdIndex < 0) {
				tanThirdIndex = m_points.Length - 2;
			}
		}

		Vector3 middle = m_points[middleIndex];
		Vector3 enforcedTangent = middle - m_points[fixedIndex];
		if (mode == ControlPointMode.Aligned) {
			// Aligned keeps the enforced tangent's own length but points it straight away from the
			// fixed tangent, giving a smooth direction through the junction.
			enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, m_points[enforcedIndex]);
		} else if (mode == ControlPointMode.Projected) {
            Vector3 tanThirdTangent = m_points[enforcedIndex] - m_points[tanThirdIndex];
            enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, m_points[enforcedIndex]);

            Vector3 originPoint, otherPoint;
            Ray originRay = new Ray(middle, enforcedTangent);
            Ray otherRay = new Ray(m_points[tanThirdIndex], tanThirdTangent);
            // Projected puts the tangent where the aligned direction passes closest to the ray
            // from the following point. If the rays give no result, the aligned tangent is kept.
            if (GeomHelper.ComputeClosestPointsOnTwoRays(out originPoint, out otherPoint, originRay, otherRay)) {
                enforcedTangent = originPoint - middle;
            }
        }

        m_points[enforcedIndex] = middle + enforcedTangent;
    }
    #endregion

    #region Bezier Copy and Edit
    private void CopyArray<T>(T[] srcArray, ref T[] dstArray) {
        // Reuses the destination array when its length already matches, so a repeated copy into
        // the same target does not allocate.
        if (dstArray == null || dstArray.Length != srcArray.Length) {
            dstArray = new T[srcArray.Length];
        }
        srcArray.CopyTo(dstArray, 0);
    }

    /// <summary>
    /// Copy the bezier to another, optionally take only a part of the curve in the param (by control points index) if the curve is not looped.
    /// </summary>
    public void CopyTo(ref Bezier bezier, int startIndex = -1, int endIndex = -1) {
		// With both indices left at -1 the whole spline is copied, loop flag included.
		if (startIndex == -1 && endIndex == -1) {
			CopyArray(m_points, ref bezier.m_points);
            CopyArray(m_normals, ref bezier.m_normals);
            CopyArray(m_curvatures, ref bezier.m_curvatures);
            CopyArray(m_widths, ref bezier.m_widths);
            CopyArray(m_modes, ref bezier.m_modes);
			bezier.m_loop = m_loop;
		} else {
			if (endIndex < startIndex) {
				if (Loop) {
					startIndex = Mathf.Max(0, startIndex);
					endIndex = Mathf.Min(m_points.Length - 1, endIndex);
					// Wrapped range over the seam: points from startIndex to the end, then from 0
					// to endIndex. With 9 points, start 6 and end 3 give 3 + 4 = 7 points.
					int resultSize = m_points.Length - startIndex + endIndex + 1;
					int j = 0;
					bezier.m_points = new Vector3[resultSize];
					for (int i = startIndex; i < m_points.Length; i++, j++) {
						bezier.m_points[j] = m_points[i];
					}
					for (int i = 0; i <= endIndex; i++, j++) {
						bezier.m_points[j] = m_points[i];
					}

					j = 0;
					bezier.m_normals = new Vector3[resultSize / (ControlPointsPerCurveCount - 1) + 1];
					for (int i = startIndex / (ControlPointsPerCurveCount - 1); i < m_normals.Length; i++, j++) {
						bezier.m_normals[j] = m_normals[i];
					}
                    for (int i = 0; i <= endIndex / (ControlPointsPerCurveCount - 1); i++, j++) {
						bezier.m_normals[j] = m_normals[i];
					}

                    j = 0;
                    bezier.m_curvatures = new float[resultSize / (ControlPointsPerCurveCount - 1) + 1];
                    for (int i = startIndex / (ControlPointsPerCurveCount - 1); i < m_curvatures.Length; i++, j++) {
                        bezier.m_curvatures[j] = m_curvatures[i];
                    }
                    for (int i = 0; i <= endIndex / (ControlPointsPerCurveCount - 1); i++, j++) {
                        bezier.m_curvatures[j] = m_curvatures[i];
                    }

                    j = 0;
                    bezier.m_widths = new float[resultSize / (ControlPointsPerCurveCount - 1) + 1];
                    for (int i = startIndex / (ControlPointsPerCurveCount - 1); i < m_widths.Length; i++, j++) {
                        bezier.m_widths[j] = m_widths[i];
                    }
                    for (int i = 0; i <= endIndex / (ControlPointsPerCurveCount - 1); i++, j++) {
                        bezier.m_widths[j] = m_widths[i];
                    }

                    j = 0;
					bezier.m_modes = new ControlPointMode[resultSize / (ControlPointsPerCurveCount - 1) + 1];
					for (int i = startIndex / (ControlPointsPerCurveCount - 1); i < m_modes.Length; i++, j++) {
						bezier.m_modes[j] = m_modes[i];
					}
					for (int i = 0; i <= endIndex / (ControlPointsPerCurveCount - 1); i++, j++) {
						bezier.m_modes[j] = m_modes[i];
					}
					// A partial copy is always an open spline, even when the source is looped.
					bezier.m_loop = false;
				}
			} else {
				startIndex = Mathf.Max(0, startIndex);
				endIndex = Mathf.Min(m_points.Length - 1, endIndex);

				// Inclusive point range. Per-curve arrays get one entry per covered curve plus
				// one, matching the open layout of curves + 1 entries.
				bezier.m_points = new Vector3[endIndex - startIndex + 1];
				for (int i = startIndex, j = 0; i <= endIndex; i++, j++) {
					bezier.m_points[j] = m_points[i];
				}

                bezier.m_normals = new Vector3[(endIndex - startIndex + 1) / (ControlPointsPerCurveCount - 1) + 1];
                for (int i = startIndex / (ControlPointsPerCurveCount - 1), j = 0; i <= endIndex / (ControlPointsPerCurveCount - 1); i++, j++) {
					bezier.m_normals[j] = m_normals[i];
				}

                bezier.m_curvatures = new float[(endIndex - startIndex + 1) / (ControlPointsPerCurveCount - 1) + 1];
                for (int i = startIndex / (ControlPointsPerCurveCount - 1), j = 0; i <= endIndex / (ControlPointsPerCurveCount - 1); i++, j++) {
                    bezier.m_curvatures[j] = m_curvatures[i];
                }

                bezier.m_widths = new float[(endIndex - startIndex + 1) / (ControlPointsPerCurveCount - 1) + 1];
                for (int i = startIndex / (ControlPointsPerCurveCount - 1), j = 0; i <= endIndex / (ControlPointsPerCurveCount - 1); i++, j++) {
                    bezier.m_widths[j] = m_widths[i];
                }

                bezier.m_modes = new ControlPointMode[(endIndex - startIndex + 1) / (ControlPointsPerCurveCount - 1) + 1];
				for (int i = startIndex / (ControlPointsPerCurveCount - 1), j = 0; i <= endIndex / (ControlPointsPerCurveCount - 1); i++, j++) {
					bezier.m_modes[j] = m_modes[i];
				}

                bezier.m_loop = false;
            }
		}
	}

    /// <summary>
    /// Initializes the bezier with a curve and for a clean default state
    /// </summary>
    /// <param name="points">Array of control points</param>
    public void SetInitialCurve(Vector3[] points) {
        // Requires exactly one curve's worth of points.
        if (points.Length != m_controlPointsPerCurveCount) {
            Debug.LogError("New curve format doesn't match the spline type.");
            return;
        }

        // Cloned so later edits of the spline do not write into the caller's array.
        m_points = (points.Clone() as Vector3[]);
        // One curve on an open spline needs two per-curve entries, one for each end.
        m_normals = new Vector3[] { Vector3.up, Vector3.up };
        m_curvatures = new float[] { 0f, 0f };
        m_widths = new float[] { 16f, 16f };
        m_modes = new ControlPointMode[] { ControlPointMode.Aligned, ControlPointMode.Aligned };

    }

    /// <summary>
    /// Appends a new curve by linear extrapolation of the last control point
    /// </summary>
    public void AppendCurve() {
		// The new points step 1 unit along x from the previous end, giving a short straight
		// placeholder curve.
		Vector3 point = m_points[m_points.Length - 1];
		Array.Resize(ref m_points, m_points.Length + (m_controlPointsPerCurveCount - 1));

        for (int i = m_controlPointsPerCurveCount - 1; i > 0; i--) {
			point.x += 1.0f;
			m_points[m_points.Length - i] = point;
		}

        // New per-curve entries copy the previous end so values stay continuous.
        Array.Resize(ref m_normals, m_normals.Length + 1);
        m_normals[m_normals.Length - 1] = m_normals[m_normals.Length - 2];

        Array.Resize(ref m_curvatures, m_curvatures.Length + 1);
        m_curvatures[m_curvatures.Length - 1] = m_curvatures[m_curvatures.Length - 2];

        Array.Resize(ref m_widths, m_widths.Length + 1);
        m_widths[m_widths.Length - 1] = m_widths[m_widths.Length - 2];

        Array.Resize(ref m_modes, m_modes.Length + 1);
        m_modes[m_modes.Length - 1] = m_modes[m_modes.Length - 2];

        // In a loop the new last per-curve entry must equal the first, and the seam junction is
        // re-enforced.
        if (m_loop) {
            m_points[m_points.Length - 1] = m_points[0];
            m_normals[m_normals.Length - 1] = m_normals[0];
            m_curvatures[m_curvatures.Length - 1] = m_curvatures[0];
            m_widths[m_widths.Length - 1] = m_widths[0];
            m_modes[m_modes.Length - 1] = m_modes[0];
            EnforceMode(0);
		}

        for (int i = 1; i < m_points.Length - 1; i += (m_controlPointsPerCurveCount - 1)) {
			EnforceMode(i);
		}
	}

    /// <summary>
    /// Appends a new curve by giving the controls points, normal, curvature and width (useful for regularization).
    /// </summary>
    public void AppendCurve(Vector3[] points, Vector3 normal, float curvature, float width) {
		// Only points per curve - 1 points are taken, because the new curve starts at the current
		// last point.
		if (points.Length != m_controlPointsPerCurveCount - 1) {
			Debug.LogError("New curve format doesn't match the spline type.");
			return;
		}

		Array.Resize(ref m_points, m_points.Length + points.Length);
		for (int i = 0; i < points.Length; i++) {
			m_points[m_points.Length - points.Length + i] = points[i];
		}

        Array.Resize(ref m_normals, m_normals.Length + 1);
        m_normals[m_normals.Length - 1] = normal;

        Array.Resize(ref m_curvatures, m_curvatures.Length + 1);
        m_curvatures[m_curvatures.Length - 1] = curvature;

        Array.Resize(ref m_widths, m_widths.Length + 1);
        m_widths[m_widths.Length - 1] = width;

        Array.Resize(ref m_modes, m_modes.Length + 1);
        m_modes[m_modes.Length - 1] = m_modes[m_modes.Length - 2];
    }

    /// <summary>
    /// Inserts a curve at the given curve index by giving the controls points, normal, curvature and width (useful for regularization).
    /// </summary>
    public void InsertCurve(int index, Vector3[] points, Vector3 normal, float curvature, float width) {
        // Points are shifted in steps of (points per curve - 1), since curves share end points.
        int forwardSkip = m_controlPointsPerCurveCount - 1;

        if (points.Length != m_controlPointsPerCurveCount) {
            Debug.LogError("New curve format doesn't match the spline type.");
            return;
        }

        // The index may be at most the current last curve start, or equal to the count of curves
        // to insert in front of the end point.
        if (index * forwardSkip > m_points.Length - 1) {
            Debug.LogError("Invalid control point index.");
            return;
        }

        int pointIndex = index * forwardSkip;

        Array.Resize(ref m_points, m_points.Length + m_controlPointsPerCurveCount - 1);
        for (int i = m_points.Length - 1; i >= pointIndex + forwardSkip; --i) {
            m_points[i] = m_points[i - forwardSkip];
        }
        // With points per curve points given, the last one overwrites the shifted start of the
        // curve that was at this index.
        for (int i = pointIndex; i < pointIndex + points.Length; ++i) {
            m_points[i] = points[i - pointIndex];
        }

        Array.Resize(ref m_normals, m_normals.Length + 1);
        for (int i = m_normals.Length - 1; i >= index + 1; --i) {
            m_normals[i] = m_normals[i - 1];
        }
        m_normals[index] = normal;

        Array.Resize(ref m_curvatures, m_curvatures.Length + 1);
        for (int i = m_curvatures.Length - 1; i >= index + 1; --i) {
            m_curvatures[i] = m_curvatures[i - 1];
        }
        m_curvatures[index] = curvature;

        Array.Resize(ref m_widths, m_widths.Length + 1);
        for (int i = m_widths.Length - 1; i >= index + 1; --i) {
            m_widths[i] = m_widths[i - 1];
        }
        m_widths[index] = width;

        Array.Resize(ref m_modes, m_modes.Length + 1);
        for (int i = m_modes.Length - 1; i >= index + 1; --i) {
            m_modes[i] = m_modes[i - 1];
        }
        // Inserted junctions start as Aligned whatever the neighbouring modes are.
        m_modes[index] = ControlPointMode.Aligned;
    }

    /// <summary>
    /// Computes the time at which the distance of the spline from the given curve index is the given ratio of the curve.
    /// </summary>
    public float FindTimeAtCurveRatio(int index, float ratio) {
        const float epsilon = 0.01f;

        int refIndex = index * (m_controlPointsPerCurveCount - 1);

        List<Vector3> pts = new List<Vector3>();
        float curveDistance = 0f;

        // A curve whose consecutive control points are closer than epsilon is treated as
        // degenerate and reports time 0.
        for (int i = refIndex + 1; i < refIndex + m_controlPointsPerCurveCount; ++i) {
            if (Vector3.Distance(m_points[ComputePointIndex(i)], m_points[ComputePointIndex(i - 1)]) < epsilon) {
                return 0f;
            }
        }

        int prevIndex = refIndex;
        Vector3 prevPoint = GetPoint(refIndex, 0f);
        Vector3 prevDirection = transform.InverseTransformDirection(GetDirection(refIndex, 0f).normalized);
        Vector3 prevNormal = Vector3.up;
        float prevCurvature = 0f;
        float prevWidth = 0f;
        pts.Add(prevPoint);
        
        // Walks along the curve in steps of about 5 units by snapping ahead to the spline, until
        // the walk leaves this curve or stops advancing. The sampled points approximate arc
        // length.
        while (prevIndex == refIndex) {
            Vector3 saved = prevPoint;

            FindClosestSplineData(transform.TransformPoint(prevPoint + (prevDirection * 5f)), ref prevIndex, ref prevPoint, ref prevDirection, ref prevNormal, ref prevCurvature, ref prevWidth);

            prevPoint = transform.InverseTransformPoint(prevPoint);
            prevDirection = transform.InverseTransformDirection(prevDirection);

            if (prevIndex == refIndex && Vector3.Distance(saved, prevPoint) < epsilon * 5f) {
                break;
            }

            curveDistance += Vector3.Distance(pts[pts.Count - 1], prevPoint);
            pts.Add(prevPoint);
        }
        // Target arc length. For example, ratio 0.25 of a 40-unit curve searches 10 units from the
        // start.
        float searchedDistance = curveDistance * ratio;
        
        float distance = 0f;
        // Kept as the result if the walk never reaches the target distance.
        Vector3 resultPoint = GetPoint(refIndex, ratio);
        for (int i = 1; i < pts.Count; ++i) {
            float tmpDist = Vector3.Distance(pts[i - 1], pts[i]);
            if (distance + tmpDist > searchedDistance) {
                resultPoint = pts[i - 1] + ((pts[i] - pts[i - 1]).normalized * (searchedDistance - distance));
                break;
            }
            distance += tmpDist;
        }

        // The arc-length point is turned back into a spline time by a closest-point search near
        // this curve.
        return FindClosestTime(resultPoint, ref refIndex);
    }

    /// <summary>
    /// Compute the distance along the curve between two given points near the control point indices refIndex1 and refIndex2, search only on the maxWidth
    /// distance of the spline (useful for looped spline to compute the outside border of a turn for instance).
    /// </summary>
    public float ComputeCurveDistance(Vector3 point1, int refIndex1, Vector3 point2, int refIndex2, float maxWidth) {
        float distance = 0f;

        // Both points are located within maxWidth of the spline. The order does not matter because
        // the times are swapped below.
        float minT = FindClosestTime(point1, ref refIndex1, 1, maxWidth);
        float maxT = FindClosestTime(point2, ref refIndex2, 1, maxWidth);
        if (minT > maxT) {
            float tmp = minT;
            minT = maxT;
            maxT = tmp;
        }

        Vector3 prevPoint = GetPoint(minT);

        // Sums chords in fixed global steps of 0.01. This is an approximation whose step size in
        // length depends on the curve count.
        for (float t = minT; t < maxT; t += 0.01f) {
            Vector3 contourPoint = GetPoint(t);

            distance += Vector3.Distance(prevPoint, contourPoint);

            prevPoint = contourPoint;
        }
        
        return distance;
    }

    /// <summary>
    /// Inserts a given curve into the Bezier at a given started index.
    /// </summary>
	public void InsertSpline(int curveIndex, Bezier spline) {
		if (curveIndex < CurveCount) {
			// Reads the source curve by curve. Each inserted curve starts at the current index and
			// the next one goes after it.
			for (int i = 0; i <= spline.ControlPointCount - ControlPointsPerCurveCount; i += ControlPointsPerCurveCount - 1) {
				int ii = i / (ControlPointsPerCurveCount - 1);
				InsertCurve(curveIndex, spline.m_points[i..(i + ControlPointsPerCurveCount)], spline.m_normals[ii], spline.m_curvatures[ii], spline.m_widths[ii]);
				curveIndex++;
			}
		} else {
			// Past the last curve, the source curves are appended. Each append takes the points per
			// curve - 1 points after the curve's start, which is shared, and the values of its end.
			for (int i = 0; i <= spline.ControlPointCount - ControlPointsPerCurveCount; i += ControlPointsPerCurveCount - 1) {
                int ii = i / (ControlPointsPerCurveCount - 1) + 1;
                AppendCurve(spline.m_points[(i + 1)..(i + ControlPointsPerCurveCount)], spline.m_normals[ii], spline.m_curvatures[ii], spline.m_widths[ii]);
				curveIndex++;
			}
		}
	}

    /// <summary>
    /// Splits a given curve at a given ratio into two adjacent curves
    /// </summary>
    public bool SplitCurve(int index, float ratio) {
        int forwardSkip = m_controlPointsPerCurveCount - 1;

        if (index * forwardSkip > m_points.Length - 1 && !m_loop) {
            Debug.LogError("Invalid control point index.");
            return false;
        }

        // The ratio is by arc length, converted here into a curve time.
        float curveTime = FindTimeAtCurveRatio(index, ratio);

        int refPt0 = index * forwardSkip + 0;
        Vector3[] pts = new Vector3[m_controlPointsPerCurveCount];
        Vector3[] leftPts = new Vector3[m_controlPointsPerCurveCount];
        Vector3[] rightPts = new Vector3[m_controlPointsPerCurveCount];
        for (int i = 0; i < pts.Length; ++i) {
            pts[i] = GetControlPoint(refPt0 + i);
        }

        // De Casteljau split on the curve's control points: each pass lerps neighbours at
        // curveTime. The first point of each pass makes the left half, the last one the right
        // half, and the last pass gives the point on the curve that both halves share.
        for (int pass = 0; pass < pts.Length; ++pass) {
            leftPts[pass] = pts[0];
            rightPts[pts.Length - 1 - pass] = pts[pts.Length - 1 - pass];
            for (int i = 0; i < pts.Length - 1 - pass; ++i) {
                pts[i] = Vector3.Lerp(pts[i], pts[i + 1], curveTime);
            }
        }

        // The left half is inserted before the curve, then the original curve's first points are
        // rewritten as the right half.
        InsertCurve(index, leftPts, GetNormal(index), GetCurvature(index), GetWidth(index));

        for (int i = 0; i < forwardSkip; ++i) {
            SetControlPoint(refPt0 + forwardSkip + i, rightPts[i], false, false);
        }

        Vector3 normal = GetNormal(refPt0 / forwardSkip);
        Vector3 normal2 = GetNormal((refPt0 + forwardSkip * 2) / forwardSkip);
        // The new junction gets values halfway between the original curve's two ends.
        SetNormal((refPt0 + forwardSkip) / forwardSkip, Vector3.Slerp(normal, normal2, 0.5f));

        float curvature = GetCurvature(refPt0 / forwardSkip);
        float curvature2 = GetCurvature((refPt0 + forwardSkip * 2) / forwardSkip);
        SetCurvature((refPt0 + forwardSkip) / forwardSkip, Mathf.Lerp(curvature, curvature2, 0.5f));

        float width = GetWidth(refPt0 / forwardSkip);
        float width2 = GetWidth((refPt0 + forwardSkip * 2) / forwardSkip);
        SetWidth((refPt0 + forwardSkip) / forwardSkip, Mathf.Lerp(width, width2, 0.5f));

        // The split changes tangents, so every junction is re-enforced.
        for (int j = 0; j < m_points.Length; j += (m_controlPointsPerCurveCount - 1)) {
            EnforceMode(j, false, false);
        }
        return true;
    }

    /// <summary>
    /// Merges two adjacent curves (the control point of the merge location is removed).
    /// </summary>
    public bool MergeCurves(int leftIndex, int rightIndex) {
        int forwardSkip = m_controlPointsPerCurveCount - 1;

        // Only a curve and its right neighbour can be merged.
        if (leftIndex * forwardSkip > m_points.Length - 1 || rightIndex * forwardSkip > m_points.Length - 1 || rightIndex != leftIndex + 1) {
            Debug.LogError("Invalid control point index.");
            return false;
        }
        // Removing the left curve's inner points and the shared end joins the outer points into
        // one curve.
        RemoveCurve(leftIndex);

        return true;
    }

    /// <summary>
    /// Removes the first curve.
    /// </summary>
    public void RemoveFirstCurve() {
		// Removing index 0 repeatedly drops the first curve's start and inner points. The old
		// junction becomes the new start.
		for (int i = 0; i < m_controlPointsPerCurveCount - 1; i++) {
			RemovePoint(0);
		}
        RemoveNormal(0);
        RemoveCurvature(0);
        RemoveWidth(0);
        RemoveMode(0);
    }

    /// <summary>
    /// Removes the last curve.
    /// </summary>
    public void RemoveLastCurve() {
		// Trims whole curves from the end. Per-curve arrays lose their last entry.
		Array.Resize(ref m_points, m_points.Length - (m_controlPointsPerCurveCount - 1));
		Array.Resize(ref m_normals, m_normals.Length - 1);
		Array.Resize(ref m_curvatures, m_curvatures.Length - 1);
		Array.Resize(ref m_widths, m_widths.Length - 1);
		Array.Resize(ref m_modes, m_modes.Length - 1);
	}

    /// <summary>
    /// Removes given curve at a given index.
    /// </summary>
    public void RemoveCurve(int index) {
        int refPoint = index * (m_controlPointsPerCurveCount - 1);
        // Points after refPoint are removed, so this curve's start is kept and joins directly to
        // the curve after the next.
        for (int i = 0; i < m_controlPointsPerCurveCount - 1; ++i) {
            RemovePoint(refPoint + 1);
        }
        // The normal, curvature, width and mode of the removed end (index + 1) go away.
        RemoveNormal(index + 1);
        RemoveCurvature(index + 1);
        RemoveWidth(index + 1);
        RemoveMode(index + 1);
    }

    /// <summary>
    /// Shifts left the curves of the spline if it is looped, gives smoother result in a looped car trail than removing/appending the first/last curves.
    /// </summary>
    public void ShiftCurvesLeft() {
		// Only looped splines are shifted. An empty spline has nothing to rotate.
		if (!Loop || ControlPointCount == 0) {
			return;
		}
		Vector3[] saved = new Vector3[m_controlPointsPerCurveCount - 1];

		for (int i = 0; i < m_controlPointsPerCurveCount - 1; i++) {
			saved[i] = m_points[i];
		}

		RemoveFirstCurve();
		// The first curve's start and tangents move to the end. The per-curve values are read at
		// index CurveCount after removal.
		AppendCurve(saved, GetNormal(CurveCount), GetCurvature(CurveCount), GetWidth(CurveCount));
    }

    /// <summary>
    /// Removes the control point at a given index.
    /// </summary>
    public void RemovePoint(int index) {
        // Shifts the rest down and shrinks by one. Per-curve arrays must be adjusted separately to
        // keep them in step.
        for (int i = index; i < m_points.Length - 1; i++) {
            m_points[i] = m_points[i + 1];
        }
        Array.Resize(ref m_points, m_points.Length - 1);
    }

    /// <summary>
    /// Removes the normal at a given curve index.
    /// </summary>
    public void RemoveNormal(int index) {
        for (int i = index; i < m_normals.Length - 1; i++) {
            m_normals[i] = m_normals[i + 1];
        }
        Array.Resize(ref m_normals, m_normals.Length - 1);
    }

    /// <summary>
    /// Removes the curvature at a given curve index.
    /// </summary>
    public void RemoveCurvature(int index) {
        for (int i = index; i < m_curvatures.Length - 1; i++) {
            m_curvatures[i] = m_curvatures[i + 1];
        }
        Array.Resize(ref m_curvatures, m_curvatures.Length - 1);
    }

    /// <summary>
    /// Removes the width at a given curve index.
    /// </summary>
    public void RemoveWidth(int index) {
        for (int i = index; i < m_widths.Length - 1; i++) {
            m_widths[i] = m_widths[i + 1];
        }
        Array.Resize(ref m_widths, m_widths.Length - 1);
    }

    /// <summary>
    /// Removes the mode at a given curve index.
    /// </summary>
    public void RemoveMode(int index) {
        for (int i = index; i < m_modes.Length - 1; i++) {
            m_modes[i] = m_modes[i + 1];
        }
        Array.Resize(ref m_modes, m_modes.Length - 1);
    }

    /// <summary>
    /// Sets the given mode on all the curves.
    /// </summary>
    public void ChangeGlobalMode(ControlPointMode mode) {
        // A cleared spline has no modes, and setting a global mode on it does nothing.
        if (m_modes == null) {
            return;
        }

        for (int i = 0; i < m_modes.Length; i++) {
            m_modes[i] = mode;
        }
    }

    /// <summary>
    /// Removes all the points.
    /// </summary>
    public void ClearPoints() {
		// After clearing, the counts report 0. Other methods need a new curve set before use.
		m_points = null;
		m_normals = null;
		m_curvatures = null;
		m_widths = null;
		m_modes = null;
	}

    /// <summary>
    /// Computes a the sum of curve inflexions.
    /// </summary>
    public float GetCurveInflexion(int curveIndex) {
        Vector3 planeNormal = Vector3.up;
        int startIndex = curveIndex * (m_controlPointsPerCurveCount - 1);
        int endIndex = (curveIndex + 1) * (m_controlPointsPerCurveCount - 1);

        float curveInflexion = 0.0f;

        // Sums the turn angle at each inner control point of the curve, with 4 points per curve
        // that is two angles.
        for (int i = startIndex; i < endIndex - 1; ++i) {
            Vector3 v1 = GetControlPoint(i) - GetControlPoint(i + 1);
            Vector3 v2 = GetControlPoint(i + 2) - GetControlPoint(i + 1);

            // Angles are measured after flattening onto the horizontal plane. The sign comes from
            // the cross product's y, so left and right turns cancel.
            curveInflexion += Vector3.Angle(Vector3.ProjectOnPlane(v1, planeNormal), Vector3.ProjectOnPlane(-v2, planeNormal)) * Mathf.Sign(Vector3.Cross(-v2, v1).y);
        }
        return curveInflexion;
    }

    /// <summary>
    /// Computes a the distance between the start of the curve and the end of the curve.
    /// </summary>
    public float GetCurvePointsDistance(int curveIndex) {
        int startIndex = curveIndex * (m_controlPointsPerCurveCount - 1);
        int endIndex = (curveIndex + 1) * (m_controlPointsPerCurveCount - 1);

        // Straight-line distance between the curve's two end points, not its length along the
        // curve.
        return Vector3.Distance(GetControlPoint(startIndex), GetControlPoint(endIndex));
    }
    #endregion

    #region Methods To Be Overriden
    /// <summary>
    /// Subclasses provide the evaluation. This base version only logs an error and returns zero.
    /// </summary>
    public virtual Vector3 GetPoint(int startIndex, float t) {
        Debug.LogError("Method not implemented!");

        return Vector3.zero;
    }

    public virtual Vector3 GetFirstDerivative(int startIndex, float t) {
        Debug.LogError("Method not implemented!");

        return Vector3.zero;
    }

    public virtual Vector3 GetSecondDerivative(int startIndex, float t) {
        Debug.LogError("Method not implemented!");

        return Vector3.zero;
    }

    public virtual float FindClosestSplineData_Cache(GameObject gameObject, ref Vector3 closestPoint, ref Vector3 closestDirection, ref Vector3 closestNormal, ref float closestCurvature, ref float closestWidth) {
        Debug.LogError("Method not implemented!");

        return 0f;
    }

    public virtual float FindClosestSplineData_Global(Vector3 point, ref int closestIndex, ref Vector3 closestPoint, ref Vector3 closestDirection, ref Vector3 closestNormal, ref float closestCurvature, ref float closestWidth, float maxDistance) {
        Debug.LogError("Method not implemented!");

        return 0f;
    }

    public virtual float FindClosestSplineData(Vector3 point, ref int refIndex, ref Vector3 closestPoint, ref Vector3 closestDirection, ref Vector3 closestNormal, ref float closestCurvature, ref float closestWidth) {
        Debug.LogError("Method not implemented!");

        return 0f;
    }

    public virtual float FindClosestTime_Cache(GameObject gameObject, int startIndex, float maxDistance = -1f) {
        Debug.LogError("Method not implemented!");

        return -1f;
    }

    public virtual float FindClosestTime(Vector3 point, ref int startIndex, int direction, float maxDistance = -1f) {
        Debug.LogError("Method not implemented!");

        return -1f;
    }

    public virtual float FindClosestTime(Vector3 point, ref int refIndex, float maxDistance = -1f) {
        Debug.LogError("Method not implemented!");

        return -1f;
    }

    public virtual void Reset() {
        Debug.LogError("Method not implemented!");
    }
    #endregion
}
