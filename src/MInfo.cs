public static class MInfo
{
	public class HPStatus
	{
		public float CurrentHp;
		public float MaxHP;
	}
}
