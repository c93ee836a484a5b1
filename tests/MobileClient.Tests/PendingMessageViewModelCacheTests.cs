/*
 * Checks that the static PendingMessageViewModelCache routes delivery status, crypto status and
 * reactions to live message view models by their ServerId. Each message gets a fresh GUID server
 * id, so entries left in the shared cache by other tests cannot match. The shared-state collection
 * keeps these tests from running in parallel with others that touch the same static state.
 */
using System;
using System.Linq;
using MobileClient.Data.Models;
using MobileClient.ViewModels;
using Xunit;

namespace MobileClient.Tests
{
    [Collection("Shared state")]
    public class PendingMessageViewModelCacheTests
    {
        static MessageViewModel CreateMessage()
        {
            var messageModel = new MessageModel { ServerId = Guid.NewGuid().ToString(), From = "alice", Originated = true, SentOn = DateTime.UtcNow, Message = "hello" };
            // The cache finds this view model by ServerId with no explicit registration, and the
            // test depends on that.
            return new MessageViewModel(null, messageModel, false);
        }

        [Fact]
        public void SentMessageIsMarkedDeliveredByItsServerId()
        {
            var sent = CreateMessage();
            var other = CreateMessage();

            PendingMessageViewModelCache.DeliveredToServer(sent.ServerId);
            PendingMessageViewModelCache.SetCryptoStatus(sent.ServerId, CryptoStatus.EncryptedAndSigned);
            PendingMessageViewModelCache.DeliveredToClient(sent.ServerId);

            Assert.True(sent.DeliveredToServer);
            Assert.True(sent.DeliveredToClient);
            // Delivery to the client upgrades the status from EncryptedAndSigned to Verified.
            Assert.Equal(CryptoStatus.Verified, sent.CryptoStatus);
            // A message with a different ServerId must stay untouched.
            Assert.False(other.DeliveredToServer || other.DeliveredToClient);
        }

        [Fact]
        public void ReactionIsAppliedReplacedAndRemovedPerSender()
        {
            var message = CreateMessage();

            PendingMessageViewModelCache.React(message.ServerId, "bobby", "👍", false);
            PendingMessageViewModelCache.React(message.ServerId, "alice", "🥰", true);
            PendingMessageViewModelCache.React(message.ServerId, "bobby", "😆", false);
            // Bobby's second reaction replaces his first in place, so it stays ahead of alice's.
            Assert.Equal(new[] { "bobby 😆", "alice 🥰" }, message.Reactions.Select(reaction => reaction.From + " " + reaction.Emoji));

            // A null emoji removes only that sender's reaction.
            PendingMessageViewModelCache.React(message.ServerId, "bobby", null, false);
            Assert.Equal("alice", Assert.Single(message.Reactions).From);
        }
    }
}
