// Stand-in for System.Management (WMI), which does not run on Linux: a query lists no objects, as on a machine
// with no video controller to report.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string queryString) { }
        public IEnumerable<ManagementObject> Get() { yield break; }
    }

    public class ManagementObject
    {
        public object this[string propertyName] => null;
    }
}
