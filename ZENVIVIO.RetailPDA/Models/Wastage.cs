/*
 * Records one wastage event: which product was written off, where, when, how many units, why and
 * by whom. It is built either from a data row, where unparsable dates and quantities fall back to
 * fixed defaults, or from explicit values. Every property is a plain field-backed getter and
 * setter with no validation, so values can be changed freely after construction.
 */
using System;

namespace ZENVIVIO.RetailPDA.Models
{
    public class Wastage : IWastage
    {
        /// <summary>
        /// Maps row columns onto properties; the product description comes from the Description
        /// column and the user from UserName. UnitID and LabelBarcode are not read from the row and
        /// stay null.
        /// </summary>
        public Wastage(System.Data.DataRow row)
        {
            SiteID = row["SiteID"].ToString();
            LocationID = row["LocationID"].ToString();
            BinLocationID = row["BinLocationID"].ToString();
            PLUID = row["PLUID"].ToString();
            PLUBarcode = row["PLUBarcode"].ToString();
            PLUDescription = row["Description"].ToString();

            DateTime d;
            // A missing or unreadable timestamp becomes DateTime.MinValue instead of throwing, so
            // a caller can detect it by comparing against that value.
            if(DateTime.TryParse(row["WastageDateTime"].ToString(), out d))
            {
                WastageDateTime = d;
            } else
            {
                WastageDateTime = DateTime.MinValue;
            }
            

            decimal i;
            // Units are parsed as a decimal with the current culture, so "1.5" gives 1.5 where the
            // culture uses a dot separator; an empty or DBNull cell gives zero.
            if (decimal.TryParse(row["WastageUnits"].ToString(), out i))
            {
                WastageUnits = i;
            } else
            {
                WastageUnits = decimal.Zero;
            }
            
            WastageReason = row["WastageReason"].ToString();
            Username = row["UserName"].ToString();
        }

        /// <summary>
        /// Takes every field except LabelBarcode, which stays null until set through its property;
        /// unlike the row constructor, this one also stores UnitID.
        /// </summary>
        public Wastage(string siteID, string locationID, string binLocationID, string pluid, string pluBarcode, string pluDescription, DateTime wastageDateTime, decimal wastageUnits, string wastageReason, string userName, string unitID)
        {
            SiteID = siteID;
            LocationID = locationID;
            BinLocationID = binLocationID;
            PLUID = pluid;
            PLUBarcode = pluBarcode;
            PLUDescription = pluDescription;
            WastageDateTime = wastageDateTime;
            WastageUnits = wastageUnits;
            WastageReason = wastageReason;
            Username = userName;
            UnitID = unitID;
        }

        private string _siteId;
        private string _locationId;
        private string _binLocationId;
        private string _pluId;
        private string _pluBarcode;
        private string _pluDescription;
        private DateTime _wastageDateTime;
        private decimal _wastageUnits;
        private string _wastageReason;
        private string _username;
        private string _unitId;
        private string _labelBarcode;

        public string SiteID
        {
            get
            {
                return _siteId;
            }
            set
            {
                _siteId = value;
            }
        }

        public string LocationID
        {
            get
            {
                return _locationId;
            }
            set
            {
                _locationId = value;
            }
        }

        public string BinLocationID
        {
            get
            {
                return _binLocationId;
            }
            set
            {
                _binLocationId = value;
            }
        }

        public string PLUID
        {
            get
            {
                return _pluId;
            }
            set
            {
                _pluId = value;
            }
        }

        public string PLUBarcode
        {
            get
            {
                return _pluBarcode;
            }
            set
            {
                _pluBarcode = value;
            }
        }

        public string LabelBarcode
        {
            get
            {
                return _labelBarcode;
            }
            set
            {
                _labelBarcode = value;
            }
        }

        public string PLUDescription
        {
            get
            {
                return _pluDescription;
            }
            set
            {
                _pluDescription = value;
            }
        }

        /// <summary>
        /// DateTime is a value type, so this is never null; DateTime.MinValue marks a row whose
        /// timestamp could not be parsed.
        /// </summary>
        public DateTime WastageDateTime
        {
            get
            {
                return _wastageDateTime;
            }
            set
            {
                _wastageDateTime = value;
            }
        }

        /// <summary>
        /// There is no sign or range check, so zero or negative units are stored as given.
        /// </summary>
        public decimal WastageUnits
        {
            get
            {
                return _wastageUnits;
            }
            set
            {
                _wastageUnits = value;
            }
        }

        public string WastageReason
        {
            get
            {
                return _wastageReason;
            }
            set
            {
                _wastageReason = value;
            }
        }

        public string UnitID
        {
            get
            {
                return _unitId;
            }
            set
            {
                _unitId = value;
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }
    }
}
