// Stand-in for Windows' WMI (System.Management): this machine has no WMI, and Mono's System.Management
// throws NotImplementedException for every query. Only the members that WinControls.USBSerialNumber calls.
// It answers "SELECT * FROM <class>" from Instances, a table that starts empty, as on a machine with no
// USB drive; only a test's own call fills it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        public static readonly List<ManagementObject> Instances = new List<ManagementObject>();
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            _className = queryString.Substring(queryString.LastIndexOf(' ') + 1);
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Instances.Where(o => o.ClassName == _className).ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        public readonly string ClassName;
        private readonly IDictionary<string, object> _properties;

        public ManagementObject(string className, IDictionary<string, object> properties)
        {
            ClassName = className;
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
        }
    }
}
