/*
 * Overpass ornament whose box trigger reports the GameObject of each collider entering or leaving
 * it through two events; UpdateColliderSize sets the box's x size to the current anchor spacing
 * and keeps y and z.
 */
using UnityEngine;

[RequireComponent( typeof( BoxCollider ) )]
public class TrackOrnament_ExtremityLine : TrackOrnament_Overpass
{

    public void UpdateColliderSize()
    {
        BoxCollider boxCollider = GetComponent< BoxCollider >();
        boxCollider.size = new Vector3( Span, boxCollider.size.y, boxCollider.size.z );
    }

    void OnTriggerEnter( Collider other )
    {
        // The event is null when nothing has subscribed.
        if ( OnLineTriggerEnter != null )
        {
            OnLineTriggerEnter.Invoke( other.gameObject );
        }
    }

    void OnTriggerExit( Collider other )
    {
        if ( OnLineTriggerExit != null )
        {
            OnLineTriggerExit.Invoke( other.gameObject );
        }
    }

    public delegate void OnLineTriggerEnterAction( GameObject gameObject );
    public delegate void OnLineTriggerExitAction( GameObject gameObject );

    public event OnLineTriggerEnterAction OnLineTriggerEnter;
    public event OnLineTriggerExitAction OnLineTriggerExit;
}
