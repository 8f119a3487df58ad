/*
 * Reads the version, file name and directory of an assembly. Each overload without a parameter
 * uses Assembly.GetExecutingAssembly, which is the assembly holding this class, not the one
 * calling it.
 */
using System;
using System.IO;
using System.Reflection;


namespace EvdaRioLib.Util
{
    public static class AssemUtil
    {
        public static string GetVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return GetVersion(assembly);
        }

        public static string GetVersion(Assembly assembly)
        {
            Version version = assembly.GetName().Version;
            return version.ToString();
        }

        public static string GetName()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return GetName(assembly);
        }

        public static string GetName(Assembly assembly)
        {
            return Path.GetFileNameWithoutExtension(assembly.Location);
        }

        public static string GetNameWithoutExt()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return GetNameWithoutExt(assembly);
        }

        public static string GetNameWithoutExt(Assembly assembly)
        {
            return Path.GetFileNameWithoutExtension(assembly.Location);
        }

        public static string GetFullPath()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return GetFullPath(assembly);
        }

        /// <summary>
        /// Returns the directory holding the assembly, not the path of the file itself.
        /// </summary>
        public static string GetFullPath(Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }
    }
}
