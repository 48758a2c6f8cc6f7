// Stand-in for the Partytrack install/event tracking SDK: sends nothing.
public static class Partytrack
{
	public static void start(int appId, string appKey)
	{
	}

	public static void setCustomEventParameter(string name, string value)
	{
	}

	public static void sendEvent(int eventId)
	{
	}

	public static void sendPayment(string itemName, int itemNum, string currency, int itemPrice)
	{
	}
}
