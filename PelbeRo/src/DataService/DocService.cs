/*
 * Provides static database helpers for stored documents and folders. Most of them call stored
 * procedures, and a few run text queries on SOLVEREN_Document. Each method creates its own
 * SqlConnection from the shared static connstring and disposes the connection and command in
 * finally. Failures are handled in different ways. Most selects trace and return null,
 * InsertUpdateDoc and the name-based DownloadFileFromDb trace and rethrow, and the other writes
 * trace and swallow the error. File contents pass through the TmpSolverenFiles folder under the
 * data directory: uploads read "SolverenUpload_" + name from it and downloads write into it, with
 * GetPathInFolder keeping each path inside that folder.
 */
using LanteNor.Classes;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using static LanteNor.Classes.TraceInfo;

namespace PelbeRo.DataService
{
    internal class DocService
    {
        /// <summary>
        /// Database connection
        /// </summary>
        public static string connstring;


        /// <summary>
        /// Reads one document row through SOLVEREN_uspDoc with CRUD status "r". Any failure is traced
        /// and the caller gets null instead of a DataSet.
        /// </summary>
        public static DataSet SelectDoc(string userName, int id)
        {
            // Kept outside the try so that finally can dispose whatever was created before a
            // failure.
            SqlConnection cn = null;
            SqlCommand cmd = null;
            DataSet ds = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspDoc";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cn;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                cmd.Parameters["@UserName"].Value = userName;
                // "r" selects the read branch of SOLVEREN_uspDoc. DeleteDoc sends "d" and the
                // upload helpers send "c" to the same procedure.
                cmd.Parameters["@CRUDstatus"].Value = "r";
                cmd.Parameters["@ID"].Value = id;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                ds = new DataSet();
                // Fill opens the closed connection itself and closes it again, so the select
                // methods never call Open.
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in SelectDoc! " + ex.ToString());
                return null;
            }
            finally
            {
                if (cn != null)
                    cn.Dispose();

                if (cmd != null)
                    cmd.Dispose();
            }

        }

        /// <summary>
        /// Lists documents visible to the user (those of the user's groups; all with seeAllFiles 1), and in Tables[1]
        /// their groups (DocumentID, GroupID, GroupName). Returns null on any error after tracing it, so
        /// callers must check for null before using the tables.
        /// </summary>
        public static DataSet SelectDocs(string userName, int seeAllFiles, int? historyId, string lantaLioDbVersionId, int showUnderscore)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            DataSet ds = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSelectDoc";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cn;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@SeeAllfiles", SqlDbType.Int));

                cmd.Parameters["@UserName"].Value = userName;
                cmd.Parameters["@SeeAllfiles"].Value = seeAllFiles;
                // @HistoryId is only added when a value is given, so a null historyId means the
                // procedure is called without that parameter.
                if (historyId != null)
                {
                    cmd.Parameters.Add(new SqlParameter("@HistoryId", SqlDbType.Int));
                    cmd.Parameters["@HistoryId"].Value = historyId;
                }

                if (Version.TryParse(lantaLioDbVersionId, out Version dbVersion) && dbVersion >= new Version("6.3.0.0"))
                {
                    cmd.Parameters.Add(new SqlParameter("@ShowUnderscore", SqlDbType.Int));
                    cmd.Parameters["@ShowUnderscore"].Value = showUnderscore;
                }

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in SelectDoc! " + ex.ToString());
                return null;
            }
            finally
            {
                if (cn != null)
                    cn.Dispose();

                if (cmd != null)
                    cmd.Dispose();
            }

        }

        /// <summary>
        /// Returns the DataSet from SOLVEREN_uspSelectDocsForExport for this user and id, or null
        /// after tracing if anything fails.
        /// </summary>
        public static DataSet SelectDocsForExport(string userName, int id)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            DataSet ds = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSelectDocsForExport";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cn;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                cmd.Parameters["@UserName"].Value = userName;
                cmd.Parameters["@ID"].Value = id;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in SelectDocsForExport! " + ex.ToString());
                return null;
            }
            finally
            {
                if (cn != null)
                    cn.Dispose();

                if (cmd != null)
                    cmd.Dispose();
            }

        }

        /// <summary>
        /// Creates or updates a document through SOLVEREN_uspDoc, with mode passed as the CRUD status
        /// ("c" from the upload helpers). Returns the procedure's return value. Errors are traced
        /// and rethrown, unlike the select methods.
        /// </summary>
        public static int InsertUpdateDoc(string userName, string mode, int id, string description, byte[] docBytes, int docID, string sStatus)
        {
            int retVal = 0;
            SqlConnection cn = null;
            SqlCommand cmd = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.Connection = cn;
                cmd.CommandText = "SOLVEREN_uspDoc";
                cmd.CommandType = CommandType.StoredProcedure;

                // This return-value parameter receives the procedure's RETURN status, which is
                // read back after execution. Its name needs no "@" because it is not bound by
                // name.
                SqlParameter p1 = cmd.Parameters.Add("RetVal", SqlDbType.Int);
                p1.Direction = ParameterDirection.ReturnValue;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@DocBytes", SqlDbType.VarBinary));
                cmd.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar, 256));

                cmd.Parameters["@UserName"].Value = userName;
                cmd.Parameters["@CRUDstatus"].Value = mode;
                // The key "@id" differs in case from "@ID" as added above. The collection's name
                // lookup falls back to a case-insensitive match, so the same parameter is set.
                cmd.Parameters["@id"].Value = id;
                cmd.Parameters["@Description"].Value = description;
                cmd.Parameters["@DocBytes"].Value = docBytes;
                cmd.Parameters["@DocID"].Value = docID;
                cmd.Parameters["@Status"].Value = sStatus;

                // ExecuteNonQuery needs an open connection, unlike Fill, so it is opened here.
                cn.Open();
                RunningTraceInfo("Upload file to SolverenSystem - start");
                cmd.ExecuteNonQuery();
                // The return value is only available after the command has run, so it must be read
                // after ExecuteNonQuery.
                retVal = (int)p1.Value;
                RunningTraceInfo("Upload file to SolverenSystem - end");
                cn.Close();

                // Only reached on success, so a failed save never shows the "Saved" message.
                StatusBar("Documents: Saved " + description);
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in InsertUpdateDoc! " + ex.ToString());
                // Rethrows with the original stack trace. The finally block still disposes the
                // connection and command first.
                throw;
            }
            finally
            {
                if (cn != null)
                    cn.Dispose();

                if (cmd != null)
                    cmd.Dispose();
            }
            return retVal;
        }

        public static int RenameDocOrFolder(string userName, int id, string description)
        {
            // If an exception is swallowed below, the method returns this 0, so callers cannot
            // tell a failure from a procedure that returned 0.
            int retVal = 0;
            SqlConnection cn = null;
            SqlCommand cmd = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.Connection = cn;
                cmd.CommandText = "SOLVEREN_uspDocRename";
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter p1 = cmd.Parameters.Add("RetVal", SqlDbType.Int);
                p1.Direction = ParameterDirection.ReturnValue;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 256));

                cmd.Parameters["@UserName"].Value = userName;
                cmd.Parameters["@id"].Value = id;
                cmd.Parameters["@Description"].Value = description;

                cn.Open();
                cmd.ExecuteNonQuery();
                retVal = (int)p1.Value;
                cn.Close();
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in RenameDocOrFolder! " + ex.ToString());
            }
            finally
            {
                if (cn != null)
                    cn.Dispose();

                if (cmd != null)
                    cmd.Dispose();
            }
            return retVal;
        }

        /// <summary>
        /// Deletes through SOLVEREN_uspDoc with CRUD status "d". Errors are traced and swallowed, so the
        /// caller gets no signal of failure.
        /// </summary>
        public static void DeleteDoc(string userName, int id)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspDoc";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cn;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                cmd.Parameters["@UserName"].Value = userName;
                // "d" is the delete status of the shared SOLVEREN_uspDoc procedure.
                cmd.Parameters["@CRUDstatus"].Value = "d";

                cmd.Parameters["@ID"].Value = id;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in DeleteDoc! " + ex.ToString());
            }
            finally
            {
                if (cn != null)
                    cn.Dispose();

                if (cmd != null)
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Reads the file previously written as "SolverenUpload_" + fileName in the temp folder and
        /// stores it under the given parent doc id. The whole file is held in memory, and its
        /// length is cast to int, so it must stay under 2 GB.
        /// </summary>
        public static void UploadFileToDb(string fileName, int iDocID, string userName)
        {
            string descrip = fileName;
            // GetPathInFolder throws if the name would resolve outside TmpSolverenFiles, for example
            // through "..\" segments.
            string sPath = GetPathInFolder(Path.Combine(Globals.PelbeRo.DataDirectory, "TmpSolverenFiles"), "SolverenUpload_" + fileName);
            RunningTraceInfo("Read file from tmpFolder - start");
            FileStream fs = System.IO.File.OpenRead(sPath);
            // The buffer is sized to the file length, so the whole file sits in memory before the
            // insert.
            byte[] docbytes = new byte[fs.Length];
            fs.Read(docbytes, 0, (int)fs.Length);
            fs.Close();
            RunningTraceInfo("Read file from tmpFolder - end");
            // Only a marker after position 0 is stripped. A name that starts with "_SolverenID_" keeps
            // it in the description.
            int inSolverenId = descrip.IndexOf("_SolverenID_", StringComparison.OrdinalIgnoreCase);
            if (inSolverenId > 0)
                descrip = SolverenCommon.RemoveSolverenIdFromFileName(descrip);

            // Sends "c" with id -1, iDocID as @DocID and the status "file". The procedure's return
            // value is dropped, and exceptions from InsertUpdateDoc reach the caller.
            InsertUpdateDoc(userName, "c", -1, descrip, docbytes, iDocID, "file");
        }

        /// <summary>
        /// Stores bytes the caller already holds, without using the temp folder. The file name is
        /// used as the description without stripping any "_SolverenID_" marker.
        /// </summary>
        public static void UploadFileToDb(string fileName, byte[] contents, int iDocID, string userName)
        {
            InsertUpdateDoc(userName, "c", -1, fileName, contents, iDocID, "file");
        }

        /// <summary>
        /// Both paths go through GetFullPath before the prefix test. With the folder
        /// C:\Data\TmpSolverenFiles, "..\x.txt" resolves to C:\Data\x.txt and throws. A rooted
        /// fileName replaces the folder in Path.Combine and is rejected the same way.
        /// </summary>
        private static string GetPathInFolder(string folder, string fileName)
        {
            // The trailing separator stops a sibling such as C:\Data\TmpSolverenFilesX from
            // passing the StartsWith test.
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(folder, fileName));
            // The match ignores case, as Windows paths do, so differences in case alone do not
            // cause a rejection.
            if (!fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("File name must refer to a file inside " + folder, nameof(fileName));
            return fullPath;
        }

        /// <summary>
        /// Writes the DocBytes of the row with this id to TmpSolverenFiles\fileName, overwriting any
        /// existing file. If no row is found, no file is written. Database and IO errors are traced
        /// and swallowed.
        /// </summary>
        public static void DownloadFileFromDb(string fileName, int id)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            // These steps run before the try, so an ArgumentException from GetPathInFolder or a
            // directory error reaches the caller, unlike database errors.
            string tmpFolder = Path.Combine(Globals.PelbeRo.DataDirectory, "TmpSolverenFiles");
            Directory.CreateDirectory(tmpFolder);
            string tmpPath = GetPathInFolder(tmpFolder, fileName);

            try
            {
                cn = new SqlConnection(connstring);
                // The id is an int concatenated into the text, so only digits and possibly a minus
                // sign end up in the query.
                cmd = new SqlCommand("select DocBytes from SOLVEREN_Document where ID=" + id.ToString(), cn);
                cn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    // Only the first row is used. If no row matches, no file is created and any
                    // old file stays.
                    if (reader.Read())
                    {
                        // A NULL DocBytes value makes this cast throw, and the exception is traced
                        // and swallowed below.
                        byte[] docBytes = (byte[])reader.GetValue(0);
                        // FileMode.Create truncates an existing file of the same name.
                        using (FileStream fStream = new FileStream(tmpPath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            using (BinaryWriter writer = new BinaryWriter(fStream))
                            {
                                writer.Write(docBytes);
                                writer.Close();
                            }
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in DownloadFileFromDb! " + ex.ToString());
            }
            finally
            {
                if (cn != null)
                    cn.Dispose();

                if (cmd != null)
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Looks up by description only, not scoped to a user. A null name is sent as "". On error
        /// it returns null without tracing.
        /// </summary>
        public static DataSet SelectFirstDocId(string fileName)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.Connection = cn;
                cmd.CommandType = CommandType.Text;
                // TOP 1 has no ORDER BY, so when several rows share a description, the ID returned
                // is not fixed.
                cmd.CommandText = "select top 1 ID from SOLVEREN_Document where Description=@Description";
                cmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 256));
                cmd.Parameters["@Description"].Value = fileName ?? "";

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                var ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                cn?.Dispose();
                cmd?.Dispose();
            }
        }

        /// <summary>
        /// Finds the first document id for the file name through SOLVEREN_uspSelectDocIdFirst, scoped by
        /// user name. Returns null on error.
        /// </summary>
        public static DataSet SelectFirstDocId(string userName, string fileName)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSelectDocIdFirst";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cn;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@FileName", SqlDbType.VarChar, 256));

                cmd.Parameters["@UserName"].Value = userName;
                cmd.Parameters["@FileName"].Value = fileName;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in SelectFirstDocId! " + ex.ToString());
                return null;
            }
            finally
            {
                cn?.Dispose();
                cmd?.Dispose();
            }
        }

        /// <summary>
        /// Uses fileName both as the description to match and as the temp file name. Unlike the id
        /// overload, database and IO errors are rethrown after tracing.
        /// </summary>
        public static void DownloadFileFromDb(string fileName)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            string tmpFolder = Path.Combine(Globals.PelbeRo.DataDirectory, "TmpSolverenFiles");
            Directory.CreateDirectory(tmpFolder);
            string tmpPath = GetPathInFolder(tmpFolder, fileName);
            try
            {
                cn = new SqlConnection(connstring);
                // With duplicate descriptions this also takes an unordered first row, as in the
                // name-only SelectFirstDocId.
                cmd = new SqlCommand("select top 1 DocBytes from SOLVEREN_Document where Description=@Description", cn);
                cmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 256));
                cmd.Parameters["@Description"].Value = fileName;
                cn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    // If no row matches, nothing is written and no error is raised.
                    if (reader.Read())
                    {
                        byte[] docBytes = (byte[])reader.GetValue(0);
                        using (FileStream fStream = new FileStream(tmpPath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            using (BinaryWriter writer = new BinaryWriter(fStream))
                            {
                                writer.Write(docBytes);
                                writer.Close();
                            }
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in DownloadFileFromDb! " + ex.ToString());
                throw;
            }
            finally
            {
                if (cn != null)
                    cn.Dispose();

                if (cmd != null)
                    cmd.Dispose();
            }
        }

        public static DataSet SelectDocumentFavorites(string userName, string lantaLioDbVersionId, int showUnderscore)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspSelectDocumentFavorites";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cn;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));

                cmd.Parameters["@UserName"].Value = userName;

                if (Version.TryParse(lantaLioDbVersionId, out Version dbVersion) && dbVersion >= new Version("6.3.0.0"))
                {
                    cmd.Parameters.Add(new SqlParameter("@ShowUnderscore", SqlDbType.Int));
                    cmd.Parameters["@ShowUnderscore"].Value = showUnderscore;
                }

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in SelectFavorites! " + ex.ToString());
                return null;
            }
            finally
            {
                cn?.Dispose();
                cmd?.Dispose();
            }
        }

        /// <summary>
        /// mode is passed through unchanged as the one-character CRUD status of
        /// SOLVEREN_uspDocumentFavorite. Errors are traced and swallowed, so a failed insert or
        /// delete gives no signal.
        /// </summary>
        public static void InsertDeleteDocumentFavorite(string userName, int id, string mode)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            try
            {
                cn = new SqlConnection(connstring);
                cmd = new SqlCommand();
                cmd.CommandText = "SOLVEREN_uspDocumentFavorite";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = cn;

                cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 256));
                cmd.Parameters.Add(new SqlParameter("@CRUDstatus", SqlDbType.VarChar, 1));
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                cmd.Parameters["@UserName"].Value = userName;
                cmd.Parameters["@CRUDstatus"].Value = mode;
                cmd.Parameters["@ID"].Value = id;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
            catch (Exception ex)
            {
                DebugTraceInfo("Error in InsertDeleteDocFavorite! " + ex.ToString());
            }
            finally
            {
                cn?.Dispose();
                cmd?.Dispose();
            }
        }

        /// <summary>
        /// Replaces the groups that may open the document or folder with its Groups. Errors are traced and swallowed.
        /// </summary>
        public static void DeleteAndAddGroupsForDoc(string userName, SolverenDoc doc) =>
            LanteNor.DataService.UserClientService.DeleteAndAddGroups(connstring, "SOLVEREN_uspDeleteAndAddGroupsForDoc", userName, "@DocID", doc.ID, doc.Groups.Values);
    }
}
