using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Chat.Puzzles
{
    /// <summary>
    /// A registration proof of work: find a nonce whose SHA-256 over the challenge and the nonce
    /// starts with Difficulty zero bits.
    /// </summary>
    public class Puzzle
    {
        [JsonProperty("c")]
        public string Challenge { get; set; }

        [JsonProperty("d")]
        public int Difficulty { get; set; }
    }
}
