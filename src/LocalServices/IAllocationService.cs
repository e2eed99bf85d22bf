using System.Collections.Generic;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// Allocation contract for batches, orders and order details; each allocate call returns the
    /// detail ids still unallocated for lack of stock.
    /// </summary>
    public interface IAllocationService
    {
        /// <summary>
        /// Allocates all open orders in a batch
        /// </summary>
        /// <param name="batchId">The batch Id to allocate</param>
        /// <returns>IEnumerable&lt;int&gt; - A list of order details ids that remain unallocated due to out-of-stock</returns>
        IEnumerable<int> AllocateBatch(int batchId);

        /// <summary>
        /// Allocates all eligable order lines within an order
        /// </summary>
        /// <param name="orderHeaderId">The order to allocate</param>
        /// <returns>IEnumerable&lt;int&gt; - A list of order details ids that remain unallocated due to out-of-stock</returns>
        IEnumerable<int> AllocateOrder(int orderHeaderId);

        /// <summary>
        /// Allocates all eligable order details within an order. (Order details withmust be in the 'no inventory' state.
        /// </summary>
        /// <param name="orderHeaderId">The order to allocate</param>
        /// <returns>IEnumerable&lt;int&gt; - A list of order details ids that remain unallocated due to out-of-stock</returns>
        IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds);

        /// <summary>
        /// Unallocates all open orders and allocates all eleigable orders for the supplied batch
        /// </summary>
        /// <param name="batchId">The batch to reallocate</param>
        /// <returns>IEnumerable&lt;int&gt; - A list of order details ids that remain unallocated due to out-of-stock</returns>
        IEnumerable<int> ReallocateBatch(int batchId);

        /// <summary>
        /// Unallocates all open orders and allocates all eleigable orders for the supplied order
        /// </summary>
        /// <param name="orderHeaderId">The batch to reallocate</param>
        /// <returns>IEnumerable&lt;int&gt; - A list of order details ids that remain unallocated due to out-of-stock</returns>
        IEnumerable<int> ReallocateOrder(int orderHeaderId);

        /// <summary>
        /// Unallocates all open orders in a batch but does not reallocate
        /// </summary>
        /// <param name="batchId">The batch to unallocate</param>
        void UnallocateBatch(int batchId);

        /// <summary>
        /// Unallocates all open orders in an order but does not reallocate
        /// </summary>
        /// <param name="batchId">The batch to unallocate</param>
        void UnallocateOrder(int orderHeaderId);

        /// <summary>
        /// Unallocates orders that are open based on a list of order detail
        /// </summary>
        /// <param name="ids"></param>
        void UnallocatePartial(IEnumerable<int> ids);

        /// <summary>
        /// Return the first dummy location for split assignments
        /// </summary>
        /// <returns></returns>
        int GetDummyLocationId();
        
    }
}
