/*
 * Per-account count for one ad placement, stamped with the UTC time it last changed.
 */
using System;

namespace Common.Dto {
    public class AdPlacementCloudData {
        public string AccountId { get; set; }
        public string PlacementId { get; set; }
        public int Amount { get; set; }
        public DateTime ChangedUTC { get; set; }
    }
}
