/*
 * Keeps the logged user in the file-synchronizable store. Login and Logout both go through
 * ChangeLoggedUser, which saves and notifies.
 */
using System.IO;
using alroVel.Synchronization;

namespace alroVel.User
{
    public delegate void dravivioLoggedUserChangedAction(dravivioUser oldUser, dravivioUser newUser);

    /// <summary>
    /// Holds the logged user; a login or logout is stored and raises LoggedUserChanged.
    /// </summary>
    public abstract class dravivioUsersManager : dravivioFileSynchronizable
    {
        private dravivioWeakEvent<dravivioLoggedUserChangedAction> _loggedUserChanged;
        public event dravivioLoggedUserChangedAction LoggedUserChanged { add { _loggedUserChanged += value; } remove { _loggedUserChanged -= value; } }

        protected dravivioUsersManager(DirectoryInfo dataDir)
            : base(dataDir)
        {
        }

        public dravivioUser LoggedUser { get; protected set; }

        public void Login(dravivioUser user)
        {
            ChangeLoggedUser(user);
        }

        public void Logout()
        {
            ChangeLoggedUser(null);
        }

        private void ChangeLoggedUser(dravivioUser user)
        {
            var oldUser = LoggedUser;
            // Logging in the user who is already logged in, or logging out with nobody logged in,
            // returns here without saving or raising the event.
            if (oldUser == user)
                return;

            LoggedUser = user;
            // Saved before the event is raised, so handlers run after the change is stored.
            SaveWithoutSynchronization();
            // When nobody was logged in, oldUser is null; on logout, newUser is null.
            CallEvent(_loggedUserChanged, oldUser, user);
        }
    }
}
