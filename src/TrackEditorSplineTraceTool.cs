/*
 * Traces a freehand stroke into a spline: a brush object follows the cursor, and while painting,
 * each cursor move longer than one unit is sampled. A new spline point is appended when the stroke
 * turns more than 90 degrees from any direction recorded since the last point, or when the first
 * curve has run more than 20 units from its start.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class TrackEditorSplineTraceTool : TrackEditorBrushTool
{
	private Vector3 m_startPaintPosition = Vector3.zero;
	private Vector3 m_prevPaintPosition = Vector3.zero;
	private List<Ray> m_directions = new List<Ray>();
	private bool m_isPainting;
	private GameObject m_brush;
	private float m_prevInflexionAngle;


	protected override void RegisterInputs()
	{
	}

	protected override string GetToolName()
	{
		return "TraceTool";
	}

	protected override void DoOnLeave()
	{
		Destroy(m_brush);
		m_brush = null;
	}

	protected override void DoUpdate()
	{
		m_brush.transform.position = Get2DViewCursorWorldPos();

		if (m_isPainting)
			UpdatePainting();
	}

	private void UpdatePainting()
	{
		Vector3 currentPos = Get2DViewCursorWorldPos();

		Vector3 nextPointSegment = currentPos - m_prevPaintPosition;
		if (nextPointSegment.sqrMagnitude > 1.0f)
		{
			// Only while the spline has a single curve does distance alone force the first extra
			// point.
			bool fromStart = TrackSpline.CurveCount == 1 && Vector3.Distance(m_startPaintPosition, currentPos) > 20f;

			bool createSplinePoint = fromStart;
			if (!createSplinePoint)
			{
				for (int i = 0; i < m_directions.Count; ++i)
				{
					// Any recorded direction more than 90 degrees from the current move marks a
					// reversal, so a point is placed at the turn.
					if (Vector3.Angle(m_directions[i].direction, nextPointSegment) > 90f)
					{
						createSplinePoint = true;
						break;
					}
				}
			}

			if (createSplinePoint)
			{
				// The move is reversed to give the tangent. Direction history and the start
				// position reset only when the append succeeds.
				if (TrackSpline.AppendPoint(currentPos, -nextPointSegment))
				{
					m_prevInflexionAngle = 0f;
					m_startPaintPosition = currentPos;
					m_directions.Clear();
				}
			}

			// A direction is recorded only if the cursor has moved more than about 0.32 units
			// (squared 0.1) from the last recorded origin.
			if (m_directions.Count == 0 || (currentPos-m_directions[m_directions.Count-1].origin).sqrMagnitude > 0.1f)
				m_directions.Add(new Ray(currentPos, nextPointSegment.normalized));

			m_prevPaintPosition = currentPos;
		}
	}

	private void OnStartDrawing()
	{
		m_startPaintPosition = Get2DViewCursorWorldPos();
		m_prevPaintPosition = m_startPaintPosition;

		m_prevInflexionAngle = 0f;
		m_isPainting = true;
		TrackSpline.AppendPoint(m_startPaintPosition);
	}

	private void OnStopDrawing()
	{
		m_isPainting = false;
		IsDone = true;
	}
}
