using UnityEngine;

public class CarDriver : MonoBehaviour
{
	public float ThrottleInput;
	public float BrakesInput;
	public float SteerInput;

	private float _maxMotorTorque = 1000f;
	private float _maxBrakeTorque = 1500f;
	private float _maxSteerAngle = 30f;
	private EngineController _engine;

	void Start ()
	{
		_engine = GetComponentInChildren<EngineController>();
	}

	void FixedUpdate ()
	{
		float throttle = ThrottleInput;
		float brakes = BrakesInput;
		// Brakes with no throttle while the car is not moving forward drive it backwards, which is
		// how CarAi's reverse-out sequence backs away.
		if (throttle <= 0 && brakes > 0 && Vector3.Dot(rigidbody.velocity, transform.forward) < 0.1f)
		{
			throttle = -brakes;
			brakes = 0;
		}
		float engineHealth = _engine != null ? _engine.EngineHealth : 1;

		foreach (WheelCollider wheel in GetComponentsInChildren<WheelCollider>())
		{
			wheel.motorTorque = throttle * _maxMotorTorque * engineHealth;
			wheel.brakeTorque = brakes * _maxBrakeTorque;
			// The wheels ahead of the car's centre steer.
			if (transform.InverseTransformDirection(wheel.transform.position - transform.position).z > 0)
			{
				wheel.steerAngle = SteerInput * _maxSteerAngle;
			}
		}
	}

	public float GetCurrentSpeedKMH()
	{
		return rigidbody.velocity.magnitude * 3.6f;
	}
}
