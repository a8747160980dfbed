/*
 * Adds delete, split and break actions to spline selection. Delete opens a yes/no message box only
 * when at least one selected item can be deleted, and the removal itself happens in the callback
 * given to that box. Split and break act only on the first selected spline section and also take
 * in the neighbour joined to it through a helper point. Break hands control to a new tool group
 * instance by setting IsDone and NextToolGroupInstance.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class TrackEditorEditTool : TrackEditorSplinePointSelectTool
{
    #region TrackEditorTool overrides
    protected override void RegisterInputs()
    {
        base.RegisterInputs();
        RegisterButtonInput( GamepadActions.TrackEditorDeletePoint, InputActionEventType.ButtonJustPressed, OnDeletePoint );
        // Split fires on button release, while delete and break fire on press.
        RegisterButtonInput( GamepadActions.TrackEditorSplitSection, InputActionEventType.ButtonJustReleased, OnSplitSection );
        RegisterButtonInput( GamepadActions.TrackEditorBreakSection, InputActionEventType.ButtonJustPressed, OnBreakSection );
    }

    protected override void UnregisterInputs()
    {
        base.UnregisterInputs();
        UnregisterButtonInput( OnDeletePoint );
        UnregisterButtonInput( OnSplitSection );
        UnregisterButtonInput( OnBreakSection );
    }

    protected override string GetToolName()
    {
        return "EditTool";
    }

    #endregion

    #region Private serialized members

    /// <summary>
    /// Instantiated by OnBreakSection to become the next tool group.
    /// </summary>
    [SerializeField]
    private TrackEditorToolGroup m_breakToolGroupPrefab;

    #endregion

    #region Input delegates

    private void OnDeletePoint( Rewired.InputActionEventData inputData )
    {
        if( Suspended )
        {
            return;
        }

        // The scan stops at the first deletable item; if none is found, no message box appears.
        bool usefulClick = false;
        foreach( TrackEditorSelectable item in SelectedItems )
        {
            if( item.CanBeDeleted() )
            {
                usefulClick = true;
                break;
            }
        }

        if( usefulClick )
        {
            // DoDeletePoint is handed to the message box as its callback, so the removal happens
            // there, on the selection as it stands at that point.
            UiManager.Instance.ShowMessageBox( Player, "This will delete the selected pointt. Are you sure?", MessageBox.EButtonMode.YesNo, MessageBox.EMessageType.Warning, DoDeletePoint );
        }
    }

    private void DoDeletePoint()
    {
        foreach( TrackEditorSelectable item in SelectedItems )
        {
            // The check is repeated because non-deletable items can be selected together with
            // deletable ones.
            if( item.CanBeDeleted() )
            {
                item.RemoveFromSpline();
            }
        }
    }

    private void OnSplitSection( Rewired.InputActionEventData inputData )
    {
        if( Suspended )
        {
            return;
        }

        foreach ( TrackEditorSelectable item in SelectedItems )
        {
            if( item is TrackEditorSplineSection )
            {
                TrackEditorSplineSection section = (item as TrackEditorSplineSection);
                // The section, and any neighbour joined through a helper point along with that
                // neighbour's adjoining point, is deselected before Split runs.
                section.Selected = false;

                if( section.FirstPoint.IsHelper == true )
                {
                    section.LeftNeighbour.Selected = false;
                    ( section.LeftNeighbour as TrackEditorSplineSection ).LastPoint.Selected = false;
                }

                if( section.LastPoint.IsHelper == true )
                {
                    section.RightNeighbour.Selected = false;
                    ( section.RightNeighbour as TrackEditorSplineSection ).FirstPoint.Selected = false;
                }

                section.Split();
                // Only the first spline section in the selection is split.
                break;
            }
        }
    }

    private void OnBreakSection( Rewired.InputActionEventData inputData )
    {
        if( Suspended )
        {
            return;
        }

        foreach( TrackEditorSelectable item in SelectedItems )
        {
            if( item is TrackEditorSplineSection )
            {
                TrackEditorSplineSection section = (item as TrackEditorSplineSection);

                // The list holds the section first, then the left neighbour and then the right
                // neighbour if each is joined through a helper point, so it has 1 to 3 entries.
                List<TrackEditorSplineSection> sections = new List<TrackEditorSplineSection>();
                sections.Add( section );

                if( section.FirstPoint.IsHelper == true )
                {
                    sections.Add( section.LeftNeighbour as TrackEditorSplineSection );
                }

                if( section.LastPoint.IsHelper == true )
                {
                    sections.Add( section.RightNeighbour as TrackEditorSplineSection );
                }

                TrackEditorToolGroup subSplineToolInstance = Instantiate( m_breakToolGroupPrefab );
                subSplineToolInstance.transform.parent = TrackEditor.transform;
                // CurrentSections is assigned only when the prefab's instance is the SubSpline
                // variant.
                if( subSplineToolInstance is TrackEditorToolGroup_SubSpline )
                {
                    ( subSplineToolInstance as TrackEditorToolGroup_SubSpline ).CurrentSections = sections;
                }
                // IsDone together with NextToolGroupInstance hands control to the new group.
                IsDone = true;
                NextToolGroupInstance = subSplineToolInstance;
                break;
            }
        }
    }

    #endregion
}
