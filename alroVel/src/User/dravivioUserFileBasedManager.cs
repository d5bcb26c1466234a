using System.IO;
using Newtonsoft.Json;

namespace alroVel.User
{
    /// <summary>
    /// Keeps the logged user as JSON in Users/LoggedUser.json under the data folder and restores
    /// it at construction; a logout deletes the file.
    /// </summary>
    public class dravivioUserFileBasedManager : dravivioUsersManager
    {
        private const string LoggedUserFile = "LoggedUser.json";

        public dravivioUserFileBasedManager()
            : base(dravivioApplicationBackend.CreateUserDataSubdir())
        {
            var file = LoggedUserFileInfo();
            if (file.Exists)
                LoggedUser = JsonConvert.DeserializeObject<dravivioUser>(File.ReadAllText(file.FullName));
        }

        protected override void Save()
        {
            var file = LoggedUserFileInfo();
            if (LoggedUser == null)
                file.Delete();
            else
                File.WriteAllText(file.FullName, JsonConvert.SerializeObject(LoggedUser));
        }

        private FileInfo LoggedUserFileInfo()
        {
            return new FileInfo(Path.Combine(DataDir.FullName, LoggedUserFile));
        }
    }
}
