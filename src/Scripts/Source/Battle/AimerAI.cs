using System;
using UnityEngine;

/// <summary>
/// AI for a unit, building, or projectile that rotates before or while firing.
/// </summary>
public sealed class AimerAI : MonoBehaviour
{
	private const float AngleEpsilon = 0.06125f;
	private const float AimThreshold = 0.25f;

	[Tooltip("The AI module to activate when the entity needs to plan.")]
	[SerializeField]
	private PlannerAI plannerAI;

	[Tooltip("The AI module to activate when the entity needs to spawn.")]
	[SerializeField]
	private SpawnerAI spawnerAI;

	[SerializeField]
	private Transform pitch, pitchHelper, yaw;

	[SerializeField]
	private float aimSpeed = 180;

	private AIState aiState;
	private BattleState currentTarget;

	public Transform PitchTransform { get { return pitch; } }

	public Transform YawTransform { get { return yaw; } }

	public float AimSpeed { get { return aimSpeed; } }

	/// <summary>
	/// Initializes this component.
	/// </summary>
	/// <param name="aiState"></param>
	public void Initialize(AIState aiState)
	{
		this.aiState = aiState;
	}

	/// <summary>
	/// Deinitializes this component.
	/// </summary>
	public void Deinitialize()
	{
		if(aiState.IsAiming)
		{
			Debug.Log(name + " was deinitialized, so it stops aiming.");
			RecordAimEvent();
		}

	}

	private void Awake()
	{
	}

	private void Update()
	{
		bool isAiming = aiState.IsAiming;
		bool isAimReady = aiState.IsAimReady;
		bool hasTarget = aiState.Target != null;
		bool hasViewTarget = hasTarget && aiState.Target.ViewTransform != null;

		if (!isAiming && !isAimReady && !hasTarget)
			return;

		// No target, or it has no view, so abort!
		if (isAiming || isAimReady)
		{
			if (!hasTarget || !hasViewTarget)
			{
				if (isAiming)
					RecordAimEvent();

				plannerAI.enabled = true;
				aiState.Target = null;
				aiState.IsAiming = false;
				aiState.IsAimReady = false;
				currentTarget = null;
				return;
			}
		}

		// If we haven't initiated aiming yet, initialize it!
		if (aiState.Target != currentTarget)
		{
			if (isAiming)
				RecordAimEvent();

			currentTarget = aiState.Target;

			if (hasViewTarget)
			{
				RecordAimEvent();
				aiState.IsAiming = true;	// Initiates aiming!
			}
			else
			{
				plannerAI.enabled = true;
				aiState.Target = null;
				aiState.IsAiming = false;
				aiState.IsAimReady = false;
				currentTarget = null;
				return;
			}
		}

		// Check if we're within range to abort!
		if (aiState.HasArrived)
		{
			float range = aiState.BattleState.Range;

			range *= range;

			Vector3 myClosestPoint = RangeChecks.ClosestPointToRectangleXZ(
					0,
					transform.localPosition,
					currentTarget.ViewTransform.localPosition,
					currentTarget.Extents
			);

			if ((myClosestPoint - transform.localPosition).sqrMagnitude > range)
			{
				if (isAiming)
					RecordAimEvent();

				plannerAI.enabled = true;
				aiState.Target = null;
				aiState.IsAiming = false;
				aiState.IsAimReady = false;
				currentTarget = null;
				return;
			}
		}

		// Relative transform for yaw/pitch
		Transform parent = transform.parent;

		// Local target position. Calculate relative to parent.
		Vector3 targ = parent.InverseTransformPoint(currentTarget.ViewTransform.position);
		Quaternion yawLookRot;
		float angleYaw;

		if (yaw != null)
		{
			Vector3 yawTarget = targ - parent.InverseTransformPoint(yaw.position);

			yawTarget.y = 0.0f;
			if (yawTarget.sqrMagnitude > 0.0f)
			{
				yawTarget.Normalize();
				yawLookRot = Quaternion.LookRotation(yawTarget);
				angleYaw = Quaternion.Angle(yaw.localRotation, yawLookRot);
			}
			else
			{
				yawLookRot = yaw.localRotation;
				angleYaw = 0;
			}
		}
		else
		{
			yawLookRot = Quaternion.identity;
			angleYaw = 0;
		}

		Quaternion pitchLookRot;
		float anglePitch;

		if (pitch != null)
		{
			Vector3 pitchTarget;

			/*
			* Pitch can be handled in multiple ways based on how the structure was made.
			* If the pitch pivot is one piece, the target is taken relative to the pitch position.
			* 
			* If the object will be made with a rotating top part, such as tanks, use the helper
			* to make the targeting appear more natural when targeting stuff.
			*/
			if (pitchHelper == null)
			{
				pitchTarget = targ - parent.InverseTransformPoint(pitch.position);
			}
			else
			{
				pitchTarget = targ - parent.InverseTransformPoint(pitchHelper.position);
			}

			if (pitchTarget.sqrMagnitude > 0.0f)
			{
				pitchTarget.Normalize();
				pitchLookRot = Quaternion.LookRotation(pitchTarget);
				pitchLookRot = GeneralHelper.QuaternionDifference(yawLookRot, pitchLookRot);
				anglePitch = Quaternion.Angle(pitch.localRotation, pitchLookRot);
			}
			else
			{
				pitchLookRot = pitch.localRotation;
				anglePitch = 0;
			}
		}
		else
		{
			pitchLookRot = Quaternion.identity;
			anglePitch = 0;
		}

		bool isReady = angleYaw <= AimThreshold && anglePitch <= AimThreshold;

		aiState.IsAimReady = isReady;

		if (!isReady)
		{
			if (!aiState.IsAiming)
			{
				aiState.IsAiming = true;
				RecordAimEvent();
			}

			float rotSpd = aiState.BattleState.AimSpeed * aiState.BattleState.SpeedFactor * Time.deltaTime;

			if (pitch != null)
			{
				float percentPitch = Mathf.Clamp01(rotSpd / anglePitch);

				pitch.localRotation = Quaternion.Slerp(pitch.localRotation, pitchLookRot, percentPitch);
			}

			if (yaw != null)
			{
				float percentYaw = Mathf.Clamp01(rotSpd / angleYaw);

				yaw.localRotation = Quaternion.Slerp(yaw.localRotation, yawLookRot, percentYaw);
			}
		}
		else
		{
			// target is locked, so turn off aiming
			if(isAiming)
			{
				aiState.IsAiming = false;

				// Turn back on the planner if we have no way of spawning...
				if (spawnerAI == null)
				{
					plannerAI.enabled = true;
				}

				if (yaw != null)
				{
					if (angleYaw <= AngleEpsilon)
					{
						yaw.localRotation = yawLookRot;
					}
				}

				if (pitch != null)
				{
					if (anglePitch <= AngleEpsilon)
					{
						pitch.localRotation = pitchLookRot;
					}
				}

				RecordAimEvent();
			}
		}
	}

	private void RecordAimEvent()
	{
		float tempPitch;

		if (pitch != null)
		{
			tempPitch = pitch.localRotation.eulerAngles.x;
		}
		else
		{
			tempPitch = 0;
		}

		float tempYaw;

		if (yaw != null)
		{
			tempYaw = yaw.localRotation.eulerAngles.y;
		}
		else
		{
			tempYaw = 0;
		}

		ushort orientation = SpaceQuantizer.QuantizeOrientation(tempPitch, tempYaw);

		BattleManager.RecordEvent(aiState.BattleState, ReplayEventType.Aim, orientation);
	}
}
