/*
 * Builds a user record from the first row of a user query's DataSet and fills optional columns
 * with defaults. It exposes flags and password rules decoded from the GlobalLantaLioDbLevel bit
 * mask. TestPassword checks a candidate password against those rules and returns all failures as
 * one message, which is empty when the password passes.
 */
using System;
using System.Linq;
using System.Data;

namespace LanteNor.Classes
{
    public class SolverenDbUser
    {
        /// <summary>
        /// The security level of the administrator's role: only its users get the Admin menu's dialogs of SolverenSystem.
        /// </summary>
        public const int AdministratorSecurityLevel = 100;

        public int Id;
        public string PasswordHash { get; set; }
        public int RoleSecurityLevel { get; set; }
        public int IgnoreLock { get; set; }
        public int MySmartScreenId { get; set; }
        public string LantaLioDbVersionId { get; set; }
        public int GlobalLantaLioDbLevel { get; set; }
        public int GlobalDefaultSmartScreenId { get; set; }
        public string GlobalDefaultSmartScreen { get; set; }
        public int UseTestEnvironment { get; set; }
        public int? GlobalDefaultConnectionId { get; set; }
        public int RequireUpperCase { get; set; }
        public int RequireLowerCase { get; set; }
        public int RequireDigits { get; set; }
        public int RequireNonAlpha { get; set; }
        public int PasswordLength { get; set; }

        public SolverenDbUser(DataSet dsUser)
        {
            DataRow row = dsUser.Tables[0].Rows[0];
            Id = (int)row["ID"];
            PasswordHash = row["PasswordHash"].ToString();
            RoleSecurityLevel = (int)row["roleSecurityLevel"];
            IgnoreLock = dsUser.Tables[0].Columns.Contains("IgnoreLock") && row["IgnoreLock"] != System.DBNull.Value ? (int)row["IgnoreLock"] : 0;
            MySmartScreenId = dsUser.Tables[0].Columns.Contains("MySmartScreenID") && row["MySmartScreenID"] != System.DBNull.Value ? (int)row["MySmartScreenID"] : -1;
            LantaLioDbVersionId = dsUser.Tables[0].Columns.Contains("LantaLioDbVersionId") && row["LantaLioDbVersionId"] != System.DBNull.Value ? row["LantaLioDbVersionId"].ToString() : "1.0.0.0";
            GlobalLantaLioDbLevel = dsUser.Tables[0].Columns.Contains("GlobalLantaLioDbLevel") && row["GlobalLantaLioDbLevel"] != System.DBNull.Value ? (int)row["GlobalLantaLioDbLevel"] : 0;
            GlobalDefaultSmartScreenId = dsUser.Tables[0].Columns.Contains("GlobalDefaultSmartScreenID") && row["GlobalDefaultSmartScreenID"] != System.DBNull.Value ? (int)row["GlobalDefaultSmartScreenID"] : 0;
            GlobalDefaultSmartScreen = dsUser.Tables[0].Columns.Contains("GlobalDefaultSmartScreen") && row["GlobalDefaultSmartScreen"] != System.DBNull.Value ? row["GlobalDefaultSmartScreen"].ToString() : "";
            PasswordLength = dsUser.Tables[0].Columns.Contains("MinPasswordLength") && row["MinPasswordLength"] != System.DBNull.Value ? (int)row["MinPasswordLength"] : 0;
            // GlobalDefaultConnectionId needs to be tested separately because the column is missing from the tables of older versions of the SolveRen Database
            if (row.Table.Columns.Contains("GlobalDefaultConnectionId")) GlobalDefaultConnectionId = row["GlobalDefaultConnectionId"] == System.DBNull.Value ? (int?)null : (int)row["GlobalDefaultConnectionId"];
        }

        /// <summary>
        /// Only the value 1 counts; 2 or any other non-zero value gives false.
        /// </summary>
        public bool GetIgnoreLock()
        {
            return IgnoreLock == 1;
        }

        /// <summary>
        /// Each of these flag methods tests one bit of GlobalLantaLioDbLevel; for example a level
        /// of 5 (1 + 4) turns on UseSmartSelections and SendTraceInfoRunningToDatabaseEwr and no
        /// other flag here.
        /// </summary>
        public bool UseSmartSelections()
        {
            return (GlobalLantaLioDbLevel & 1) == 1;
        }

        public bool UseRecentDocuments()
        {
            return (GlobalLantaLioDbLevel & 2) == 2;
        }

        public bool SendTraceInfoRunningToDatabaseEwr()
        {
            return (GlobalLantaLioDbLevel & 4) == 4;
        }

        public bool SendTraceInfoDataToDatabaseEwr()
        {
            return (GlobalLantaLioDbLevel & 8) == 8;
        }
        public bool SendTraceInfoDebugToDatabaseEwr()
        {
            return (GlobalLantaLioDbLevel & 16) == 16;
        }
        public bool SendTraceInfoRunningToDatabaseEor()
        {
            return (GlobalLantaLioDbLevel & 32) == 32;
        }

        public bool SendTraceInfoDataToDatabaseEor()
        {
            return (GlobalLantaLioDbLevel & 64) == 64;
        }
        public bool SendTraceInfoDebugToDatabaseEor()
        {
            return (GlobalLantaLioDbLevel & 128) == 128;
        }

        public bool AllowWindowsAuthentication()
        {
            return (GlobalLantaLioDbLevel & 1024) == 1024;
        }

        /// <summary>
        /// The character-class rules come from bits 2048 to 16384 of GlobalLantaLioDbLevel.
        /// </summary>
        public bool GetRequireUppercase() { return (GlobalLantaLioDbLevel & 2048) == 2048; }
        public bool GetRequireLowercase() { return (GlobalLantaLioDbLevel & 4096) == 4096; }
        public bool GetRequireDigits() { return (GlobalLantaLioDbLevel & 8192) == 8192; }
        public bool GetRequireNonAlpha() { return (GlobalLantaLioDbLevel & 16384) == 16384; }
        /// <summary>
        /// Returns display text for the messages, so 0 reads as no minimum.
        /// </summary>
        public string GetPasswordLength() { return PasswordLength == 0 ? "0 (any length)" : PasswordLength.ToString(); }

        /// <summary>
        /// True when a minimum length is set or any character-class bit is on; with level 0 and
        /// length 0 it is false.
        /// </summary>
        public bool RequiresPasswordStrength()
        {
            return (PasswordLength != 0 || GetRequireUppercase() || GetRequireLowercase() || GetRequireDigits() || GetRequireNonAlpha());
        }

        /// <summary>
        /// Runs every check rather than stopping at the first, and appends one message per failure;
        /// an empty result means the password passed. A null pwd throws. Example: with
        /// PasswordLength 8 and bit 2048 set, pwd abc yields the length and uppercase messages.
        /// </summary>
        public string TestPassword(string pwd, string username)
        {
            string errorMessage = string.Empty;

            if (pwd.Length < PasswordLength)
                errorMessage += "Password for " + username + " does not meet length requirement, password needs to be at least " + GetPasswordLength() + " characters!" + Environment.NewLine;

            if (GetRequireUppercase() && !pwd.Any(char.IsUpper))
                errorMessage += "Password for " + username + " does not contain any uppercase characters!" + Environment.NewLine;

            if (GetRequireLowercase() && !pwd.Any(char.IsLower))
                errorMessage += "Password for " + username + " does not contain any lowercase characters!" + Environment.NewLine;

            // char.IsNumber also accepts non-ASCII numeric characters such as superscript digits,
            // not only 0 to 9.
            if (GetRequireDigits() && !pwd.Any(char.IsNumber))
                errorMessage += "Password for " + username + " does not contain any numeric characters!" + Environment.NewLine;

            // Only the listed ASCII punctuation counts; a space or an accented letter does not
            // satisfy this rule. Unlike the other messages, this one has no trailing newline.
            if (GetRequireNonAlpha() && (pwd.IndexOfAny("!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~".ToCharArray()) == -1))
                errorMessage += "Password for " + username + " does not contain any special characters! eg. !\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~ ";

            return errorMessage;
        }
    }
}
