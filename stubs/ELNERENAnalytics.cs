// Stand-in for the ELNEREN analytics service: no data is sent; session starts and events are printed.
public static class ELNERENAnalytics
{
	public static void StartSession(string key, string appId, string version)
	{
		System.Console.WriteLine("Analytics: session started");
	}

	public static void LogEvent(string name)
	{
		System.Console.WriteLine("Analytics: event " + name);
	}
}
