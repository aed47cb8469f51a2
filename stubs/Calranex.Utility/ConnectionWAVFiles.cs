// Stand-in for the WAV file download from the Connection server: the real server can't be had, so
// the stream files are read from the stand-in server's tbl_StreamFile table (bytea) over ODBC.
using System;
using System.Data.Odbc;
using System.IO;

namespace Calranex.Utility
{
    public static class ConnectionWAVFiles
    {
        /// <summary>
        /// Writes the stream file's bytes to pLocalWavFilePath; false when it is missing or can't be
        /// written. pOption1, pOption2 and pLegacyTransfer choose the transfer on a real server and
        /// are not used by the stand-in.
        /// </summary>
        public static bool DownloadWavFile(string pServerName, string pLoginName, string pPassword, string pLocalWavFilePath,
            string pStreamFileName, string pOption1, string pOption2, bool pLegacyTransfer)
        {
            try
            {
                using (var pConnection = new OdbcConnection(ConnectionServer.GetConnectionString(pServerName, pLoginName, pPassword)))
                {
                    pConnection.Open();
                    using (var pCommand = new OdbcCommand("SELECT Contents FROM tbl_StreamFile WHERE StreamFileName=?", pConnection))
                    {
                        pCommand.Parameters.AddWithValue("?", pStreamFileName);
                        var pBytes = pCommand.ExecuteScalar() as byte[];
                        if (pBytes == null)
                        {
                            Logger.Log("(error) stream file not found on server: " + pStreamFileName, true, true);
                            return false;
                        }
                        File.WriteAllBytes(pLocalWavFilePath, pBytes);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("(error) downloading stream file " + pStreamFileName + " to " + pLocalWavFilePath + ": " + ex.Message, true, true);
                return false;
            }
        }
    }
}
