/*
 * Drives a ship's visual feedback each frame from ratios that other code sets. The eased yaw,
 * pitch and roll tilt the model, while grip, thrust, speed, boost and energy switch particle
 * effects, material parameters and reactor children on and off. Awake builds the effects from
 * prefabs under anchor transforms. Update then reads the current inputs, advances the smoothing,
 * applies the rotation and checks the energy alarm and smoke. Collision pushes the wobbler, can
 * start a white flash, and places contact sparks drawn from a pool that a static list shares
 * across every instance. The low-energy alarm runs as a coroutine that flashes the model red and
 * reports each beat through EnergyAlarmUpdate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipAnimator : MonoBehaviour 
{
	/// <summary>
	/// Pairs a sparks effect with the collider index it currently shows. The index is -1 while the
	/// entry sits in the pool. The free flag acts as a heartbeat: each new contact clears it and
	/// StopCollisionSparks sets it.
	/// </summary>
	private class CollisionSparks
	{
		public int				index;
		public ParticleSystem 	particleSystem;
		public bool				free;
		
		public CollisionSparks(int id, ParticleSystem ps)
		{
			index 			= id;
			particleSystem 	= ps;
			free 			= false;
		}
	}

	// events
	public delegate void OnEnergyAlarmUpdate(float ratio);
	/// <summary>
	/// DoAlarm raises this with 0 at the start of each beat and with a ratio rising toward 1 during
	/// the beat. StopAlarm raises it with 0.
	/// </summary>
	public event OnEnergyAlarmUpdate EnergyAlarmUpdate;

	// variables
 	#region MEMBERS

		#region PREFABS

			[SerializeField][Header("Prefabs")]
			private ParticleSystem 	m_sparksParticleSystemPrefab;
			[SerializeField] 
			private ParticleSystem 	m_driftParticleSystemPrefab;
			[SerializeField]
			private ParticleSystem 	m_smokeParticleSystemPrefab;
			[SerializeField]
			private ShipReactor		m_shipReactorPrefab;

		#endregion
	
		#region YAW
	
			private float 	m_yawRatio;
			private float 	m_targetYawRatio;
			/// <summary>
			/// Setting stores only the target. Update eases m_yawRatio toward it, and the private
			/// getter returns that eased value, so readers see the tilt lag behind the input.
			/// PitchRatio and RollRatio follow the same pattern.
			/// </summary>
			public float YawRatio
			{
				private get { return m_yawRatio; }
				set { m_targetYawRatio = value;  }
			}

		#endregion

		#region PITCH

			private float 	m_pitchRatio;
			private float 	m_targetPitchRatio;
			public float PitchRatio
			{
				private get { return m_pitchRatio; }
				set { m_targetPitchRatio = value; }
			}

		#endregion

		#region ROLL

			private float  	m_rollRatio;
			private float  	m_targetRollRatio;
			public float RollRatio
			{
				private get { return m_rollRatio; }
				set { m_targetRollRatio = value; }
			}

		#endregion

		#region GRIP

			public float GripRatio
			{
				private get;
				set;
			}

		#endregion

		#region THRUST

			public float ThrustRatio
			{
				private get;
				set;
			}

		#endregion

		#region SPEED

			public float SpeedRatio
			{
				private get;
				set;
			}

		#endregion

		#region DRIFT

			public bool IsDrifting
			{
				// Reads the eased yaw rather than the target, so the result follows the smoothed
				// tilt.
				get { return GripRatio < m_gripRatioForDrift && YawRatio != 0f; }
			}

		#endregion

		#region SPEED/BOOST

			public bool IsBoosting
			{
				private get;
				set;
			}

		#endregion

		#region HUE

			public float HueRatio
			{
				set 
				{
					// Example: a ratio of 0.25 sets a hue shift of 90 and a value shift of 1.0.
					m_model.material.SetFloat("_HueShift", value * 360f);
					m_model.material.SetFloat("_ValShift", 0.5f + value * 2f);
				}
			}

		#endregion

		#region MODEL

			[SerializeField] [Header("Model")]
			private MeshRenderer 	m_model;
			[Range(0f, 50f)][SerializeField]
			private float		  	m_modelEmissionMin;
			[Range(0f, 50f)][SerializeField]
			private float			m_modelEmissionMax = 10f;
			[Range(0f, 100f)][SerializeField]
			private float			m_modelEmissionSmoothing = 10f;

			public Transform[] 	 	OnBoardCameraTransform
			{
				get { return m_onBoardCameraTransform; }
			}

			public MeshRenderer		Model
			{
				get { return m_model; }
			}

		#endregion

		#region ENERGY

			public float 			Energy
			{
				private get;
				set;
			}

		#endregion

		#region PROJECTOR

			public bool				IsProjectorEnabled
			{
				set { m_shadowProjector.gameObject.SetActive(value); }
			}

		#endregion

		#region PARTICLES

			[Header("Particle effects")]
			[SerializeField]
			private List<Transform>	m_reactorsTransform;
			[SerializeField]
			private Transform		m_sideTransformLeft;
			[SerializeField]		  
			private Transform  		m_sideTransformRight;
			[SerializeField]		  
			private Transform  		m_smokeOriginTransform;
			[SerializeField]		  
			private Transform  		m_driftOriginTransform;

		#endregion

		#region MISCELLANEOUS

			[SerializeField][Header("Animations")]
			[Range(0f, 100f)]
			private float 			m_yawRotationSmoothing;
			[Range(0f, 100f)][SerializeField]
			private float			m_pitchRotationSmoothing;
			[Range(0f, 100f)][SerializeField]
			private float			m_rollRotationSmoothing;
			[SerializeField]
			[Range(0f, 1f)]
			private float 			m_gripRatioForDrift = 0.5f;
			[Range(0f, 360f)][SerializeField]
			private float			m_yawMax;
			[Range(0f, 360f)][SerializeField]
			private float			m_pitchMax;
			[Range(0f, 360f)][SerializeField]
			private float			m_rollMax;
			[SerializeField]
			[Range(0f, 10f)]
			private float			m_smokeParticleLifetimeMin = 1f;
			[Range(0f, 10f)][SerializeField]
			private float			m_smokeParticleLifetimeMax = 2f;
			[Range(0f, 100f)][SerializeField]
			private int				m_collisionBlinkRate;
			[SerializeField]
			[Range(0f, 10f)]
			private float 			m_collisionBlinkDuration;
			[SerializeField]
			[Range(0f, 1f)]
			private float			m_energyAlarmThreshold = 0.1f;
			[Range(0f, 10f)][SerializeField]
			private float			m_energyAlarmBeatDuration = 1f;
			[Range(1, 5)]
			[SerializeField]		  
			private int				m_energyAlarmBeatVariations = 1;	

			[SerializeField][Header("Others")]
			private ShipWobbler			m_wobbler;
			[SerializeField]
			private Projector			m_shadowProjector;
			[SerializeField]
			private Transform[]			m_onBoardCameraTransform;

			/// <summary>
			/// Awake fills this once, with one reactor per entry in m_reactorsTransform. Update
			/// forwards boost, thrust and speed to each reactor.
			/// </summary>
			private List<ShipReactor>	m_reactors = new List<ShipReactor>();

		#endregion

		#region STATIC

			/// <summary>
			/// Static, so sparks freed by one ship can be reused by any other ship;
			/// DisplayCollisionSparks reparents an entry to whichever ship takes it.
			/// </summary>
			private static List<CollisionSparks>		m_collisionSparksPool 	= new List<CollisionSparks>();

			public static void ClearCollisionSparksPool()
			{
				// Drops the references only; the pooled particle objects are not destroyed here.
				m_collisionSparksPool.Clear();	
			}

		#endregion

		#region SPARKS PARTICLE SYSTEM

			private ParticleSystem 							m_sparksLeft;
			private ParticleSystem							m_sparksRight;
			private List<CollisionSparks>					m_collisionSparks = new List<CollisionSparks>();

		#endregion
		
		#region DRIFT PARTICLE SYSTEM

			private ParticleSystem							m_drift;

		#endregion

		#region SMOKE PARTICLE SYSTEM

			private ParticleSystem							m_smoke;

		#endregion

		#region ALARM

			private bool									m_isAlarmOn;

		#endregion

	#endregion

	#region OVERRIDES

		/// <summary>
		/// Each effect is built only when both its prefab and its anchor are set, so later code
		/// null-checks them.
		/// </summary>
		private void Awake()
		{
			if(m_sparksParticleSystemPrefab != null)
			{
				if(m_sideTransformLeft != null)
				{	
					m_sparksLeft = Instantiate(m_sparksParticleSystemPrefab, m_sideTransformLeft.position, m_sideTransformLeft.rotation);
					m_sparksLeft.transform.parent = m_sideTransformLeft;
				}

				if(m_sideTransformRight != null)
				{
					m_sparksRight = Instantiate(m_sparksParticleSystemPrefab, m_sideTransformRight.position, m_sideTransformRight.rotation);
					m_sparksRight.transform.parent = m_sideTransformRight;
				}
			}

			if(m_driftParticleSystemPrefab != null && m_driftOriginTransform != null)
			{
				m_drift = Instantiate(m_driftParticleSystemPrefab);
				m_drift.transform.SetParent(m_driftOriginTransform, false);
			}

			if(m_shipReactorPrefab != null && m_reactorsTransform.Count > 0)
			{
				foreach(var reactorTransform in m_reactorsTransform)
				{
					ShipReactor shipReactor = Instantiate(m_shipReactorPrefab, reactorTransform.position, reactorTransform.rotation);
					shipReactor.transform.parent = reactorTransform;
					
					m_reactors.Add(shipReactor);
				}
			}

			if(m_smokeParticleSystemPrefab != null && m_smokeOriginTransform != null)
			{
				m_smoke = Instantiate(m_smokeParticleSystemPrefab, m_smokeOriginTransform.position, m_smokeOriginTransform.rotation);
				m_smoke.transform.parent = m_smokeOriginTransform;
			}

			// With default thresholds, starting at full energy and grip keeps the alarm, smoke and
			// drift effects off on the first frame.
			Energy 		= 1f;
			GripRatio 	= 1f;
		}

		private void Update() 
		{
			#region UPDATE SPARKS PARTICLE SYSTEM

				if(m_sparksLeft != null)
				{
					// RollRatio here is the eased value from the previous frame, because the roll
					// is advanced later in Update. The eased value only moves between its old
					// value and the target, so the roll target must go past -1 (or past 1 on the
					// right) for sparks to show.
					if(RollRatio < -1f)
					{
						if(m_sparksLeft.isStopped)
							m_sparksLeft.Play();
					}
					else
					{
						if(m_sparksLeft.isPlaying)
							m_sparksLeft.Stop();
					}
				}

				if(m_sparksRight != null)
				{
					if(RollRatio > 1f)
					{
						if(m_sparksRight.isStopped)
							m_sparksRight.Play();
					}
					else
					{
						if(m_sparksRight.isPlaying)
							m_sparksRight.Stop();
					}
				}


			#endregion

			#region UPDATE DRIFT PARTICLE SYSTEM

				if(m_drift != null)
				{
					if(GripRatio < m_gripRatioForDrift)
					{
						if(m_drift.isStopped)
							m_drift.Play();

						// Alpha grows as grip falls below the threshold. Grip 0.25 with a
						// threshold of 0.5 gives 1 - 0.5 = 0.5, and grip 0 gives 1. The guard
						// avoids dividing by a zero threshold.
						float slideFactor 		= m_gripRatioForDrift > 0f ? 1f - (GripRatio / m_gripRatioForDrift) : 1f;
						m_drift.startColor	 	= new Color(m_drift.startColor.r, m_drift.startColor.g, m_drift.startColor.b, slideFactor);
						// Turns the drift origin by up to 90 degrees either way with the eased
						// yaw; for example, 0.5 gives 45.
						m_driftOriginTransform.transform.localRotation = Quaternion.Euler(0f,YawRatio * 90f,0f);
					}
					else
					{
						if(m_drift.isPlaying)
							m_drift.Stop();
					}
				}

			#endregion

			#region UPDATE SHIP MODEL

				if(m_model != null && m_model.material.HasProperty("_EmissiveIntensity"))
				{
					float targetEmissionValue 	= Mathf.Lerp(m_modelEmissionMin, m_modelEmissionMax, ThrustRatio);
					// Eases the stored intensity toward the thrust-based target. With smoothing 10
					// and a 0.016 s frame, 16% of the gap closes per frame, and Mathf.Lerp clamps
					// the factor at 1 for long frames.
					float currentEmissionValue	= Mathf.Lerp(m_model.material.GetFloat("_EmissiveIntensity"), targetEmissionValue, m_modelEmissionSmoothing*Time.deltaTime);
					m_model.material.SetFloat("_EmissiveIntensity", currentEmissionValue);
				}

			#endregion

			#region UPDATE THRUST FACTOR ON REACTOR

				if(m_reactors.Count > 0)
				{
					for(int i = 0, count = m_reactors.Count; i < count; ++i)
					{
						ShipReactor reactor 	= m_reactors[i];
						reactor.IsBoosting 		= IsBoosting;
						reactor.ThrustRatio		= ThrustRatio;
						reactor.SpeedRatio		= SpeedRatio;
					}
				}

			#endregion

			#region UPDATE PITCH FROM PITCH RATIO

				// Each axis moves its eased ratio a fraction smoothing*deltaTime of the way to its
				// target; a smoothing of 0 freezes the axis at its current tilt.
				m_pitchRatio = Mathf.Lerp(m_pitchRatio, m_targetPitchRatio, m_pitchRotationSmoothing * Time.deltaTime);

				// Pitch and roll angles are negated while yaw is not. Each ratio scales its
				// maximum angle in degrees, so 0.5 with a 30 maximum gives 15.
				float pitch = -PitchRatio * m_pitchMax;

			#endregion

			#region UPDATE YAW FROM YAW RATIO

				m_yawRatio = Mathf.Lerp(m_yawRatio, m_targetYawRatio, m_yawRotationSmoothing * Time.deltaTime);

				float yaw = YawRatio * m_yawMax;

			#endregion

			#region UPDATE ROLL FROM ROLL RATIO

				m_rollRatio = Mathf.Lerp (m_rollRatio, m_targetRollRatio, m_rollRotationSmoothing * Time.deltaTime);

				float roll = -RollRatio * m_rollMax;

			#endregion

			#region APPLY THE ROTATION

				// The local rotation is replaced whole each frame, so any other rotation written
				// to this transform is overwritten here.
				transform.localRotation = Quaternion.Euler(pitch, yaw, roll);

			#endregion

			UpdateEnergyAlarm();
			UpdateSmoke();
		}

	#endregion

	#region METHODS

		public void Collision(int colliderIndex, Vector3 contactPoint, Vector3 contactNormal, float speedRatio, bool blink)
		{
			#region DO WOBBLE

				// The push is applied at the contact point but along world up, scaled by the
				// impact's speed ratio.
				m_wobbler.ApplyPushAtPosition(contactPoint, Vector3.up, speedRatio, Space.World);

			#endregion

			#region DO EFFECTS

				if(blink)
				{
					// Stopping by name before restarting makes a new hit start the flash over,
					// instead of running two flashes at once. The string form is needed because
					// StopCoroutine by name only stops coroutines that were started by name.
					StopCoroutine("DoBlink");
					StartCoroutine("DoBlink");
				}

			#endregion

			DisplayCollisionSparks(colliderIndex, contactPoint, contactNormal);
		}

		private void DisplayCollisionSparks(int colliderIndex, Vector3 contactPoint, Vector3 contactNormal)
		{
			// Each collider index keeps a single active sparks entry on this ship, so repeat
			// contacts with the same collider move that entry instead of adding another.
			CollisionSparks collisionSparks = m_collisionSparks.Find(cs => cs.index == colliderIndex);

			if(collisionSparks == null)
			{
				// look for a free pooled item
				int availablePoolCount = m_collisionSparksPool.Count - 1;
				if(availablePoolCount >= 0)
				{
					// Takes the last pooled entry so the removal is cheap, then reparents it to
					// this ship.
					collisionSparks = m_collisionSparksPool[availablePoolCount];
					collisionSparks.particleSystem.transform.parent = transform;
					m_collisionSparksPool.RemoveAt(availablePoolCount);
				}
				else
				{
					// An empty pool creates a new instance from the sparks prefab; the instance
					// joins the pool only after its first run ends.
					collisionSparks = new CollisionSparks(colliderIndex, Instantiate(m_sparksParticleSystemPrefab));
					collisionSparks.particleSystem.transform.parent = transform;
					collisionSparks.particleSystem.name += "(CollisionSparksPool)";
				}
				
				collisionSparks.index 						 = colliderIndex;
				collisionSparks.free 						 = false;
				collisionSparks.particleSystem.loop 		 = true;
				collisionSparks.particleSystem.Play();

				m_collisionSparks.Add(collisionSparks);
				// This stop coroutine runs for the entry's whole active life and returns the entry
				// to the pool; it is started once per activation.
				StartCoroutine("StopCollisionSparks", collisionSparks);
			}

			// Every contact, new or repeated, moves the effect and clears free, which keeps
			// StopCollisionSparks waiting. The emitter faces into the surface, opposite the
			// contact normal.
			collisionSparks.particleSystem.transform.position = contactPoint;
			collisionSparks.particleSystem.transform.rotation = Quaternion.LookRotation(-contactNormal);
			collisionSparks.free 							  = false;
		}

		private IEnumerator StopCollisionSparks(CollisionSparks collisionSparks)
		{
			// Heartbeat: free is set, then a physics step passes. If no contact cleared the flag
			// in between, the loop ends, so sparks last as long as contacts keep arriving each
			// fixed step.
			while(!collisionSparks.free)
			{
				collisionSparks.free = true;

				yield return new WaitForFixedUpdate();
			}

			if(collisionSparks.particleSystem != null)
			{
				collisionSparks.particleSystem.Stop();
				// Emission stops first, and the entry waits for its last particles to die, so an
				// entry is pooled only once its particles are gone.
				while(collisionSparks.particleSystem.particleCount > 0)
				{
					yield return null;
				}

				collisionSparks.index = -1;
				m_collisionSparksPool.Add(collisionSparks);

				m_collisionSparks.Remove(collisionSparks);
			}	
		}

		private IEnumerator DoBlink()
		{
			if(m_model != null && m_model.material.HasProperty("_WhiteFlashIntensity"))
			{
				m_model.material.SetFloat("_WhiteFlashIntensity", 0f);

				float timer1 	= 0f;
				// Seconds per flash: a rate of 10 gives 0.1 s beats, so a duration of 0.5 s yields
				// about five flashes.
				float beat 		= 1f / m_collisionBlinkRate;

				while(timer1 < m_collisionBlinkDuration)
				{
					float 	flashIntensity 	= 0f; // valeur actuelle de l'intensité du flash
					float 	timer2 			= 0f; // timer du blink

					// tant que j'ai pas atteint la fin de ma battement de tempo...
					while(timer2 < beat)
					{
						// calcul du prochain flashIntensity
						flashIntensity = Mathf.Lerp(m_model.material.GetFloat("_WhiteFlashIntensity"),1f, timer2 / beat);
						// application du flashIntensity
						m_model.material.SetFloat("_WhiteFlashIntensity", flashIntensity);
						// incrémentation de mon timer
						timer2 += Time.deltaTime;

						yield return null;
					}

					m_model.material.SetFloat("_WhiteFlashIntensity", 0f);
					// Adds the time actually spent in the beat, which can pass beat by up to one
					// frame.
					timer1 += timer2;
				}
			}
		}

		private void UpdateEnergyAlarm()
		{
			// The alarm covers energy above 0 up to the threshold; at exactly 0 it is stopped,
			// unlike the smoke below.
			if(Energy <= m_energyAlarmThreshold && Energy > 0f)
			{
				if(!m_isAlarmOn)
					StartAlarm();
			}
			else if(m_isAlarmOn)
			{
				StopAlarm();
			}
		}

		private void UpdateSmoke()
		{
			if(m_smoke == null)
				return;

			// Unlike the alarm, the smoke keeps running at zero energy.
			if(Energy <= m_energyAlarmThreshold)
			{
				if(!m_smoke.isPlaying)
					m_smoke.Play();
			}
			else if(m_smoke.isPlaying)
			{
				m_smoke.Stop();
			}

			// Lifetime rises from min to max as energy falls from the threshold to 0. A threshold
			// of 0.1 and energy 0.05 give t = 0.5, so 1.5 s with the defaults of 1 and 2.
			if(m_smoke.isPlaying)
				m_smoke.startLifetime = Mathf.Lerp(m_smokeParticleLifetimeMin, m_smokeParticleLifetimeMax, 1f - Energy / m_energyAlarmThreshold);
		}

		private IEnumerator DoAlarm()
		{
			while(true)
			{
				// Reporting 0 marks the start of a beat for listeners such as
				// ShipAudio.OnUpdateEnergyAlarm, which replays its alarm clip on that value.
				if(EnergyAlarmUpdate != null)
					EnergyAlarmUpdate(0f);
				
				float counter 	= 0f;
				// Beats speed up as energy drops, and energy is read again at each beat. A
				// threshold of 0.1, energy 0.05 and two variations give floor(1 + 0.5 * 2) = 2, so
				// a 1 s beat duration becomes 0.5 s.
				float speed 	= Mathf.Floor(1f + (1f - Energy / m_energyAlarmThreshold) * m_energyAlarmBeatVariations);
				
				// Ends the coroutine rather than dividing by a speed of zero or less.
				if(speed <= 0f)
					yield break;
				
				float beat 		= m_energyAlarmBeatDuration / speed;

				while(counter < beat)
				{
					counter += Time.deltaTime;
					float ratio = counter / beat;

					// The red flash ramps from 0 toward 1 across the beat, then starts again near
					// 0 on the next beat.
					if(m_model != null && m_model.material.HasProperty("_RedFlashIntensity"))
						m_model.material.SetFloat("_RedFlashIntensity", ratio);

					if(EnergyAlarmUpdate != null)
						EnergyAlarmUpdate(ratio);

					yield return null;
				}
			}


		}

		private void StartAlarm()
		{
			m_isAlarmOn 	= true;
			// Started by name so StopAlarm can stop it by name.
			StartCoroutine("DoAlarm");
		}

		private void StopAlarm()
		{
			m_isAlarmOn 	= false;
			StopCoroutine("DoAlarm");

			// Clears the red flash, which DoAlarm leaves at whatever ratio it had reached.
			if(m_model != null && m_model.material.HasProperty("_RedFlashIntensity"))
				m_model.material.SetFloat("_RedFlashIntensity", 0f);

			if(EnergyAlarmUpdate != null)
				EnergyAlarmUpdate(0f);
		}

	#endregion
}
