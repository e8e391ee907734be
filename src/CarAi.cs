/*
 * Drives an AI car through an Animator used as a state machine. Each physics frame, the current
 * state picks waypoint touring, chasing a target, or a timed unstuck manoeuvre, and the result is
 * written into CarDriver inputs. Steering and throttle come from the NavMeshAgent's desired
 * velocity and are then corrected by raycasts around the car. Invoke timers feed the Animator:
 * StackChecker raises IsStacked after repeated stalls, and TargetNearChecker counts how long the
 * target stays close. Targets arrive from the sensor or, under supervision, from the scene's
 * AiTarget with the smallest Priority value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CarAi : MonoBehaviour {

	/// <summary>
	/// Nullable fields mean "leave this CarDriver input as it is": ApplyInput writes only the set
	/// ones, while the f getters read null as 0.
	/// </summary>
	class ControlInput
	{
		public float? Steer;
		public float? Brake;
		public float? Throttle;

		public float Steerf { get { return Steer ?? 0; } }
		public float Brakef { get { return Brake ?? 0; } }
		public float Throttlef { get { return Throttle ?? 0; } }

	}

	const string PlayerIsNearParam = "PlayerIsNear";
	const string IsStackedParam = "IsStacked";
	const string TargetIsCloseParam = "TargetIsClose";

	/// <summary>
	/// Full-path hashes compared with the Animator's layer-0 state in IsInState, so they must match
	/// the state names in the controller.
	/// </summary>
	static int _playerSmashState = Animator.StringToHash("AiBehaviorGeneral.PlayerSmash");
	static int _waypointTourState = Animator.StringToHash("AiBehaviorGeneral.WaypointTour");
	static int _stackState = Animator.StringToHash("AiBehaviorGeneral.Stack");
	static int _lapForSmashState = Animator.StringToHash("AiBehaviorGeneral.LapForSmash");

	public bool IsAggressive = true;
	public bool IsSupervision = true;
	public CarDriver CarDriver;
	public NavMeshAgent NavMeshAgent;
	public List<Transform> Waypoints;
	public float CrusingSpeed = 10.0f;
	public float ToWayPointDist = 5f;
	public bool IsDebug = false;
	public bool IsOnPlainDriving = true;
	public LayerMask RaycastLayers;
	
	/// <summary>
	/// A chase is dropped once the target is further away than this.
	/// </summary>
	float _targetLooseDistance = 300f;
	float _lapForSmashDistance = 50f;
	float _smashDistance = 10f;
	private float _stackCheckTime = 1f;
	public float StackThrottleTime = 0.7f;
	public float RaycastDistance = 0.7f;
	public float SideRaycastDistance = 2f;
	public float StackIfVelocity = 0.2f;
	private int _currWaypointIndex = 0;
	private Animator _stateController;
	private AiTarget _target;
	private CarHealth _targetHealth;
	private Transform _targetTransform;
	/// <summary>
	/// Consecutive stalled checks; three in a row enter the stuck state.
	/// </summary>
	private int _successfulStackChecks;
	private int _stackCount;
	/// <summary>
	/// Time spent in the Stack state, which selects the manoeuvre phase.
	/// </summary>
	private float _stackedTime;
	/// <summary>
	/// Sign of the route steer when the stall was detected; the first phase steers the opposite
	/// way.
	/// </summary>
	private float _stackSteer;
	private CarHealth _carHealth;
	private Rigidbody _rigidbody;
	/// <summary>
	/// Frame of the last processed FixedUpdate, so the logic runs at most once per rendered frame
	/// even when several physics steps fall in one frame.
	/// </summary>
	private int _lastFrameUpdate;

	void Awake()
	{
	}
	
	/// <summary>
	/// Takes health and rigidbody from the parent that has a Rigidbody, starts the stall timer and
	/// begins at the nearest waypoint. A non-aggressive car disables its child sensor, so it never
	/// reports targets.
	/// </summary>
	void Start ()
	{
		_stateController = GetComponent<Animator>();
		_carHealth = Utils.ParentWithRigid(transform).GetComponent<CarHealth>();
		Invoke("StackChecker", _stackCheckTime);
		_currWaypointIndex = GetNearesWaypoint();
		_rigidbody = Utils.ParentWithRigid(transform).rigidbody;
		if (!IsAggressive)
		{
			AIPlayerSensor sensor = GetComponentInChildren<AIPlayerSensor>();
			sensor.gameObject.SetActive(false);
		}
		if (IsSupervision)
		{
			// The smallest Priority value wins, and ties keep the earlier one found.
			var aiTargets = FindObjectsOfType<AiTarget>();
			if (aiTargets.Length > 0)
			{
				AiTarget target = aiTargets[0];
				foreach (AiTarget aiTarget in aiTargets)
				{
					if (target.Priority > aiTarget.Priority)
					{
						target = aiTarget;
					}
				}
				TargetInSensor(target);
			}
		}
	}

	/// <summary>
	/// Linear scan for the closest waypoint; returns 0 when the list is missing, empty or starts
	/// with null.
	/// </summary>
	int GetNearesWaypoint()
	{
		if (Waypoints == null || Waypoints.Count == 0 || Waypoints[0] == null)
		{
			return 0;
		}
		float minDist = Vector3.Distance(Waypoints[0].position, transform.position);
		int result = 0;
		for (int i = 1; i < Waypoints.Count; i++)
		{
			float dist = Vector3.Distance(Waypoints[i].position, transform.position);
			if (minDist > dist)
			{
				result = i;
				minDist = dist;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Keeps the navigator object at the car's origin each frame, so its path starts from the car.
	/// </summary>
	void Update () {
		AllocateNavigator();
	}
	
	void FixedUpdate () {
		if (_lastFrameUpdate == Time.frameCount)
		{
			return;
		}
		_lastFrameUpdate = Time.frameCount;

		// The Animator is fetched again here if it has not been cached yet.
		if (_stateController == null)
		{
			_stateController = GetComponent<Animator>();
		}

		// Flattens the rotation, may drop the target, then runs only the behaviour matching the
		// Animator's current state; any other state changes no inputs.
		OnPlainDriving();
		CheckTargetDistance();
		if (IsInState(_waypointTourState))
		{
			WaypointTour();
		}
		else if (IsInState(_playerSmashState))
		{
			PlayerSmash();
		}
		else if (IsInState(_stackState))
		{
			Stacked();
		}
	}

	/// <summary>
	/// Aligns this object with the parent's heading projected onto the horizontal plane, so body
	/// pitch and roll don't tilt the rays or the navigation direction.
	/// </summary>
	void OnPlainDriving()
	{
		if (IsOnPlainDriving)
		{
			Vector3 forward = transform.parent.forward;
			forward = new Vector3(forward.x, 0, forward.z);
			transform.rotation = Quaternion.LookRotation(forward);
		}
	}

	/// <summary>
	/// Phases scale with StackThrottleTime. With 0.7, the car brakes with steer opposite the route
	/// until 1.05 s, then drives at full throttle steering toward the route until 1.75 s. After
	/// that it clears IsStacked, zeroes the inputs, restarts the stall timer and drops the nav
	/// path.
	/// </summary>
	void Stacked()
	{
		_stackedTime+=Time.deltaTime;

		if (_stackedTime < 1.5f*StackThrottleTime)
		{
			CarDriver.BrakesInput = 1f;
			CarDriver.ThrottleInput = 0f;
			CarDriver.SteerInput = -_stackSteer;
		} 

		else if (_stackedTime > 1.5f*StackThrottleTime && _stackedTime < 2.5f*StackThrottleTime)
		{
			CarDriver.BrakesInput = 0.0f;
			CarDriver.ThrottleInput = 1f;
			CarDriver.SteerInput = _stackSteer;
		} 

		else if (_stackedTime > 2.5f*StackThrottleTime)
		{
			SetParam(IsStackedParam, false);
			_stackedTime = 0;
			CarDriver.BrakesInput = 0.0f;
			CarDriver.ThrottleInput = 0f;
			CarDriver.SteerInput = 0f;
			Invoke("StackChecker", _stackCheckTime);

			NavMeshAgent.ResetPath();
		}
	}
	
	/// <summary>
	/// Advances once within ToWayPointDist and wraps past the end: with 4 waypoints, reaching index
	/// 3 moves on to 0.
	/// </summary>
	void WaypointTour()
	{
		if (Waypoints.Count == 0 || Waypoints[_currWaypointIndex] == null)
		{
			return;
		}

		var distToTarget = Vector3.Distance(transform.position, Waypoints[_currWaypointIndex].position);
		if (distToTarget < ToWayPointDist)
		{
			_currWaypointIndex++;
		}
		_currWaypointIndex = _currWaypointIndex%Waypoints.Count;
		
		// Sets the destination only when it changes, so the agent doesn't recalculate its path
		// every frame.
		if (!NavMeshAgent.destination.Equals(Waypoints[_currWaypointIndex].position))
		{
			NavMeshAgent.SetDestination(Waypoints[_currWaypointIndex].position);
		}
		
		ControlInput controlInput;
		// A path with one corner, or with two whose end is under 5 m away, yields an empty input,
		// so the previous steer and throttle stay unless the raycasts override them.
		if (NavMeshAgent.path.corners.Length == 1 
			|| NavMeshAgent.path.corners.Length == 2 && Vector3.Distance(NavMeshAgent.path.corners[1], transform.position) < 5)
		{
			controlInput = new ControlInput();
		}
		else 
		{
			controlInput = RouteByNavigator();
		}
		
		// Hard steer above 50 km/h (m/s times 3.6) with more corners ahead cuts throttle and
		// brakes fully.
		if (Mathf.Abs(controlInput.Steerf) > 0.9 && NavMeshAgent.path.corners.Length > 2 && GetCarVelocity()*3.6f > 50)
		{
			if (IsDebug)
			{
				Log("NavMeshAgent.path.corners.Length = " + NavMeshAgent.path.corners.Length);
			}
			controlInput.Throttle = 0;
			controlInput.Brake = 1;
		}
		
		ApplyInput(SteerRayCast(controlInput));

	}

	/// <summary>
	/// Re-aims the agent at the target each frame; with no target, it keeps following the last
	/// path.
	/// </summary>
	void PlayerSmash()
	{
		if (_targetTransform != null)
		{
			NavMeshAgent.SetDestination(_targetTransform.position);
		}

		var controlInput = RouteByNavigator();
		if (Mathf.Abs(controlInput.Steerf) > 0.9 && GetCarVelocity()*3.6f > 50)
		{
			controlInput.Throttle = 0;
			controlInput.Brake = 1;
		}

		ApplyInput(SteerRayCast(controlInput));
	}

	ControlInput SteerRayCast(ControlInput prevInput)
	{
		Vector3 forward = transform.TransformDirection(Vector3.forward);
		// Ray lengths scale with speed in m/s, floored to 2 below 5 m/s. The angled rays reach 1.5
		// m and 3 m sideways at that distance, and all rays are scaled by RaycastDistance. At 10
		// m/s and 0.7, the front ray is 14 m, the small rays about 8.5° and 7.1 m, and the big
		// rays about 16.7° and 7.3 m.
		float hyperplaneDistance = _rigidbody.velocity.magnitude;
		if (hyperplaneDistance < 5f)
			hyperplaneDistance = 2.0f;
		float dist = hyperplaneDistance * RaycastDistance*2.0f;
		float smallRayAngle = Mathf.Rad2Deg * Mathf.Atan(1.5f / hyperplaneDistance);
		float bigRayAngle = Mathf.Rad2Deg * Mathf.Atan(3.0f / hyperplaneDistance);
		float smallRayDistance = hyperplaneDistance / Mathf.Cos(Mathf.Deg2Rad * smallRayAngle) * RaycastDistance;
		float bigRayDistance = hyperplaneDistance / Mathf.Cos(Mathf.Deg2Rad * bigRayAngle) * RaycastDistance;
		
		// DEBUG RAYS
		if (IsDebug){
		Debug.DrawRay(transform.position, Quaternion.AngleAxis(bigRayAngle, transform.up) * forward * bigRayDistance, Color.white);
		Debug.DrawRay(transform.position, Quaternion.AngleAxis(-bigRayAngle, transform.up) * forward * bigRayDistance, Color.white);
		Debug.DrawRay(transform.position, Quaternion.AngleAxis(smallRayAngle, transform.up) * forward * smallRayDistance, Color.white);
		Debug.DrawRay(transform.position, Quaternion.AngleAxis(-smallRayAngle, transform.up) * forward * smallRayDistance, Color.white);
		Debug.DrawRay(transform.position, Quaternion.AngleAxis(0, transform.up) * forward * dist, Color.white);
		Debug.DrawRay(transform.position, Quaternion.AngleAxis(90, transform.up) * forward * SideRaycastDistance, Color.white);
		Debug.DrawRay(transform.position, Quaternion.AngleAxis(-90, transform.up) * forward * SideRaycastDistance, Color.white);
		}

		// Right side detection
		bool isRight = false;
		RaycastHit hit;
		if (CarRaycast(out hit, bigRayAngle, bigRayDistance)) {
			if (!IsNeedToIgnoreHit(hit)){
				DrawHitRay(bigRayAngle, bigRayDistance);
				isRight = true;
			}
		}
		if (CarRaycast(out hit, 90, SideRaycastDistance)) {
			if (!IsNeedToIgnoreHit(hit)){
				DrawHitRay(90, SideRaycastDistance);
				isRight = true;
			}
		}

		// Left side detection
		bool isLeft = false;
		if (CarRaycast(out hit, -bigRayAngle, bigRayDistance)) {
			if (!IsNeedToIgnoreHit(hit)){
				DrawHitRay(-bigRayAngle, bigRayDistance);
				isLeft = true;
			}
		}
		if (CarRaycast(out hit, -90, SideRaycastDistance)) {
			if (!IsNeedToIgnoreHit(hit)){
				DrawHitRay(-90, SideRaycastDistance);
				isLeft = true;
			}
		}

		// Front detection
        float steerFromLeft = 0;
        if (CarRaycast(out hit, -smallRayAngle, smallRayDistance))
        {
	        if (!IsNeedToIgnoreHit(hit))
	        {
		        DrawHitRay(-smallRayAngle, smallRayDistance);
		        steerFromLeft = Mathf.Lerp(1f, 0, hit.distance / smallRayDistance);
	        }
        }
        float steerFromRight = 0;
        if (CarRaycast(out hit, smallRayAngle, smallRayDistance))
        {
	        if (!IsNeedToIgnoreHit(hit))
	        {
		        DrawHitRay(smallRayAngle, smallRayDistance);
		        steerFromRight = Mathf.Lerp(1f, 0, hit.distance / smallRayDistance);
	        }
        }
        
		// Lerp clamps: with dist 14, a hit at 7 m gives Lerp(1,0,0.4)=0.6, and hits within 10% of
		// the ray give full brake. The stronger of this and the route brake is kept.
		float brakeInput = prevInput.Brakef;
		if (CarRaycast(out hit, 0, dist))
		{
			if (!IsNeedToIgnoreHit(hit))
			{
				DrawHitRay(0, dist);
				float obstacleBrake = Mathf.Lerp(1f, 0, hit.distance / dist - 0.1f);
				brakeInput = obstacleBrake > brakeInput ? obstacleBrake : brakeInput;
			}
		}

		// generate input
		float? steerResult = prevInput.Steer;
		// Avoidance steer is never applied toward a side that is already blocked.
		if (steerFromLeft > 0 && isRight == false)
		{
			steerResult = steerFromLeft;
		}
		else if (steerFromRight > 0 && isLeft == false)
		{
			steerResult = -steerFromRight;
		}

		// Also zeroes route steer that points into a blocked side. A null steer compares false, so
		// it stays null.
		if (isLeft && steerResult < 0 || isRight && steerResult > 0)
		{
			steerResult = 0;
		}
		// Any brake drops throttle. Below 5 km/h the route's throttle and brake are restored, so
		// obstacle braking can't hold a slow car still.
		float? throttleResult = (brakeInput > 0) ? 0 : prevInput.Throttle;
		
		if (CarDriver.GetCurrentSpeedKMH() < 5)
		{
			throttleResult = prevInput.Throttle;
			brakeInput = prevInput.Brakef;
		}
		return new ControlInput(){Brake = brakeInput, Steer = steerResult, Throttle = throttleResult};
	}

	/// <summary>
	/// Terrain hits are always ignored; ActiveCar hits are ignored only by aggressive cars, which
	/// then drive into other cars instead of avoiding them.
	/// </summary>
	bool IsNeedToIgnoreHit(RaycastHit hit)
	{
		return hit.collider.CompareTag("Terrain") || CheckInteractive(hit) && IsAggressive;
	}

	bool CheckInteractive(RaycastHit hit)
	{
		return hit.collider.gameObject.layer == LayerMask.NameToLayer("ActiveCar");
	}
	
	bool CarRaycast(out RaycastHit hit, float angle, float distance)
	{
		Vector3 forward = transform.TransformDirection(Vector3.forward);

		if (IsDebug)
		{
			Debug.DrawRay(transform.position, transform.up * distance, Color.green);
		}
		return Physics.Raycast(transform.position, Quaternion.AngleAxis(angle, transform.up) * forward, out hit, distance, RaycastLayers);
	}

	void DrawHitRay(float angle, float distance)
	{
		if (IsDebug)
		{
			Vector3 forward = transform.TransformDirection(Vector3.forward);
			Debug.DrawRay(transform.position, Quaternion.AngleAxis(angle, transform.up) * forward * distance, Color.red);
		}
	}
	
	/// <summary>
	/// Steer is the sideways part of the desired direction in car space (-1 to 1). When that
	/// direction points mostly behind (z below -0.9), it becomes full lock toward that side; values
	/// under 0.01 leave steer null.
	/// </summary>
	ControlInput RouteByNavigator()
	{
		ControlInput result = new ControlInput();
		
		Vector3 normalized = transform.InverseTransformDirection(NavMeshAgent.desiredVelocity).normalized;
		float angle = normalized.x;

		if (transform.InverseTransformDirection(NavMeshAgent.desiredVelocity).normalized.z < -0.9f)
		{
			angle = Mathf.Sign(angle);
		}

		if (Mathf.Abs(angle) > 0.01f)
		{
			result.Steer = angle;
		}
		
		// Near-straight input (under 0.3) gives full or zero throttle against CrusingSpeed in
		// km/h. Sharper turns give 0.2 below that speed and leave throttle null above it.
		var velocity = this.CarDriver.GetCurrentSpeedKMH();
		if (Mathf.Abs(angle) < 0.3f)
		{
			if (velocity < CrusingSpeed)
			{
				result.Throttle = 1;
			}
			else
			{
				result.Throttle = 0;
			}
		} 
		else 
		 {
			if (velocity < CrusingSpeed)
			{
				result.Throttle = 0.2f;
			}
		}

		
		// Pre-turn braking: when the next corner is within 80 m, the first later corner more than
		// 40 m beyond it sets the outgoing direction.
		float angleDistance = 80;
		float angleBreakingDist = 40;
		var corners = NavMeshAgent.path.corners;
		if (corners.Length > 1 && Vector3.Distance(corners[1], transform.position) < angleDistance)
		{
			Vector3 angleTargetVector = Vector3.zero;
			
			for (int i = 2; i < corners.Length; i++)
			{
				if (Vector3.Distance(corners[i], corners[1]) > angleBreakingDist)
				{
					angleTargetVector = corners[i];
					break;
				}
			}
			
			if (angleTargetVector != Vector3.zero)
			{
				Vector3 vectorNav = (angleTargetVector - corners[1]).normalized;
				vectorNav = transform.InverseTransformDirection(vectorNav);
				// A sideways share above 0.7 sets a limit from 80 (at 0.7) down to 60 (fully
				// sideways); an outgoing direction pointing backwards uses 60.
				var cornerAngle = Mathf.Abs(vectorNav.normalized.x);
				float limitSpeed = -1;
				float worstLimitSpeed = 60;
				float leastLimitSpeed = 80;
				if (cornerAngle > 0.7f)
				{
					limitSpeed = Mathf.Lerp(worstLimitSpeed, leastLimitSpeed, (1 - cornerAngle)/0.3f);
				}
				if (vectorNav.normalized.z < 0)
				{
					limitSpeed = worstLimitSpeed;
				}
				
				if (limitSpeed > 0)
				{
					// At 90 km/h with limit 60 and the corner 20 m away, velocityCoef 0.5 and
					// angleCoef 0.75 give a brake of sqrt(0.375), about 0.61.
					float velocityCoef = Mathf.Clamp01((velocity-limitSpeed)/limitSpeed);
					float angleCoef = Mathf.Clamp01(1.0f - Vector3.Distance(transform.position, corners[1])/angleDistance);
					result.Brake = Mathf.Sqrt(velocityCoef*angleCoef);
					
					if (IsDebug)
					{
						Log("Preturn BrakeInput = " + result.Brake);
						Debug.DrawRay(transform.position, angleTargetVector - corners[1], (result.Brake == null || result.Brake <= 0) ? Color.yellow : Color.red);
					}					
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// Once a second, raises the TargetIsClose counter while the target is within _smashDistance
	/// and lowers it otherwise, clamped to 0..5; it stops rescheduling when the target is cleared.
	/// </summary>
	void TargetNearChecker()
	{
		if (_targetTransform == null)
		{
			return;
		}
		int successfulTargetNearCheck = _stateController.GetInteger(TargetIsCloseParam);
		if (Vector3.Distance(_targetTransform.position, transform.position) < _smashDistance)
		{
			successfulTargetNearCheck++;
		}
		else
		{
			successfulTargetNearCheck--;
		}
		successfulTargetNearCheck = Mathf.Clamp(successfulTargetNearCheck, 0, 5);
		_stateController.SetInteger(TargetIsCloseParam, successfulTargetNearCheck);
		Log("successfulTargetNearCheck = " + successfulTargetNearCheck);
		Invoke("TargetNearChecker", 1f);
	}

	/// <summary>
	/// Counts checks where the car is nearly still while throttling or braking. The third sets
	/// IsStacked and records the steer sign (1 without route steer) and does not reschedule itself;
	/// Stacked restarts the timer.
	/// </summary>
	void StackChecker()
	{
		float velocity = GetCarVelocity();
		if (velocity < StackIfVelocity && (CarDriver.ThrottleInput > 0 || CarDriver.BrakesInput > 0))
		{
			_successfulStackChecks++;
			Log("Stack warning, count = " + _successfulStackChecks);
		} else
		{
			_successfulStackChecks = 0;
		}
		
		if (_successfulStackChecks == 3)
		{
			SetParam(IsStackedParam, true);
			_stackedTime = 0;
			_successfulStackChecks = 0;
			var controlInput = RouteByNavigator();
			_stackSteer = controlInput.Steer != null ? Mathf.Sign(controlInput.Steer.Value) : 1;
		} else
		{
			Invoke("StackChecker", _stackCheckTime);
		}
	}
	
	private float GetCarVelocity()
	{
	   return _rigidbody.velocity.magnitude;
	}
	
	void AllocateNavigator()
	{
		NavMeshAgent.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Only unsupervised chases lose their target: when it is beyond _targetLooseDistance, when it
	/// has under 1 HP, or when this car is below 20% health and the target has more HP.
	/// </summary>
	void CheckTargetDistance()
	{
		if (_targetTransform != null && IsInState(_playerSmashState) && !IsSupervision)
		{
			if (Vector3.Distance(_targetTransform.position, transform.position) > _targetLooseDistance ||
				(_targetHealth && (_targetHealth.CurrentHp < 1 || (_carHealth && _carHealth.CurrentHp/_carHealth.MaxHp < 0.2 && _targetHealth.CurrentHp > _carHealth.CurrentHp))))
			{
				Log("Target lost!");
				SetParam(PlayerIsNearParam, false);
				_targetTransform = null;
				_target = null;
				_targetHealth = null;
			}
		}
	}

	/// <summary>
	/// Reads only layer 0; with no layers, every check fails and FixedUpdate drives nothing.
	/// </summary>
	bool IsInState(int stateToCheck)
	{
		if (_stateController.layerCount > 0)
		{
			return _stateController.GetCurrentAnimatorStateInfo(0).nameHash == stateToCheck;
		}
		return false;
	}

	/// <summary>
	/// Only aggressive cars accept targets, and a current target is replaced only by a smaller
	/// Priority value. A target needs CarHealth with positive HP, and a car under 20% health skips
	/// healthier targets. Cancelling before the call keeps a single proximity timer chain.
	/// </summary>
	public void TargetInSensor(AiTarget target)
	{
		if (target == null)
		{
			return;
		}
		
		Log("Target found! Priority = " + target.Priority);
		if (IsAggressive)
		{
			if (_target == null || target.Priority < _target.Priority)
			{
				var targetHealth = target.GetComponent<CarHealth>();
				if (targetHealth && targetHealth.CurrentHp > 0)
				{
					if (_carHealth && _carHealth.CurrentHp/_carHealth.MaxHp < 0.2 && targetHealth.CurrentHp > _carHealth.CurrentHp)
					{
						return;
					}
					_target = target;
					_targetTransform = target.transform;
					_targetHealth = targetHealth;
					SetParam(PlayerIsNearParam, true);
					CancelInvoke("TargetNearChecker");
					TargetNearChecker();
					return;
				}
			} 
		}
		
		Log("Ignore target");
	}

	void Log(string message)
	{
		if (IsDebug)
		{
			Debug.Log("AiCar: " + message);
		}
	}

	/// <summary>
	/// Null fields leave the matching CarDriver input untouched, so earlier values persist.
	/// </summary>
	void ApplyInput(ControlInput input)
	{
		if (input.Throttle != null)
		{
			CarDriver.ThrottleInput = input.Throttle.Value;
		}
		if (input.Brake != null)
		{
			CarDriver.BrakesInput = input.Brake.Value;
		}
		if (input.Steer != null)
		{			
			CarDriver.SteerInput = input.Steer.Value;
		}
	}
	
	/// <summary>
	/// Fetches the Animator when it isn't cached yet.
	/// </summary>
	void SetParam(string param, bool value)
	{
		Log("SetParam: param = " + param + " value = " + value + "_stateController = " + (_stateController == null ? "Null" : _stateController.ToString()));
		if (_stateController == null)
		{
			_stateController = GetComponent<Animator>();
		}
		_stateController.SetBool(param, value);
	}
}
