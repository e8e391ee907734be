/*
 * Periodically toggles objects on and off by their distance from the main camera. It covers both
 * the inspector set and objects registered at runtime, and checks run on a repeating timer rather
 * than every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraDistanceOptimizer : MonoBehaviour
{
	public GameObject[] DynamicObjectsWrappers;
	public GameObject[] OptimizationSet;
	public float CameraDistanceFactor = 1;
	public float Distance = 100;

	private ICollection<GameObject> _additionalOptimizationObjects = new LinkedList<GameObject>();
	
	private void Start ()
	{
		InvokeRepeating("SlowUpdate", Constants.SlowUpdateTime, Constants.SlowUpdateTime);
	}

	public void AddGameObjectForOptimization(GameObject o)
	{
		_additionalOptimizationObjects.Add(o);
	}
	
	private void SlowUpdate()
	{
		for (int i = 0; i < OptimizationSet.Length; i++)
		{
			ToggleObjectByDistance(OptimizationSet[i]);
		}

		foreach (GameObject o in _additionalOptimizationObjects)
		{
			ToggleObjectByDistance(o);
		}
	}

	private void ToggleObjectByDistance(GameObject o)
	{
		if (o != null)
		{
			var cameraPos = Camera.main.transform.position;
			// Hysteresis band: with Distance 100 an object turns off beyond 115 and back on only
			// under 105, so objects near the edge don't flicker.
			if (o.activeSelf && Vector3.Distance(cameraPos, o.transform.position) > Distance*1.15f)
			{
				o.SetActive(false);
			} 

			else if (!o.activeSelf && Vector3.Distance(cameraPos, o.transform.position) < Distance*1.05f)
			{
				o.SetActive(true);
			}
		}
	}	
}
