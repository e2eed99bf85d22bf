using System.Collections.Generic;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// Decides which order details need pre-pick work and keeps the pre-pick queue filled.
    /// </summary>
    public interface IPrePickService
    {
        /// <summary>
        /// Determines if an orderdetail needs a prepick order
        /// </summary>
        /// <param name="od"></param>
        /// <returns></returns>
        bool NeedsPrePick(OrderDetail od);

        /// <summary>
        /// Appends pre-pick orders to the prepick queue as neccessary
        /// </summary>
        /// <param name="zoneIds">deprecated</param>
        /// <param name="itemId">Optional items to match.  If will add any imcompletes as well.</param>
        void BuildAvailablePrePicks(List<int> zoneIds, List<int> itemId);

        /// <summary>
        /// Resets all of the prepick order details that are in process
        /// </summary>
        void ResetPrePicks();

        /// <summary>
        /// (DEPRECATED) Sets all of the PrePickComplete and PickComplete flags to 1
        /// </summary>
        void CompleteAllPrePicks();
    }
}
