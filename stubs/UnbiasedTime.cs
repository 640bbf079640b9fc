// Stand-in for the UnbiasedTime plug-in (cheat-proof clock): Now() is the system clock.
using System;

public class UnbiasedTime
{
	private static UnbiasedTime sInstance;

	public static UnbiasedTime Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new UnbiasedTime();
			}
			return sInstance;
		}
	}

	public DateTime Now()
	{
		return DateTime.Now;
	}
}
