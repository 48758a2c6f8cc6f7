/*
 * Lobby endpoint strings, each fetched by its own name through URL.GetLobby.
 */
using Earth.Asm.Member;
public struct URL_LOBBY
{
	public static string GENERAL_GETWORLDID { get { return URL.GetLobby("GENERAL_GETWORLDID"); } }
	public static string TICKET_GET { get { return URL.GetLobby("TICKET_GET"); } }
}
