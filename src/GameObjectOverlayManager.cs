using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one on-screen label per tracked object, creating, positioning, hiding and destroying
/// labels to follow the tracked dictionary each frame.
/// </summary>
public class GameObjectOverlayManager : MonoBehaviour 
{
    [SerializeField]
    private Overlay m_overlayPrefab = null;
    [SerializeField]
    private Transform m_overlayPanel = null;
    private CameraManager m_cameraManger = null;

    [SerializeField]
    private List<OverlayData> m_overlayData = new List<OverlayData>();

    [SerializeField][Range(0, 1000)]
    private float m_gameObjectDistanceMax = 50;

    [SerializeField] [Range( 0, 10 )]
    private float m_textScaleAtDistanceMax = .25f;
    
    [SerializeField][Range( 0, 1 )]
    private float m_viewportSafeZone = .1f;

    [SerializeField]
    private Vector3 m_offset = Vector3.zero;


    public CameraManager CameraManager { set { m_cameraManger = value; } }


    /// <summary>
    /// Maps each tracked object to the index used to look up its text and colour in the overlay
    /// data list.
    /// </summary>
    private Dictionary<GameObject, int> m_trackedObjectsIndex = new Dictionary<GameObject, int>();
    public Dictionary<GameObject, int> TrackedObjectsIndex { get { return m_trackedObjectsIndex; } }
    private Dictionary<GameObject, Overlay> m_overlays = new Dictionary<GameObject, Overlay>();

    private List<Transform> m_overlayTransforms = new List<Transform>();

    public bool Show { set { m_overlayPanel.gameObject.SetActive( value ); } }


    /// <summary>
    /// Only logs when a reference is missing; Update still runs and uses the camera manager.
    /// </summary>
    void Start() 
	{
        if ( m_cameraManger == null || m_overlayPrefab == null || m_overlayPanel == null )
        {
            Debug.LogError( "Invalid member in GameObjectOverlayManager." );
            return;
        }
	}

    void Update() 
	{
        Camera camera = m_cameraManger.CurrentCamera;

        // add or update overlays
        foreach ( GameObject gameObject in m_trackedObjectsIndex.Keys )
        {
            // add id doesn't exist
            if ( !m_overlays.ContainsKey( gameObject ) )
            {
                // Labels are created lazily the first frame an object appears in the tracked
                // dictionary.
                Overlay overlay = Instantiate( m_overlayPrefab );
                overlay.transform.SetParent( m_overlayPanel, false );
                m_overlays[gameObject] = overlay;
            }

            m_overlays[gameObject].name = "OverlayForObjectWithIndex";

            // Update overlay contents.
            string text = string.Empty;
            Color color = Color.black;
            // With no matching entry the label keeps whatever text and colour it had before.
            if ( FindOverlayData( m_trackedObjectsIndex[gameObject], ref text, ref color ) )
            {
                m_overlays[gameObject].Text = text;
                m_overlays[gameObject].Color = color;
            }

            // update visibility based on camera
            Vector3 viewportPosition = camera.WorldToViewportPoint( gameObject.transform.position );
            // Hidden unless the object is inside the safe zone, in front of the camera by more
            // than the safe-zone value, and nearer than the maximum distance.
            bool showOverlay = false;
            
            // if this object is in the camera viewport
            if ( viewportPosition.x > m_viewportSafeZone && viewportPosition.x < ( 1f - m_viewportSafeZone ) && 
                 viewportPosition.y > m_viewportSafeZone && viewportPosition.y < ( 1f - m_viewportSafeZone ) && 
                 viewportPosition.z > m_viewportSafeZone )
            {
                float distanceToGameObject = Vector3.Distance( camera.transform.position, gameObject.transform.position );
                
                // if this object is closer than our max distance
                if ( distanceToGameObject < m_gameObjectDistanceMax ) 
                {
                    // position and show overlay
                    m_overlays[gameObject].transform.position = camera.WorldToScreenPoint( gameObject.transform.position );
                    if ( !m_overlays[gameObject].gameObject.activeInHierarchy )
                    {
                        m_overlays[gameObject].gameObject.SetActive( true );
                    }

                    // Scale down to give some perspective
                    float scale = Mathf.Lerp( 1f, m_textScaleAtDistanceMax, distanceToGameObject / m_gameObjectDistanceMax ); 
                    m_overlays[gameObject].transform.localScale = new Vector3( scale, scale, scale ); 
                                        
                    showOverlay = true;
                }
            }

            // hide it if not visible
            if ( !showOverlay && m_overlays[gameObject].gameObject.activeInHierarchy )
            {
                m_overlays[gameObject].gameObject.SetActive( false );
            }
        }

        // remove overlays
        List<GameObject> idsToRemove = new List<GameObject>();
        foreach ( KeyValuePair<GameObject, Overlay> keyValuePair in m_overlays )
        {
            if ( !m_trackedObjectsIndex.ContainsKey( keyValuePair.Key ) )
            {
                idsToRemove.Add( keyValuePair.Key );
            }
        }
        foreach ( GameObject gameObject in idsToRemove )
        {
            // The label object is destroyed before its key is dropped so no label is left orphaned
            // under the panel.
            Destroy( m_overlays[gameObject].gameObject );
            m_overlays.Remove( gameObject );
        }

        // sort overlays so they overlap in a consistent way
        SortOverlays();
    }

    /// <summary>
    /// Finds the overlay data relevant to an object
    /// </summary>
    /// <param name="index"> Index value related to object to overlay</param>
    /// <param name="text">Text to display</param>
    /// <param name="color">Color apply to Text.color property</param>
    /// <returns>True if overlay data was found for the index</returns>
    private bool FindOverlayData( int index, ref string text, ref Color color )
    {
        // update overlay text to display
        foreach ( var overlayData in m_overlayData )
        {
            if ( overlayData.index == index )
            {
                text = overlayData.text;
                color = overlayData.color;
                return true;
            }
        }
        return false;
    }

    private void SortOverlays()
    {
        m_overlayTransforms.Clear();
        // Includes inactive labels; this also returns every child transform of each label, not
        // only the label roots.
        m_overlayTransforms.AddRange( m_overlayPanel.GetComponentsInChildren<Transform>( true ) );
        m_overlayTransforms.Remove( m_overlayPanel.transform ); // we want only the instantiated overlays in the list !

        // NOTE: avoid the use of transform.hierarchyIndex as it causes stalls ( >2ms ) in multi-threaded rendering mode ie on iOS
        m_overlayTransforms.Sort( CompareByScale );
        // After sorting, the first entry is given the highest sibling index so it is drawn last,
        // on top.
        for ( int i = 0; i < m_overlayTransforms.Count; ++i )
        {
            m_overlayTransforms[i].SetSiblingIndex( m_overlayTransforms.Count - i - 1 ); // the higher the index, the lower the object, 
        }
    }

    //Orders active overlays before inactive ones, then by scale so that closer (larger) overlays are drawn on top
    private int CompareByScale( Transform lhs, Transform rhs )
    {
        //When comparing the same object return 0. 
        if ( lhs == rhs ) { return 0; }

        //Order by on/off state of active game object
        int result = rhs.gameObject.activeInHierarchy.CompareTo( lhs.gameObject.activeInHierarchy );
        //if result is not the same also put it at the end of the sorting. This is to make sure that all active objects are in the front. Otherwise they will be covered by
        //the deactivated ones.
        if ( result != 0 )
        {
            return result;
        }


        //Compare by Z scale
        if ( lhs.localScale.z < rhs.localScale.z )
        {
            return 1;
        }
        else if ( lhs.localScale.z > rhs.localScale.z )
        {
            return -1;
        }
        return 0;       
    }

    /// <summary>
    /// One inspector entry: labels whose tracked index equals index get this text and colour; the
    /// first match wins.
    /// </summary>
    [System.Serializable]
    private struct OverlayData
    {
        public int index; 
        public string text; 
        public Color color; 
    };
}
