/*
 * Part of PartChoicePriority; compares this instance's lifecycleStatus field with another status
 * by a fixed order.
 */
using System;
using SCH;

namespace SingleComponentEditor.ViewModel
{
    partial class PartChoicePriority
    {
        /// <summary>
        /// Later entries compare greater, so esProduction ranks highest and esRetired lowest.
        /// </summary>
        private static readonly TSupplierLifecycleStatusID[] LifecycleStatusesByPreference =
        {
            TSupplierLifecycleStatusID.esRetired,
            TSupplierLifecycleStatusID.esObsolete,
            TSupplierLifecycleStatusID.esEOL,
            TSupplierLifecycleStatusID.esEOLAnnounced,
            TSupplierLifecycleStatusID.esNotRecommendedForNewDesigns,
            TSupplierLifecycleStatusID.eSL_UNKNOWN,
            TSupplierLifecycleStatusID.esNewProduct,
            TSupplierLifecycleStatusID.esProduction
        };

        /// <summary>
        /// Compares the two array positions. For example, esProduction at 7 against esEOL at 2
        /// gives a positive result. A status missing from the array gets index -1 and ranks below
        /// every listed status.
        /// </summary>
        private int CompareLifecycleStatus(TSupplierLifecycleStatusID otherLifecycleStatus)
        {
            return Array.IndexOf(LifecycleStatusesByPreference, lifecycleStatus)
                .CompareTo(Array.IndexOf(LifecycleStatusesByPreference, otherLifecycleStatus));
        }
    }
}
