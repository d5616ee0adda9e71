namespace ZENVIVIO.RetailPDA.Models
{
    /// <summary>
    /// Product label data returned by IDataLayer.PrintPLULabel; it carries only the PLUID.
    /// </summary>
    public interface ILabelPrintBO
    {
        //Properties
        string PLUID { get; set; }
    }
}
