// Stand-in for ELANNotification (the ELAN local-notification plugin for Android): holds a
// notification's values; send and cancel schedule nothing.
public class ELANNotification
{
	public int ID;
	public int delay;
	public string title;
	public string message;
	public string fullClassName;

	public void send()
	{
	}

	public void cancel()
	{
	}
}
