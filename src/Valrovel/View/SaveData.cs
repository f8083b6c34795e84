/*
 * Serializable pair of a universe and its game stats, written to JSON without reference tracking.
 */
namespace Valrovel.View
{
	[Newtonsoft.Json.JsonObject(IsReference = false)]
	public class SaveData
	{
		public Universe universe;
		public GameStats gameStats;
	}
}
