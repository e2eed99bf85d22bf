using System.Collections.Generic;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models
{
    /// <summary>
    /// Repository for the queue tables. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IQueueRepository<T> where T:IEntity
    {
        /// <summary>
        /// Implementations expose the queue records of type T for reading; changes go through Add,
        /// Delete and Update.
        /// </summary>
        IEnumerable<T> QueueRecords { get; }

        void Add(T entity);

        void Delete(T entity);

        void Update(T entity);

        /// <summary>
        /// Looks up a single queue record by its id.
        /// </summary>
        T FindById(int id);
    }
}
