/*
 * Builds one spline, one track and one decorator from prefabs under this object in Start, then
 * acts as the single front door to them. Most calls are forwarded to the track instance. Spline
 * queries read the manager's own spline, while distance and procedural queries go through the
 * track. Save and load register the spline and then the track with one save-file object, run it,
 * and then drop the registrations. Every forwarding member needs Start to have succeeded first,
 * because the instances stay null until then.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/**
 *	The TrackManager Class creates and manages a track instance.
 *	It is the main interface to create tracks and query them.
 * 
 *	The track instance holds its own bezier reference and handles the spawning of its path
 */
public class TrackManager: MonoBehaviour
{
    /**
     * Member Variables
     **/
	
	[SerializeField] Bezier			m_splinePrefab			= null;
	[SerializeField] Track			m_trackPrefab			= null;
	[SerializeField] TrackDecorator m_trackDecoratorPrefab	= null;
	/// <summary>
	/// Passed with layer 0 to Physics.IgnoreLayerCollision in Start. With the default of 0, that
	/// call turns off collisions inside layer 0 itself.
	/// </summary>
	[SerializeField] int			m_trackMeshLayer		= 0;

	// Serialization
	SaveFileObject m_saveFile = new SaveFileObject("Tracks", "trk", "bytes");

	// Internal members
	private Track			m_trackInstance = null;
	private TrackDecorator	m_trackDecoratorInstance = null;
	/// <summary>
	/// Owned spline created in Start and handed to the track. TrackSpline's setter copies into this
	/// object rather than replacing it.
	/// </summary>
	private Bezier			m_trackSpline = null;

	public Track Track { get { return m_trackInstance; } }

	// Track Attributes
	public Bezier TrackSpline {
		get {
			return m_trackSpline;
		}
		set {
			// A spline with points is copied into the owned spline, which is then handed to the
			// track again so it sees the change. An empty spline only clears the owned points. A
			// null value throws on ControlPointCount.
			if(value.ControlPointCount > 0)
			{
				value.CopyTo(ref m_trackSpline);
				// Unity's bool conversion is false both when the track was never made and when it
				// has been destroyed.
				if(m_trackInstance)
					m_trackInstance.TrackSpline = m_trackSpline;
			}
			else
			{
				m_trackSpline.ClearPoints();
			}
		}
	}
	public Bezier TrackSplineCopy {
		get {
			// Each read instantiates a new, unparented spline that the caller then owns. Repeated
			// reads pile up objects unless callers destroy them.
			Bezier spline = Instantiate(m_splinePrefab);
			m_trackSpline.CopyTo(ref spline);
			return spline;
		}
	}

	public string TrackName { get; private set; }
	public float TrackLength {
		get {
			return m_trackInstance.TrackLength;
		}
	}

    /**
     * 	Begin MonoBehaviour
     **/

    // Initialize the track
	void Start()
	{
		// If any prefab is missing, this logs and returns with every instance still null, so later
		// forwarding calls throw.
		if(m_trackPrefab == null || m_splinePrefab == null || m_trackDecoratorPrefab == null)
		{
			Debug.LogError("Invalid member in track manager.");
			return;
		}

		// The base spline instance is used to preview the track in the editor.
		m_trackSpline = Instantiate(m_splinePrefab);
		m_trackSpline.transform.parent = transform;

		// Create a track instance and assign the spline that was just created
		m_trackInstance = Instantiate(m_trackPrefab);
		m_trackInstance.transform.parent = transform;
		// The track gets the same spline object the manager queries, so the two stay in step.
		m_trackInstance.TrackSpline = m_trackSpline;

		// The decorators are used similarly to the track to preview the track's environment in the editor
		m_trackDecoratorInstance = Instantiate(m_trackDecoratorPrefab);
		m_trackDecoratorInstance.transform.parent = transform;

		// Null means no file has been saved or loaded. SaveTrack and LoadTrack set it, and
		// ClearProcedural resets it.
		TrackName = null;

		Physics.IgnoreLayerCollision(0, m_trackMeshLayer);
	}

    /**
     * 	Begin Public Interface
     **/

	// Track generation
	public void GenerateTrack(bool fromEditor) {
		// Editor tracks are finalized from their previews. Otherwise the track is generated from
		// scratch.
		if(fromEditor) {
			m_trackInstance.FinalizeEditorTrack();
		}
		else {
			m_trackInstance.Generate();
		}
	}
	public void DecorateTrack(EnvironmentManager environmentManager) {
		m_trackDecoratorInstance.DecorateTrack(m_trackInstance, environmentManager);
	}
	public void RevertTrackToEditorPreview() {
		m_trackInstance.RevertToEditorPreview();
		// Decorations belong to the generated track, so returning to previews also removes them.
		m_trackDecoratorInstance.Clear();
	}
	public void ForceEditorPreviews_Sync() {
		m_trackInstance.ForceEditorPreviews_Sync();
	}
	public void ForceEditorPreviews_Async() {
		m_trackInstance.ForceEditorPreviews_Async();
	}
	public void RegenerateAllPreviews() {
		m_trackInstance.RegenerateAllPreviews();
	}

	public void ClearProcedural() {
		m_trackInstance.ClearProcedural();
		m_trackDecoratorInstance.Clear();
		// A cleared track no longer matches any file, so its name is dropped too.
		TrackName = null;
	}

	public void SetSectionMaterial(int sectionIndex, Material material) {
		m_trackInstance.SetSectionMaterial(sectionIndex, material);
	}
	public void SetSectionVisible(int sectionIndex, bool visible) {
		m_trackInstance.SetSectionVisible(sectionIndex, visible);
	}

	public void GenerateSectionEditorPreview(int section, Material material, bool prioritize) {
		m_trackInstance.RequestSectionEditorPreview(section, material, prioritize);
	}
	public void ClearEditorPreviewRequests() {
		m_trackInstance.ClearEditorPreviewRequests();
	}

	// Track spline interface
	public void RefreshSpline(Bezier spline, bool regen) {
		// Unlike the TrackSpline setter, this gives the object to the track without copying it
		// into m_trackSpline. GetPosition, GetDirection, GetNormal and closest-time lookups keep
		// reading m_trackSpline.
		m_trackInstance.TrackSpline = spline;
		m_trackInstance.RefreshSections(regen);
	}
	public void RemoveTrackSection(int sectionIndex) {
		m_trackInstance.RemoveSection(sectionIndex, true); // destroys sections
	}
	public void InsertTrackSection(int sectionIndex, Material material) {
		m_trackInstance.InsertSection(sectionIndex);
	}
	public void SetPreviousSection(int sectionIndex, int prevSectionIndex) {
		m_trackInstance.SetPreviousSection(sectionIndex, prevSectionIndex);
	}
	public void SetNextSection(int sectionIndex, int nextSectionIndex) {
		m_trackInstance.SetNextSection(sectionIndex, nextSectionIndex);
	}

	// Track Serialization
	public SaveFileObject.EResultCode SaveTrack(string fileName) {
		// The version is set only here. Registration order, spline then track, matches LoadTrack
		// so that both use the same layout.
		m_saveFile.Version = 1;
		m_saveFile.RegisterSerializable(m_trackSpline);
		m_saveFile.RegisterSerializable(m_trackInstance);
		SaveFileObject.EResultCode code = m_saveFile.Save(fileName);
		m_saveFile.ClearSerializables();

		// The name is recorded whatever code Save returned.
		TrackName = fileName;

		return code;
	}
	public SaveFileObject.EResultCode LoadTrack(string fileName, AssetBundle srcBundle = null) {
		m_saveFile.RegisterSerializable(m_trackSpline);
		m_saveFile.RegisterSerializable(m_trackInstance);

		// if we want to load from an asset bundle instead
		SaveFileObject.EResultCode code = (srcBundle != null) ? m_saveFile.LoadBundled(fileName, srcBundle) : m_saveFile.Load(fileName);
		m_saveFile.ClearSerializables();

		TrackName = fileName;

		return code;
	}
	public bool TrackFileExists(string fileName) {
		return m_saveFile.FileExists(fileName);
	}

	public string[] ListTrackFiles() {
		return m_saveFile.ListSaveFiles();
	}
	public string GetTrackFilePath(string trackName) {
		// Built by plain concatenation: folder, then name, then a dot, then the extension. A name
		// "Oval" with extension "x" ends in "Oval.x".
		return m_saveFile.SaveFolderFullPath + trackName + "." + m_saveFile.SaveFileExtension;
	}
	public string[] ListTrackFiles(AssetBundle assetBundle) {
		// A null bundle gives an empty list rather than throwing.
		if(assetBundle == null) {
			return new string[0];
		}

		string[] assetNames = assetBundle.GetAllAssetNames();
		// This is an exact, case-sensitive comparison. An asset "a/b.x" matches only when
		// BundledFileExtension is "x".
		return assetNames.Where(assetName => Path.GetExtension(assetName) == "." + m_saveFile.BundledFileExtension).ToArray();
	}

	public string[] ListTrackNames(AssetBundle assetBundle = null) {
		string[] trackPaths = null;

		if(assetBundle != null) {
			trackPaths = ListTrackFiles(assetBundle);
		}
		else {
			trackPaths = ListTrackFiles();
		}

		// Folder and extension are stripped, so "a/b.x" becomes "b". Names from both sources
		// therefore look alike to callers.
		return trackPaths.Select(trackPath => Path.GetFileNameWithoutExtension(trackPath)).ToArray();
	}

	// Track Data
	public Vector3 GetPosition(float t) {
		// t is the spline parameter, read straight from the manager's spline without any
		// procedural track offsets.
		return m_trackSpline.GetPoint(t);
	}
	public Vector3 GetDirection(float t) {
		return m_trackSpline.GetDirection(t);
	}
	public Vector3 GetNormal(float t) {
		return m_trackSpline.GetNormal(t);
	}
	public float GetDistance(float t) {
		// Distance comes from the track, which maps spline time to length along the path.
		return m_trackInstance.GetDistanceAtTime(t);
	}

	// Get the nearest track info to a given game object
	public void FindTrackData(GameObject gameObject, ref Vector3 point, ref Vector3 direction, ref Vector3 normal) {
		// The search starts from section 0 and uses the spline's cache. The incoming point is then
		// passed to the track by value, and all three outputs are overwritten.
		float t = m_trackSpline.FindClosestTime_Cache(gameObject, 0);

		// Sample
		TrackProceduralData.TrackData data = new TrackProceduralData.TrackData();
		m_trackInstance.GetProceduralData(t, point, ref data);
		point = data.TrackProjection;
		direction = data.TrackDirection;
		normal = data.TrackNormal;
	}
	public void FindTrackData(float trackDistance, float transversalRatio, ref Vector3 point, ref Vector3 direction, ref Vector3 normal) {
		// Sample
		TrackProceduralData.TrackData data = new TrackProceduralData.TrackData();
		// Samples by distance along the track plus a ratio across its width, not by spline time.
		m_trackInstance.GetProceduralData(trackDistance, transversalRatio, ref data);
		point = data.TrackProjection;
		direction = data.TrackDirection;
		normal = data.TrackNormal;
	}
	public void FindTrackDataAtTime(float t, ref Vector3 point, ref Vector3 direction, ref Vector3 normal) {
		// Sample
		TrackProceduralData.TrackData data = new TrackProceduralData.TrackData();
		// Samples the track's centerline at spline time t.
		m_trackInstance.GetProceduralCenterData_Time(t, ref data);
		point = data.TrackProjection;
		direction = data.TrackDirection;
		normal = data.TrackNormal;
	}
	public void FindTrackDataAtTime(float t, ref TrackProceduralData.TrackData trackData) {
		m_trackInstance.GetProceduralCenterData_Time(t, ref trackData);
	}
	public void FindTrackDataAtDistance(float distance, ref Vector3 point, ref Vector3 direction, ref Vector3 normal) {
		// Sample
		TrackProceduralData.TrackData data = new TrackProceduralData.TrackData();
		// Same centerline sample as FindTrackDataAtTime, but keyed by distance along the track.
		m_trackInstance.GetProceduralCenterData_Distance(distance, ref data);
		point = data.TrackProjection;
		direction = data.TrackDirection;
		normal = data.TrackNormal;
	}
	public void FindTrackDataAtDistance(float distance, ref TrackProceduralData.TrackData trackData) {
		m_trackInstance.GetProceduralCenterData_Distance(distance, ref trackData);
	}

	// Track utilities
	public float FindClosestTimeOnSpline(GameObject gameObject, ref int startSection, int direction) {
		// startSection is passed by ref, so the caller's section hint can be carried into the next
		// search.
		return m_trackSpline.FindClosestTime(gameObject.transform.position, ref startSection, direction);
	}

	public void WriteTrackToHeightmap(ref Heightmap heightmap) {
		m_trackInstance.WriteToHeightmap(ref heightmap);
	}

	// Save Data (modifiers)
	public void GetSectionSaveData(out Track.SectionSaveData[] sectionData)
	{
		// The array is produced entirely by the track.
		m_trackInstance.GetSectionSaveData(out sectionData);
	}

	public void ClearModifierSaveData()
	{
		m_trackInstance.ClearModifierSaveData();
	}

	public void ClearModifierSaveData(int sectionIndex)
	{
		m_trackInstance.ClearModifierSaveData(sectionIndex);
	}

	public void RegisterModifierSaveData(int sectionIndex, TrackModifier.ModifierSaveData[] modifierData) {
		m_trackInstance.RegisterModifierSaveData(sectionIndex, modifierData);
	}

	public void ApplyTrackModifiers(TrackProceduralData.TrackData trackData, ShipBehavior ship, int sectionIndex)
	{
		// trackData is passed by value, so changes made inside do not reach the caller.
		m_trackInstance.ApplyModifiers(trackData, ship, sectionIndex);
	}

	// Bare minimum to make sure we don't break things if we switch levels without exiting race
	public void InvalidateModifiersTracking()
	{
		m_trackInstance.InvalidateModifiersTracking();
	}

	public void CleanupModifiersTracking()
	{
		// Companion to InvalidateModifiersTracking. It also forwards straight to the track.
		m_trackInstance.CleanupModifiersTracking();
	}
}
