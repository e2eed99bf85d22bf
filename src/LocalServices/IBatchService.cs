using System.Collections.Generic;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// Creates batches, assigns orders to them and decides when a batch closes.
    /// </summary>
    public interface IBatchService
    {
        /// <summary>
        /// Create a new batch
        /// </summary>
        Batch CreateNewBatch(bool isInProcess = false);
        /// <summary>
        /// Assign orders to a batch
        /// </summary>
        /// <param name="orderHeaderIds">Orders to Assign</param>
        int AssignToBatch(IList<int> orderHeaderIds, int? deviceId,  bool packOne = false);

        /// <summary>
        ///Determine if batch should be closed
        /// </summary>
        void CheckBatchStatus(Batch batch, bool isAssigned);

        /// <summary>
        /// Add orders to a batch and changes status
        /// </summary>
        /// <param name="orderHeaderIds"></param>
        /// <param name="batchId"></param>
        /// <param name="isPackOne"></param>
        bool AddOrdersToBatch(IEnumerable<int> orderHeaderIds, int batchId, bool isPackOne);

    }

}
