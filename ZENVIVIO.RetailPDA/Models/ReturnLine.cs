/*
 * Holds one line of a return: product identity, pack size, location, quantities, costs, pricing,
 * grouping and VAT details. Three constructors build it from a blank start, from explicit values,
 * or from a DataRow whose numeric columns fall back to zero when they don't parse. LoadPLUDetails
 * later overwrites it from a differently shaped row and blanks the fields that row does not carry.
 * Only PLUID and PLUDescription raise PropertyChanged, so a bound view sees changes to those two
 * and to no other property.
 */
using System;
using System.ComponentModel;
using System.Data;
using ZENVIVIO.RetailPDA;

namespace ZENVIVIO.RetailPDA.Models
{
    public class ReturnLine : IReturnLine, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the two properties whose setters raise PropertyChanged.
        /// </summary>
        private string _pluid;
        private string _pluDescription;

        /// <summary>
        /// Starts a blank line for the given return: the listed strings become empty and the listed
        /// numbers zero, while location, cost, sell price, VAT and size-description fields keep
        /// their defaults (null strings, zero numbers).
        /// </summary>
        public ReturnLine(string returnID)
        {
            ReturnID = returnID;
            PLUID = "";
            RecordID = 0;
            Units = 0.0M;
            Outers = 0.0M;
            PLUDescription = "";
            GroupID = "";
            GroupName = "";
            DepartmentID = "";            
            DepartmentName = "";
            PLUOuterSizeID = "";
            PLUBarcode = "";
            PLUTypeID = "";
            Margin = 0.0M;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, or with the caller's member name when none
        /// is passed; with no subscribers the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName]
            string propertyName = null) =>
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(propertyName));


        /// <summary>
        /// Builds a fully specified line; Margin is reset to zero rather than taken from a
        /// parameter, CaseCode is not set, and costs and prices are stored as given without
        /// rounding.
        /// </summary>
        public ReturnLine(string returnID,
            int recordID,
            string pluid,
            string pluBarcode,
            string plofCode,
            string pluDescription,
            string locationID,
            string binLocationID,
            string locationDescription,
            string binLocationDescription,            
            string pluOuterSizeID,
            string pluOuterSizeDescription,
            decimal units,
            decimal outers,
            decimal unitsInOuter,
            decimal outerCost,
            decimal oldCost,
            decimal sellPrice,            
            string groupID,
            string groupName,
            string departmentID,
            string departmentName,
            string pluTypeID,            
            int vatScaleEntryID,
            string vatPercentDescription)
        {
            ReturnID = returnID;
            RecordID = recordID;
            PLUID = pluid;
            PLUBarcode = pluBarcode;
            PLUDescription = pluDescription;
            PLUOuterSizeID = pluOuterSizeID;
            PLUOuterSizeDescription = pluOuterSizeDescription;
            LocationID = locationID;
            LocationDescription = locationDescription;
            BinLocationID = binLocationID;
            BinLocationDescription = binLocationDescription;            
            Units = units;
            Outers = outers;
            UnitsInOuter = unitsInOuter;
            OuterCost = outerCost;
            OldCost = oldCost;
            GroupID = groupID;
            GroupName = groupName;
            DepartmentID = departmentID;
            DepartmentName = departmentName;
            PLUTypeID = pluTypeID;            
            VATScaleEntryID = vatScaleEntryID;
            VATPercentDescription = vatPercentDescription;
            PLOFCode = plofCode;
            SellPrice = sellPrice;
            Margin = 0.0M;
        }

        /// <summary>
        /// DBNull columns become empty strings through ToString, so each numeric column falls back
        /// to zero when its text does not parse; costs, prices, group, department and VAT fields
        /// are not read here and keep their defaults.
        /// </summary>
        public ReturnLine(DataRow row)
        {
            ReturnID = row["ReturnID"].ToString();

            if (int.TryParse(row["RecordID"].ToString(), out int result))
            {
                RecordID = result;
            }
            else
            {
                RecordID = 0;
            }

            PLUID = row["PLUID"].ToString();
            PLUBarcode = row["PLUBarcode"].ToString();
            PLUDescription = row["PLUDescription"].ToString();
            // Trailing spaces are removed from the location and bin IDs only; the other strings
            // are kept exactly as the row returns them.
            LocationID = row["LocationID"].ToString().TrimEnd();
            BinLocationID = row["BinLocationID"].ToString().TrimEnd();
            LocationDescription = row["LocationDescription"].ToString();
            PLUOuterSizeID = row["PLUOuterSizeID"].ToString();
            PLUOuterSizeDescription = row["PLUOuterSizeDescription"].ToString();
            BinLocationDescription = row["BinLocationDescription"].ToString();
            row["Outers"].ToString();
            row["Units"].ToString();
            
            if (decimal.TryParse(row["Units"].ToString(), out decimal result1))
            {
                Units = result1;
            }
            else
            {
                Units = decimal.Zero;
            }

            // Outers is parsed as an integer before being stored as a decimal, so text such as
            // "2.5" fails and gives 0, while "3" gives 3.
            if (int.TryParse(row["Outers"].ToString(), out int result2))
            {
                Outers = result2;
            }
            else
            {
                Outers = 0M;
            }
            // The DataRow indexer returns DBNull rather than null for an empty column, and
            // DBNull.ToString() is empty, so the length test catches that case; non-numeric text
            // leaves UnitsInOuter at its default of zero.
            if (row["UnitsInOuter"] == null || row["UnitsInOuter"].ToString().Trim().Length == 0)
            {
                UnitsInOuter = 0.0M;
            }
            else if (decimal.TryParse(row["UnitsInOuter"].ToString(), out decimal result3))
            {
                UnitsInOuter = result3;
            }
        }

        /// <summary>
        /// Load the data to populate the details in this row entry
        /// </summary>
        /// <param name="row"></param>
        public void LoadPLUDetails(DataRow row)
        {
            // Reads different column names from the DataRow constructor; ReturnID, PLUID,
            // PLUBarcode, PLUTypeID, SellPrice and OldCost are left as they were.
            if (int.TryParse(row["ReturnRecordID"].ToString(), out int result))
            {
                RecordID = result;
            }
            else
            {
                RecordID = 0;
            }
            PLUDescription = row["Description"].ToString();
            PLUOuterSizeID = row["ReturnPackSize"].ToString().TrimEnd();
            // Blank or DBNull gives zero; text that is not a whole number matches neither branch,
            // so Outers keeps whatever value it already had.
            if (row["ReturnOuters"] == null || row["ReturnOuters"].ToString().Length == 0)
            {
                Outers = 0.0M;                
            }
            else if (int.TryParse(row["ReturnOuters"].ToString(), out int result1))
            {
                Outers = result1;
            }
            // Same pattern for units, but decimal parsing accepts fractions such as "1.5"; text
            // that does not parse again leaves Units unchanged.
            if (row["ReturnUnits"] == null || row["ReturnUnits"].ToString().Length == 0)
            {
                Units = 0.0M;
            }
            else if (decimal.TryParse(row["ReturnUnits"].ToString(), out decimal result2))
            {
                Units = result2;
            }
            // OuterCost changes only when ReturnCost has text; Convert.ToDecimal uses the current
            // culture and throws FormatException for non-numeric text instead of falling back.
            if (row["ReturnCost"] != null && row["ReturnCost"].ToString().Length > 0)
            {
                OuterCost = Convert.ToDecimal(row["ReturnCost"].ToString().TrimEnd());
            }            
            // Fields this row does not supply are reset to empty or zero, so nothing from an
            // earlier constructor or load remains in them.
            LocationID = "";
            LocationDescription = "";
            BinLocationID = "";
            BinLocationDescription = "";            
            PLOFCode = "";
            DepartmentID = "";
            DepartmentName = "";
            GroupID = "";
            GroupName = "";
            PLUOuterSizeDescription = "";
            CaseCode = "";
            VATPercentDescription = "";
            UnitsInOuter = 0.0M;
        }
        

        public string ReturnID { get; set; }

        public int RecordID { get; set; }

        public string Op { get; set; }

        public string PLUID
        {
            get => _pluid;
            set
            {
                _pluid = value;
                OnPropertyChanged(nameof(PLUID));
            }
        }

        public string PLUBarcode { get; set; }

        /// <summary>
        /// Item wholesale code
        /// </summary>
        public string PLOFCode { get; set; }

        public string CaseCode { get; set; }

        public string PLUDescription
        {
            get => _pluDescription;
            set
            {
                _pluDescription = value;
                OnPropertyChanged(nameof(PLUDescription));
            }
        }

        public string BinLocationID { get; set; }

        public string BinLocationDescription { get; set; }

        public string LocationID { get; set; }

        public string LocationDescription { get; set; }

        public string PLUOuterSizeID { get; set; }

        public string PLUOuterSizeDescription { get; set; }

        /// <summary>
        /// Outers and Units are held separately; nothing in this class converts one into the other
        /// using UnitsInOuter.
        /// </summary>
        public decimal Outers { get; set; }

        public decimal Units { get; set; }

        //-- the outer cost given in the scan
        public decimal OuterCost { get; set; }

        //-- the number of units given make up the outer cost
        public decimal UnitsInOuter { get; set; }

        //-- the old cost held in the app
        public decimal OldCost { get; set; }

        /// <summary>
        /// The sell price for this line.
        /// </summary>
        public decimal SellPrice { get; set; }

        /// <summary>
        /// Set to zero by the constructors and not computed from the costs or SellPrice anywhere in
        /// this class.
        /// </summary>
        public decimal Margin { get; set; }

        public string UnitID { get; set; }

        public string UserID { get; set; }

        public string Username { get; set; }

        public decimal LocStockUnits { get; set; }

        public bool IsSelected { get; set; }

        public string GroupID { get; set; }

        public string GroupName { get; set; }

        public string DepartmentID { get; set; }

        public string DepartmentName { get; set; }

        public string PLUTypeID { get; set; }

        public int VATScaleEntryID { get; set; }

        public string VATPercentDescription { get; set; }
    }
}
