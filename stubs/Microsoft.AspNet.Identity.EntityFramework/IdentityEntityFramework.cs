// Stand-in for Microsoft.AspNet.Identity.EntityFramework (not served here): users kept in the
// AspNetUsers table through Entity Framework 6.
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser : IUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
        }

        public IdentityUser(string userName) : this()
        {
            UserName = userName;
        }

        [Key]
        public virtual string Id { get; set; }

        [Required]
        public virtual string UserName { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public virtual IDbSet<TUser> Users { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Only users are mapped here, while ASP.NET Identity's context also maps roles, user
            // roles, claims and logins to their AspNet tables.
            modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
        }
    }

    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            Context = context;
        }

        public DbContext Context { get; private set; }

        public IQueryable<TUser> Users
        {
            get { return Context.Set<TUser>(); }
        }

        public TUser FindById(string userId)
        {
            return userId == null ? null : Context.Set<TUser>().Find(userId);
        }
    }
}
