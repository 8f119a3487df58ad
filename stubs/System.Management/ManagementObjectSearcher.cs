// Stand-in for System.Management (WMI), a Windows service that Mono does not provide. It holds
// only what EvdaRio calls and answers only its query, the Win32_PnPEntity list, with the serial
// ports of this machine named as Windows names them: each link COM<n> in the working directory
// (e.g. made by socat) is one entry, Name "<what it links to> (COM<n>)". It holds no WMI handles,
// so Dispose has nothing to release.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private string m_strQuery;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            m_strQuery = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();

            if (m_strQuery.IndexOf("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase) < 0)
                return new ManagementObjectCollection(objects);

            foreach (string path in Directory.GetFileSystemEntries(Directory.GetCurrentDirectory(), "COM*"))
            {
                string name = Path.GetFileName(path);
                byte[] target = new byte[4096];
                int length;

                if (!Regex.IsMatch(name, @"^COM\d+$") || (length = readlink(path, target, target.Length)) <= 0)
                    continue;

                var obj = new ManagementObject();
                obj["Name"] = string.Format("{0} ({1})", Encoding.UTF8.GetString(target, 0, length), name);
                objects.Add(obj);
            }

            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementObject> m_lstObjects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_lstObjects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return m_lstObjects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return m_Properties[propertyName]; }
            internal set { m_Properties[propertyName] = value; }
        }
    }
}
