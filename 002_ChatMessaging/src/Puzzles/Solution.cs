/*
 * Carries a challenge and the nonce found for it, serialized as JSON under keys c and n.
 */
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Chat.Puzzles
{
    public class Solution
    {
        [JsonProperty("c")]
        public string Challenge { get; set; }

        [JsonProperty("n")]
        public long Nonce { get; set; }
    }
}
