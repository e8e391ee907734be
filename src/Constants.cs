public static class Constants
{
	// Seconds between the checks of slow, polled updates.
	public const float SlowUpdateTime = 0.5f;
}
