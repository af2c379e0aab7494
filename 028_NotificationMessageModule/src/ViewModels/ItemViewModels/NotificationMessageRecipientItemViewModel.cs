/*
 * Edits a schedule recipient, keeping its four ways of addressing the recipient mutually
 * exclusive: client, staff, rep or plain email. Each setter writes through to the wrapped model
 * and raises change notification. When the new value is set, it clears the other three through
 * their own setters, so those raise notifications too. Clearing a field to null leaves the others
 * alone, so a recipient can end up with none set.
 */
using NotificationMessageModule.Model;
using System;
using System.Linq.Expressions;
using RalreTra.ViewModels;

namespace NotificationMessageModule.ViewModels.ItemViewModels
{
    public class NotificationMessageRecipientItemViewModel : ItemViewModelBase<NotificationMessageRecipient>
    {
        public NotificationMessageRecipientItemViewModel(NotificationMessageRecipient data) : base(data)
        {
        }

        public int? ClientId
        {
            get
            {
                return Data.ClientId;
            }
            set
            {
                // Equal values return early, so no notification is raised and no clearing happens.
                // Each cascaded setter therefore runs once and stops.
                if (!object.Equals(value, ClientId))
                {
                    Data.ClientId = value;
                    RaisePropertyChanged(() => this.ClientId);

                    if (ClientId.HasValue)
                    {
                        StaffId = null;
                        RepId = null;
                        Email = null;
                    }
                }
            }
        }
        
        public int? StaffId
        {
            get
            {
                return Data.StaffId;
            }
            set
            {
                if (!object.Equals(value, StaffId))
                {
                    Data.StaffId = value;
                    RaisePropertyChanged(() => this.StaffId);

                    if (StaffId.HasValue)
                    {
                        ClientId = null;
                        RepId = null;
                        Email = null;
                    }
                }
            }
        }

        public int? RepId
        {
            get
            {
                return Data.RepId;
            }
            set
            {
                if (!object.Equals(value, RepId))
                {
                    Data.RepId = value;
                    RaisePropertyChanged(() => this.RepId);

                    if (RepId.HasValue)
                    {
                        ClientId = null;
                        StaffId = null;
                        Email = null;
                    }
                }
            }
        }
        
        public string Email
        {
            get
            {
                return Data.Email;
            }
            set
            {
                if (!object.Equals(value, Email))
                {
                    Data.Email = value;
                    RaisePropertyChanged(() => this.Email);

                    // Only null counts as unset here; an empty string still clears the three ids.
                    if (Email != null)
                    {
                        ClientId = null;
                        StaffId = null;
                        RepId = null;
                    }
                }
            }
        }
    }
}
