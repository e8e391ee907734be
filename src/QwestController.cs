using UnityEngine;

public enum QwestType
{
	TrainMap,
	Other
}

public class QwestController : MonoBehaviour
{
	public static QwestController instance;

	public QwestType Type = QwestType.Other;

	void Awake()
	{
		instance = this;
	}

	public QwestType GetQwestType
	{
		get {
			return Type;
		}
	}
}
