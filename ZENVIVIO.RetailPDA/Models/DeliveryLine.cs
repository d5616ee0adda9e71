/*
 * Holds one product line of a delivery with its quantities, free and ordered amounts, costs,
 * location and product details. A line is built blank for a delivery ID, from a history row that
 * reads every column plus a few optional order columns, or from a price check. LoadPLUDetails then
 * overwrites an existing line with the delivery columns of a product row and resets its location,
 * group, department and pack fields. Every constructor sets IsDeliveryLineDel to true, and the
 * placeholder location codes "LOC1" and "BLOC1" are used wherever no location comes from data.
 */
using System;
using Newtonsoft.Json;
using System.Data;

namespace ZENVIVIO.RetailPDA.Models
{
    public class DeliveryLine : IDeliveryLine
    {
       

        /// <summary>
        /// Zeroed quantities and costs use new decimal(0, 0, 0, false, 1), which is zero with one
        /// decimal place, and UnitsInOuter starts at 1. PLUOuterSizeDescription, CaseCode and
        /// VATPercentDescription are not set here and stay null.
        /// </summary>
        public DeliveryLine(string deliveryID)
        {
            DeliveryID = deliveryID;
            PLUID = "";
            RecordID = 0;
            Units = new decimal(0, 0, 0, false, 1);
            Outers = new decimal(0, 0, 0, false, 1);
            PLUDescription = "";
            GroupID = "";
            GroupName = "";
            DepartmentID = "";
            DepartmentName = "";
            BinLocationID = "BLOC1";
            BinLocationDescription = "BLOC1";
            LocationID = "LOC1";
            LocationDescription = "LOC1";
            PLUOuterSizeID = "";
            UnitsInOuter = 1;
            PLUBarcode = "";
            PLOFCode = "";
            PLUTypeID = "";
            FreeUnits = new decimal(0, 0, 0, false, 1);
            OrderOuters = new decimal(0, 0, 0, false, 1);
            OrderUnits = new decimal(0, 0, 0, false, 1);
            FreeOuters = new decimal(0, 0, 0, false, 1);
            IsPrinted = false;
            BatchNo = 0;
            DeliveryCost = new decimal(0, 0, 0, false, 1);
            OnDelivery = false;
            OnOrder = false;
            OrderPLUOuterSizeID = "";
            OrderCost = new decimal(0, 0, 0, false, 1);
            OrderID = "";
            IsDeliveryLineDel = true;
        }

        /// <summary>
        /// Constructor for use in History Delivery Enquiry
        /// </summary>
        /// <param name="row"></param>
        public DeliveryLine(DataRow row)
        {
            // Columns up to OrdUnits are read unconditionally, so each must exist in the row's
            // table or DataRow indexing throws ArgumentException. The order, OnDelivery and
            // OnOrder columns further down are checked with Columns.Contains first.
            DeliveryID = row["DeliveryID"].ToString();

            if (Int32.TryParse(row["RecordID"].ToString(), out var RecordID))
            {
                this.RecordID = RecordID;
            }
            else
            {
                this.RecordID = 0;
            }

            PLUID = row["PLUID"].ToString();
            PLUBarcode = row["PLUBarcode"].ToString();
            PLUDescription = row["PLUDescription"].ToString();
            PLOFCode = row["PLOFCode"].ToString();

            // Outers, FreeOuters and OrdOuters are parsed as Int32, so a stored value with a
            // decimal part such as "2.00" fails and becomes zero, whereas the unit and cost
            // columns are parsed as decimal.
            if (Int32.TryParse(row["Outers"].ToString(), out var Outers))
            {
                this.Outers = Outers;
            }
            else
            {
                this.Outers = decimal.Zero;
            }

            if (decimal.TryParse(row["Units"].ToString(), out var Units))
            {
                this.Units = Units;
            }
            else
            {
                this.Units = decimal.Zero;
            }

            if (Int32.TryParse(row["FreeOuters"].ToString(), out var FreeOuters))
            {
                this.FreeOuters = FreeOuters;
            }
            else
            {
                this.FreeOuters = decimal.Zero;
            }

            if (decimal.TryParse(row["FreeUnits"].ToString(), out var FreeUnits))
            {
                this.FreeUnits = FreeUnits;
            }
            else
            {
                this.FreeUnits = decimal.Zero;
            }

            if (decimal.TryParse(row["Cost"].ToString(), out var DeliveryCost))
            {
                this.DeliveryCost = DeliveryCost;
            }
            else
            {
                this.DeliveryCost = decimal.Zero;
            }

            BinLocationID = row["BinLocationID"].ToString();
            BinLocationDescription = row["BinLocationDescription"].ToString();
            LocationID = row["LocationID"].ToString();
            LocationDescription = row["LocationDescription"].ToString();
            PLUOuterSizeID = row["PLUOuterSizeID"].ToString();
            PLUOuterSizeDescription = row["PLUOuterSizeDescription"].ToString();
           
            // An unparsable VAT scale entry becomes 0. The VATPercentage column is kept as display
            // text and is not parsed.
            if (Int32.TryParse(row["VATScaleEntryID"].ToString(), out var vATScaleEntryID))
            {
                VATScaleEntryID = vATScaleEntryID;
            }
            else
            {
                VATScaleEntryID = 0;
            }

            VATPercentDescription = row["VATPercentage"].ToString();
            
            // A missing or unparsable pack size falls back to one unit per outer rather than zero.
            if (decimal.TryParse(row["UnitsInOuter"].ToString(), out var UnitsInOuter))
            {
                this.UnitsInOuter = UnitsInOuter;
            }
            else
            {
                this.UnitsInOuter = decimal.One;
            }

            CaseCode = row["CaseCode"].ToString();
            GroupID = row["GroupID"].ToString();
            GroupName = row["GroupDescription"].ToString();
            DepartmentID = row["DepartmentID"].ToString();
            DepartmentName = row["DepartmentDescription"].ToString();

            if (Int32.TryParse(row["OrdOuters"].ToString(), out var OrderOuters))
            {
                this.OrderOuters = OrderOuters;
            }
            else
            {
                this.OrderOuters = decimal.Zero;
            }

            if (decimal.TryParse(row["OrdUnits"].ToString(), out var OrderUnits))
            {
                this.OrderUnits = OrderUnits;
            }
            else
            {
                this.OrderUnits = decimal.Zero;
            }

            // When present, these optional columns override the OrdOuters and OrdUnits values read
            // above. For example, OrdOuters "3" with a null OrderOuters ends as 0, and a
            // non-numeric value makes decimal.Parse throw FormatException.
            if (row.Table.Columns.Contains("OrderOuters"))
            {
                this.OrderOuters = row.IsNull("OrderOuters") ? decimal.Zero :
                                                         decimal.Parse(row["OrderOuters"].ToString());
            }
            if (row.Table.Columns.Contains("OrderUnits"))
            {
                this.OrderUnits = row.IsNull("OrderUnits") ? decimal.Zero :
                                                         decimal.Parse(row["OrderUnits"].ToString());
            }
            // A DBNull flag reads as false. Any other text must be "True" or "False", or
            // Boolean.Parse throws FormatException.
            if (row.Table.Columns.Contains("OnDelivery"))
            {
                OnDelivery = !row.IsNull("OnDelivery") && Boolean.Parse(row["OnDelivery"].ToString());
            }
            if (row.Table.Columns.Contains("OnOrder"))
            {
                OnOrder = !row.IsNull("OnOrder") && Boolean.Parse(row["OnOrder"].ToString());
            }

            if (row.Table.Columns.Contains("OrderCost"))
            {
                OrderCost = row.IsNull("OrderCost") ? new decimal(0, 0, 0, false, 1) :
                                               decimal.Parse(row["OrderCost"].ToString());
            }

            if (row.Table.Columns.Contains("OrderPLUOuterSizeID"))
            {
                OrderPLUOuterSizeID = row["OrderPLUOuterSizeID"].ToString();
            }
            IsDeliveryLineDel = true;
        }


		/// <summary>
		/// Constructor to create a Delivery Line from PriceCheck
		/// </summary>
		/// <param name="pc"></param>
		public DeliveryLine(string strDeliveryID, IPriceCheck pc)
        {
            // PLUBarcode is copied from pc.PLUID, not from a barcode field. Quantities stay at
            // their default 0, and the location descriptions, GroupID and DepartmentID stay null,
            // unlike in the blank constructor, which fills them.
            DeliveryID = strDeliveryID;
            PLUID = pc.PLUID;
            PLUBarcode = pc.PLUID;
            PLUDescription = pc.Description;
            PLOFCode = pc.PLOFCode;
            DeliveryCost = pc.Cost;
            BinLocationID = "BLOC1";
            LocationID = "LOC1";
            PLUOuterSizeID = pc.PLUOuterSizeID;
            UnitsInOuter = pc.UnitsInOuter;
            GroupName = pc.GroupDesc;
            DepartmentName = pc.DepartmentDesc;
            IsDeliveryLineDel = true;
        }

    /// <summary>
    /// Refreshes an existing line from a product lookup row whose quantity and cost columns carry a
    /// Delivery prefix. An empty DeliveryOuters or DeliveryUnits sets zero, but a non-empty value
    /// that fails to parse leaves the previous Outers or Units untouched. DeliveryOuters must also
    /// be a whole number, so "1.5" keeps the old value. The row's cost goes to OuterCost, not
    /// DeliveryCost.
    /// </summary>
    public void LoadPLUDetails(DataRow row)
        {
            if (Int32.TryParse(row["DeliveryRecordID"].ToString(), out var RecordID))
            {
                this.RecordID = RecordID;
            }
            else
            {
                this.RecordID = 0;
            }

            PLUDescription = row["Description"].ToString();
            PLUOuterSizeID = row["DeliveryPackSize"].ToString().TrimEnd();

           // DataRow returns DBNull.Value rather than null for an empty cell, and its ToString is
           // "", so the Length test is what catches missing values.
           if (row["DeliveryOuters"] == null || row["DeliveryOuters"].ToString().Length == 0)
            {
                Outers = new decimal(0, 0, 0, false, 1);
            }
            else
            {

                if (Int32.TryParse(row["DeliveryOuters"].ToString(), out var Outers))
                {
                    this.Outers = Outers;
                }

           }

            if (row["DeliveryUnits"] == null || row["DeliveryUnits"].ToString().Length == 0)
            {
                Units = new decimal(0, 0, 0, false, 1);
            }
            else
            {
                if (decimal.TryParse(row["DeliveryUnits"].ToString(), out var Units))
                {
                    this.Units = Units;
                }
            }

            if (row["DeliveryCost"] != null && row["DeliveryCost"].ToString().Length > 0)
            {
                // Convert.ToDecimal throws FormatException on non-numeric cost text, and an empty
                // cost leaves OuterCost as it was.
                OuterCost = Convert.ToDecimal(row["DeliveryCost"].ToString().TrimEnd());
            }
            LocationID = "LOC1";
            LocationDescription = "LOC1";
            BinLocationID = "BLOC1";
            BinLocationDescription = "BLOC1";
            PLOFCode = "";
            DepartmentID = "";
            DepartmentName = "";
            GroupID = "";
            GroupName = "";
            PLUOuterSizeDescription = "";
            CaseCode = "";
            VATPercentDescription = "";
            // UnitsInOuter is reset to zero, shown as 0.0, not to the 1 that the blank constructor
            // uses.
            UnitsInOuter = new decimal(0, 0, 0, false, 1);
        }




        public string DeliveryID { get; set; }
        public int RecordID { get; set; }
        public string Op { get; set; }
        public string PLUID { get; set; }
        public string PLUBarcode { get; set; }
        public string PLOFCode { get; set; }
        public string CaseCode {get;set;}
        public string PLUDescription { get; set; }
        public string BinLocationID { get; set; }
        public string BinLocationDescription { get; set; }
        public string LocationID { get; set; }
        public string LocationDescription { get; set; }
        public string PLUOuterSizeID { get; set; }
        public string PLUOuterSizeDescription { get; set; }
        public decimal UnitsInOuter { get; set; }
        public decimal Outers { get; set; }
        public decimal Units { get; set; }
        /// <summary>
        /// Set by LoadPLUDetails from the DeliveryCost column; the constructors leave it at zero.
        /// </summary>
        public decimal OuterCost { get; set; }
        public decimal OldCost { get; set; }
        public decimal SellPrice { get; set; }
        public string UnitID { get; set; }
        public string UserID { get; set; }
        public string Username { get; set; }
        public decimal LocStockUnits { get; set; } // Setting the Location Stock
        public bool IsSelected { get; set; }
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public string DepartmentID { get; set; }
        public string DepartmentName { get; set; }
        public string PLUTypeID { get; set; }
        public int VATScaleEntryID { get; set; }
        public string VATPercentDescription { get; set; }
        
        public decimal FreeOuters { get; set; }
        public decimal FreeUnits { get; set; }

        public decimal OrderOuters { get; set; }
        public decimal OrderUnits { get; set; }

        public bool IsPrinted { get; set; }
        public int BatchNo { get; set; }
        /// <summary>
        /// Filled from the Cost column of a history row or from the price check's cost.
        /// </summary>
        public decimal DeliveryCost { get; set; }

        public bool OnDelivery { get; set; }
        public bool OnOrder { get; set; }
        public string OrderPLUOuterSizeID { get; set; }
        public decimal OrderCost { get; set; }
        public string OrderID { get; set; }
        public bool IsDeliveryLineDel { get; set; }
    }
}
