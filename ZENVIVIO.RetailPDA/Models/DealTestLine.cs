/*
 * Holds one product row of a deal test: PLU ID, description, quantity and record ID. The
 * parameterless constructor gives empty strings and quantity 1, two constructors copy the PLUID
 * and Description columns of a DataRow, and one takes plain values. The DataRow-only constructor
 * leaves Quantity at 0, and no constructor sets RecordID.
 */
using System.Data;

namespace ZENVIVIO.RetailPDA.Models
{
    public class DealTestLine : IDealTest
    {
        public DealTestLine( )
        {
            TestPLUID ="";
            TestProductDescription ="";
            Quantity = 1;
        }
        public DealTestLine( DataRow row, int Quantity)
        {
            TestPLUID = row["PLUID"].ToString();
            TestProductDescription =row["Description"].ToString();
            this.Quantity = Quantity;
        }

        public DealTestLine(DataRow row)
        {
            TestPLUID = row["PLUID"].ToString();
            TestProductDescription = row["Description"].ToString();
        }

        public DealTestLine( string Pluid, string PluDescription, int Quantity)
        {
            TestPLUID = Pluid;
            TestProductDescription = PluDescription;
            this.Quantity = Quantity;
        }

        public int Quantity { get; set; }
        public string TestPLUID { get; set; }
        public string TestProductDescription { get; set; }
        public int RecordID { get; set; }

    }
}
