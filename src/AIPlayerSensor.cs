/*
 * Forwards any trigger collider on the detect layers whose root holds an AiTarget to the linked
 * CarAi.
 */
using UnityEngine;

public class AIPlayerSensor : MonoBehaviour
{
	public CarAi CarAi;
	public LayerMask DetectLayers;

	void OnTriggerEnter(Collider other)
	{
		if (!Utils.IsInLayerMask(other.gameObject, DetectLayers))
		{
			return;
		}

		AiTarget aiTarget = other.transform.root.GetComponent<AiTarget>();
		if (aiTarget && CarAi)
		{
			CarAi.TargetInSensor(aiTarget);
		}
	}
}
