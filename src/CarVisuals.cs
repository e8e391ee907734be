using UnityEngine;

public class CarVisuals : MonoBehaviour
{
	public Color BodyColor = Color.white;
	public GameObject Glass;
	public GameObject BrokenGlass;

	public void BreakGlass()
	{
		Glass.SetActive(false);
		BrokenGlass.SetActive(true);
	}
}
