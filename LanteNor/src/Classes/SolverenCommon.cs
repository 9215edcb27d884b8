/*
 * Static helpers with no shared state: file-name tagging with a _SolverenID_ marker around
 * Excel-style extensions, two password schemes, collection of update query areas from a
 * spreadsheet, and small parsing and formatting conversions. The file-name methods share one test
 * for where the extension starts, so AddSolverenId2FileName and RemoveSolverenIdFromFileName
 * reverse each other for names ending in .xls, .xlsx or .xlsm. GeneratePasswordHash and the
 * two-argument VerifyHashedPassword share one byte layout, while the three-argument
 * VerifyHashedPassword checks a separate salt-and-hash pair; both verifiers end in
 * ByteArraysEqual.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Globalization;
using System.Xml.Schema;
using LanteNor.Providers.LantaLioSystems;
using System.Net.Http;
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Security.Cryptography;

namespace LanteNor.Classes {
    public class SolverenCommon {

        /// <summary>
        /// Inserts "_SolverenID_&lt;id&gt;" before an ".xls"-family extension when ".xls" starts within
        /// the last five characters, which covers ".xls", ".xlsx" and ".xlsm". Example:
        /// "Report.xlsx" with id "7" gives "Report_SolverenID_7.xlsx". "Report.csv" gives
        /// "Report.csv_SolverenID_7".
        /// </summary>
        public static string AddSolverenId2FileName(string fileName, string id) {
            var idx = fileName.LastIndexOf(".xls", StringComparison.OrdinalIgnoreCase);
            // The length guard matters for names under five characters: "abcd" has no ".xls", so
            // idx is -1, which would pass -1 >= -1 and make Substring(-1) throw.
            if (fileName.Length >= 5 && idx >= (fileName.Length-5)) {
                //remove ext
                var ext = fileName.Substring(idx);
                fileName = fileName.Substring(0, idx) + "_SolverenID_" + id + ext;
            }
            else {
                fileName = fileName + "_SolverenID_" + id;
            }
            return fileName;
        }

        /// <summary>
        /// Uses the same end-of-name test as AddSolverenId2FileName. Returns, for example, ".xlsx"; any
        /// other name gives "".
        /// </summary>
        public static string GetFileExtFromFileName(string fileName) {
            var idx = fileName.LastIndexOf(".xls", StringComparison.OrdinalIgnoreCase);
            if (fileName.Length >= 5 && idx >= (fileName.Length - 5)) {
              //remove ext
              return fileName.Substring(idx);
            }
            return "";
        }

        public static string RemoveFileExtFromFileName(string fileName) {
            // The fallbacks run only when the earlier extension does not occur at all, so
            // "a.xls.pdf" finds ".xls" at index 1, fails the end test and comes back unchanged,
            // while "Report.pdf" becomes "Report".
            var idx = fileName.LastIndexOf(".xls", StringComparison.OrdinalIgnoreCase);
            if (idx == -1) {
                idx = fileName.LastIndexOf(".doc", StringComparison.OrdinalIgnoreCase);
            }
            if (idx == -1) {
                idx = fileName.LastIndexOf(".pdf", StringComparison.OrdinalIgnoreCase);
            }
            if (fileName.Length >= 5 && idx >= (fileName.Length - 5)) {
                //remove ext
                fileName = fileName.Substring(0, idx);
            }
            return fileName;
        }

        /// <summary>
        /// Removes everything from the last "_SolverenID_" up to the extension. Example:
        /// "Report_SolverenID_7.xlsx" gives "Report.xlsx". Without such an extension, the name is cut at
        /// the first "_SolverenID_".
        /// </summary>
        public static string RemoveSolverenIdFromFileName(string fileName) {
            var idx = fileName.LastIndexOf("_SolverenID_", StringComparison.OrdinalIgnoreCase);
            if (idx < 0) {
              //_SolverenID_ was not found
              return fileName;
            }

            var idx2 = fileName.LastIndexOf(".xls", StringComparison.OrdinalIgnoreCase);
            if (fileName.Length >= 5 && idx2 >= (fileName.Length - 5)) {
                //remove ext
                fileName = fileName.Remove(idx, idx2-idx);
            }
            else {
                fileName = fileName.Substring(0, fileName.IndexOf("_SolverenID_", StringComparison.OrdinalIgnoreCase));
            }
            return fileName;
        }

        /// <summary>
        /// The bytes hashed are the Base64-decoded salt, then the password as UTF-16, then one zero
        /// byte; the algorithm is whichever name Membership.HashAlgorithmType gives, and the digest
        /// is returned as Base64.
        /// </summary>
        private static string EncodeHashedPassword(string passText, string passwordSalt)
        {
            byte[] passwordBytes = System.Text.Encoding.Unicode.GetBytes(passText);
            byte[] salt = Convert.FromBase64String(passwordSalt);
            byte[] saltedPassword = new byte[checked(salt.Length + passwordBytes.Length + 1)];

            System.Buffer.BlockCopy(salt, 0, saltedPassword, 0, salt.Length);
            System.Buffer.BlockCopy(passwordBytes, 0, saltedPassword, salt.Length, passwordBytes.Length);
            saltedPassword[salt.Length + passwordBytes.Length] = 0;

            HashAlgorithm hashAlgorithm = HashAlgorithm.Create(System.Web.Security.Membership.HashAlgorithmType);
            return Convert.ToBase64String(hashAlgorithm.ComputeHash(saltedPassword));
        }

        public static bool VerifyHashedPassword(string hashedPassword, string password, string passwordSalt)
        {
            if (hashedPassword == null) {
                return false;
            }
            var encodedPassword = EncodeHashedPassword(password, passwordSalt);
            // Stored and computed values are compared as the UTF-8 bytes of their Base64 text, so
            // the stored hash must match the encoding exactly, padding included. A null password
            // or a salt that is not Base64 throws instead of returning false.
            return ByteArraysEqual(Encoding.UTF8.GetBytes(hashedPassword), Encoding.UTF8.GetBytes(encodedPassword));
        }

        /// <summary>
        /// Gets complete query (update functions and query areas) for a spreadsheet
        /// </summary>
        /// <param name="solverenSpreadSheet"></param>
        /// <param name="addSaveFunctionType"></param>
        /// <returns></returns>
        public static string GetQueryAreasAndFunctions(SolverenSpreadSheet solverenSpreadSheet, bool addSaveFunctionType)
        {
            var query = new System.Text.StringBuilder();
            var functions = solverenSpreadSheet.FindFunctions(null, false);
            foreach (var providerFunction in functions) {
                if (providerFunction == null) {
                    continue;
                }
                // Only UPDATE functions count, plus SAVE ones when addSaveFunctionType is true;
                // for each, the query-area formula comes first and the formula at the function's
                // own address follows, with nothing between entries.
                if (providerFunction.FunctionType == "UPDATE" || (providerFunction.FunctionType == "SAVE" && addSaveFunctionType)) {
                    string area = "";
                    if (providerFunction.IdxQueryArea != 1000) {//If 1000 then no defined querystring specified
                        area = solverenSpreadSheet.GetRangeFormula(providerFunction.ArgumentList[providerFunction.IdxQueryArea], "");
                    }
                    area += solverenSpreadSheet.GetRangeFormula(providerFunction.FunctionAddress, "");
                    query.Append(area);
                }
            }
            return query.ToString();
        }

        public static bool VerifyHashedPassword(string hashedPassword, string password) {
            if (hashedPassword == null) {
                return false;
            }
            if (password == null) {
                return false;
            }

            // Text that is not valid Base64 throws FormatException here rather than returning
            // false.
            var hashedPasswordBytes = Convert.FromBase64String(hashedPassword);
            /*
            hashed password is stored as 1 byte (=version) + 16 byte salt + 32 byte hash */
            if (hashedPasswordBytes.Length != (1 + 16 + 32) || hashedPasswordBytes[0] != 0x00) {
                return false;
            }

            var saltBytes = new byte[16];
            System.Buffer.BlockCopy(hashedPasswordBytes, 1, saltBytes, 0, 16);
            var hashBytes = new byte[32];
            System.Buffer.BlockCopy(hashedPasswordBytes, 1+16, hashBytes, 0, 32);

            byte[] hashWithSaltBytes;
            // With this constructor Rfc2898DeriveBytes is PBKDF2 with HMAC-SHA1; salt, 1000
            // iterations and 32-byte output must equal GeneratePasswordHash's or every check
            // fails.
            using (var rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, saltBytes, 1000)) {
                hashWithSaltBytes = rfc2898DeriveBytes.GetBytes(32);
            }
            return ByteArraysEqual(hashBytes, hashWithSaltBytes);
        }

        public static string GeneratePasswordHash(string password) {
            // Byte 0 is never written, so it stays 0x00, the version byte VerifyHashedPassword
            // requires; a random 16-byte salt fills bytes 1 to 16 and the derived key bytes 17 to
            // 48.
            var hashedPasswordBytes = new byte[1 + 16 + 32];
            const int iterations = 1000;
            using (var rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, 16, iterations)) {
                Buffer.BlockCopy(rfc2898DeriveBytes.Salt, 0, hashedPasswordBytes, 1, 16);
                Buffer.BlockCopy(rfc2898DeriveBytes.GetBytes(32), 0, hashedPasswordBytes, 16 + 1, 32);
            }
            return Convert.ToBase64String(hashedPasswordBytes);
        }

        /// <summary>
        /// Every byte pair is XORed into diff with no early exit, so time depends on length, not on
        /// where the first mismatch is; the MethodImpl flags keep the JIT from inlining or
        /// optimizing that loop. The same reference, including both null, counts as equal; a single
        /// null does not.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static bool ByteArraysEqual(byte[] b1, byte[] b2) {
            if (b1 == b2) return true;
            if (b1 == null || b2 == null) return false;
            if (b1.Length != b2.Length) return false;
            int diff = 0;
            for (int i = 0; i < b1.Length; i++) {
                diff |= b1[i] ^ b2[i];
            }
            return diff == 0;
        }

        /// <summary>
        /// Remove whitespace
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string RemoveWhitespace(string input) {
            // dst is sized for the worst case and index counts the kept characters, so "a b\tc"
            // yields "abc". Null input throws NullReferenceException.
            int len = input.Length, index = 0;
            var src = input.ToCharArray();
            char[] dst = new char[len];

            for (int i = 0; i < len; i++) {
                char ch = src[i];

                if (!char.IsWhiteSpace(ch)) {
                    dst[index++] = ch;
                }
            }
            return new string(dst, 0, index);
        }

        /// <summary>
        /// Get column name (for example A) from column integer
        /// </summary>
        /// <param name="columnNumber"></param>
        /// <returns></returns>
        public static string GetExcelColumnName(int columnNumber) {
            // Base 26 with no zero digit: each step takes (n-1) % 26 as the letter offset from
            // 'A'. For 28, modulo is 1 giving 'B' and dividend becomes 1, then 'A' is prefixed:
            // "AB". For 26 the result is "Z"; zero or negative input gives an empty string.
            int dividend = columnNumber;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0) {
                modulo = (dividend - 1) % 26;
                columnName = (Convert.ToChar(65 + modulo)).ToString(CultureInfo.InvariantCulture) + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        public static int ConvertToIntNullAsZero(string userInput) {
            return ConvertToIntNullAsArg(userInput, 0);
        }

        /// <summary>
        /// TryParse fails on null, empty, non-numeric and out-of-range text, so "3000000000" also
        /// yields arg.
        /// </summary>
        public static int ConvertToIntNullAsArg(string userInput, int arg) {
            int i;
            return int.TryParse(userInput, out i) ? i : arg;
        }

        public static int? ConvertToIntNullAsNull(string userInput) {
            int i;
            if (int.TryParse(userInput, out i)) {
                return i;
            }
            return null;
        }

        /// <summary>
        /// Parsed with the current culture and then divided, so "150" with divide 100 gives 1.5;
        /// unparseable text gives zero without dividing, but a parsed value with divide 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static decimal ConvertToDecimalNullAsZero(string userInput, int divide) {
            decimal d;
            if (decimal.TryParse(userInput, out d)) {
                d = d / divide;
            }
            else {
                d = decimal.Zero;
            }

            return d;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case, so "1", "yes", empty and
        /// null all give false.
        /// </summary>
        public static bool ConvertToBooleanNullAsFalse(string s) {
            bool b;
            return bool.TryParse(s, out b) && b;
        }

        public static bool IsValidInt(string s) {
            int i;
            return int.TryParse(s, out i);
        }

        /// <summary>
        /// IsValidDouble and IsValidDate parse with the current culture, so the same text can pass
        /// under one culture's separators and date order and fail under another.
        /// </summary>
        public static bool IsValidDouble(string s) {
            double d;
            return double.TryParse(s, out d);
        }

        public static bool IsValidDate(string s) {
            DateTime dateValue;
            return DateTime.TryParse(s, out dateValue);
        }
    }
}
