/*
 * Compares part choices on five keys in a fixed order, and the first key that differs decides the
 * result. CompareTo can be used wherever IComparable is expected, for example when sorting a list
 * of choices. The lifecycle status comparison lives in CompareLifecycleStatus, which belongs to
 * another part of this partial class.
 */
using System;
using SupplyChain = SCH;
using Altium.Edp.SupplyChain.Contracts;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.ViewModel
{
    /// <summary>
    /// Used for sorting part choices acording to following properties:
    /// (1) Rank
    /// (2) LifeCycleStatus
    /// (3) Price
    /// (4) Stock
    /// (5) Manufacturer Name
    /// </summary>
    partial class PartChoicePriority : IComparable
    {
        private int rank;
        private SupplyChain.TSupplierLifecycleStatusID lifecycleStatus;
        private double price;
        private double stock;
        private string manufacturerName;


        public PartChoicePriority(int rank, SupplyChain.TSupplierLifecycleStatusID lifecycleStatus, double price, double stock, string manufacturerName)
        {
            this.rank = rank;
            this.lifecycleStatus = lifecycleStatus;
            this.price = price;
            this.stock = stock;
            this.manufacturerName = manufacturerName;
        }

        /// <summary>
        /// Directions per key: a higher rank compares greater, a lower price compares greater, and
        /// a higher stock compares greater. For example, equal ranks and statuses with prices 2.0
        /// and 3.0 make the 2.0 choice greater. Null or any other type makes this instance greater.
        /// Names compare culture-sensitively, with a null name ordering first.
        /// </summary>
        public int CompareTo(object obj)
        {
            PartChoicePriority other = obj as PartChoicePriority;
            if (other == null)
            {
                return 1;
            }

            if (rank != other.rank)
            {
                return rank.CompareTo(other.rank);
            }

            if (lifecycleStatus != other.lifecycleStatus)
            {
                return CompareLifecycleStatus(other.lifecycleStatus);
            }

            if (price != other.price)
            {
                return other.price.CompareTo(price);
            }

            if (stock != other.stock)
            {
                return stock.CompareTo(other.stock);
            }

            return string.Compare(manufacturerName, other.manufacturerName);
        }
    }
}
