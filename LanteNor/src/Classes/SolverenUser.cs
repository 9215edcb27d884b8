using System.Collections.Generic;

namespace LanteNor.Classes
{
    /// <summary>
    /// A user of the client as the user admin edits it. Status is "c" (created), "u" (updated) or
    /// "d" (deleted); StatusGroups "u" when MemberOf changed. Active is 1, or an end date written as
    /// ActiveEndDateFormat.
    /// </summary>
    public class SolverenUser
    {
        public const string ActiveEndDateFormat = "yyyyMMdd";

        public int ID;
        public string UserName;
        public int Active;
        public int RoleID;
        public string Name;
        public string Email;
        public int IgnoreLock;
        public int MySmartScreenID;
        public string MySmartScreen;
        public string CategoryCompany;
        public string CategoryDepartment;
        public string CategoryOther;
        public string Password = "";
        public string Status = "";
        public string StatusGroups = "";
        public Dictionary<string, int> MemberOf = new Dictionary<string, int>();

        public SolverenUser(int id, string userName, int active, int roleId, string name, string email, int ignoreLock,
            int mySmartScreenId, string mySmartScreen, string categoryCompany, string categoryDepartment, string categoryOther)
        {
            ID = id;
            UserName = userName;
            Active = active;
            RoleID = roleId;
            Name = name;
            Email = email;
            IgnoreLock = ignoreLock;
            MySmartScreenID = mySmartScreenId;
            MySmartScreen = mySmartScreen;
            CategoryCompany = categoryCompany;
            CategoryDepartment = categoryDepartment;
            CategoryOther = categoryOther;
        }

        /// <summary>
        /// The hash of a newly set password, or "" when none was set, so the stored one stays.
        /// </summary>
        public string passwordHash()
        {
            return string.IsNullOrEmpty(Password) ? "" : SolverenCommon.GeneratePasswordHash(Password);
        }
    }
}
