/*
 * Represents a message read from JSON. Each setter stores its value in a private field and then
 * raises a property-change notification through the ObservableProperty base. A few read-only
 * properties derive display values: Sender substitutes a localized placeholder, IsUnread inverts
 * the read flag, and Date formats the creation date. Equality looks only at the attachment flag,
 * the change date, the subject, the content and the key, and the hash uses the key alone.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AppTrainer.Helpers;
using AppTrainer.Localization;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    public class Message : ObservableProperty, IEquatable<Message>
    {
        /// <summary>
        /// These are the backing fields for the notifying properties. IsUnread and Date read them
        /// directly instead of going through the getters.
        /// </summary>
        private string _key;
        private string _subject;
        private string _content;
        private string _sender;
        private Guid? _senderId;
        private bool _isRead;
        private bool _hasAttachment;
        private bool _isPublic;
        private DateTime _creationDate;
        private DateTime _changeDate;

        [JsonProperty("id")]
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        [JsonProperty("subject")]
        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }

        [JsonProperty("content")]
        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                OnPropertyChanged("Content");
            }
        }

        [JsonProperty("senderId")]
        public Guid? SenderId
        {
            get { return _senderId; }
            set
            {
                _senderId = value;
                // Raises the notification under the name Sender, so listeners on Sender are told
                // when the id changes.
                OnPropertyChanged("Sender");
            }
        }

        [JsonProperty("senderName")]
        public string Sender
        {
            get
            {
                // A null or empty stored name reads back as the localized no-sender text, while
                // the field keeps its original value.
                if (string.IsNullOrEmpty(_sender)) return AppResources.no_sender;
                return _sender;
            }
            set
            {
                _sender = value;
                OnPropertyChanged("Sender");
            }
        }

        [JsonProperty("isRead")]
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                _isRead = value;
                OnPropertyChanged("IsRead");
            }
        }

        /// <summary>
        /// Has no setter and no notification of its own, and it reads the same field as IsRead.
        /// </summary>
        public bool IsUnread
        {
            get { return !_isRead; }
        }

        [JsonProperty("hasAttachment")]
        public bool HasAttachment
        {
            get { return _hasAttachment; }
            set
            {
                _hasAttachment = value;
                OnPropertyChanged("HasAttachment");
            }
        }

        public bool IsPublic
        {
            get { return _isPublic; }
            set
            {
                _isPublic = value;
                OnPropertyChanged("IsPublic");
            }
        }

        [JsonProperty("dateCreation")]
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set
            {
                _creationDate = value;
                OnPropertyChanged("CreationDate");
            }
        }

        [JsonProperty("lastModified")]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set
            {
                _changeDate = value;
                OnPropertyChanged("ChangeDate");
            }
        }

        public string Date
        {
            get
            {
                // Formats with the standard short date pattern "d" of the current thread culture.
                return _creationDate.ToString("d", Thread.CurrentThread.CurrentCulture);
            }
        }

        /// <summary>
        /// Starts as an empty list, so callers can add attachments without a null check.
        /// </summary>
        public List<MessageAttachment> Attachments { get; set; } = new List<MessageAttachment>();

        /// <summary>
        /// Ignores read state, sender, public flag, creation date and the attachment list, so two
        /// messages that differ only in those compare equal. ChangeDate is compared after
        /// ToUniversalTime.
        /// </summary>
        public bool Equals(Message other)
        {
            if (other == null)
                return false;

            if (HasAttachment != other.HasAttachment) return false;

            if (!DateTime.Equals(ChangeDate.ToUniversalTime(), other.ChangeDate.ToUniversalTime())) return false;
            return
                    string.Equals(Subject, other.Subject) &&
                    string.Equals(Content, other.Content) &&
                    string.Equals(Key, other.Key);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so an instance of a derived type never equals
            // a Message.
            if (obj.GetType() != GetType()) return false;

            return Equals(obj as Message);
        }

        /// <summary>
        /// Hash is based on the key, so equal messages hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Key != null ? Key.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
