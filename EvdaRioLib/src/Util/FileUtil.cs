/*
 * Deletes a directory tree depth first. Each subdirectory is removed by a recursive call, then the
 * files go, then the now-empty directory itself. Any failure is logged and ends that level without
 * rethrowing, so the method returns normally either way and part of the tree may remain. A child
 * that fails to delete makes its parent's final Delete fail as well.
 */
using System;
using System.IO;
using EvdaRioLib.Diagnostics;

namespace EvdaRioLib.Util
{
    public class FileUtil
    {
        #region Constants

        private const string TAG = "FileUtil";

        private const int DEBUG = 4;

        #endregion // Constants

        #region Public methods
        
        public static void DeleteDirectory(string path)
        {
            try
            {
                DirectoryInfo dir = null;

                if ((dir = new DirectoryInfo(path)) == null)
                {
                    ATrace.ErrorLine(TAG, "ERROR. DeleteDirecotry([{0}]) - Failed to invalid path", path);
                    return;
                }

                var dirs = dir.GetDirectories();
                foreach (var d in dirs)
                    DeleteDirectory(d.FullName);

                var files = dir.GetFiles();
                foreach (var f in files)
                    f.Delete();

                dir.Delete();
            }
            catch (Exception e)
            {
                ATrace.ErrorLine(TAG, e, "ERROR. DeleteDirectory([{0}]) - Failed to delete directory", path);
                return;
            }

            ATrace.WriteLine(TAG, DEBUG, "INFO. DeleteDirectory([{0}])", path);
        }

        #endregion // Public methods
    }
}
