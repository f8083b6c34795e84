/*
 * Pairs a player's name with their agency; ToString shows the name, or "unnamed" when the name is
 * null.
 */
using static Valrovel.Data;
using UnityEngine;
using Newtonsoft.Json;
namespace Valrovel
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Player
    {
        public string name;
        public Agency agency;

        public override string ToString()
        {
            return $"Player ({name ?? "unnamed"})";
        }
    }
}
