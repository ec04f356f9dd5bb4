// Plain stand-in for WMI (System.Management): the Windows service that reports the machine's
// devices is missing here, and Mono's System.Management only throws NotImplementedException.
// It holds only what DeviceScanner calls. It answers from the instances listed in the XML file
// that the environment variable WMI_INSTANCES_FILE names: one element per instance, the
// element's name its WMI class, its attributes the properties. No file: no instances.
// It understands "Select * From CLASS" and "Select * From CLASS Where PROP = 'literal'".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public class ConnectionOptions
    {
    }

    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        internal string QueryString { get; private set; }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObject
    {
        private readonly XmlElement instance;

        internal ManagementObject(XmlElement instance)
        {
            this.instance = instance;
        }

        public object this[string propertyName]
        {
            get { return instance.HasAttribute(propertyName) ? instance.GetAttribute(propertyName) : null; }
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

    public class ManagementObjectSearcher
    {
        private static readonly Regex QUERY = new Regex(
            @"^\s*Select\s+\*\s+From\s+(\w+)(?:\s+Where\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)')?\s*$",
            RegexOptions.IgnoreCase);

        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match match = QUERY.Match(query.QueryString);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query: " + query.QueryString);
            }
            string property = match.Groups[2].Value;
            // WQL's string escapes: \\ stands for \ and \' for '.
            string literal = Regex.Replace(match.Groups[3].Value, @"\\(.)", "$1");

            List<ManagementObject> found = new List<ManagementObject>();
            string file = Environment.GetEnvironmentVariable("WMI_INSTANCES_FILE");
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement instance in doc.DocumentElement.GetElementsByTagName(match.Groups[1].Value))
                {
                    if (property.Length == 0 || instance.GetAttribute(property) == literal)
                    {
                        found.Add(new ManagementObject(instance));
                    }
                }
            }
            return new ManagementObjectCollection(found);
        }
    }
}
