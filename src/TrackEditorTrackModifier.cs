using UnityEngine;
using System.Collections.Generic;

public class TrackEditorTrackModifier : MonoBehaviour
{
	#region Non-Serialized
	bool m_isBaked;                         // Is this triggerer fixed on track?
	bool m_isHighlighted = false;           // Is this triggerer under mouse pointer?
	bool m_isSelected = false;              // Is this triggerer selected?
	bool m_isPendingReattach;				// Is this triggerer modifier awaiting reattachment to new track section (i.e. after editing)
	TrackModifier.EModifierType m_modifierType; // Actual modifier type
	float m_trackDistance;					// Distance on track where the item is located

	/// <summary>
	/// Overlapping modifiers seen while unbaked; any entry keeps the modifier invalid until all
	/// have exited.
	/// </summary>
	List<TrackEditorTrackModifier> m_colliders = new List<TrackEditorTrackModifier>(2);
	#endregion

	#region Non-serialized properties
	public bool Invalid { get; private set; }
	public TrackEditorSpline TrackSpline { get; set; }
	public TrackEditorSplineSection Section { get; set; }
	public Vector2 Coordinates { get; set; }
	/// <summary>
	/// Only a baked modifier reacts to hover; highlight wins over selection, which wins over the
	/// baked color.
	/// </summary>
	public bool Highlighted { set { if (m_isBaked) { m_isHighlighted = value; SetVisual(m_isHighlighted ? m_highlightedColor : (m_isSelected ? m_selectedColor : m_bakedColor), 1.0f); } } }
	public bool Selected { 
		// Selecting also toggles the attached legend, so the control hints follow the selection.
		set { if (m_isBaked) { m_isSelected = value; SetVisual(m_isSelected ? m_selectedColor : (Invalid ? m_invalidColor : m_bakedColor), 1.0f); ShowLegend(m_isSelected); } }
	}
	#endregion

	#region Serialized
	[SerializeField] Color m_validColor = Color.white;
	[SerializeField] Color m_invalidColor = Color.white;
	[SerializeField] Color m_bakedColor = Color.white;
	[SerializeField] Color m_highlightedColor = Color.white;
	[SerializeField] Color m_selectedColor = Color.white;
	#endregion

	#region Standard unity stuff
	// Use this for initialization
	void Start () {
		
	}
	
	#endregion

	#region Interface & Heplers
	public bool IsBaked
	{
		get { return m_isBaked; }
		// Invalid takes precedence over every other color in both baked and unbaked states.
		private set { m_isBaked = value; SetVisual(m_isBaked ? (Invalid ? m_invalidColor : (m_isSelected ? m_selectedColor : m_bakedColor)) : (Invalid ? m_invalidColor : m_validColor), 1.0f); }
	}

	#region Validity 
	void OnTriggerEnter(Collider collider)
	{
		if (m_isBaked)
		{
			// Once baked, overlaps are ignored, so a baked modifier keeps whatever validity it had
			// at bake time.
			return; // No longer interested, we are baked
		}
		TrackEditorTrackModifier triggerer = collider.GetComponent<TrackEditorTrackModifier>();
		if (triggerer != null)
		{
			// Collision!
			m_colliders.Add(triggerer);
			SetValidity(false);
		}
	}

	/// <summary>
	/// NOTE: This is kind of needed because of certain delay in triggerers physics. This solves the problem with triggerers being "sometimes" valid, but it also makes them unstable. 
	/// Unstable to the extent that any movement causes isVerified to be invalid. Don't know what to do about it.
	/// </summary>
	/// <param name="collider">Collider.</param>
	void OnTriggerStay(Collider collider)
	{
		if (m_isBaked)
		{
			return; // No longer interested, we are baked
		}

		TrackEditorTrackModifier triggerer = collider.GetComponent<TrackEditorTrackModifier>();
		// The Contains check stops a collider from being added every frame it stays inside the
		// trigger.
		if (triggerer != null && !m_colliders.Contains(triggerer))
		{
			// Collision!
			m_colliders.Add(triggerer);
			SetValidity(false);
		}
	}

	void OnTriggerExit(Collider collider)
	{
		if (m_isBaked)
		{
			return; // No longer interested, we are baked
		}

		TrackEditorTrackModifier triggerer = collider.GetComponent<TrackEditorTrackModifier>();
		if (triggerer != null)
		{
			// No longer colliding
			m_colliders.Remove(triggerer);
			// Validity returns only when the last overlapping modifier has left.
			SetValidity(m_colliders.Count == 0);
		}
	}

	public void SetValidity(bool isValid)
	{
		Invalid = !isValid;
		// A baked modifier always shows the baked color here, even when marked invalid.
		SetVisual(m_isBaked ? m_bakedColor : (Invalid ? m_invalidColor : m_validColor), 1.0f);
	}
	#endregion

	#region Track Reattachment functions
	// Called OnPointerSelect from TrackEditor when we pick up modifier that was already bound to track
	// Moves this modifier into editor
	public void DetachFromTrack(bool unbake)
	{
		// Does nothing unless baked; m_isPendingReattach makes the later ReattachToTrack call do
		// work.
		if (m_isBaked)
		{
			// Actually remove from track
			if (unbake) Section.UnbakeModifier(this);
			transform.parent = null;
			Section = null;
			m_isPendingReattach = true;
		}
	}

	/// <summary>
	/// Called OnPointerDeselect from TrackEditor to reattach modifier to track after editing
	/// </summary>
	/// <returns>The track.</returns>
	public bool ReattachToTrack() 
	{
		// Nothing was detached, so the modifier is still where it was and counts as attached.
		if (!m_isPendingReattach) 
		{
			return true; 
		}

		bool reattached = false;

        // Find the new section and refresh the modifier (so that it is bound to the different section and offset)
		Section = TrackSpline.FindSectionAtDistance(m_trackDistance);
		if (Section != null)
		{
			// Section found
			transform.parent = Section.transform; 	// Parent to new section transform
			// Convert absolute distance to a fraction of the section: distance 150 on a section
			// starting at 100 with length 200 gives x = 0.25.
			Coordinates = new Vector2((m_trackDistance - Section.ComputeStartDistance()) / Section.Length, Coordinates.y);
			Section.BakeModifier(this, m_modifierType, Coordinates); // Attach to new section
			Section.RefreshModifierPosition(this, Coordinates.x, Coordinates.y);

			// Left pending when no section covers the distance, so a later call can retry and the
			// method returns false.
			m_isPendingReattach = false;

			reattached = true;
		}
		return reattached;
	}
	#endregion

	#region Track Binding
	// Placement was successful, bind to the track
	public void BakeToTrack(TrackEditorSplineSection section, TrackModifier.EModifierType type, Vector2 coordinates)
	{
		// An overlapping modifier is never baked; the call silently leaves it unparented.
		if (Invalid) 
			return;

		transform.parent = section.transform;  // So now this should inherit changes from track
		Section = section;
		Coordinates = coordinates;
		m_modifierType = type;

		// Absolute distance along the track: start 100, x 0.25, length 200 gives 150.
		m_trackDistance = Section.ComputeStartDistance() + Coordinates.x * Section.Length; // To allow searching for sections after editing track;
	
		// IsBaked is set before the section is told, so the baked color is applied first.
		IsBaked = true;

		section.BakeModifier(this, type, coordinates);  // Part of the track
	}

	/// <summary>
	/// Rebakes with the stored Section, Coordinates and type; Section must already be set.
	/// </summary>
	public void BakeToTrack()
	{
		transform.parent = Section.transform;

		m_trackDistance = Section.ComputeStartDistance() + Coordinates.x * Section.Length; // To allow searching for sections after editing track;
		
		IsBaked = true;
		
		Section.BakeModifier(this, m_modifierType, Coordinates);  // Part of the track	
	}

	public void UnbakeFromTrack()
	{
		if (IsBaked)
		{
			Section.UnbakeModifier(this);
			transform.parent = null;
			Section = null;
			IsBaked = false;
		}
	}
	#endregion

	void SetVisual(Color color, float scaleMultiplier)
	{
		MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
		if (mr != null)
		{
			mr.material.color = color;
		}
	
		// Scale is multiplied, not assigned, so any multiplier other than 1 compounds on every
		// call.
		transform.localScale *= scaleMultiplier;
	}

	protected void ShowLegend(bool show)
	{
		TrackEditorGlobalLegend legend = GetComponent<TrackEditorGlobalLegend>();
		if (legend != null)
		{
			legend.enabled = show;
		}
	}
	#endregion
}
