/*
 * Builds an observable list of the stored logins for binding in a view. The constructor reads
 * maxUserIndex from the application properties and adds one entry per slot that holds a username,
 * and AddUser and RemoveUser edit the same ObservableCollection so bound views update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MelleNix
{
    public class UserListViewModel : BaseViewModel
    {
        public ObservableCollection<UserSelectionModel> Users { get; set; }

        private UserSelectionModel _selectedUser;
        /// <summary>
        /// Raises OnPropertyChanged on every set, even when the same user is assigned again.
        /// </summary>
        public UserSelectionModel SelectedUser
        {
            get => _selectedUser;
            set
            {
                _selectedUser = value;
                OnPropertyChanged(nameof(SelectedUser));
            }
        }

        public UserListViewModel()
        {
            Users = new ObservableCollection<UserSelectionModel>();

            // Get username 
            int maxUserIndex = int.Parse(Application.Current.Properties["maxUserIndex"].ToString()) + 1;
            System.Console.WriteLine("Generate user list, maximum:" + maxUserIndex.ToString());
            // Slots run from 0 to maxUserIndex inclusive: a stored maxUserIndex of 2 gives 3
            // slots, 0 to 2; the key must exist and hold an integer or the constructor throws.
            for (int i = 0; i < maxUserIndex; i++)
            {
                string username = Application.Current.Properties.TryGetValue("loginusername" + i.ToString(), out object name) ? name.ToString() : "";
                // An empty username marks a freed slot. It is skipped, but the slot index is kept
                // as UserId, so ids can have gaps.
                // A missing username (a setup without a login) reads as empty.
                if (username != "")
                {
                    Users.Add(new UserSelectionModel()
                    {
                        Username = username,
                        UserId = i
                    });
                }
            }
        }

        /// <summary>
        /// Adds without checking for an existing entry with the same UserId.
        /// </summary>
        public void AddUser(string username, int userid)
        {
            Users.Add(new UserSelectionModel()
            {
                Username = username,
                UserId = userid
            });
        }
        /// <summary>
        /// UserSelectionModel does not override Equals, so only that same instance is removed, not
        /// another with equal fields.
        /// </summary>
        public void RemoveUser(UserSelectionModel item)
        {
            Users.Remove(item);
        }
    }

    public class UserSelectionModel
    {
        public string Username { get; set; }
        public int UserId { get; set; }
        public int Id { get; set; }

        public string ImageUrl { get; set; }
    }
}
