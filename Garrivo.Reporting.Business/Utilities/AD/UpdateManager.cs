using System;
using System.Linq;
using Garrivo.Reporting.Model;
using Garrivo.Stubs;

namespace Garrivo.Reporting.Business.Utilities.AD
{
    /// <summary>
    /// Making it updates the full names of the users with UpdateEnabled from the directory.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        private readonly TSLDbContext _context = new TSLDbContext();

        public UpdateManager()
        {
            foreach (var user in _context.Users.Where(u => u.UpdateEnabled).ToList())
            {
                var fullName = LocalAccounts.FindFullName(user.Username);
                if (fullName != null)
                {
                    user.FullName = fullName;
                }
            }
            _context.SaveChanges();
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
