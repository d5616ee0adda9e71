/*
 * Holds one deal or promotion check, filled by one of three constructors that each set a different
 * subset of fields: a summary with promotion IDs, description and price; a full PLU deal whose
 * date strings are cut to their first ten characters and whose quantity string is converted to an
 * int; or a description with a list of test lines. Price is stored as given and reformatted to two
 * decimal places each time it is read, and NameSort turns PLUID into an upper-case sort key. No
 * constructor sets LineCount or AllLines, so they stay 0 and null until assigned.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZENVIVIO.RetailPDA.Models
{
    public class DealCheck : IDealCheck
    {

        string _pluid;
        string _description;
        string _matchType;
        string _startDate;
        string _endDate;
        string _internalPromotionId;
        string _promotionId;
        string _price;

        int _lineCount;
        List<DealTestLine> _testLines;
        List<DealTestLine> _allLines;
        string _dealType;

        int _quantity;


        public DealCheck(string internalPromotionId, string promotionId, string description, string price )
        {
            InternalPromotionId = internalPromotionId;
            PromotionId = promotionId;
            Description = description;
            Price = price;

        }


        /// <summary>
        /// Expects startDate and endDate to hold at least ten characters; a shorter string makes
        /// Substring throw ArgumentOutOfRangeException and a null one throws
        /// NullReferenceException, so construction fails.
        /// </summary>
        public DealCheck(string internalPromotionId, string pluid, string description, string startDate, string endDate, string price, string dealType, string matchType, string quantity)
        {
            InternalPromotionId = internalPromotionId;
            PLUID =pluid;
            Description = description;
            StartDate = startDate.Substring(0,10);
            EndDate = endDate.Substring(0,10);
            Price = price;
            MatchType = matchType;
            DealType = dealType;
            // Convert.ToInt32 turns a null quantity into 0 and throws FormatException for text
            // such as "2.5" or "two".
            Quantity = Convert.ToInt32(quantity);
        }

        public DealCheck(string internalPromotionId, string description, List<DealTestLine> testLines)
        {
            InternalPromotionId = internalPromotionId;
            Description = description;
            TestLines = testLines;
        }
        
        public string InternalPromotionId
        {
            get { return _internalPromotionId; }
            set
            {
                _internalPromotionId = value;
               
            }
        }


        public string PromotionId
        {
            get { return _promotionId; }
            set
            {
                _promotionId = value;

            }
        }

        public string PLUID
        {
            get { return _pluid; }
            set
            {
                _pluid = value;
  
            }
        }


        public string Description
        {
            get { return _description; }
            set
            {
                 _description= value;
                
            }
        }

        public string MatchType
        {
            get { return _matchType; }
            set
            {
                _matchType = value;
            }
        }

        public string DealType
        {
            get { return _dealType; }
            set
            {
                _dealType = value;
            }
        }

       

        /// <summary>
        /// Sort key for the PLU: a null, empty or whitespace-only PLUID gives "?", and anything
        /// else is returned upper-cased, so "ab12" sorts as "AB12".
        /// </summary>
        public string NameSort
        {
            get
            {

                if (string.IsNullOrWhiteSpace(PLUID) || PLUID.Length == 0)
                    return "?";
                else
                    return PLUID.ToString().ToUpper();

            }
        }

        public string StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
            }
        }

        public string EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
            }
        }

        /// <summary>
        /// The raw string is kept in _price, and the getter parses it with the current culture and
        /// formats it with two decimals on every read; for example "3.456" reads back as "3.46" and
        /// "5" as "5.00".
        /// </summary>
        public string Price
        {
            get {

                // Null and empty values are returned unchanged rather than parsed.
                if (_price == null || _price.Equals(""))
                    return _price;
                else
                {
                    try
                    {
                        return string.Format("{0:0.00}", decimal.Parse(_price));
                    }
                    catch
                    {
                        // Any text that decimal.Parse rejects, such as "N/A", is returned exactly
                        // as stored instead of throwing.
                        return _price;
                    }
                }
             }
            set {
                _price = value;
            }
        }

        public int LineCount
        {
            get { return _lineCount; }
            set { _lineCount = value; }
        }

        public List<DealTestLine> TestLines
        {
            get { return _testLines; }
            set { _testLines = value; }
        }

        public List<DealTestLine> AllLines
        {
            get { return _allLines; }
            set { _allLines = value; }
        }

        public int Quantity
        {
             get { return _quantity; }
             set { _quantity = value; }
         }
    }
}
