/*
 * Holds one row's list of users and raises a change notification for Users when the list is
 * replaced, but not when its contents change.
 */
using System.Collections.Generic;
using TorteZa.ViewModels;

namespace TorteZa.Models
{
    public class UserPhotoRow : BaseViewModel
    {
        private List<UserV1> _users;

        public List<UserV1> Users
        {
            get { return this._users; }
            set
            {
                this._users = value;
                base.OnPropertyChanged("Users");
            }
        } 
    }
}
