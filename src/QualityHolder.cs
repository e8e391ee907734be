using UnityEngine;

public class QualityHolder : MonoBehaviour
{
	public enum QualityLevel
	{
		Low,
		High
	}

	public QualityLevel Quality = QualityLevel.High;
}
