/*
 * Checks that Emoji.IsEmoji accepts text made only of emoji, counting a joined sequence as one,
 * and rejects text that has any letters.
 */
using NeoSmart.Unicode;
using Xunit;

namespace Chat.Tests
{
    public class EmojiTests
    {
        [Fact]
        public void OnlyEmojiTextIsEmoji()
        {
            Assert.True(Emoji.IsEmoji("👍", int.MaxValue));
            // Woman, skin tone, ZWJ, laptop: one joined emoji.
            Assert.True(Emoji.IsEmoji("👩🏽‍💻", 1));
            Assert.False(Emoji.IsEmoji("nice 👍", int.MaxValue));
            Assert.False(Emoji.IsEmoji("hello", int.MaxValue));
        }
    }
}
