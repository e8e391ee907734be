using UnityEngine;

/// <summary>
/// Marks the root of a car that AI cars may chase.
/// </summary>
public class AiTarget : MonoBehaviour
{
	public int Priority;
}
