/*
 * A plain holder for one scanned item: the kind of scan, the product code, the description, the
 * main code, the retail price and the quantity. Each value is read and written through a property
 * backed by a private field.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class CustomScan : ICustomScan
    {
        #region Fields

        private string _scanType;
        private string _pluid;
        private string _description;
        private string _mainCode;
        private decimal _retailPrice;
        private int _scanQuantity;

        #endregion


        #region Constructor

        /// <summary>
        /// Each value goes through its property unchecked, so a negative quantity or price, or a
        /// null string, is stored as given.
        /// </summary>
        public CustomScan(string scanType, string pluid, string description, string mainCode, decimal retailPrice, int scanQuantity)
        {
            ScanType = scanType;
            PLUID = pluid;
            Description = description;
            MainCode = mainCode;
            RetailPrice = retailPrice;
            ScanQuantity = scanQuantity;
        }

        #endregion

        #region Properties

        public string PLUID 
        {
            get { return _pluid; }
            set { _pluid = value; }
        }

        public string Description 
        {
            get { return _description; }
            set { _description = value; }
        }

        public string ScanType 
        {
            get { return _scanType; }
            set { _scanType = value; }
        }

        /// <summary>
        /// The price is decimal, so amounts keep exact cents with no binary floating-point
        /// rounding.
        /// </summary>
        public decimal RetailPrice 
        {
            get { return _retailPrice; }
            set { _retailPrice = value; }
        }

        public int ScanQuantity 
        {
            get { return _scanQuantity; }
            set { _scanQuantity = value; }
        }



        public string MainCode 
        {
            get { return _mainCode; }
            set { _mainCode = value; }
        }
        #endregion

    }
}
