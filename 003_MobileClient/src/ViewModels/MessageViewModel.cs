/*
 * Wraps one stored chat message for display, copying its fields and building photo and reaction
 * view models from it. The constructor takes the preceding message so it can tell whether the
 * sender changed and how much time passed, which drive spacing and whether the sender's name is
 * shown. Delivery flags re-raise the indicator properties computed from them, and reaction changes
 * re-raise Margin.
 */
using Chat.Common;
using MobileClient.Data.Models;

using NeoSmart.Unicode;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    public class MessageViewModel : ViewModelBase
    {
        #region Lifecycle

        /// <summary>
        /// previousMessageModel may be null for the first message; then NewSender is true whenever
        /// From is non-null and SincePreviousMessage stays zero.
        /// </summary>
        public MessageViewModel(MessageModel previousMessageModel, MessageModel messageModel, bool multipleRecipients)
        {
            Id = messageModel.Id;
            ServerId = messageModel.ServerId;
            RoomId = messageModel.RoomId;
            SentOn = messageModel.SentOn;
            From = messageModel.From;
            Message = messageModel.Message;
            Originated = messageModel.Originated;
            DeliveredToServer = messageModel.DeliveredToServer;
            DeliveredToClient = messageModel.DeliveredToClient;
            CryptoStatus = messageModel.CryptoStatus;
            NewSender = messageModel.From != previousMessageModel?.From;
            MultipleRecipients = multipleRecipients;
            if (previousMessageModel != null)
            {
                SincePreviousMessage = messageModel.SentOn - previousMessageModel.SentOn;
            }
            // A null photo or reaction list on the model becomes an empty collection, so the Count
            // and Any calls below do not meet null.
            var photos = messageModel.Photos?.Select(p => new PhotoViewModel { Id = p.Id, Name = p.Name, Data = p.Data });
            Photos = photos != null ? new ObservableCollection<PhotoViewModel>(photos) : new ObservableCollection<PhotoViewModel>();
            var reactions = messageModel.Reactions?.Select(reactionModel => new ReactionViewModel
            {
                From = reactionModel.From,
                Emoji = reactionModel.Emoji,
                Originated = reactionModel.Originated,
            });
            Reactions = reactions != null ? new ObservableCollection<ReactionViewModel>(reactions) : new ObservableCollection<ReactionViewModel>();

            // Margin depends on HasReactions, so any reaction added or removed here must re-raise
            // Margin for the layout to update.
            Reactions.CollectionChanged += delegate
            {
                OnPropertyChanged(nameof(Margin));
            };

            // Each constructed instance is added to PendingMessageViewModelCache.
            PendingMessageViewModelCache.Add(this);
        }


        #endregion

        #region Properties

        public long Id { get; set; }

        public string ServerId { get; set; }

        public int RoomId { get; set; }

        public bool Originated { get; set; }

        public DateTime SentOn { get; set; }

        public string From { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Precedence is fixed: a failed or tampered decryption hides everything, then non-empty
        /// text wins, then photo count. For example, no text with three photos gives "3 images",
        /// and no text with no photos gives null.
        /// </summary>
        public string MostRecentMessage
        {
            get
            {
                if (CryptoStatus == CryptoStatus.Failed || CryptoStatus == CryptoStatus.Tampered) return "<decryption failed>";
                if (!string.IsNullOrEmpty(Message)) 
                    return Message;
                if (Photos.Count == 1)
                    return "Image";
                if (Photos.Count > 0)
                    return $"{Photos.Count} images";
                return null;
            }
        }

        public TimeSpan SincePreviousMessage { get; set; }

        public bool ShouldShowMessage => !string.IsNullOrWhiteSpace(Message);

        public bool IsEmojiOnly
        {
            get { return Emoji.IsEmoji(Message, int.MaxValue); }
        }

        public bool SomeTimeHasPassed => SincePreviousMessage > Chat.Common.Constants.SomeTimeHasPassedThreshold;

        public bool LotsOfTimeHasPassed => SincePreviousMessage > Chat.Common.Constants.LotsOfTimeHasPassed;

        public bool HasReactions => Reactions.Any();


        bool _deliveredToServer;
        public bool DeliveredToServer
        {
            get => _deliveredToServer;
            set
            {
                // Returning early on an unchanged value avoids raising notifications for nothing.
                // Both indicator properties are re-raised because they are computed from this
                // flag.
                if (value == _deliveredToServer)
                    return;
                _deliveredToServer = value;
                OnPropertyChanged(nameof(DeliveredToServer));
                OnPropertyChanged(nameof(MessageDeliveryIndicator));
                OnPropertyChanged(nameof(MessageDeliveryIndicatorStyle));
            }
        }

        bool _deliveredToClient;
        public bool DeliveredToClient
        {
            get => _deliveredToClient;
            set
            {
                if (value == _deliveredToClient)
                    return;
                _deliveredToClient = value;
                OnPropertyChanged(nameof(DeliveredToClient));
                OnPropertyChanged(nameof(MessageDeliveryIndicator));
                OnPropertyChanged(nameof(MessageDeliveryIndicatorStyle));
            }
        }

        /// <summary>
        /// Indicators appear only on messages this client originated in rooms without multiple
        /// recipients; otherwise both indicator properties return null.
        /// </summary>
        public bool ShouldShowDeliveryIndicator => Originated && !MultipleRecipients;

        public string MessageDeliveryIndicator
        {
            get
            {
                if (!ShouldShowDeliveryIndicator) return null;
                // The delivered-to-client case and the not-yet-delivered case return the same code
                // point, and MessageDeliveryIndicatorStyle tells them apart with the solid versus
                // regular style.
                if (DeliveredToClient) return char.ConvertFromUtf32(0xf111);
                if (DeliveredToServer) return char.ConvertFromUtf32(0xf042);
                return char.ConvertFromUtf32(0xf111);
            }
        }

        public OnPlatform<string> MessageDeliveryIndicatorStyle
        {
            get
            {
                if (!ShouldShowDeliveryIndicator) return null;
                if (DeliveredToClient) return (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolidStyle"];
                if (DeliveredToServer) return (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolidStyle"];
                return (OnPlatform<string>)Application.Current.Resources["FontAwesomeRegularStyle"];
            }
        }

        CryptoStatus _cryptoStatus;
        public CryptoStatus CryptoStatus
        {
            get => _cryptoStatus;
            set
            {
                if (value == _cryptoStatus)
                    return;
                _cryptoStatus = value;
                OnPropertyChanged(nameof(CryptoStatus));
            }
        }

        public bool NewSender { get; }

        public bool MultipleRecipients { get; set; }

        /// <summary>
        /// The name shows only on received messages in multi-recipient rooms, at a change of sender
        /// or after the longer LotsOfTimeHasPassed gap.
        /// </summary>
        public bool ShouldShowFrom => !Originated && MultipleRecipients && (NewSender || LotsOfTimeHasPassed);


        /// <summary>
        /// The top margin adds 4 for a new sender or a gap past SomeTimeHasPassedThreshold, and 6
        /// when there are reactions. A new sender with reactions gives 10, a gap alone gives 4, and
        /// neither gives 0.
        /// </summary>
        public Thickness Margin
        {
            get
            {
                int mt = 0;
                if (NewSender || SomeTimeHasPassed)
                    mt += 4;
                if (HasReactions)
                    mt += 6;
                return new Thickness(0, mt, 0, 0);
            }
        }

        public ObservableCollection<PhotoViewModel> Photos { get; set; }

        public ObservableCollection<ReactionViewModel> Reactions { get; set; }

        /// <summary>
        /// A one-element sequence holding this instance, so a single message can bind where a
        /// collection is expected.
        /// </summary>
        public IEnumerable<MessageViewModel> ItemsSource
        {
            get
            {
                yield return this;
            }
        }

        #endregion
    }
}
