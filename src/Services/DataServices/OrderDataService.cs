/*
 * Loads order headers by id through NHibernate against SQL Server, using the DataContext
 * connection string. Each instance builds one session factory in its constructor, which every
 * lookup then shares, opening a short session per call.
 */
using NHibernate;
using NHibernate.Cfg;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using System.Configuration;

namespace TabletDirector.Services.DataServices
{
    public class OrderDataService
    {
        private ISessionFactory _sessionFactory;

        public OrderDataService()
        {
            var configuration = new Configuration();
            configuration.DataBaseIntegration(db =>
            {
                db.ConnectionString =
                    ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
                db.Driver<NHibernate.Driver.SqlClientDriver>();
                db.Dialect<NHibernate.Dialect.MsSql2005Dialect>();
            });

            // Mappings are read from the assembly containing OrderHeader.
            configuration.AddAssembly(typeof(OrderHeader).Assembly);
            _sessionFactory = configuration.BuildSessionFactory();
        }

        public OrderHeader GetOrderById(int id)
        {
            //open and close a session for each database transaction     
            using (var session = _sessionFactory.OpenSession())
            {
                // Get returns null when no row has this id.
                return session.Get<OrderHeader>(id);
            }
        }
    }
}
