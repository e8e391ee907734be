using UnityEngine;

public static class Utils
{
	public static bool IsInLayerMask(GameObject obj, LayerMask mask)
	{
		return (mask.value & 1 << obj.layer) != 0;
	}

	/// <summary>
	/// The transform itself or its nearest ancestor that has a Rigidbody; null when there is none.
	/// </summary>
	public static Transform ParentWithRigid(Transform transform)
	{
		while (transform != null && transform.rigidbody == null)
		{
			transform = transform.parent;
		}
		return transform;
	}
}
