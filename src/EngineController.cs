using UnityEngine;

public class EngineController : MonoBehaviour
{
	// 0 to 1, set by CarHealth; CarDriver scales the motor torque by it.
	public float EngineHealth = 1;
}
