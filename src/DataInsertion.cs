/*
 * Reads the install path of a BMC management utility from the registry, connects to a local
 * management group, and collects BMC IP addresses from monitoring objects of one class. For each
 * address it runs the utility's IPMI tool to list the system event log, and appends selected
 * fields of each entry to a log file. The constructor drives the whole sequence. The registry
 * lookup must yield a non-empty path and the connection must succeed before any addresses are
 * gathered or logs fetched. The management group and connector are held in fields set during
 * connection and used by the later steps.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Administration;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.ConnectorFramework;
using Microsoft.EnterpriseManagement.Monitoring;

namespace Connections
{
    class BMCLogCollector
    {
        public static void Main(string[] args)
        {
            // All work happens inside the constructor.
            new DataInsertion("localhost");
        }
    }

    class DataInsertion
    {
        /// <summary>
        /// Set by ConnectToManagementGroup; CollectBMCIP and GetMonitoringClass use it, so they run
        /// only after a successful connection.
        /// </summary>
        private ManagementGroup m_managementGroup = null;
        MonitoringConnector m_monitoringConnector = null;
        
        /// <summary>
        /// Filled by CollectBMCIP with non-empty address strings, at most one per monitoring
        /// object.
        /// </summary>
        private ArrayList bmcIPList = new ArrayList();
        private string bmuPath;
        /// <summary>
        /// 0 means the connection and connector setup succeeded; set to -1 when either throws.
        /// </summary>
        int fManagementGroupConnect = 0;

        public DataInsertion(string managementServerName)
        {
            bmuPath = GetBMURegPath();
            // An empty path means the registry lookup failed, so nothing else runs.
            if (String.Compare(bmuPath,"")!=0)
            {
                ConnectToManagementGroup(managementServerName);
                if (fManagementGroupConnect == 0)
                {
                    CollectBMCIP();
                }
            }

        }
        

        private void ConnectToManagementGroup(string managementServerName)
        {
            try
            {                
                m_managementGroup = new ManagementGroup(managementServerName);
                // Any exception from the connector setup also lands in the catch below and marks
                // the connection as failed.
                CreateConnector();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception wrt " + e.Message);
                fManagementGroupConnect = -1;
            }
        }

        private void CreateConnector()
        {
            
            ConnectorFrameworkAdministration admin;
            // A fixed identifier lets repeated runs find and reuse the same connector instead of
            // creating a new one each time.
            Guid connectorGuid = new Guid("6ed187f4-a6ea-ab4e-fb69-6535ff0beb04");
            admin = m_managementGroup.GetConnectorFrameworkAdministration();
            try
            {
               m_monitoringConnector = admin.GetMonitoringConnector(connectorGuid);
            }
            catch (ObjectNotFoundException)
            {
                    ConnectorInfo connInfo = new ConnectorInfo();
                    connInfo.Description = "This Connector for SCOM to fetch BMC IP Addresses ";
                    connInfo.DisplayName = "BMC IP fetch";
                    connInfo.Name = "BMC IP fetch";
                    
                    // Registers the connector under the same identifier, so the lookup above
                    // succeeds on later runs.
                    m_monitoringConnector = admin.Setup(connInfo, connectorGuid);
            }
            if (m_monitoringConnector.Initialized == false)
            {
                m_monitoringConnector.Initialize();
            }
        }

        public void CollectBMCIP()
        {
            if (String.Compare(bmuPath, "") == 0)
            {
                return;
            }
            MonitoringClass monitoringClass = GetMonitoringClass("Torritix.Connections.ServerBMC");
            if (null != monitoringClass)
            {
                ReadOnlyCollection<MonitoringObject> monitoringObjectCollection = m_managementGroup.GetMonitoringObjects(monitoringClass);
                foreach (MonitoringObject monitoringObject in monitoringObjectCollection)
                {
                    ReadOnlyCollection<MonitoringClassProperty> monitoringClassPropertyCollection = monitoringObject.GetMonitoringProperties();

                    foreach (MonitoringClassProperty monitoringClassProperty in monitoringClassPropertyCollection)
                    {
                        // Only the first property with this name is read; the break below ends the
                        // scan for that object whether or not a value was found.
                        if (monitoringClassProperty.Name.Equals("BMCIPAddress"))
                        {
                            Object PropValue = monitoringObject.GetMonitoringPropertyValue(monitoringClassProperty);
                            if (null != PropValue && !PropValue.ToString().Equals(""))
                            {
                              bmcIPList.Add(PropValue.ToString());
                            }
                            break;
                        }
                    }
                }
                // Logs are fetched only when the class lookup returns a value. GetMonitoringClass
                // returns null when no class matches.
                GetBMCLogs(bmcIPList);
            }
        }

        private void GetBMCLogs(ArrayList aBMCIPList)
        { 
        
            if (aBMCIPList.Count==0)
            {
                return;
            }            
            foreach (string bmcIP in aBMCIPList)
            {
                // The address is pasted into the command line, so one containing whitespace,
                // quotes or a backslash could split or change the arguments; such entries are
                // skipped.
                if (bmcIP.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '"', '\\' }) >= 0)
                {
                    continue;
                }
                try
                {
                    Process exprocess = new Process();
                    exprocess.StartInfo.CreateNoWindow = true;
                    exprocess.StartInfo.WorkingDirectory = bmuPath;
                    exprocess.StartInfo.RedirectStandardOutput = true;
                    // The install path is concatenated without a separator, so it must end with a
                    // backslash for this path to resolve.
                    exprocess.StartInfo.FileName = bmuPath + @"bmc\ipmitool.exe";
                    exprocess.StartInfo.Arguments = "-I lanplus -H " + bmcIP + " -U root -P PASSWORD_PLACEHOLDER sel list";
                    exprocess.StartInfo.UseShellExecute = false;
                    exprocess.Start();
                    // Reading all output before waiting keeps the child process from blocking on a
                    // full output pipe.
                    string output = exprocess.StandardOutput.ReadToEnd();
                    exprocess.WaitForExit();
                    exprocess.Close();

                    // Opened in append mode for each address, so entries from all BMCs and all
                    // runs accumulate in one file; if the directory is missing, the exception is
                    // caught below and that address is skipped.
                    TextWriter tw = new StreamWriter("c:\\TorritixReports\\dellbmc.log", true);
                    string[] lines = output.Split('\n');
                    foreach (string line in lines)
                    {

                        try
                        {
                            string[] fields = line.Split('|');
                            // Joins the fourth and fifth pipe-separated fields, so "a|b|c|d|e"
                            // writes "d:e". Lines with fewer than five fields, such as the empty
                            // piece after the final newline, throw and are dropped by the empty
                            // catch.
                            string newval = string.Join(":", fields, 3, 2);
                            tw.WriteLine(bmcIP + " --- " + newval);

                        }
                        catch (Exception)
                        {
                        
                        }

                    }
                    tw.Close();

                }
                catch (NullReferenceException nre)
                {
                    Console.WriteLine("Null Ref Exception wrt " + nre.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception wrt " + e.Message);
                }
                
            }


        }
        private MonitoringClass GetMonitoringClass(string className)
        {
            ReadOnlyCollection<MonitoringClass> monitoringClassCollection = m_managementGroup.GetMonitoringClasses(className);
            if (monitoringClassCollection.Count == 0)
            {
                Console.WriteLine("Failed to find monitoring class " + className);
                return null;
            }
            // When several classes match the name, the first one returned is used.
            return monitoringClassCollection[0];
        }

        public string GetBMURegPath()
        {
            string strPath = "";
            try
            {
                RegistryKey hklm = Registry.LocalMachine;
                // If the key or the value is absent, a call below throws, and the catch leaves the
                // path empty, which stops the constructor.
                hklm = hklm.OpenSubKey(@"SOFTWARE\Torritix Computer Corporation\OpenManage\BMC Management Utility",false);
                strPath = hklm.GetValue("Install Path").ToString();
            }
            catch (Exception)
            {
                Console.WriteLine("BMC Management Utility is not installed");
            }
            return strPath;
        }
    }
}
