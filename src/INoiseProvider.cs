using UnityEngine;


// A simple interface for getting noise samples.
public interface INoiseProvider {
	/// <summary>
	/// Samples by horizontal x/z coordinates.
	/// </summary>
	float GetValue( float x, float z );
}
