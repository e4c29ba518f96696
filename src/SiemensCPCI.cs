/*
 * Runs a provider process for an agent. Main opens a connection through the native ke4cpcidll
 * library, registers every group in attrGroups with its number passed as the handle, and then
 * loops waiting for requests. A data request turns its handle back into a group name and calls
 * CollectAndSendData, which has Utils collect rows, hands each row to the library and then sends
 * the reply. A task request changes the logging level. The loop ends on a shutdown request, or
 * when waiting fails and the parent agent process is gone; the connection is then closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace BradaLia
{
	public class SiemensCPCI
	{
		public const string filename = "cpci.cs";
		/// <summary>
		/// Request types compared against Request.reqType. Main handles only these five.
		/// </summary>
		private const int CP_SHUTDOWN        = 0;
		private const int CP_COLLECTDATA     = 1;
		private const int CP_TASKREQUEST     = 2;
		private const int CP_REQUESTSTARTED  = 3;
		private const int CP_REQUESTSTOPPED  = 4;

		/// <summary>
		/// Return codes of the library calls. Main returns a failed connect code directly as the
		/// process exit code.
		/// </summary>
		private const int CP_OK                           =   0;
		private const int CP_PORT_NOT_SET                 =  -1;
		private const int CP_SOCKET_OPEN_FAILED           =  -2;
		private const int CP_STATE_ERROR                  =  -4;
		private const int CP_WRITE_ERROR                  =  -5;
		private const int CP_PARSING_ERROR                =  -6;
		private const int CP_ATTRIBUTE_GROUP_NOT_REGISTERED = -7;
		private const int CP_HANDLE_NOT_FOUND             =  -8;
		private const int CP_ID_NOT_FOUND                 =  -9;
		private const int CP_MALLOC_FAILED                = -10;
		/// <summary>
		/// Each device family has group names and handle numbers. A pair is registered only if it
		/// is listed in attrGroups, and each handle must be unique there.
		/// </summary>
		private const string AHUDiscovery = "AHU_nodes";
		private const string AHUSummary = "AHU_Summary";
		private const string AHUAnalog = "AHU_Analog_Devices";
		private const string AHUDigital = "AHU_Digital_Devices";
		private const string AHUReporting = "RPTG_CRAC_2";
		private const int AHU_DISCOVERY_HANDLE = 101;
		private const int AHU_SUMMARY_HANDLE = 102;
		private const int AHU_DIGITAL_DEVICE_HANDLE = 103;
		private const int AHU_ANALOG_DEVICE_HANDLE = 104;
		private const int AHU_REPORTING_HANDLE = 105;

		private const string ChillerPlantDiscovery = "Chiller_Plant_nodes";
		private const string ChillerPlantSummary = "Chiller_Plant_Summary";
		private const string ChillerPlantAnalog = "Chiller_Plant_Analog_Devices";
		private const string ChillerPlantDigital = "Chiller_Plant_Digital_Devices";
		private const int CHILLER_PLANT_DISCOVERY_HANDLE = 110;
		private const int CHILLER_PLANT_SUMMARY_HANDLE = 111;
		private const int CHILLER_PLANT_DIGITAL_DEVICE_HANDLE = 112;
		private const int CHILLER_PLANT_ANALOG_DEVICE_HANDLE = 113;

		private const string ChillerDiscovery = "Chiller_nodes";
		private const string ChillerSummary = "Chiller_Summary";
		private const string ChillerAnalog = "Chiller_Analog_Devices";
		private const string ChillerDigital = "Chiller_Digital_Devices";
		private const string ChillerReporting = "RPTG_CHILLER";
		private const int CHILLER_DISCOVERY_HANDLE = 120;
		private const int CHILLER_SUMMARY_HANDLE = 121;
		private const int CHILLER_DIGITAL_DEVICE_HANDLE = 122;
		private const int CHILLER_ANALOG_DEVICE_HANDLE = 123;
		private const int CHILLER_REPORTING_HANDLE = 124;

		private const string CRACDiscovery = "CRAC_nodes";
		private const string CRACSummary = "CRAC_Summary";
		private const string CRACAnalog = "CRAC_Analog_Devices";
		private const string CRACDigital = "CRAC_Digital_Devices";
		private const string CRACReporting = "RPTG_CRAC";
		private const int CRAC_DISCOVERY_HANDLE = 130;
		private const int CRAC_SUMMARY_HANDLE = 131;
		private const int CRAC_DIGITAL_DEVICE_HANDLE = 132;
		private const int CRAC_ANALOG_DEVICE_HANDLE = 133;
		private const int CRAC_REPORTING_HANDLE = 134;

		private const string GENDiscovery = "Generator_nodes";
		private const string GENSummary = "Generator_Summary";
		private const string GENAnalog = "Generator_Analog_Devices";
		private const string GENDigital = "Generator_Digital_Devices";
		private const int GEN_DISCOVERY_HANDLE = 140;
		private const int GEN_SUMMARY_HANDLE = 141;
		private const int GEN_DIGITAL_DEVICE_HANDLE = 142;
		private const int GEN_ANALOG_DEVICE_HANDLE = 143;

		private const string MeterDiscovery = "Meter_nodes";
		private const string MeterSummary = "Meter_Summary";
		private const string MeterAnalog = "Meter_Analog_Devices";
		private const string MeterDigital = "Meter_Digital_Devices";
		private const string MeterReporting = "RPTG_METER";
		private const int METER_DISCOVERY_HANDLE = 150;
		private const int METER_SUMMARY_HANDLE = 151;
		private const int METER_DIGITAL_DEVICE_HANDLE = 152;
		private const int METER_ANALOG_DEVICE_HANDLE = 153;
		private const int METER_REPORTING_HANDLE = 154;

		private const string OtherDiscovery = "Other_nodes";
		private const string OtherAnalog = "Other_Analog_Devices";
		private const string OtherDigital = "Other_Digital_Devices";
		private const int OTHER_DISCOVERY_HANDLE = 160;
		private const int OTHER_DIGITAL_DEVICE_HANDLE = 161;
		private const int OTHER_ANALOG_DEVICE_HANDLE = 162;

		private const string PDUDiscovery = "PDU_nodes";
		private const string PDUSummary = "PDU_Summary";
		private const string PDUAnalog = "PDU_Analog_Devices";
		private const string PDUDigital = "PDU_Digital_Devices";
		private const string PDUPanel = "PDU_Panel";
		private const string PDUBCM = "PDU_Branch_Circuit";
		private const string PDUReporting = "RPTG_PDU";
		private const string PDUPanelReporting = "RPTG_PDU_PANEL";
		private const string PDUBCMReporting = "RPTG_BREAKER";
		private const int PDU_DISCOVERY_HANDLE = 170;
		private const int PDU_SUMMARY_HANDLE = 171;
		private const int PDU_DIGITAL_DEVICE_HANDLE = 172;
		private const int PDU_ANALOG_DEVICE_HANDLE = 173;
		private const int PDU_PANEL_HANDLE = 174;
		private const int PDU_BCM_HANDLE = 175;
		private const int PDU_REPORTING_HANDLE = 176;
		private const int PDU_PANEL_REPORTING_HANDLE = 177;
		private const int PDU_BCM_REPORTING_HANDLE = 178;

		private const string SensorDiscovery = "Sensor_nodes";
		private const string SensorSummary = "Sensor_Summary";
		private const string SensorAnalog = "Sensor_Analog_Devices";
		private const string SensorDigital = "Sensor_Digital_Devices";
		private const int SENSOR_DISCOVERY_HANDLE = 180;
		private const int SENSOR_SUMMARY_HANDLE = 181;
		private const int SENSOR_DIGITAL_DEVICE_HANDLE = 182;
		private const int SENSOR_ANALOG_DEVICE_HANDLE = 183;

		private const string UPSDiscovery = "UPS_nodes";
		private const string UPSSummary = "UPS_Summary";
		private const string UPSAnalog = "UPS_Analog_Devices";
		private const string UPSDigital = "UPS_Digital_Devices";
		private const string UPSReporting = "RPTG_UPS";
		private const int UPS_DISCOVERY_HANDLE = 190;
		private const int UPS_SUMMARY_HANDLE = 191;
		private const int UPS_DIGITAL_DEVICE_HANDLE = 192;
		private const int UPS_ANALOG_DEVICE_HANDLE = 193;
		private const int UPS_REPORTING_HANDLE = 194;

		/// <summary>
		/// Bindings into the native provider library. cpdll_SetAttributeValues passes its string
		/// array as Unicode; the others use default string marshaling.
		/// </summary>
		[DllImport("ke4cpcidll.dll")] private static extern int cpcidllHello();
		[DllImport("ke4cpcidll.dll")] private static extern void cpdll_setPort(int port);
		[DllImport("ke4cpcidll.dll")] private static extern IntPtr cpdll_GetConfigurationProperty(string propertyName);
		[DllImport("ke4cpcidll.dll")] private static extern IntPtr cpdll_GetSubnodeConfigurationProperty(string propertyName, string subnodeType, string subnodeKey);
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_OpenConnection();
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_CloseConnection();
		[DllImport("ke4cpcidll.dll")] unsafe private static extern int cpdll_RegisterAttrGroup(string attrGroup, int version, void* handle);
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_RegistrationComplete();
		[DllImport("ke4cpcidll.dll")] unsafe private static extern int cpdll_WaitForRequest(IntPtr* req);
		[DllImport("ke4cpcidll.dll", CharSet = CharSet.Unicode)] private static extern int cpdll_SetAttributeValues(string[] attrValue, int arrayLen, string id);
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_SendData(string id);
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_SendError(int rc, string id);
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_SendEventData(string[] attrValue, int arrayLen, string handle);
		[DllImport("ke4cpcidll.dll")] private static extern int cp_SendSubnodeEventData(string[] attrValue, int arrayLen, string handle, string subnode);
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_SendEventError(int rc, string handle);
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_SendSubnodeEventError(int rc, string handle, string subnode);
		[DllImport("ke4cpcidll.dll")] private static extern int cpdll_SendTaskRC(int rc, string id);
		[DllImport("ke4cpcidll.dll")] private static extern void cpdll_FreeRequest(IntPtr req);

		// Every attribute group that the provider registers, by its handle. The same table finds the
		// group of a request's handle.
		private static readonly Dictionary<int, string> attrGroups = new Dictionary<int, string> {
			{ AHU_DISCOVERY_HANDLE, AHUDiscovery }, { AHU_SUMMARY_HANDLE, AHUSummary }, { AHU_DIGITAL_DEVICE_HANDLE, AHUDigital },
			{ AHU_ANALOG_DEVICE_HANDLE, AHUAnalog }, { AHU_REPORTING_HANDLE, AHUReporting },
			{ CHILLER_PLANT_DISCOVERY_HANDLE, ChillerPlantDiscovery }, { CHILLER_PLANT_SUMMARY_HANDLE, ChillerPlantSummary },
			{ CHILLER_PLANT_DIGITAL_DEVICE_HANDLE, ChillerPlantDigital }, { CHILLER_PLANT_ANALOG_DEVICE_HANDLE, ChillerPlantAnalog },
			{ CHILLER_DISCOVERY_HANDLE, ChillerDiscovery }, { CHILLER_SUMMARY_HANDLE, ChillerSummary }, { CHILLER_DIGITAL_DEVICE_HANDLE, ChillerDigital },
			{ CHILLER_ANALOG_DEVICE_HANDLE, ChillerAnalog }, { CHILLER_REPORTING_HANDLE, ChillerReporting },
			{ CRAC_DISCOVERY_HANDLE, CRACDiscovery }, { CRAC_SUMMARY_HANDLE, CRACSummary }, { CRAC_DIGITAL_DEVICE_HANDLE, CRACDigital },
			{ CRAC_ANALOG_DEVICE_HANDLE, CRACAnalog }, { CRAC_REPORTING_HANDLE, CRACReporting },
			{ GEN_DISCOVERY_HANDLE, GENDiscovery }, { GEN_SUMMARY_HANDLE, GENSummary }, { GEN_DIGITAL_DEVICE_HANDLE, GENDigital },
			{ GEN_ANALOG_DEVICE_HANDLE, GENAnalog },
			{ METER_DISCOVERY_HANDLE, MeterDiscovery }, { METER_SUMMARY_HANDLE, MeterSummary }, { METER_DIGITAL_DEVICE_HANDLE, MeterDigital },
			{ METER_ANALOG_DEVICE_HANDLE, MeterAnalog }, { METER_REPORTING_HANDLE, MeterReporting },
			{ OTHER_DISCOVERY_HANDLE, OtherDiscovery }, { OTHER_DIGITAL_DEVICE_HANDLE, OtherDigital }, { OTHER_ANALOG_DEVICE_HANDLE, OtherAnalog },
			{ PDU_DISCOVERY_HANDLE, PDUDiscovery }, { PDU_SUMMARY_HANDLE, PDUSummary }, { PDU_DIGITAL_DEVICE_HANDLE, PDUDigital },
			{ PDU_ANALOG_DEVICE_HANDLE, PDUAnalog }, { PDU_PANEL_HANDLE, PDUPanel }, { PDU_BCM_HANDLE, PDUBCM },
			{ PDU_REPORTING_HANDLE, PDUReporting }, { PDU_PANEL_REPORTING_HANDLE, PDUPanelReporting }, { PDU_BCM_REPORTING_HANDLE, PDUBCMReporting },
			{ SENSOR_DISCOVERY_HANDLE, SensorDiscovery }, { SENSOR_SUMMARY_HANDLE, SensorSummary }, { SENSOR_DIGITAL_DEVICE_HANDLE, SensorDigital },
			{ SENSOR_ANALOG_DEVICE_HANDLE, SensorAnalog },
			{ UPS_DISCOVERY_HANDLE, UPSDiscovery }, { UPS_SUMMARY_HANDLE, UPSSummary }, { UPS_DIGITAL_DEVICE_HANDLE, UPSDigital },
			{ UPS_ANALOG_DEVICE_HANDLE, UPSAnalog }, { UPS_REPORTING_HANDLE, UPSReporting },
		};

		/// <summary>
		/// Ends the collectAsynch loop once true.
		/// </summary>
		private static bool bStop = false;
		/// <summary>
		/// End time of the previous data request. MinValue marks that no request has finished yet.
		/// </summary>
		private static DateTime lastRequestEndTime = DateTime.MinValue;
		/// <summary>
		/// Running total of the request durations in the current collection cycle; it is reset when
		/// a new cycle is detected.
		/// </summary>
		private static TimeSpan totalCycleDuration;

		/// <summary>
		/// Sleeps a minute and writes a debug entry, repeating until bStop is true, then returns
		/// null.
		/// </summary>
		unsafe private static void * collectAsynch (void *nothing )
		{
			Logger.LogEntry(3000, filename, "collectAsynch", "Entry");

			while (!bStop)
			{
				Thread.Sleep(60000); // sleep for 1 minute

				Logger.LogEntry(1000, filename, "collectAsynch", "collectAsynch sending event data");
			}

			Logger.LogEntry(3000, filename, "collectAsynch", "Exit");
			return null;
		}

		/// <summary>
		/// Answers one data request. It sets the group, command and subnode on Utils, collects
		/// rows, splits each row into values, passes them to the library under reqid, and then
		/// sends the data. Timing fields are updated on the way.
		/// </summary>
		static private void CollectAndSendData (string attrgrp, string subnode, string reqid)
		{
			int rows = 0;
			int rc = CP_OK;
			
			Logger.LogEntry(3000, filename, "CollectAndSendData", "Entry w/ attrgrp=<" + attrgrp + ">  subnode=<" + subnode + ">  reqid=<" + reqid + ">");
			
			DateTime requestStartTime = DateTime.Now; // in local time
			TimeSpan idleTime = TimeSpan.Zero;
			// Idle time stays zero on the first request. For example, a previous end at 10:00:00
			// and a start at 10:00:05 give 5 seconds.
			if (lastRequestEndTime != DateTime.MinValue)
				idleTime = requestStartTime - lastRequestEndTime;
			// Performance Monitoring Start
			if (attrgrp.EndsWith("_nodes") == false && idleTime.TotalSeconds > 1) // 1 second -> would probably be sufficient
			{
				// A new cycle starts when a group not ending in "_nodes" arrives after more than a
				// second idle. Discovery groups never reset the total.
				totalCycleDuration = TimeSpan.Zero;
			}
			// Performance Monitoring End

			if (attrgrp == "sensor_analog_device")
				Utils.Setattrgrp("analog_device");
			else
				Utils.Setattrgrp(attrgrp);
			// CollectAttrGrp takes no arguments, so the group, command and subnode must be set on
			// Utils before it is called. Only "sensor_analog_device" is renamed; every other group
			// name passes through unchanged.
			Utils.Setcmd("-attrgrp");
			Utils.Setsubnode(subnode);
			
			// A null or empty result sends no attribute values, but SendData below still answers
			// the request.
			string[] ValueList = Utils.CollectAttrGrp();
			if (ValueList == null || ValueList.Length <= 0)
			   Logger.LogEntry(1000, filename, "CollectAndSendData", "ValueList is empty.");
			else
			{
				// Rows are read up to the first null entry; any entries after it are ignored.
				for (int x = 0; x < ValueList.Length && ValueList[x] != null; x++) 
				{
					Logger.LogEntry(1000, filename, "CollectAndSendData", "ValueList["+ x +"] = <" + ValueList[x] + ">");
					// Each row becomes one value per field. For "a|b|c" with a '|' separator,
					// three values are passed.
					string[] retValues = ValueList[x].Split(Utils.GetoutputSeparatorChar());

					try
					{
						Logger.LogEntry(1000, filename, "CollectAndSendData", "Calling cpdll_SetAttributeValues w/ retValues.Length=<" + retValues.Length + "> reqid=<" + reqid + ">");
						for (int i=0; i<retValues.Length; i++)
						{
							Logger.LogEntry(1000, filename, "CollectAndSendData", "Setting attribute retValues["+i+"]=<"+retValues[i]+">");
						}
						// The return code is only logged. A failing row does not stop the
						// remaining rows.
						rc = cpdll_SetAttributeValues(retValues, retValues.Length, reqid);
						if(rc != CP_OK) Logger.LogEntry(6000, filename, "CollectAndSendData", "cpdll_SetAttributeValues failed with return code=<" + rc + ">");
						else Logger.LogEntry(1000, filename, "CollectAndSendData", "cpdll_SetAttributeValues returned success.");
						
						// Counts every row handed over without an exception, including those whose
						// return code was not CP_OK.
						rows++;
					}
					catch(TypeInitializationException e)
					{
						Logger.LogEntry(6000, filename, "CollectAndSendData", "cpdll_SetAttributeValues failed with exception: e.message=<" + e.Message + ">" + "  e.InnerException=<" + e.InnerException + ">");
					}
					catch(Exception e)
					{
						Logger.LogEntry(6000, filename, "CollectAndSendData", "cpdll_SetAttributeValues failed with exception: " + e);
					}
				}
			}

			Logger.LogEntry(1000, filename, "CollectAndSendData", "Calling SendData for reqid=<" + reqid + ">");
			// Sent after all rows, even when none were collected, so every data request gets a
			// reply. Its return code is not checked.
			cpdll_SendData(reqid);
			
			// Performance Monitoring Start
			DateTime requestEndTime = DateTime.Now; // in local time
			TimeSpan requestDuration = requestEndTime - requestStartTime;
			// Adds this request's local-clock duration to the cycle total.
			totalCycleDuration += requestDuration;
			// Performance Monitoring End
			lastRequestEndTime = requestEndTime;
			Logger.LogEntry(3000, filename, "CollectAndSendData", "Exit w/ attrgrp=<" + attrgrp + ">  subnode=<" + subnode + ">  reqid=<" + reqid + ">  rows returned=<" + rows + ">");
		}

		/// <summary>
		/// Resolves assemblies the runtime cannot find by loading "&lt;name&gt;.dll" from a fixed
		/// folder. It returns null when loading fails, which leaves the load unresolved.
		/// </summary>
		static private Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Logger.LogEntry(3000, filename, "currentDomain_AssemblyResolve", "Entry");

			Assembly retAssembly = null;
			Assembly executingAssembly = null;
			executingAssembly = Assembly.GetExecutingAssembly();
			AssemblyName[] arrRefAssemblies = executingAssembly.GetReferencedAssemblies();
			for (int i=0; i < arrRefAssemblies.Length; i++)
			{
				AssemblyName name = arrRefAssemblies[i];
				Logger.LogEntry(1000, filename, "currentDomain_AssemblyResolve", "arrRefAssemblies["+ i +"] name.FullName=<" + name.FullName + ">");
			}

			Logger.LogEntry(3000, filename, "currentDomain_AssemblyResolve", "Event was raised by <" + args.Name + ">");

			string[] arrName = args.Name.Split(',');
			string neededAssemblyName = arrName[0];

			string assemblyBase = "C:\\ibm\\siemens";
			string assemblyPath = assemblyBase + "\\" + neededAssemblyName + ".dll";

			try {
				retAssembly = Assembly.LoadFrom(assemblyPath);
				Logger.LogEntry(1000, filename, "currentDomain_AssemblyResolve", "Assembly added Name=<" + retAssembly.GetName().Name + "> FullName=<" + retAssembly.FullName + "> path=<" + assemblyPath + ">");

			} catch (FileNotFoundException fnfe) {
				Logger.LogEntry(6000, filename, "currentDomain_AssemblyResolve", "Failed to find <" + assemblyPath + ">. Please determine the location of the DLLs, correct the agent configuration, and restart the agent.");
				Logger.LogEntry(1000, filename, "currentDomain_AssemblyResolve", "Assemble.LoadFrom failed with exception: e=<" + fnfe + ">");
			} catch (Exception e) {
				Logger.LogEntry(6000, filename, "currentDomain_AssemblyResolve", "Assemble.LoadFrom failed with exception: e=<" + e + ">");
			}

			Logger.LogEntry(3000, filename, "currentDomain_AssemblyResolve", "Exit");
			return retAssembly;
		}

		/// <summary>
		/// Looks for a running process named "KE4AGENT_" plus the instance name, ignoring case. For
		/// instance "X1", a process named "ke4agent_x1" matches.
		/// </summary>
		private static bool ParentProcessAlive()
		{
			bool retCode = false;
			Logger.LogEntry(2000, filename, "ParentProcessAlive", "Entry");

			string instanceID = Utils.GetinstanceName();
			string parentProcName = "KE4AGENT_" + instanceID;
			Logger.LogEntry(2000, filename, "ParentProcessAlive", "Parent process name = <" + parentProcName + ">");

			System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
			for (int i=0; i < processes.Length && processes[i] != null; i++)
			{
				// ProcessName has no file extension, so the name compared carries none.
				if (processes[i].ProcessName.ToLower() == parentProcName.ToLower())
				{
					Logger.LogEntry(4000, filename, "ParentProcessAlive", "Parent process <" + parentProcName + "> is running. ppid=<" + processes[i].Id + ">");
					retCode = true; // parent process is alive
					break;
				} 
			}

			if (retCode == false)
				Logger.LogEntry(6000, filename, "ParentProcessAlive", "Parent process name = <" + parentProcName + "> is no longer active/alive.");

			Logger.LogEntry(2000, filename, "ParentProcessAlive", "Exit w/ return code=<" + retCode + ">");
			return retCode;
		}

		/// <summary>
		/// The agent starts the provider with its port as the first argument. The provider registers
		/// its attribute groups and answers requests until the agent shuts it down or goes away.
		/// </summary>
		unsafe public static int Main(string[] args)
		{
			// Logging is set up first, because every later step, including the assembly resolver,
			// writes through Logger.
			Logger.LogInit("cpci");
			Logger.LogEntry(3000, filename, "Main", "Entry");
			// Attached before Utils.Init, so assemblies needed from then on can be found through
			// the handler.
			AppDomain.CurrentDomain.AssemblyResolve += currentDomain_AssemblyResolve;
			Utils.Init();
			// Uses the same bin directory default as LogInit, so it prunes the folder that LogInit
			// writes to.
			Logger.DeleteOldLogFiles(Environment.GetEnvironmentVariable("AGENT_BIN_DIR") ?? Logger.itmhomeDefault);

			// The port argument is optional; if present it must parse as an int, or int.Parse
			// throws before any connection is made.
			if (args.Length > 0)
				cpdll_setPort(int.Parse(args[0]));
			int rc = cpdll_OpenConnection();
			if (rc != CP_OK)
			{
				Logger.LogEntry(7000, filename, "Main", "cpdll_OpenConnection failed with return code=<" + rc + ">");
				return rc;
			}

			foreach (KeyValuePair<int, string> group in attrGroups)
			{
				// The handle number travels as a pointer value, and incoming requests carry it
				// back in Request.handle. A failed registration is logged and the remaining groups
				// still register.
				rc = cpdll_RegisterAttrGroup(group.Value, 1, (void*)group.Key);
				if (rc != CP_OK) Logger.LogEntry(6000, filename, "Main", "cpdll_RegisterAttrGroup(" + group.Value + ") failed with return code=<" + rc + ">");
			}
			// Called once after every group has been attempted, whatever their return codes.
			cpdll_RegistrationComplete();

			while (true)
			{
				IntPtr reqPtr;
				// On a failed wait the loop retries while the parent agent process is running, and
				// stops once it is gone.
				rc = cpdll_WaitForRequest(&reqPtr);
				if (rc != CP_OK)
				{
					Logger.LogEntry(6000, filename, "Main", "cpdll_WaitForRequest failed with return code=<" + rc + ">");
					if (ParentProcessAlive()) continue;
					break;
				}
				// The request is copied into managed memory before the native one is freed, so its
				// strings remain usable after cpdll_FreeRequest.
				Request req = (Request)Marshal.PtrToStructure(reqPtr, typeof(Request));
				cpdll_FreeRequest(reqPtr);
				Logger.LogEntry(3000, filename, "Main", "Request reqType=<" + req.reqType + "> id=<" + req.id + ">");
				// Shutdown leaves the loop without any reply. Request types other than the five
				// known ones fall through the switch with nothing sent.
				if (req.reqType == CP_SHUTDOWN)
					break;
				switch (req.reqType)
				{
					case CP_COLLECTDATA:
						SiemensSoapClient.CacheRefresh();
						// The handle pointer is cast back to the number it was registered with.
						// For handle 121, "Chiller_Summary" is collected. An unregistered handle
						// throws KeyNotFoundException.
						CollectAndSendData(attrGroups[(int)req.handle], req.subnode, req.id);
						break;
					case CP_TASKREQUEST:
						// The action text picks the new level (see ToggleLoggingLevel). CP_OK is
						// returned to the agent whether or not the level change took effect.
						Logger.ToggleLoggingLevel(req.action);
						cpdll_SendTaskRC(CP_OK, req.id);
						break;
					case CP_REQUESTSTARTED:
					case CP_REQUESTSTOPPED:
						Logger.LogEntry(4000, filename, "Main", "Request started/stopped: reqType=<" + req.reqType + "> requestStartedID=<" + req.requestStartedID + ">");
						break;
				}
			}

			CloseCPCIConnection();
			Logger.LogEntry(3000, filename, "Main", "Exit");
			return 0;
		}

		/// <summary>
		/// Closes the library connection and logs its return code without acting on it.
		/// </summary>
		public static void CloseCPCIConnection()
		{
			Logger.LogEntry(2000, filename, "CloseCPCIConnection", "Entry");
			int status = cpdll_CloseConnection();
			Logger.LogEntry(2000, filename, "CloseCPCIConnection", "Exit. cpdll_CloseConnection return code=<" + status + ">");
		}

        /// <summary>
        /// Managed image of the native request read by Marshal.PtrToStructure. Field order and
        /// types must match the native layout, because the structure is copied field by field in
        /// sequence.
        /// </summary>
        public struct Request
        {
		   /// <summary>
		   /// Carries back the number registered as the group's handle; Main casts it to int to
		   /// look up the group name.
		   /// </summary>
		   public unsafe int* handle;

           public int reqType;
           public string id;
		   public string requestStartedID;
		   /// <summary>
		   /// Points at the first RequestInfo of a native linked list; Main does not read it.
		   /// </summary>
		   public IntPtr requestInfoHead;

           public string action;

		   public bool shuttingDown;
		   public string subnode;
        }

        /// <summary>
        /// One element of the native list that requestInfoHead points to; next links to the
        /// following element.
        /// </summary>
        public struct RequestInfo
        {
           public string name;
           public string reqvalue;
           public string op;
           public string logicalOp;

           public IntPtr next;
        }
    }
}
