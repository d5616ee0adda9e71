/*
 * Carries one line of a stock transfer: product identity, location and bin, ordered and delivered
 * quantities, costs, grouping and VAT details. It can be built empty for a transfer, from
 * individual values, or from a data row, and each route fills a different set of properties.
 * Anything a route does not set stays null for strings and zero for numbers. The data row route
 * accepts rows from differently shaped queries by falling back to other column names and turning
 * unparsable numbers into zero.
 */
using ZENVIVIO.RetailPDA.Helpers;
using System;

namespace ZENVIVIO.RetailPDA.Models
{
    public class TransferLine : ITransferLine
    {
        /// <summary>
        /// Starts a blank line for the given transfer: identifiers and descriptions become empty
        /// strings and quantities zero, while location, bin, cost and VAT entry fields are left
        /// unset.
        /// </summary>
        public TransferLine(string transferID)
        {
            TransferID = transferID;
            PLUID = "";
            RecordID = 0;
            Units = 0.0m;
            Outers = 0.0m;
            DeliveredUnits = 0.0m;
            DeliveredOuters = 0.0m;
            PLUDescription = "";
            GroupID = "";
            GroupName = "";
            DepartmentID = "";
            DepartmentName = "";
            PLUOuterSizeID = "";
            PLUBarcode = "";
            PLUTypeID = "";
            VATPercentage = 0.0m;
        }

        /// <summary>
        /// Copies each argument into its property; outerCost is stored in Cost, and VATPercentage
        /// is not among the arguments, so it stays zero.
        /// </summary>
        public TransferLine(string transferID, int recordID, string pluid, string pluBarcode, string plofCode, string pluDescription,
            string locationID, string binLocationID, string locationDescription, string binLocationDescription, 
            string pluOuterSizeID, string pluOuterSizeDescription, decimal units, decimal outers, decimal deliveredUnits, decimal deliveredOuters, decimal unitsInOuter, decimal outerCost, decimal oldCost, decimal sellPrice, string groupID, string groupName, 
            string departmentID, string departmentName, string pluTypeID, int vatScaleEntryID, string vatPercentDescription)
        {
            TransferID = transferID;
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
            DeliveredUnits = deliveredUnits;
            DeliveredOuters = deliveredOuters;
            UnitsInOuter = unitsInOuter;
            Cost = outerCost;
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
        }

        /// <summary>
        /// Numeric text is parsed with the current culture, and every column read outside a try
        /// block must exist, since the DataRow indexer throws for an unknown column name.
        /// </summary>
        public TransferLine(System.Data.DataRow row)
        {
            TransferID = row["TransferID"].ToString();

            // The record number comes from TransferRecordID when reading that column succeeds; if
            // it throws, RecordID is read instead, and in either case text that is not a whole
            // number gives 0.
            try
            {
                int i;
                if (Int32.TryParse(row["TransferRecordID"].ToString(), out i))
                {
                    RecordID = i;
                }
                else
                {
                    RecordID = 0;
                }
                
            } catch (Exception)
            {
                int j;
                if (Int32.TryParse(row["RecordID"].ToString(), out j))
                {
                    RecordID = j;
                }
                else
                {
                    RecordID = 0;
                }
            }

            PLUID = row["PLUID"].ToString();
            PLUBarcode = row["PLUBarcode"].ToString();
            PLUDescription = row["PLUDescription"].ToString();
            
            PLUOuterSizeID = row["PLUOuterSizeID"].ToString();
            try
            {
                // DefPLUOuterSizeID, when it can be read, supplies the outer size description;
                // otherwise the PLUOuterSizeDescription column is used.
                PLUOuterSizeDescription = row["DefPLUOuterSizeID"].ToString();
            }
            catch(Exception)
            {
                PLUOuterSizeDescription = row["PLUOuterSizeDescription"].ToString();
            }

            row["Outers"].ToString();
            row["Units"].ToString();


            Decimal d;

            // An empty or DBNull cell gives an empty string, which fails to parse and yields zero.
            if (Decimal.TryParse(row["Units"].ToString(), out d))
            {
                Units = d;
            } else
            {
                Units = Decimal.Zero;
            }

            int i2;
            // Outers is parsed as a whole number: "3" gives 3, while "2.5" or an empty cell fails
            // and gives zero.
            if (Int32.TryParse(row["Outers"].ToString(), out i2))
            {
                Outers = i2;
            }
            else
            {
                Outers = Decimal.Zero;
            }

            // Unlike Units and Outers there is no else branch; a failed parse leaves the delivered
            // figures at their default of zero.
            if (Decimal.TryParse(row["DeliveredUnits"].ToString(), out d))
            {
                DeliveredUnits = d;
            }
            if (Decimal.TryParse(row["DeliveredOuters"].ToString(), out d))
            {
                DeliveredOuters = d;
            }

            // A DBNull cell converts to an empty string, so the length check covers missing
            // values; a non-empty value that fails to parse also leaves UnitsInOuter at zero.
            if (row["UnitsInOuter"] == null || row["UnitsInOuter"].ToString().Trim().Length == 0)
            {
                UnitsInOuter = 0.0m;
            }
            else if (Decimal.TryParse(row["UnitsInOuter"].ToString(), out d))
            {
                UnitsInOuter = d;
            }        
        }

        public string TransferID { get; set; }
        public int RecordID { get; set; }
        /// <summary>
        /// Op, CaseCode, UnitID, UserID, Username, LocStockUnits and IsSelected are set by no
        /// constructor here.
        /// </summary>
        public string Op { get; set; }
        public string PLUID { get; set; }
        public string PLUBarcode { get; set; }
        public string PLOFCode { get; set; }
        public string CaseCode { get; set; }
        public string PLUDescription { get; set; }
        public string BinLocationID { get; set; }
        public string BinLocationDescription { get; set; }
        public string LocationID { get; set; }
        public string LocationDescription { get; set; }
        public string PLUOuterSizeID { get; set; }
        public string PLUOuterSizeDescription { get; set; }
        public decimal Outers { get; set; }
        public decimal Units { get; set; }
        public decimal DeliveredOuters { get; set; }
        public decimal DeliveredUnits { get; set; }
        public decimal Cost { get; set; }
        public decimal UnitsInOuter { get; set; }
        public decimal OldCost { get; set; }
        public decimal SellPrice { get; set; }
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
        public decimal VATPercentage { get; set; }
    }
}
