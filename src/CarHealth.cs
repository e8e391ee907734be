/*
 * Tracks a car's hit points, turns physics collisions into scratch effects, crash effects, camera
 * shake and damage, and breaks the car apart when health runs out. Start caches sibling and child
 * components and fills the HP label. OnCollisionEnter derives normal and sliding speeds from the
 * first contact and calls ApplyDamage for hard hits. ApplyDamage and Heal both update _currentHp,
 * the label and the engine's health fraction. Damage that leaves less than 1 HP leads to
 * BreakTheCar, which detaches the wheels and reports AI deaths to the GameController.
 */
using UnityEngine;
using System;

public class CarHealth : MonoBehaviour
{
	public InfoLabel InfoLabel;
	public bool IsDebug;

	#region private
	/// <summary>
	/// Set to MaxHp in Start; Heal keeps it between 0 and MaxHp, and ApplyDamage keeps it at or
	/// above 0.
	/// </summary>
	private float _currentHp;

	private EngineController _engine;
	private CarAi _carAi;
	private GameController _gameController;
	private QualityHolder _qualityHolder;
	private CarVisuals _carVisuals;

	/// <summary>
	/// Guards BreakTheCar, so wheels are detached and an enemy death is reported only once, even if
	/// damage keeps arriving after HP reaches 0.
	/// </summary>
	private bool _isBroken;
	#endregion

	#region interface
	public PhysicMaterial CarPhysicMaterial;
	public AudioClip[] CollisionAudioClips;
	public CameraController CameraController;

	public CrashParticleController CrashParticles;
	public CrashParticleController ScratchParticles;

	public float MaxHp = 100;
	public float DamageFactor = 1;
	#endregion

	private Color _carColor = Color.black;
	#region VirtualFunctions
	void Awake()
	{
	}

	public void Update()
	{
		// Q breaks the car by hand only when it has no CarAi child, and the break is not credited
		// to the player.
		if (Input.GetKeyDown (KeyCode.Q)) {
			if(!_carAi) {
				BreakTheCar(false);
			}
		}
	}

	void Start () 
	{
		_gameController = FindObjectOfType<GameController>();
		_currentHp = MaxHp;

		_engine = GetComponentInChildren<EngineController>();
		_carAi = GetComponentInChildren<CarAi>();
		_qualityHolder = GetComponent<QualityHolder>();
		_carVisuals = GetComponentInChildren<CarVisuals>();

		if(_carVisuals!=null){
			_carColor = _carVisuals.BodyColor;
		}

		// The HP label is looked up and filled for every car except AI cars on the TrainMap quest
		// type.
		if((QwestController.instance.GetQwestType != QwestType.TrainMap || _carAi == null)){
			if(InfoLabel == null){
				InfoLabel = GetComponentInChildren<InfoLabel>();
			}
			InvokeInfoListener();
		}
	}

	private void BreakTheCar(bool breakByPlayer)
	{
		if(_isBroken){
			return;
		}
		Log ("Break the car");
		_isBroken = true;

		BreakCarModel();

		if(_engine != null)
			_engine.EngineHealth = 0;
		// Only AI cars are reported: the AI object is switched off and breakByPlayer is passed on
		// to the GameController.
		if(_carAi != null){
			_carAi.gameObject.SetActive(false);
			if(_gameController){
				_gameController.EnemyDied(breakByPlayer);
			}
		}
	}

	private void BreakCarModel()
	{
		WheelCollider[] wheels = GetComponentsInChildren<WheelCollider>();

		Rigidbody carRigid = Utils.ParentWithRigid(transform).rigidbody;

		foreach (var wheel in wheels) {

			MeshFilter filter = wheel.GetComponentInChildren<MeshFilter>();

			// The visible wheel mesh is cloned into a loose physics object parented beside the
			// wheel, and the original wheel is disabled at the end of the loop.
			var wheelPrefab = (GameObject)Instantiate(filter.gameObject, filter.gameObject.transform.position, filter.gameObject.transform.rotation);
			wheelPrefab.transform.parent = wheel.transform.parent;

			MeshFilter prefabFilter = wheelPrefab.GetComponentInChildren<MeshFilter>();

			// Unity requires a convex MeshCollider on a non-kinematic Rigidbody.
			MeshCollider mCollider = prefabFilter.gameObject.AddComponent<MeshCollider>();
			mCollider.convex = true;
			mCollider.material = CarPhysicMaterial;

			Rigidbody wheelRigidbody = wheelPrefab.AddComponent<Rigidbody>();

			var wheelJoint = wheelPrefab.AddComponent<FixedJoint>();
			// With a break force of only 10 the joint snaps under almost any load, so the wheels
			// come off soon after the break.
			wheelJoint.breakForce = 10;

			wheelJoint.connectedBody = carRigid;
			wheelRigidbody.mass = wheel.mass;

			wheel.gameObject.SetActive(false);
		}

		// Three bursts at random points within one unit of the car give the break its sound and
		// particles.
		BurstCrashParticles(transform.position + UnityEngine.Random.insideUnitSphere, 1.0f, 0.33f);
		BurstCrashParticles(transform.position + UnityEngine.Random.insideUnitSphere, 1.0f, 0.33f);
		BurstCrashParticles(transform.position + UnityEngine.Random.insideUnitSphere, 1.0f, 0.33f);

		if(_carVisuals != null)
			_carVisuals.BreakGlass();
	}
	#endregion

	#region get/set

	public float CurrentHp
	{
		get {
			return _currentHp;
		}
	}

	private void InvokeInfoListener()
	{
		if(this.InfoLabel != null)
			this.InfoLabel.UpdateHpStatus( new MInfo.HPStatus { CurrentHp = this._currentHp, MaxHP = this.MaxHp });
	}

	private T GetRandomElement<T>(T[] t)
	{
		return t[UnityEngine.Random.Range(0, t.Length)];
	}
	#endregion

	void OnCollisionEnter(Collision collision)
	{
		// Contacts with the road and with citizens never cause effects or damage.
		if(collision.gameObject.CompareTag("Road") || collision.gameObject.layer.Equals(LayerMask.NameToLayer("Citizen"))){			
			return;
		}

		if(collision.contacts.Length < 1){
			return;
		}

		// Hits taken by a wheel collider are ignored, so driving over bumps does no damage.
		if(collision.contacts[0].thisCollider.gameObject.GetComponent<WheelCollider>()){
			return;
		}

		float damage = 0.0f;
		// vDotN is the impact speed along the contact normal, and scratchDir is the relative
		// velocity projected onto the contact plane, with vScratchDotN as its sliding speed. For a
		// velocity of (10, 0, 4) against the normal (0, 0, 1), vDotN is 4 and vScratchDotN is 10.
		Vector3 normal = collision.contacts[0].normal;
		float vDotN = Mathf.Abs(Vector3.Dot(normal, collision.relativeVelocity));

		Vector3 scratchDir = Vector3.Cross(Vector3.Cross(normal, collision.relativeVelocity), normal).normalized;
		float vScratchDotN = Mathf.Abs(Vector3.Dot(scratchDir, collision.relativeVelocity));

		if(IsDebug)
		{
			Log("OnCollision V = "+ vDotN);
			Log("OnCollision scratchV = "+ vScratchDotN);
		}

		// Scratch effects need a sliding speed over 3 and a velocity within 60 degrees of the
		// contact plane, and they are skipped on Low quality.
		if(vScratchDotN > 3.0f)
		{
			//Scratches
			if(Vector3.Dot(scratchDir, collision.relativeVelocity.normalized)>0.5f)
			{
				if(_qualityHolder == null || _qualityHolder.Quality > QualityHolder.QualityLevel.Low ){
					if(CollisionAudioClips.Length>0)
					{
						// The last argument grows with sliding speed; for example, a speed of 20
						// gives 0.5.
						SoundManager.PlaySoundAtPosition(GetRandomElement(CollisionAudioClips), collision.contacts[0].point, SoundManager.SoundType.GameSound, vScratchDotN/40.0f);
					}

					if(ScratchParticles != null)
					{
						Quaternion rotationP = Quaternion.LookRotation(scratchDir+collision.relativeVelocity);
						var scratchP = (CrashParticleController)Instantiate(ScratchParticles, collision.contacts[0].point, rotationP);
						scratchP.gameObject.SetActive(true);

						scratchP.SetImpactValue(vScratchDotN/40.0f);
						scratchP.PlayParticle();
					}
				}
			}
		}
			
		// A normal speed over 3 bursts particles with a sound value of vDotN/20 and a particle
		// scale of vDotN/40.
		if(vDotN > 3.0f)
		{
			if (_qualityHolder == null || _qualityHolder.Quality > QualityHolder.QualityLevel.Low) {
				BurstCrashParticles (collision.contacts [0].point, vDotN / 20.0f, vDotN / 40.0f);
			}
		}

		if(CameraController!=null && vDotN>3.0f){
			CameraController.Shake(0.1f,  vDotN/20.0f);
		}

		if (vDotN>10.0f)
		{
			
			Rigidbody hittedBody = null;

			Transform hittedParentWithRigid = Utils.ParentWithRigid(collision.gameObject.transform);
			if(hittedParentWithRigid != null){
				hittedBody = hittedParentWithRigid.rigidbody;
			}

			float myMass = Utils.ParentWithRigid(transform).rigidbody.mass;

			// A hit on something without a Rigidbody parent counts as the car's own mass.
			float enemyMass = myMass;
			if(hittedBody != null){
				enemyMass = hittedBody.mass;
				if(IsDebug){
					Log("Damaged with mass = "+enemyMass+ "my mass = "+myMass);
				}
			}else{
				if(IsDebug){
					Log("Damaged with static collider: "+collision.gameObject);
				}
			}
			// Damage is the squared normal speed times the other body's share of the combined
			// mass, times DamageFactor and 0.066. For a static obstacle the share is 0.5, so vDotN
			// 20 with DamageFactor 1 gives 400 × 0.5 × 0.066 = 13.2 HP. Results of 1 or less are
			// dropped.
			damage = Mathf.Pow(vDotN, 2) * enemyMass / (enemyMass + myMass) * DamageFactor * 0.066f;

			if (damage > 1.0f) 
			{
				ApplyDamage(damage, false);
			}
		}
	}

	private void BurstCrashParticles(Vector3 point, float soundValue, float particlesValue)
	{
		// GetRandomElement would fail on an empty array, so sound plays only when clips exist.
		if(CollisionAudioClips.Length>0)
		{
			SoundManager.PlaySoundAtPosition(GetRandomElement(CollisionAudioClips), point, SoundManager.SoundType.GameSound, soundValue);
		}

		if(CrashParticles != null)
		{
			var crashP = (CrashParticleController)Instantiate(CrashParticles, point, Quaternion.identity);

			crashP.gameObject.SetActive(true);

			// Paint particles take the car's body colour, which stays black when no CarVisuals was
			// found.
			crashP.SetPaintColor(_carColor);
			crashP.SetImpactValue(particlesValue);
			crashP.PlayParticle();
			Log("Inst CrashParticles");
		}
	}

	public void Heal(float healAmount)
	{
		if(IsDebug){
			Log("Heal for "+healAmount);
		}
		_currentHp+=healAmount;
		// Healing cannot raise HP past MaxHp. The engine gets the new fraction, so 50 of 100 HP
		// gives 0.5.
		_currentHp = Mathf.Clamp(_currentHp, 0, MaxHp);
		InvokeInfoListener();
		if(_engine != null)
			_engine.EngineHealth = _currentHp / MaxHp;
	}

	public void ApplyDamage(float damage, bool damageFromPlayer)
	{
		if(IsDebug){
			Log("Got damage = "+damage);
		}
		_currentHp -= damage;
		_currentHp = Mathf.Max(_currentHp , 0);
		
		// BreakTheCar ignores repeat calls, so further damage to a broken car only updates the
		// label.
		if (_currentHp < 1.0f) {
			BreakTheCar(damageFromPlayer);
		}
		
		InvokeInfoListener();
		// Below 1 HP the engine health is left as BreakTheCar set it, which is 0.
		if (_currentHp >= 1.0f && _engine != null)
		{
			_engine.EngineHealth = _currentHp / MaxHp;
		}
	}

	void Log(string message){
		if(IsDebug){
			// The instance id in each message tells several cars' logs apart.
			Debug.Log(GetInstanceID() + ":CarHealth: " + message);
		}
	}
}
