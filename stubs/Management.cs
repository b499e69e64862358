// Stand-in for System.Management (WMI), compiled in off Windows only: Mono's throws on every query.
// Win32_Printer answers each printer the system spooler has (CUPS under Mono); Win32_PnPEntity and
// Win32_POTSModem answer no devices, as this machine has none.
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }

        public void Connect()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string name]
        {
            get
            {
                object value;
                properties.TryGetValue(name, out value);
                return value;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectSearcher(string scope, string query) : this(query)
        {
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            string wmiClass = query.Substring(query.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase) + 6).Trim();

            if (wmiClass.Equals("Win32_Printer", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string name in PrinterSettings.InstalledPrinters)
                {
                    objects.Add(new ManagementObject(new Dictionary<string, object> { { "Name", name }, { "WorkOffline", false } }));
                }
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }
}
