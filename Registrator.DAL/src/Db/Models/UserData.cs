/*
 * Describes one user account for JSON and a SQLite table. Login is unique, and Access is indexed
 * for lookups by access level. Copies go through the id-taking constructor, IsEqual compares every
 * field including Id, and Set overwrites every field except Id.
 */
using Newtonsoft.Json;
using SQLite;

namespace Registrator.DAL.Db.Models
{
    public class UserData : BaseData<int>, IUserData
    {
        [JsonProperty("login")]
        [UniqueAttribute]
        public string Login { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("surname")]
        public string Surname { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("access")]
        [IndexedAttribute]
        public int Access { get; set; }

        public UserData() : base() { }

        public UserData(IUserData user) : this(
            user.Id,
            user.Login,
            user.Name, 
            user.Surname,
            user.Password,
            user.Access)
        {}

        public UserData(int id, string login, string name, string surname, string password, int access):base(id) {
            Login = login;
            Name = name;
            Surname = surname;
            Password = password;
            Access = access;
        }
        /// <summary>
        /// Without an id, the implicit base() call is used. IsEqual against a stored copy of the
        /// same user therefore fails until the ids match.
        /// </summary>
        public UserData(string login, string name, string surname, string password, int access) {
            Login = login;
            Name = name;
            Surname = surname;
            Password = password;
            Access = access;
        }

        /// <summary>
        /// Strings are compared with ordinal ==, so any difference in the stored Password text,
        /// even in letter case, makes the rows unequal.
        /// </summary>
        public bool IsEqual(IUserData userData) => 
            Id == userData.Id
            && Login == userData.Login
            && Name == userData.Name
            && Surname == userData.Surname
            && Password == userData.Password
            && Access == userData.Access;

        public void Set(IUserData user) {
            Login = user.Login;
            Name = user.Name;
            Surname = user.Surname;
            Password = user.Password;
            Access = user.Access;
        }
    }
}
