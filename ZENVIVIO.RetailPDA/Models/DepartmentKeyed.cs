/*
 * Groups department entries under one department heading with a title, a short name and an
 * expanded flag. Each constructor creates an empty ObservableCollection to hold the entries.
 */
using System.Collections.ObjectModel;

namespace ZENVIVIO.RetailPDA.Models
{
    public class DepartmentKeyed : IDepartmentKeyed
    {

        public DepartmentKeyed(string title, string shortName, bool expanded = true)
        {
            this.Title = title;
            this.ShortName = shortName;
            this.Expanded = true;
            this.GroupEntries = new ObservableCollection<IGroupDepartmentEntry>();
        }

        /// <summary>
        /// ShortName is the first character of DeptName, so "Bakery" gives "B". An empty DeptName
        /// throws IndexOutOfRangeException, and a null one throws NullReferenceException.
        /// </summary>
        public DepartmentKeyed(IGroupDepartmentEntry groupDept)
        {
            this.Title = groupDept.DeptName;
            this.ShortName = groupDept.DeptName[0].ToString();
            this.GroupEntries = new ObservableCollection<IGroupDepartmentEntry>();
        }

        string _shortName;
        string _title;
        bool _expanded;

        ObservableCollection<IGroupDepartmentEntry> _groupEntries;

        /// <summary>
        /// The setter swaps in the given collection instance and does nothing else.
        /// </summary>
        public ObservableCollection<IGroupDepartmentEntry> GroupEntries
        {
            get { return _groupEntries; }
            set {
                _groupEntries = value;  
            }
        }


        public string Title
        {
            get
            { 
                return _title; 
            }
            set 
            {
                _title = value;
            }
        }

        public string ShortName
        {
            get
            {
                return _shortName;
            }
            set
            {
                _shortName = value; 
            }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                _expanded = value;
            }
        }
    }
}
