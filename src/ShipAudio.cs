/*
 * Plays a ship's engine, drift, alarm and one-shot sounds by adding AudioSource components to its
 * own GameObject and tuning them each frame from ratios that other code sets. Update detects
 * rising and falling edges in acceleration, braking and drifting to fire one-shots and start or
 * stop the drift loop, then updates the engine sound and the drift volume. The engine layers exist
 * only while the main camera is within the rolloff distance. Their pitch follows speed, and their
 * volumes crossfade between accelerating and decelerating clips for each speed band. Pause and
 * resume calls act on whichever sources exist.
 */
using UnityEngine;

public class ShipAudio : MonoBehaviour
{
	/// <summary>
	/// Simple uses only the high accelerating clip at full volume. FourChannel adds low and medium
	/// accelerating layers and low, medium and high decelerating ones, six sources in all.
	/// </summary>
	private enum EAudioType
	{
		Simple,
		FourChannel
	}

	/// <summary>
	/// Seconds for the drift loop to fade from silence to full volume.
	/// </summary>
	private const float m_driftFadeTime = 0.2f;
	
 	#region MEMBERS

		#region ENGINE SOUNDS
		[SerializeField][Header("Engine Sounds")]
		private EAudioType m_engineAudioType 	= EAudioType.FourChannel;				
		[SerializeField]
		private AudioClip m_lowAccelClip; 	
		[SerializeField]
		private AnimationCurve m_lowAccelCurve; 
		[SerializeField]
		private AudioClip m_lowDecelClip; 	
		[SerializeField]
		private AudioClip m_medAccelClip;		
		[SerializeField]
		private AnimationCurve m_medAccelCurve;
		[SerializeField]
		private AudioClip m_medDecelClip;		
		[SerializeField]
		private AudioClip m_highAccelClip;    
		[SerializeField]
		private AnimationCurve m_highAccelCurve;
		[SerializeField]
		private AudioClip m_highDecelClip;  
		[SerializeField]
		private float m_pitchMultiplier 		= 1f; 				
		[SerializeField]
		private float m_lowPitchMin 			= 1f;  		
		[SerializeField]
		private float m_lowPitchMax 			= 6f;  		
		[SerializeField]
		private float m_highPitchMultiplier 	= 0.25f;		
		[SerializeField]
		private float m_maxRolloffDistance 		= 500;		
		[SerializeField]
		private float m_dopplerLevel 			= 1;			
		[SerializeField]
		private bool m_useDoppler 				= true;			

		private AudioSource m_lowAccel; 					
		private AudioSource m_lowDecel; 					
		private AudioSource m_medAccel;					
		private AudioSource m_medDecel;					
		private AudioSource m_highAccel;					
		private AudioSource m_highDecel;					
		/// <summary>
		/// True while engine sources exist; it keeps Pause, Resume and the per-frame engine update
		/// from touching sources that are missing.
		/// </summary>
		private bool m_engineSoundStarted	 	= false;	

		public float SpeedRatio
		{
			private get;
			set;
		}

		public float AccelRatio
		{
			private get;
			set;
		}

		public float BrakeRatio
		{
			private get;
			set;
		}
		
		#endregion

		#region DRIFT SOUND

		[SerializeField][Header("Sound Effects")]
		private AudioClip m_borderCollisionClip;
		[SerializeField]
		private AudioClip m_boostClip;
		[SerializeField]
		private AudioClip m_decelerateClip;
		[SerializeField]
		private AudioClip m_brakeClip;
		[SerializeField]
		private AudioClip m_driftClip;
		[SerializeField]
		private AudioClip m_alarmClip;

		private AudioSource m_drift;
		private bool		m_driftFadeIn;
		private bool		m_driftFadeOut;
		private AudioSource m_alarm;
		
		public bool IsDrifting
		{
			private get;
			set;
		}

		/// <summary>
		/// States from the previous frame, which Update compares with the current inputs to find
		/// edges.
		/// </summary>
		private bool m_isDrifting;
		private bool m_isAccelerating;
		private bool m_isBoosting;
		private bool m_isBraking;

		#endregion
	#endregion

	#region OVERRIDES
		
		private void Update()
		{
			// float.Epsilon is the smallest positive float, so any positive ratio counts. The
			// decelerate one-shot fires once when the ratio drops back to zero or below.
			bool isAccelerating = AccelRatio > float.Epsilon;
			
			if(m_isAccelerating && !isAccelerating)
				OnDecelerate();

			m_isAccelerating = isAccelerating;

			bool isBraking = BrakeRatio > float.Epsilon;

			if(!m_isBraking && isBraking)
				OnBrake();

			m_isBraking = isBraking;

			bool isDrifting = IsDrifting;

			// Drift start and stop fire only on changes, so holding a drift does not restart the
			// loop.
			if(!m_isDrifting && isDrifting)
			{
				OnStartDrift();
			}
			else if(m_isDrifting && !isDrifting)
			{
				OnStopDrift();
			}

			m_isDrifting = isDrifting;

			UpdateEngineSound();
			UpdateDriftSound();
		}

	#endregion

	#region METHODS

		public void OnCollision()
		{
			if(m_borderCollisionClip != null)
				SetupFXAudioSource(m_borderCollisionClip, 0.6f);
		}

		public void OnBoost()
		{
			if(m_boostClip != null)
				SetupFXAudioSource(m_boostClip);
		}

		public void OnDecelerate()
		{
			if(m_decelerateClip != null)
				SetupFXAudioSource(m_decelerateClip);
		}

		public void OnBrake()
		{
			if(m_brakeClip != null)
				SetupFXAudioSource(m_brakeClip);
		}

		public void OnStartDrift()
		{
			// Only one drift loop exists at a time; it starts silent and UpdateDriftSound raises
			// its volume.
			if(m_driftClip != null && m_drift == null)
			{
				m_drift 			= SetupAudioSource(m_driftClip, 0f, true);
				m_drift.Play();
				m_driftFadeIn 		= true;
				m_driftFadeOut 		= false;
			}
		}

		public void OnStopDrift()
		{
			// A paused drift source is stopped too, so resuming does not bring it back.
			if(m_drift != null)
			{
				m_drift.Stop();
				Destroy(m_drift);
				m_drift = null;
			}
		}

		public void OnUpdateEnergyAlarm(float ratio)
		{
			// Plays only on a ratio of 0, which ShipAnimator's alarm sends at the start of each
			// beat. The single source is created on first use and reused afterwards.
			if(m_alarmClip != null && ratio == 0f)
			{
				if(m_alarm == null)
					m_alarm = SetupAudioSource(m_alarmClip, 0.3f, false);

				m_alarm.Play();
			}
		}

		public void StartEngineSound()
		{
			m_highAccel 		= SetupEngineAudioSource(m_highAccelClip);

			if(m_engineAudioType == EAudioType.FourChannel)
			{
				m_lowAccel 			= SetupEngineAudioSource(m_lowAccelClip);
				m_lowDecel 			= SetupEngineAudioSource(m_lowDecelClip);
				m_medAccel 			= SetupEngineAudioSource(m_medAccelClip);
				m_medDecel 			= SetupEngineAudioSource(m_medDecelClip);
				m_highDecel 		= SetupEngineAudioSource(m_highDecelClip);
			}

			m_engineSoundStarted = true;
		}

		public void StopEngineSound()
		{
			// Removes every AudioSource on this GameObject, so the drift, the alarm and any
			// one-shot still playing go too, not only the engine layers.
			foreach(var audioSource in GetComponents<AudioSource>())
			{
				Destroy(audioSource);
			}

			m_engineSoundStarted = false;
		}

		public void PauseEngineSounds()
		{
			if(m_engineSoundStarted)
			{
				m_highAccel.Pause();

				if(m_engineAudioType == EAudioType.FourChannel)
				{
					m_lowAccel.Pause();
					m_lowDecel.Pause();
					m_medAccel.Pause();
					m_medDecel.Pause();
					m_highDecel.Pause();
				}
			}

			if(m_drift != null && m_drift.isPlaying)
				m_drift.Pause();

			if(m_alarm != null && m_alarm.isPlaying)
				m_alarm.Pause();
		}

		public void ResumeEngineSounds()
		{
			if(m_engineSoundStarted)
			{
				m_highAccel.UnPause();

				if(m_engineAudioType == EAudioType.FourChannel)
				{
					m_lowAccel.UnPause();
					m_lowDecel.UnPause();
					m_medAccel.UnPause();
					m_medDecel.UnPause();
					m_highDecel.UnPause();
				}
			}

			if(m_drift != null && !m_drift.isPlaying)
				m_drift.UnPause();

			if(m_alarm != null && !m_alarm.isPlaying)
				m_alarm.UnPause();
		}

		private void UpdateEngineSound()
		{
			if(Camera.main != null)
			{
				// Squared distances avoid a square root; a rolloff of 500 compares against 250000.
				float distanceToCamera = (Camera.main.transform.position - transform.position).sqrMagnitude;
				if(m_engineSoundStarted && distanceToCamera > m_maxRolloffDistance * m_maxRolloffDistance)
				{
					StopEngineSound();
				}

				if(!m_engineSoundStarted && distanceToCamera < m_maxRolloffDistance * m_maxRolloffDistance)
				{
					StartEngineSound();
				}
			}
			else
				StopEngineSound();

			if(m_engineSoundStarted)
			{
				// Unclamped lerp: with min 1, max 6 and speed 1 the pitch is 1 + 0.25 * 5 = 2.25.
				// Speeds of 4 or more reach or pass 6, which the next line caps.
				var pitch 	= ULerp(m_lowPitchMin, m_lowPitchMax, SpeedRatio * 0.25f);
				pitch 		= Mathf.Min(m_lowPitchMax, pitch);

				if(m_engineAudioType == EAudioType.Simple)
				{
					m_highAccel.pitch 			= pitch * m_pitchMultiplier * m_highPitchMultiplier;
					m_highAccel.dopplerLevel 	= m_useDoppler ? m_dopplerLevel : 0f;
					m_highAccel.volume			= 1f;
				}
				else
				{
					m_lowAccel.pitch  			= pitch * m_pitchMultiplier; 					
					m_lowDecel.pitch  			= pitch * m_pitchMultiplier;  					
					m_medAccel.pitch  			= pitch * m_highPitchMultiplier * m_pitchMultiplier;			
					m_medDecel.pitch  			= pitch * m_highPitchMultiplier * m_pitchMultiplier;		
					m_highAccel.pitch 			= pitch * m_highPitchMultiplier * m_pitchMultiplier; 		
					m_highDecel.pitch 			= pitch * m_highPitchMultiplier * m_pitchMultiplier; 	


					// Splits the level between accelerating and decelerating layers, then eases
					// each with 1 - (1 - x)^2. At accel 0.5 both become 0.75, so half throttle
					// keeps both audible; at accel 1 they become 1 and 0.
					var accFade  = Mathf.Abs(AccelRatio);
					var decFade  = 1f-accFade;

					// The curves, sampled by speed, set how loud each band is, so the low, medium
					// and high layers take over in turn as speed rises.
					var lowAccelFade   			= m_lowAccelCurve.Evaluate(SpeedRatio);
					var medAccelFade   			= m_medAccelCurve.Evaluate(SpeedRatio);
					var highAccelFade  			= m_highAccelCurve.Evaluate(SpeedRatio);

					accFade 					= 1-((1-accFade)*(1-accFade));
					decFade 					= 1-((1-decFade)*(1-decFade));

					m_lowAccel.volume  			= lowAccelFade*accFade;
					m_lowDecel.volume  			= lowAccelFade*decFade;
					m_medAccel.volume  			= medAccelFade*accFade;
					m_medDecel.volume  			= medAccelFade*decFade;
					m_highAccel.volume 			= highAccelFade*accFade;
					m_highDecel.volume 			= highAccelFade*decFade;

					// set the doppler levels
					m_lowAccel.dopplerLevel  	= m_useDoppler ? m_dopplerLevel : 0f;
					m_medAccel.dopplerLevel  	= m_useDoppler ? m_dopplerLevel : 0f;
					m_highAccel.dopplerLevel 	= m_useDoppler ? m_dopplerLevel : 0f;
					m_lowDecel.dopplerLevel  	= m_useDoppler ? m_dopplerLevel : 0f;
					m_medDecel.dopplerLevel  	= m_useDoppler ? m_dopplerLevel : 0f;
					m_highDecel.dopplerLevel 	= m_useDoppler ? m_dopplerLevel : 0f;
				}
			}
		}

		private void UpdateDriftSound()
		{
			if(m_driftFadeIn && m_drift != null)
			{
				// Linear ramp: with 0.02 s frames the volume gains 0.1 per frame and reaches full
				// after ten frames. Mathf.Min holds it exactly at 1 so the fade-in flag clears.
				float fadeSpeed = Time.deltaTime / m_driftFadeTime;
				m_drift.volume 	= Mathf.Min(1f, m_drift.volume + fadeSpeed);
				
				if(m_drift.volume == 1f)
					m_driftFadeIn = false;
			}
		}

		private AudioSource SetupEngineAudioSource(AudioClip clip)
		{
			AudioSource source = SetupAudioSource(clip, 0f, true);
			// Starts each loop at a random point in its clip, so layers created together do not
			// begin in step.
			source.time 	= UnityEngine.Random.Range (0f, clip.length);
			source.Play();

			return source;
		}

		private AudioSource SetupFXAudioSource(AudioClip clip, float volume = 1f)
		{
			AudioSource source = SetupAudioSource(clip, volume, false);	
			source.time 		= 0f;
			source.Play();
			// The component is destroyed after one clip length, so each one-shot lives on its own
			// short-lived source.
			Destroy(source, clip.length);

			return source;
		}

		private AudioSource SetupAudioSource(AudioClip clip, float volume, bool loop)
		{
			// Adds a fresh component on every call. Doppler starts at 0, and only the engine
			// sources have it set again each frame in UpdateEngineSound.
			AudioSource source = gameObject.AddComponent<AudioSource>();
			source.clip 		= clip;
			source.volume 		= volume;
			source.loop 		= loop;
			source.minDistance 	= 5f;
			source.maxDistance 	= m_maxRolloffDistance;
			source.dopplerLevel = 0f;
			return source;
		}

		private static float ULerp(float from, float to, float value){
			// Unlike Mathf.Lerp, value is not clamped to the 0..1 range.
			return (1.0f - value) * from + value * to;
		}
	#endregion
}
