using System;
using System.Collections.Generic;
using System.Linq;
using MobileClient.Data.Models;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// Weak references to the message view models built so far, so delivery, crypto and reaction
    /// updates reach the messages on screen without keeping dropped ones alive. Found by ServerId;
    /// a message shown twice is updated in both places.
    /// </summary>
    public static class PendingMessageViewModelCache
    {
        static readonly List<WeakReference<MessageViewModel>> ViewModels = new List<WeakReference<MessageViewModel>>();

        public static void Add(MessageViewModel messageViewModel)
        {
            ViewModels.Add(new WeakReference<MessageViewModel>(messageViewModel));
        }

        /// <summary>
        /// Drops the references whose view models are gone.
        /// </summary>
        public static void Clean()
        {
            ViewModels.RemoveAll(reference => !reference.TryGetTarget(out _));
        }

        /// <summary>
        /// A receipt carries the id of the message it confirms.
        /// </summary>
        public static void DeliveredToClient(string receiptId)
        {
            foreach (var messageViewModel in Find(receiptId))
                messageViewModel.DeliveredToClient = true;
        }

        public static void DeliveredToServer(string messageId)
        {
            foreach (var messageViewModel in Find(messageId))
                messageViewModel.DeliveredToServer = true;
        }

        public static void SetCryptoStatus(string messageId, CryptoStatus cryptoStatus)
        {
            foreach (var messageViewModel in Find(messageId))
                messageViewModel.CryptoStatus = cryptoStatus;
        }

        /// <summary>
        /// Each sender has at most one reaction on a message: a new emoji replaces the sender's
        /// earlier one, and a null emoji removes it.
        /// </summary>
        public static void React(string messageId, string from, string emoji, bool originated)
        {
            foreach (var messageViewModel in Find(messageId))
            {
                var reaction = messageViewModel.Reactions.FirstOrDefault(reactionViewModel => reactionViewModel.From == from);
                if (emoji == null)
                {
                    if (reaction != null)
                        messageViewModel.Reactions.Remove(reaction);
                }
                else if (reaction != null)
                    reaction.Emoji = emoji;
                else
                    messageViewModel.Reactions.Add(new ReactionViewModel { From = from, Emoji = emoji, Originated = originated });
            }
        }

        static List<MessageViewModel> Find(string serverId)
        {
            var found = new List<MessageViewModel>();
            foreach (var reference in ViewModels)
            {
                if (reference.TryGetTarget(out var messageViewModel) && messageViewModel.ServerId == serverId)
                    found.Add(messageViewModel);
            }
            return found;
        }
    }
}
