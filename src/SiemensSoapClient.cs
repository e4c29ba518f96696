using System;
using System.Net;
using BradaLia.SiemensPointValue;

namespace BradaLia
{
    public class SiemensSoapClient
    {
        public const string filename = "SiemensSoapClient.cs";

        private static DateTime nextGlobalRefreshTime = DateTime.Now;

        /// <summary>
        /// Runs one cache pass. The global timer fires on the first call, because
        /// nextGlobalRefreshTime starts at load time, and it is rescheduled only after the points
        /// have been refreshed. Always returns 0.
        /// </summary>
        public static int CacheRefresh()
        {
            bool globalRefreshNeeded = false;
            Logger.LogEntry(3000, filename, "CacheRefresh", "Entry");
            DateTime currentTime = DateTime.Now;
            Logger.LogEntry(3000, filename, "CacheRefresh", "currentTime=<" + currentTime + "> nextGlobalRefreshTime=<" + nextGlobalRefreshTime + ">");

            // first check for global refresh, because individual refreshes would never need to be done if a global refresh is being done
            if (currentTime.CompareTo(nextGlobalRefreshTime) >= 0)
                globalRefreshNeeded = true;

            // check for individual refreshes needed, and do them
            SiemensRefreshPoints(globalRefreshNeeded, currentTime);

            // calculate the point-related attributes because the value, status, etc. might have changed
            if (globalRefreshNeeded)
                Utils.Point.CalculateDerivedAttributes();

            // update nextGlobalRefreshTime if a global refresh was done
            if (globalRefreshNeeded)
                nextGlobalRefreshTime = currentTime.AddMinutes(Utils.GetSoapRefreshInterval());

            Logger.LogEntry(3000, filename, "CacheRefresh", "Exit");
            return (0);
        }

        /// <summary>
        /// Get the value for an individual point that needs to be refreshed.
        /// Please understand that there are two levels of refresh. The "global refresh"
        /// retrieves new values for every variable, and the "individual refresh" retrieves
        /// values for just variables whose agent cache values have become stale. This function
        /// handles the individual refresh.
        /// <example>
        /// If a variable's refresh rate in the Active Enterprise name space is "4", then a global refresh_rate
        /// of 1 minute will result in the agent having to query the Siemens Apogee system (think "Xenta 540"
        /// or the like) every minute to get the latest value for every variable. Setting the variable's refresh
        /// rate to 4 minutes causes the variable to be updated by an individual refresh on 4 minute intervals,
        /// rather than 1 minute intervals, thus reducing the load on the Siemens Apogee system.
        /// </example>
        /// </summary>
        ///
        public static int SiemensRefreshPoints(bool globalRefreshNeeded, DateTime currentTime)
        {
            // Counts calls made to the API. totalPointsUpdated counts only points whose
            // PresentValue changed, and that second count is what is returned.
            int totalPointsRefreshedViaApi = 0;
            int totalPointsUpdated = 0;
            Logger.LogEntry(3000, filename, "SiemensRefreshPoints", "Entry");
            string tempValue;
            pointValues currentPoint = new pointValues();

            if (Utils.Points.Length > 0)
            {
                // The loop stops at the first null slot or the first point whose PointName is
                // null, so every point after that slot is skipped even when it is due for a
                // refresh.
                for (int j = 0; j < Utils.Points.Length && Utils.Points[j] != null && Utils.Points[j].PointName != null; j++)
                {
                    var currentAgentPoint = Utils.Points[j];
                    bool updatedAgentPoint = false;
                    // A point with PollingInterval -1 follows only the global timer, and any other
                    // point follows only its own nextRefreshTime, so a global refresh does not
                    // refresh points that have their own interval.
                    if ((currentAgentPoint.PollingInterval != -1 && currentAgentPoint.nextRefreshTime.CompareTo(currentTime) < 0) ||
                        (currentAgentPoint.PollingInterval == -1 && globalRefreshNeeded == true))
                    {
                        Logger.LogEntry(1000, filename, "SiemensRefreshPoints",
                                          "Refreshing point Utils.Points[" + j + "].PointName=<" + currentAgentPoint.PointName +
                                          "> globalRefreshNeeded=<" + globalRefreshNeeded + "> nextRefreshTime=<" +
                                          currentAgentPoint.nextRefreshTime + "> currentTime=<" + currentTime + ">");
                        // currentPoint is reused across iterations; SiemensGetPoint nulls all of
                        // its value fields first, so a failed call leaves value null and the
                        // cached fields of this point stay unchanged.
                        SiemensGetPoint(currentAgentPoint.PointName, ref currentPoint);
                        Logger.LogEntry(3000, filename, "SiemensRefreshPoints", "SiemensGetPoint returned name=<" + currentPoint.name + "> value=<" +
                            currentPoint.value + "> valueText=<" + currentPoint.valueText + "> units=<" +
                            currentPoint.units + "> status=<" + currentPoint.status + ">");
                        totalPointsRefreshedViaApi++;
                        // This is set even when the call failed, so the point's nextRefreshTime
                        // still advances and a failing point is retried only after its full
                        // interval.
                        updatedAgentPoint = true;
                        if (currentPoint.value != null)
                        {
                            // set the PointType and maybe the Units
                            if (currentAgentPoint.Units == "-1" && currentPoint.units != "")
                                currentAgentPoint.Units = currentPoint.units;
                            // PointType is learned once, from the first successful reading: an
                            // empty valueText means analog, and anything else means digital.
                            if (currentAgentPoint.PointType == "-1")
                                if (currentPoint.valueText == "")
                                    currentAgentPoint.PointType = "analog";
                                else
                                {
                                    currentAgentPoint.PointType = "digital";
                                    // Setting this here means the multiplier is -1 for digital
                                    // points, although the multiplier is applied only to analog
                                    // values below.
                                    currentAgentPoint.tepMultiplier = -1;  // default to Opposite polarity for digital variables
                                }
                            // the API used copies value to valueText if the point type is numeric.
                            // Let's copy it back.
                            if (currentAgentPoint.PointType == "analog")
                            {
                                double resultDouble;

                                // tep_multiplier is used to convert values to the proper units
                                try
                                {
                                    resultDouble = Convert.ToDouble(currentPoint.value);
                                    // Example: a raw value of "72.6" with a multiplier of 1
                                    // becomes 73, and with a multiplier of 10 it becomes 726.
                                    resultDouble = resultDouble * currentAgentPoint.tepMultiplier;
                                    // Math.Round rounds half to even by default, so 2.5 becomes 2
                                    // and 3.5 becomes 4.
                                    resultDouble = Math.Round(resultDouble);
                                    tempValue = resultDouble.ToString();
                                }
                                catch (Exception)
                                {
                                    Logger.LogEntry(6000, filename, "SiemensRefreshPoints",
                                                      "Conversion of the value for point=<" + currentAgentPoint.PointName +
                                                      "> of type=<" + currentAgentPoint.PointType +
                                                      "> received from the API to a number failed. " +
                                                      "currentPoint.value=<" + currentPoint.value + "> was expected " +
                                                      "to be a string representation of a number, but is not.");
                                    // When the value cannot be parsed, the raw string is cached
                                    // unscaled, so PresentValue can hold non-numeric text for an
                                    // analog point.
                                    tempValue = currentPoint.value;
                                }
                            }
                            else
                                tempValue = currentPoint.valueText;

                            // just in case the conversion resulted in an empty string
                            if (tempValue == "")
                                tempValue = "-1";

                            // Only a real change of value counts toward the returned total, so a
                            // refreshed point that reads the same as before is not counted.
                            if (currentAgentPoint.PresentValue != tempValue)
                            {
                                Logger.LogEntry(1000, filename, "SiemensRefreshPoints", "Utils.Points[" + j + "].PresentValue updated from <" + currentAgentPoint.PresentValue + "> to <" + tempValue + ">");
                                currentAgentPoint.PresentValue = tempValue;
                                totalPointsUpdated++;
                            }


                            // the API returns "" for status when nothing is wrong. Change it to -1 so that bac_types.cs works later when
                            // calculating derived attributes
                            tempValue = currentPoint.status;
                            if (tempValue == "")
                                tempValue = "-1";

                            if (currentAgentPoint.Status != tempValue)
                            {
                                Logger.LogEntry(1000, filename, "SiemensRefreshPoints", "Utils.Points[" + j + "].Status updated from <" + currentAgentPoint.Status + "> to <" + tempValue + ">");
                                currentAgentPoint.Status = tempValue;
                            }
                        }
                    }
                    else
                        Logger.LogEntry(1000, filename, "SiemensRefreshPoints",
                                          "Point=<" + currentAgentPoint.PointName + "> does not need to be refreshed. nextRefreshTime=<" +
                                          currentAgentPoint.nextRefreshTime + ">. globalRefreshNeeded=<" + globalRefreshNeeded +
                                          "> currentTime=<" + currentTime + ">");
                    // Points that follow only the global timer never get a nextRefreshTime here,
                    // and a point due on its own interval is rescheduled from currentTime, not
                    // from its old due time.
                    if (currentAgentPoint.PollingInterval != -1)
                    {
                        if (updatedAgentPoint)
                        {
                            currentAgentPoint.nextRefreshTime = currentTime.AddMinutes(currentAgentPoint.PollingInterval);
                            Logger.LogEntry(1000, filename, "SiemensRefreshPoints",
                                              "Updated Utils.Points[" + j + "].PollingInterval=<" +
                                              currentAgentPoint.PollingInterval + "> nextRefreshTime=<" + currentAgentPoint.nextRefreshTime + ">");
                        }
                    }
                }
            }
            string reasonForRefreshing;
            if (globalRefreshNeeded)
                reasonForRefreshing = "global timer popped";
            else
                reasonForRefreshing = "individual timer(s) popped";
            // don't bother logging this information unless at least one point was refreshed
            if (totalPointsRefreshedViaApi > 0)
                Logger.LogEntry(4000, filename, "SiemensRefreshPoints",
                    "reason for refresh=<" + reasonForRefreshing + "> number of points that were queried via the API = <" +
                    totalPointsRefreshedViaApi + "> number of points whose agent cache was updated due to a change of value = <" + totalPointsUpdated + ">");
            Logger.LogEntry(3000, filename, "SiemensRefreshPoints", "Exit w/ number of points updated = <" + totalPointsUpdated + ">");
            return (totalPointsUpdated);
        }

        /// <summary>
        /// Fetch the latest Present_Value of the specified point from Siemens Apogee.
        /// </summary>
        public static void SiemensGetPoint(string pointName, ref pointValues newPointValue)
        {
            string cryptKey = null;
            string username = null;
            string password = null;
            string passwordToBeLogged = null;
            string domain = null;

            cryptKey = Utils.GetCryptKey();
            username = Utils.GetSoapUsername();
            password = Utils.GetSoapPassword();
            passwordToBeLogged = Utils.GetSoapPasswordHidden();
            domain = Utils.GetSoapDomain();

            newPointValue.name = pointName;
            newPointValue.status = null;
            newPointValue.units = null;
            newPointValue.value = null;
            newPointValue.valueText = null;

            Logger.LogEntry(3000, filename, "SiemensGetPoint", "Entry w/ name=<" + pointName + ">");
            // These two names are placeholders for unconfigured points, so no network call is made
            // for them.
            if (pointName == "not_defined" || pointName == "-1")
            {
                // don't bother querying the Siemens API if the name is not_defined or -1. 
                // Just return a null value, indicating that the attribute will not be cached
                Logger.LogEntry(3000, filename, "SiemensGetPoint", "Exit w/ name=<" + newPointValue.name + "> value=<" +
                    newPointValue.value + "> valueText=<" + newPointValue.valueText + "> units=<" +
                    newPointValue.units + "> status=<" + newPointValue.status + ">");
                return;
            }

            BradaLia.SiemensPointValue.Pointvalue myPoint = null;
            PointValueResults resultValue;
            NetworkCredential nc;
            Int32 i;
            try
            {
                // this is used to call the point API's web service. This class is defined in the .cs file created during
                // the webreference process in Visual Studio.
                myPoint = new Pointvalue();
                myPoint.Url = Utils.GetSoapServerURL();

                // when a user name is specified in the .config file, the call authenticates with it;
                // otherwise the call is anonymous
                if (username != null)
                {
                    nc = new NetworkCredential(username, password, domain);
                    myPoint.Credentials = nc;
                }

                Logger.LogEntry(1000, filename, "SiemensGetPoint", "calling currentPoint.GetPointValue(" + Utils.GetCryptKeyHidden() + "," + pointName.ToString() + ")");
                resultValue = myPoint.GetPointValue(cryptKey.ToString(), pointName.ToString());
                Logger.LogEntry(1000, filename, "SiemensGetPoint", "returned from currentPoint.GetPointValue");
                // A non-zero Result is an application-level failure. The call returned, so it is
                // retried here, whereas transport failures go straight to the catch blocks.
                if (resultValue.Result != DBCSA_ERROR.DBCSA_OK)
                {
                    Logger.LogEntry(1000, filename, "SiemensGetPoint", "GetPointValue for <" + pointName + "> failed w/ result=<" + resultValue.Result +
                        "> message=<" + resultValue.Message + ">. Retrying");
                    // Retries happen at most GetSoapRetries() times. With 0 retries only the first
                    // call is made, and with 3 retries at a 5 second interval a failing point can
                    // block the refresh pass for about 15 seconds plus the call times.
                    for (i = 1; i <= Utils.GetSoapRetries(); i++)
                    {
                        System.Threading.Thread.Sleep(Utils.GetSoapRetryInterval() * 1000);
                        Logger.LogEntry(1000, filename, "SiemensGetPoint", "calling myPoint.GetPointValue(" + Utils.GetCryptKeyHidden() + "," + pointName.ToString() + ")");
                        resultValue = myPoint.GetPointValue(cryptKey.ToString(), pointName.ToString());
                        if (resultValue.Result == DBCSA_ERROR.DBCSA_OK)
                            break;
                        Logger.LogEntry(1000, filename, "SiemensGetPoint", "GetPointValue failed w/ result=<" + resultValue.Result +
                            "> message=<" + resultValue.Message + ">. Retry <" + i + "> of <" + Utils.GetSoapRetries() + ">");
                    }
                }

                // The fields are copied only on success, so callers can rely on value being null
                // to mean that no reading is available.
                if (resultValue.Result == DBCSA_ERROR.DBCSA_OK)
                {
                    newPointValue.status = resultValue.StatusText;
                    newPointValue.units = resultValue.UnitsText;
                    newPointValue.value = resultValue.PointValue;
                    newPointValue.valueText = resultValue.PointValueText;
                }
                else
                    Logger.LogEntry(6000, filename, "SiemensGetPoint", "API returned an error when collecting name=<" + pointName + ">. result=<" + resultValue.Result +
                        "> message=<" + resultValue.Message + ">. Retried <" + Utils.GetSoapRetries() + "> times.");
            }
            catch (WebException we)
            {
                string url = Utils.GetSoapServerURL();
                Logger.LogEntry(6000, filename, "SiemensGetPoint", "Agent received error when connecting to the Siemens APOGEE SOAP Server at <" + url + ">");
                if (username != null)
                    Logger.LogEntry(6000, filename, "SiemensGetPoint", "  with authentication credentials: user name <" + username + "> password <" + passwordToBeLogged + "> and domain <" + domain + ">");
                else
                    Logger.LogEntry(6000, filename, "SiemensGetPoint", "  with no authentication credentials specified.");

                // the exception messages are as follows:
                // Exception thrown for 403 status: "The request failed with HTTP status 403: Forbidden."
                // Exception thrown for 401 status: "The request failed with HTTP status 401: Unauthorized."
                if (we.Message.Equals("The request failed with HTTP status 401: Unauthorized."))
                {
                    Logger.LogEntry(6000, filename, "SiemensGetPoint", "Web Service call failed with " + we);
                    Logger.LogEntry(6000, filename, "SiemensGetPoint", "The agent cannot connect to the Siemens APOGEE SOAP Server. Please confirm that the Siemens APOGEE SOAP Server is configured correctly. If it is configured to require authentication, ensure that you specified the correct user name and password during agent configuation then restart the agent.");
                }
                else if (we.Message.Equals("The request failed with HTTP status 403: Forbidden."))
                {
                    Logger.LogEntry(6000, filename, "SiemensGetPoint", "Web Service call failed with " + we);
                    Logger.LogEntry(6000, filename, "SiemensGetPoint", "The agent cannot connect to the Siemens APOGEE SOAP Server. If the Siemens APOGEE SOAP Server is configured to require SSL, ensure that you specified the correct https URL during agent configuration then restart the agent.");
                }
                else
                    Logger.LogEntry(6000, filename, "SiemensGetPoint", "Web Service call failed with " + we);
                // the agent shuts down if it can't connect to the Siemens APOGEE SOAP Server
                Logger.LogEntry(7000, filename, "SiemensGetPoint", "Terminating provider.");
                // Any WebException during a poll, including one raised on a retry, stops the whole
                // agent with exit code 0 rather than skipping the point.
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                // Any other exception is logged and the point is skipped, leaving its fields null,
                // and polling continues with the next point.
                Logger.LogEntry(6000, filename, "SiemensGetPoint", "Web Service call failed with " + e);
                return;
            }

            Logger.LogEntry(3000, filename, "SiemensGetPoint", "Exit w/ name=<" + newPointValue.name + "> value=<" +
                newPointValue.value + "> valueText=<" + newPointValue.valueText + "> units=<" +
                newPointValue.units + "> status=<" + newPointValue.status + ">");
        }  // end SiemensGetPoint

        /// <summary>
        /// This is a value type, so it has to be passed by ref for SiemensGetPoint's assignments to
        /// reach the caller.
        /// </summary>
        public struct pointValues
        {
            public string name;
            public string status;
            public string units;
            public string value;
            public string valueText;
        }
    } // end SiemensSoapClient
} // end BradaLia
