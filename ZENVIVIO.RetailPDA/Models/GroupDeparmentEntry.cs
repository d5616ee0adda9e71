/*
 * Pairs a department code and name with a group code and name, all set by the constructor, which
 * also marks the entry as expanded. DepartmentKeyed's second constructor takes one of these
 * entries and builds its heading from DeptName, so DeptName must be non-empty there.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class GroupDeparmentEntry : IGroupDepartmentEntry
    {

        public GroupDeparmentEntry(string deptCode, string deptName, string groupCode, string groupName)
        {
            this.DeptCode = deptCode;
            this.DeptName = deptName;
            this.GroupCode = groupCode;
            this.GroupName = groupName;
            this.Expanded = true;
        }

        string _groupCode;
        string _groupName;
        string _deptCode;
        string _deptName;
        bool _expanded;



        public string DeptCode
        {
            get { return _deptCode; }
            set { _deptCode = value; }
        }

        public string DeptName
        {
            get { return _deptName; }
            set { _deptName = value; }
        }

        public string GroupCode
        {
            get { return _groupCode; }
            set { _groupCode = value; }
        }

        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set { _expanded = value; }
        }
    }
}
