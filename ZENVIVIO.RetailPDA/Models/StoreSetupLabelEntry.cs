/*
 * Holds one shelf label entry: shelf, product, description, label type, print state, printing
 * device and new price. The constructor copies each argument into its property. Nothing ties
 * IsPrinted to DatePrinted, so a caller can set one without the other.
 */
using System;

namespace ZENVIVIO.RetailPDA.Models
{
    public class StoreSetupLabelEntry : IStoreSetupLabelEntry
    {
        private string _shelfID;
        private string _pluID;
        private string _description;
        private string _labelTypeID;
        private bool _isPrinted;
        private string _pdaUnitId;
        private DateTime? _datePrinted;
        private decimal _newPrice;

        public StoreSetupLabelEntry(string shelfID, string pluID, string description,
            string labelTypeID, bool isPrinted, DateTime? datePrinted, string pdaUnitID, decimal newPrice)
        {
            ShelfID = shelfID;
            PLUID = pluID;
            Description = description;
            LabelTypeID = labelTypeID;
            IsPrinted = isPrinted;
            DatePrinted = datePrinted;
            PDAUnitID = pdaUnitID;
            NewPrice = newPrice;
        }

        public string ShelfID
        {
            get => _shelfID;
            set => _shelfID = value;
        }

        public string PLUID
        {
            get => _pluID;
            set => _pluID = value;
        }

        public string Description
        {
            get => _description;
            set => _description = value;
        }

        public string LabelTypeID
        {
            get => _labelTypeID;
            set => _labelTypeID = value;
        }

        /// <summary>
        /// Nullable, so an entry can carry no print date at all; null is stored as given.
        /// </summary>
        public DateTime? DatePrinted
        {
            get => _datePrinted;
            set => _datePrinted = value;
        }

        public string PDAUnitID
        {
            get => _pdaUnitId;
            set => _pdaUnitId = value;
        }

        public bool IsPrinted
        {
            get => _isPrinted;
            set => _isPrinted = value;
        }

        /// <summary>
        /// Stored exactly as passed, without rounding.
        /// </summary>
        public decimal NewPrice
        {
            get => _newPrice;
            set => _newPrice = value;
        }
    }
}
