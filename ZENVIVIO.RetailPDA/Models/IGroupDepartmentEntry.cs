/*
 * Pairs a department's name and code with a group's name and code, plus an Expanded flag.
 */
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Models
{
    public interface IGroupDepartmentEntry
    {
        string DeptName { get; set; }        
        string DeptCode { get; set; }
        string GroupName { get; set; }
         string GroupCode { get; set; }

        bool Expanded { get; set; }
    }
}
