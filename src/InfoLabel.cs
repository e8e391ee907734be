using UnityEngine;

public class InfoLabel : MonoBehaviour
{
	public void UpdateHpStatus(MInfo.HPStatus status)
	{
		GetComponent<TextMesh>().text = Mathf.RoundToInt(status.CurrentHp) + "/" + Mathf.RoundToInt(status.MaxHP);
	}
}
