/*
 * Track modifier whose effect on a ship in range is a call to ApplyBoost.
 */
using UnityEngine;
using Rewired;

public class TrackModifierBoostPad : TrackModifier
{
    public override void DoApply( ShipBehavior ship )
    {
        ship.ApplyBoost();
    }
}
