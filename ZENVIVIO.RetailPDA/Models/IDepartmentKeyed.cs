/*
 * Holds a department's title and short name, an Expanded flag, and its IGroupDepartmentEntry
 * children in an ObservableCollection.
 */
using System.Collections.ObjectModel;

namespace ZENVIVIO.RetailPDA.Models
{
    public interface IDepartmentKeyed
    {
        string Title { get; set; }        
        string ShortName { get; set; }

        bool Expanded { get; set; }

        ObservableCollection<IGroupDepartmentEntry> GroupEntries { get; set; }
    }
}
