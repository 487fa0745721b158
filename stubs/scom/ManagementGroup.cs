// Stand-in for the part of the Operations Manager (SCOM) SDK that BMCLogCollector calls.
// No management server runs here: the management group is read from the text file that the
// environment variable MANAGEMENT_GROUP_FILE names, one line each:
//   class|<name>|<property>|<property>...   a monitoring class and its properties
//   object|<class>|<value>|<value>...       an object of that class, values in property order
//   connector|<guid>                        a connector already set up
// Connector setup and initialization act on this memory only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.EnterpriseManagement.Administration;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.ConnectorFramework;
using Microsoft.EnterpriseManagement.Monitoring;

namespace Microsoft.EnterpriseManagement
{
    public class ManagementGroup
    {
        private List<MonitoringClass> m_classes = new List<MonitoringClass>();
        private List<MonitoringObject> m_objects = new List<MonitoringObject>();
        private ConnectorFrameworkAdministration m_connectorAdministration = new ConnectorFrameworkAdministration();

        public ManagementGroup(string managementServerName)
        {
            string file = Environment.GetEnvironmentVariable("MANAGEMENT_GROUP_FILE");
            if (String.IsNullOrEmpty(file) || !File.Exists(file))
            {
                throw new IOException("Management server " + managementServerName + " cannot be reached");
            }
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Trim().Split('|');
                if (fields[0] == "class")
                {
                    MonitoringClass monitoringClass = new MonitoringClass(fields[1]);
                    for (int i = 2; i < fields.Length; i++)
                    {
                        monitoringClass.Properties.Add(new MonitoringClassProperty(fields[i]));
                    }
                    m_classes.Add(monitoringClass);
                }
                else if (fields[0] == "object")
                {
                    MonitoringClass monitoringClass = m_classes.Find(c => c.Name == fields[1]);
                    m_objects.Add(new MonitoringObject(monitoringClass, new ArraySegment<string>(fields, 2, fields.Length - 2)));
                }
                else if (fields[0] == "connector")
                {
                    m_connectorAdministration.Setup(new ConnectorInfo(), new Guid(fields[1]));
                }
            }
        }

        public ConnectorFrameworkAdministration GetConnectorFrameworkAdministration()
        {
            return m_connectorAdministration;
        }

        public ReadOnlyCollection<MonitoringClass> GetMonitoringClasses(string className)
        {
            return m_classes.FindAll(c => c.Name == className).AsReadOnly();
        }

        public ReadOnlyCollection<MonitoringObject> GetMonitoringObjects(MonitoringClass monitoringClass)
        {
            return m_objects.FindAll(o => o.MonitoringClass == monitoringClass).AsReadOnly();
        }
    }
}

namespace Microsoft.EnterpriseManagement.Administration
{
    public class ConnectorFrameworkAdministration
    {
        private Dictionary<Guid, MonitoringConnector> m_connectors = new Dictionary<Guid, MonitoringConnector>();

        public MonitoringConnector GetMonitoringConnector(Guid connectorId)
        {
            if (!m_connectors.ContainsKey(connectorId))
            {
                throw new Common.ObjectNotFoundException("No connector has id " + connectorId);
            }
            return m_connectors[connectorId];
        }

        public MonitoringConnector Setup(ConnectorInfo connectorInfo, Guid connectorId)
        {
            // The connectorInfo argument is ignored here, while the SDK registers the connector
            // with the management server using the details it carries.
            m_connectors[connectorId] = new MonitoringConnector();
            return m_connectors[connectorId];
        }
    }
}

namespace Microsoft.EnterpriseManagement.Common
{
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.EnterpriseManagement.ConnectorFramework
{
    public class ConnectorInfo
    {
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
    }

    public class MonitoringConnector
    {
        public bool Initialized { get; private set; }

        public void Initialize()
        {
            Initialized = true;
        }
    }
}

namespace Microsoft.EnterpriseManagement.Configuration
{
    public class MonitoringClass
    {
        internal MonitoringClass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        internal List<MonitoringClassProperty> Properties = new List<MonitoringClassProperty>();
    }

    public class MonitoringClassProperty
    {
        internal MonitoringClassProperty(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace Microsoft.EnterpriseManagement.Monitoring
{
    public class MonitoringObject
    {
        private IList<string> m_values;

        internal MonitoringObject(MonitoringClass monitoringClass, IList<string> values)
        {
            MonitoringClass = monitoringClass;
            m_values = values;
        }

        internal MonitoringClass MonitoringClass { get; private set; }

        public ReadOnlyCollection<MonitoringClassProperty> GetMonitoringProperties()
        {
            return MonitoringClass.Properties.AsReadOnly();
        }

        // A value that the object's line leaves out is null.
        public object GetMonitoringPropertyValue(MonitoringClassProperty property)
        {
            int index = MonitoringClass.Properties.IndexOf(property);
            return index < m_values.Count ? m_values[index] : null;
        }
    }
}
