// Stand-in for the maker's utility library (Calranex.Utility), which can't be had: zips files
// with System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace Calranex.Utility
{
    public static class CompressedFiles
    {
        /// <summary>
        /// Puts the files, by their names alone, into the zip. With pAddToExisting the entries join
        /// an existing zip; otherwise a new zip replaces it. System.IO.Compression writes no
        /// password-protected zips, so a password is refused.
        /// </summary>
        public static bool CompressFilesToZip(string pZipPath, bool pAddToExisting, string pPassword, params string[] pFiles)
        {
            if (!string.IsNullOrEmpty(pPassword))
            {
                Logger.Log("(error) password-protected zip files are not supported: " + pZipPath, true, true);
                return false;
            }
            try
            {
                if (!pAddToExisting && File.Exists(pZipPath))
                {
                    File.Delete(pZipPath);
                }
                using (var pZip = ZipFile.Open(pZipPath, File.Exists(pZipPath) ? ZipArchiveMode.Update : ZipArchiveMode.Create))
                {
                    foreach (var pFile in pFiles)
                    {
                        pZip.CreateEntryFromFile(pFile, Path.GetFileName(pFile));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("(error) creating zip file " + pZipPath + ": " + ex.Message, true, true);
                return false;
            }
        }
    }
}
