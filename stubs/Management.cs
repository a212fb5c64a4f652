// Stand-in for Windows' WMI (System.Management), which Mono does not implement: only the members that
// PelreRenInstall calls. It answers Win32_OperatingSystem's Caption and OSArchitecture from this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            // In this stub only queries ending in FROM Win32_OperatingSystem return an object, and
            // it has just Caption and OSArchitecture whatever the SELECT list asks; real WMI
            // answers other classes and properties too.
            if (query.EndsWith("FROM Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                string caption = File.ReadAllLines("/etc/os-release")
                    .Where(line => line.StartsWith("PRETTY_NAME="))
                    .Select(line => line.Substring("PRETTY_NAME=".Length).Trim('"'))
                    .FirstOrDefault() ?? Environment.OSVersion.VersionString;
                objects.Add(new ManagementObject(new Dictionary<string, object>
                {
                    { "Caption", caption },
                    { "OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit" },
                }));
            }
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
