using UnityEngine;

public class GameController : MonoBehaviour
{
	public int EnemiesDied;
	public int EnemiesDiedByPlayer;

	public void EnemyDied(bool byPlayer)
	{
		EnemiesDied++;
		if (byPlayer)
		{
			EnemiesDiedByPlayer++;
		}
	}
}
