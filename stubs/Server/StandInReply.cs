// Stand-in for the game's accounts/config server: one reply (HTTP status, JSON body, ETag).
using System.Text.Json.Nodes;

sealed class StandInReply
{
	public int Status = 200;
	public JsonObject Body;
	public string ETag;

	public StandInReply(JsonObject body)
	{
		Body = body;
	}
}
