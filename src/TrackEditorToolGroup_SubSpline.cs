using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

/// <summary>
/// Edits a stretch of sections on its own: the main spline goes to the background, a short piece
/// comes to the foreground, and it is merged back on leave.
/// </summary>
public class TrackEditorToolGroup_SubSpline : TrackEditorToolGroup
{
    private int m_startSectionIndex;
    private TrackEditorSelectable m_endPoint = null;
    private Bezier m_backgroundSpline;
    private TrackEditorSplineSection m_leftmostSection;
    private TrackEditorSplineSection m_rightmostSection;

    //
    //  Must be set before calling Enter
    //
    public List<TrackEditorSplineSection> CurrentSections
    {
        get; set;
    }

    //
    //  Setup a subspline which was retrieved from the main spline
    //
    public override void OnEnter(bool isFirstTool, TrackEditorTool.GridDescription gridDesc, List<TrackEditorSelectable> selectedItems)
    {
        // Sets the current prefab before base.OnEnter, so the toggle event for the default button
        // does not create a second tool.
        InitializeCurrentIndex();
        PrepareSubSpline(CurrentSections);

        // Now call the base enter
        base.OnEnter(isFirstTool, gridDesc, selectedItems);
    }

    //
    //  Restores the main spline before leaving the group
    //
    public override void OnLeave()
    {
        // The main spline must be restored while the current tool still exists, because
        // RestoreMainSpline uses it to rebuild the selection and grid.
        RestoreMainSpline();
        base.OnLeave();
    }

    protected override void SetupTool(TrackEditorTool tool)
    {
        // Set the end point of interest to the preset and section sample tools
        if (tool as TrackEditorSectionSampleTool)
        {
            TrackEditorSectionSampleTool sectionSampleTool = tool as TrackEditorSectionSampleTool;
            sectionSampleTool.EndPoint = m_endPoint;
            sectionSampleTool.BackgroundSpline = m_backgroundSpline;
            sectionSampleTool.LeftmostSection = m_leftmostSection;
            sectionSampleTool.RightmostSection = m_rightmostSection;
        }
        // Not an else: a tool that is both a section sample tool and a preset tool gets both
        // setups.
        if (tool as TrackEditorPresetTool)
        {
            TrackEditorPresetTool presetTool = tool as TrackEditorPresetTool;
            presetTool.EndPoint = m_endPoint;
            presetTool.UseSubSpline = true;
        }
    }

    //
    //  Subspline getting and editing
    //
    public void PrepareSubSpline(List<TrackEditorSplineSection> subSplineSections)
    {
        // Find the leftmost and rightmost sections of the subspline by following the neighbours that belong to it
        m_leftmostSection = subSplineSections[0];
        // Starts from any listed section and walks neighbours while they are still listed, so the
        // list order does not matter; the list must not be empty.
        while (m_leftmostSection.LeftNeighbour != null &&
               subSplineSections.Contains(m_leftmostSection.LeftNeighbour as TrackEditorSplineSection))
        {
            m_leftmostSection = m_leftmostSection.LeftNeighbour as TrackEditorSplineSection;
        }
        m_rightmostSection = subSplineSections[0];
        while (m_rightmostSection.RightNeighbour != null &&
               subSplineSections.Contains(m_rightmostSection.RightNeighbour as TrackEditorSplineSection))
        {
            m_rightmostSection = m_rightmostSection.RightNeighbour as TrackEditorSplineSection;
        }
        m_startSectionIndex = m_leftmostSection.SectionIndex;

        m_endPoint = m_rightmostSection.LastPoint;

        // Send the spline to the background, then take the part around the subspline from the background spline into the foreground
        m_trackSpline.SendSplineToBackground();
        m_backgroundSpline = m_trackSpline.BackgroundSpline;
        // Starts two curves before the leftmost section's first point; ComputePointIndex turns
        // that into a valid background index.
        int leftSectionPointIdx = m_backgroundSpline.ComputePointIndex((m_leftmostSection.FirstPoint as TrackEditorSplinePoint).PointIndex - (2 * (m_backgroundSpline.ControlPointsPerCurveCount - 1)));
        int rightSectionPointIdx = m_backgroundSpline.ComputePointIndex(leftSectionPointIdx + 2 * (m_trackSpline.ControlPointsPerCurveCount - 1));
        m_trackSpline.SetFromSpline(m_backgroundSpline, false, leftSectionPointIdx, rightSectionPointIdx, true);

        // Hide the background sections which are covered by the foreground, together with their points
        foreach (TrackEditorSelectable selectable in m_trackSpline.BackgroundSelectables)
        {
            if (selectable as TrackEditorSplineSection)
            {
                TrackEditorSplineSection bgSection = selectable as TrackEditorSplineSection;
                // Hides the two sections before the leftmost one, clamped at 0, through the
                // rightmost one; these are the sections covered by the foreground copy.
                if (bgSection.SectionIndex >= (m_leftmostSection.SectionIndex > 0 ? m_leftmostSection.SectionIndex - 2 : 0) &&
                    bgSection.SectionIndex < m_rightmostSection.SectionIndex + 1)
                {
                    bgSection.Visible = false;
                    bgSection.FirstPoint.Visible = false;                 // We must explicitely disable the points here too
                    bgSection.LastPoint.Visible = false;
                }
            }
        }

        // Disable the control points and sections in the foreground which must not be modified in this tool
        for (int i = 0; i < m_trackSpline.ControlPoints.Count; ++i)
        {
            // Everything is disabled first, then only the subspline's two end points are enabled
            // again.
            m_trackSpline.ControlPoints[i].Enabled = false;
        }
        for (int i = 0; i < m_trackSpline.Sections.Count; ++i)
        {
            m_trackSpline.Sections[i].Enabled = false;
        }

        // Show and enable the first and last point of the subspline
        m_leftmostSection.FirstPoint.Visible = true;
        m_rightmostSection.LastPoint.Visible = true;
        m_leftmostSection.FirstPoint.Enabled = true;
        m_rightmostSection.LastPoint.Enabled = true;

        // Do not show the handles and limit lines which are out of the subspline
        m_trackSpline.PrevPoint.ShowDirection = false;
        m_trackSpline.PrevPoint.ShowTransversal = false;
        m_trackSpline.LastPoint.ShowLimitLines = false;
    }

    //
    //  Puts back the foreground & background the same as they were before entering the subspline editing tool
    //
    public void RestoreMainSpline()
    {
        // Get the section to refresh the grid from in foreground which has the same index as this one
        int startSectionIndex = m_startSectionIndex + m_trackSpline.BezierSpline.CurveCount - 2;

        // Clean the foreground
        m_trackSpline.SyncEditorPreviews();
        // Removes the two leading sections that were copied only for context before the edit is
        // merged back.
        m_trackSpline.RemoveFirstSection();
        m_trackSpline.RemoveFirstSection();

        // Switch the splines and merge the edited part back
        m_trackSpline.SwitchBackgroundAndForegroundSplines();
        // The 2 matches the two context sections removed above.
        m_trackSpline.MergeBackgroundIntoForeground(m_startSectionIndex, 2);

        // Clear the background track and the procedural parts, then refresh the track from the spline
        m_trackSpline.ClearBackgroundTrack();
        m_trackSpline.TrackManager.ClearProcedural();
        m_trackSpline.TrackManager.RefreshSpline(m_trackSpline.BezierSpline, true);          

        // Reset the old points visibility
        m_trackSpline.ClearEditorPreviewRequests();

        // Refresh all render points of the restored spline
        m_trackSpline.RefreshAllRenderPoints();

        // Since we were able to add stuff to the selection in the sub-spline, reset it here to be able to refresh the grid in a bit
        m_currentTool.ClearSelection();

        // Refresh the grid from the restored section with the same index and select its first point
        for (int i = 0; i < m_trackSpline.Sections.Count; ++i)
        {
            TrackEditorSplineSection section = m_trackSpline.Sections[i] as TrackEditorSplineSection;
            if (section is TrackEditorSplineSection && section.SectionIndex == startSectionIndex)
            {
                TrackEditorSelectable start = section.FirstPoint;
                // Assumes the matched section has at least two left neighbours.
                TrackEditorSelectable end = (section.LeftNeighbour.LeftNeighbour as TrackEditorSplineSection).FirstPoint;
                m_currentTool.RefreshGridParameters(start.transform.position, end.transform.position, (end as TrackEditorSplinePoint).Normal);
                m_currentTool.AddItemToSelection(section.FirstPoint);
                break;
            }
        }
    }
}
