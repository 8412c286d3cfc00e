/*
 * Row type of the Users table and a small gateway for it, in which each call opens its own context
 * and saves any write at once. Analyzer2 calls Insert and then GetByUsername to learn the UserID
 * of a newly seen user.
 */
using System.Linq;
using Garrivo.Reporting.Model;

namespace Garrivo.Reporting.Business.Data.TerminalServicesLog
{
    public class UsersRow
    {
        public int UserID { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public bool LoggingEnabled { get; set; }
        public bool UpdateEnabled { get; set; }
        public string Domain { get; set; }
        public string Email { get; set; }
        public int RoleID { get; set; }
    }

    public class Users
    {
        public UsersRow GetByUsername(string username)
        {
            using (var context = new TSLDbContext())
            {
                // Returns null when no user has this name.
                return context.Users.FirstOrDefault(u => u.Username == username);
            }
        }

        public void Insert(string username, string firstName, string lastName, string fullName, bool loggingEnabled, bool updateEnabled, string domain, string email, int roleID)
        {
            using (var context = new TSLDbContext())
            {
                // UserID is left at 0 so the database generates it on insert.
                context.Users.Add(new UsersRow
                {
                    Username = username,
                    FirstName = firstName,
                    LastName = lastName,
                    FullName = fullName,
                    LoggingEnabled = loggingEnabled,
                    UpdateEnabled = updateEnabled,
                    Domain = domain,
                    Email = email,
                    RoleID = roleID
                });
                context.SaveChanges();
            }
        }

        public void Update(UsersRow row)
        {
            using (var context = new TSLDbContext())
            {
                // Update marks every column as modified, so a row read in another context is
                // written in full.
                context.Users.Update(row);
                context.SaveChanges();
            }
        }
    }
}
