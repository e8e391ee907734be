using UnityEngine;

public class CameraController : MonoBehaviour
{
	private float _shakeTime;
	private float _shakeAmount;
	private Vector3 _restPosition;

	/// <summary>
	/// For the given seconds the camera is moved each frame by a random offset of up to amount
	/// from where it rests, then put back.
	/// </summary>
	public void Shake(float duration, float amount)
	{
		if (_shakeTime <= 0)
		{
			_restPosition = transform.localPosition;
		}
		_shakeTime = duration;
		_shakeAmount = amount;
	}

	void Update()
	{
		if (_shakeTime <= 0)
		{
			return;
		}
		_shakeTime -= Time.deltaTime;
		transform.localPosition = _shakeTime > 0 ? _restPosition + Random.insideUnitSphere * _shakeAmount : _restPosition;
	}
}
