/*
 * Keeps the provider's static state and turns it into answer rows. Init fills the attribute table
 * through SiemensAttrGrp, counts each group's entries into attrGroupInfoCache and loads Points
 * from the points file named in the .config settings; the other methods read those arrays, so Init
 * runs first. A request comes in through Setattrgrp and Setsubnode, and CollectAttrGrp then picks
 * one of three row builders by the group name and joins each row's fields with the configured
 * separator. CalculateDerivedAttributes fills the points that have no server name from the
 * PresentValue of other points.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BradaLia {
   /// <summary>
   /// Holds the provider's settings, its points and attribute tables, and builds the rows that
   /// answer each attribute group request.
   /// </summary>
   public class Utils {

      /// <summary>
      /// Source name passed to every Logger.LogEntry call in this class.
      /// </summary>
      private const String filename = "Utils.cs";

      // the "group.attribute" table that initSiemensAttrGrpArr fills, and a null after the last entry
      public static SiemensAttrGrp[] SiemensAttrGrpArr = new SiemensAttrGrp[131];
      // one entry per group of that table, and a null after the last entry
      public static AttrGroupInfo[] attrGroupInfoCache = new AttrGroupInfo[131];
      /// <summary>
      /// Starts empty, so a scan before Init finds nothing instead of failing on null; Init and the
      /// tests replace the whole array rather than editing it.
      /// </summary>
      public static Point[] Points = new Point[0];

      // the request that CollectAttrGrp answers
      private static String attrgrp;
      private static String cmd;
      /// <summary>
      /// Null or empty asks for every node; see CollectAttrGrp.
      /// </summary>
      private static String subnode;

      // each reporting group returns the rows of one table group for every node
      private static readonly Dictionary<String, String> reportingGroups = new Dictionary<String, String> {
         { "RPTG_CRAC_2",    "AHU_Summary" },
         { "RPTG_CHILLER",   "Chiller_Summary" },
         { "RPTG_CRAC",      "CRAC_Summary" },
         { "RPTG_METER",     "Meter_Summary" },
         { "RPTG_PDU",       "PDU_Summary" },
         { "RPTG_PDU_PANEL", "PDU_Panel" },
         { "RPTG_BREAKER",   "PDU_Branch_Circuit" },
         { "RPTG_UPS",       "UPS_Summary" },
      };

      /// <summary>
      /// One group of the attribute table and how many entries it has; Init builds these in table
      /// order.
      /// </summary>
      public class AttrGroupInfo {
         public String attrGroupName;
         public int numberAttributes;
      }

      // ------------------------------------------------------------
      // One line of the points file and its cached reading.
      // ------------------------------------------------------------
      public class Point {
         public String Type;
         public String Node;
         public String Row;
         public String Attribute;
         public String PointName;
         public int PollingInterval;
         public DateTime nextRefreshTime;
         /// <summary>
         /// "-1" marks a value not read yet; Difference, TableRows and the tests treat it as
         /// unknown.
         /// </summary>
         public String Units = "-1";
         /// <summary>
         /// DeviceRows matches this against "analog" or "digital", so a point still at "-1" is
         /// never listed.
         /// </summary>
         public String PointType = "-1";
         /// <summary>
         /// Init takes it from the attribute table for table attributes; any other point keeps 1.
         /// </summary>
         public int tepMultiplier = 1;
         public String PresentValue = "-1";
         /// <summary>
         /// CalculateDerivedAttributes counts a chiller as alarming when any of its points has a
         /// Status other than "-1".
         /// </summary>
         public String Status = "-1";

         // ------------------------------------------------------------
         // Computes the points that are not read from the server
         // (PointName -1 or not_defined) from the other points.
         // ------------------------------------------------------------
         public static void CalculateDerivedAttributes() {

            Logger.LogEntry( 3000, filename, "CalculateDerivedAttributes", "Entry" );

            // Distinct Chiller nodes in order of first appearance, built once and shared by the
            // three plant counts; the counts take every chiller in Points, not only those of the
            // plant's node.
            List<String> chillers = NodesOf( "Chiller", null );
            foreach ( Point p in Points ) {
               // Only points without a server name are derived; a point read from the server keeps
               // its value even when its attribute matches a case below.
               if ( p.PointName != "-1" && p.PointName != "not_defined" )
                  continue;
               switch ( p.Attribute ) {
                  case "Chiller_Summary.Delta Temperature":
                     // Return minus supply of the same node, e.g. 543 - 441 gives "102".
                     p.PresentValue = Difference( p.Node, "Chiller_Summary.Return Temperature", "Chiller_Summary.Supply Temperature" );
                     break;
                  case "CRAC_Summary.Delta Temperature":
                     p.PresentValue = Difference( p.Node, "CRAC_Summary.Return Air Temperature", "CRAC_Summary.Supply Air Temperature" );
                     break;
                  case "PDU_Summary.PDU Loss":
                     p.PresentValue = Difference( p.Node, "PDU_Summary.Real Power Input", "PDU_Summary.Real Power Out" );
                     break;
                  case "UPS_Summary.UPS Loss":
                     p.PresentValue = Difference( p.Node, "UPS_Summary.Real Power In", "UPS_Summary.Real Power Out" );
                     break;
                  case "Chiller_Plant_Summary.Number of Chillers":
                     p.PresentValue = chillers.Count.ToString();
                     break;
                  case "Chiller_Plant_Summary.Number Running":
                     // Only an exact "ON" counts; a chiller with no Run Status point reads "-1"
                     // and is not counted.
                     p.PresentValue = chillers.FindAll( c => ValueOf( c, "Chiller_Summary.Run Status" ) == "ON" ).Count.ToString();
                     break;
                  case "Chiller_Plant_Summary.Number Alarming":
                     // A chiller counts once however many of its points carry a Status, e.g. one
                     // ALARM on a supply temperature makes "1".
                     p.PresentValue = chillers.FindAll( c => Array.Exists( Points, q => q.Node == c && q.Status != "-1" ) ).Count.ToString();
                     break;
               }
               // Logged for every such point, including attributes the switch leaves unchanged.
               Logger.LogEntry( 1000, filename, "CalculateDerivedAttributes",
                     "node=<" + p.Node + "> attribute=<" + p.Attribute + "> PresentValue=<" + p.PresentValue + ">" );
            }

            Logger.LogEntry( 3000, filename, "CalculateDerivedAttributes", "Exit" );
         }
      }

      // settings, read from the program's .config file
      private static String Setting( String key ) {
         // AppSettings gives null for a key that is not set.
         return System.Configuration.ConfigurationSettings.AppSettings[key];
      }

      public static String GetSoapServerURL()        { return Setting( "BradaLia.SiemensPointValue.Pointvalue" ); }
      public static String GetCryptKey()             { return Setting( "CryptKey" ); }
      /// <summary>
      /// Fixed mask for display; the key itself is not read here.
      /// </summary>
      public static String GetCryptKeyHidden()       { return "********"; }
      // null when no user name is set, so the call is anonymous
      public static String GetSoapUsername()         { return Setting( "SoapUsername" ); }
      public static String GetSoapPassword()         { return Setting( "SoapPassword" ); }
      public static String GetSoapPasswordHidden()   { return "********"; }
      public static String GetSoapDomain()           { return Setting( "SoapDomain" ); }
      /// <summary>
      /// A missing or non-numeric setting makes int.Parse throw, so these four keys must be
      /// present.
      /// </summary>
      public static int GetSoapRetries()             { return int.Parse( Setting( "SoapRetries" ) ); }
      public static int GetSoapRetryInterval()       { return int.Parse( Setting( "SoapRetryInterval" ) ); }
      public static int GetSoapRefreshInterval()     { return int.Parse( Setting( "SoapRefreshInterval" ) ); }
      public static int GetdeleteOldLogFilesMinutes() { return int.Parse( Setting( "deleteOldLogFilesMinutes" ) ); }
      /// <summary>
      /// Only the first character counts; an empty value throws IndexOutOfRangeException and a
      /// missing one NullReferenceException.
      /// </summary>
      public static char GetoutputSeparatorChar()    { return Setting( "outputSeparatorChar" )[0]; }
      /// <summary>
      /// Null when the variable is not set.
      /// </summary>
      public static String GetinstanceName()         { return Environment.GetEnvironmentVariable( "KE6_INSTANCE_NAME" ); }

      /// <summary>
      /// These three hold the request for the next CollectAttrGrp call, so set them before calling
      /// it; they keep their values until overwritten.
      /// </summary>
      public static void Setattrgrp( String value ) { attrgrp = value; }
      public static void Setcmd( String value )     { cmd = value; }
      public static void Setsubnode( String value ) { subnode = value; }

      // ------------------------------------------------------------
      // Fills the attribute tables and reads the points file.
      // ------------------------------------------------------------
      public static void Init() {

         Logger.LogEntry( 3000, filename, "Init", "Entry" );

         // Must come first: the loop below and IsTableAttribute read the array it fills.
         SiemensAttrGrp.initSiemensAttrGrpArr();
         // the table lists each group's entries together
         int groups = 0;
         // Stops at the first null, which is why the array keeps a null after its last entry.
         for ( int i = 0; SiemensAttrGrpArr[i] != null; i++ ) {
            String group = GroupOf( SiemensAttrGrpArr[i].name );
            // A new entry starts only when the group differs from the previous one, e.g. A.x, A.y,
            // B.z gives A with 2 and B with 1.
            if ( groups == 0 || attrGroupInfoCache[groups - 1].attrGroupName != group )
               attrGroupInfoCache[groups++] = new AttrGroupInfo { attrGroupName = group };
            attrGroupInfoCache[groups - 1].numberAttributes++;
         }

         // Type;Node;Row;Attribute;PointName;PollingInterval
         String pointsFile = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, Setting( "PointsFile" ) );
         List<Point> points = new List<Point>();
         foreach ( String line in File.ReadAllLines( pointsFile ) ) {
            // Skips blank or whitespace-only lines and lines whose very first character is #; a #
            // after leading spaces is parsed as data.
            if ( line.Trim() == "" || line.StartsWith( "#" ) )
               continue;
            // A line with fewer than six fields throws IndexOutOfRangeException and a non-numeric
            // interval a FormatException, ending Init; fields past the sixth are ignored.
            String[] f = line.Split( ';' );
            Point p = new Point { Type = f[0], Node = f[1], Row = f[2], Attribute = f[3], PointName = f[4], PollingInterval = int.Parse( f[5] ) };
            // Only an exact "group.attribute" entry of the table gets a multiplier; a name such as
            // "Filter Alarm" keeps 1.
            if ( IsTableAttribute( p.Attribute ) )
               p.tepMultiplier = SiemensAttrGrp.GetAttributeTepMultiplier( GroupOf( p.Attribute ), AttributeOf( p.Attribute ) );
            points.Add( p );
         }
         // Assigned once after the whole file parsed, so a failing line leaves the previous Points
         // in place.
         Points = points.ToArray();

         Logger.LogEntry( 3000, filename, "Init", "Exit w/ pointsFile=<" + pointsFile + "> points=<" + Points.Length + ">" );
      }

      // ------------------------------------------------------------
      // Returns the rows of the attribute group that Setattrgrp named,
      // for the node that Setsubnode named, or for all nodes.
      // ------------------------------------------------------------
      public static String[] CollectAttrGrp() {

         Logger.LogEntry( 3000, filename, "CollectAttrGrp",
               "Entry w/ attrgrp=<" + attrgrp + "> cmd=<" + cmd + "> subnode=<" + subnode + ">" );

         // An empty subnode means the same as none: all nodes.
         String node = String.IsNullOrEmpty( subnode ) ? null : subnode;
         List<String[]> rows = new List<String[]>();
         String group;
         // Reporting names are checked before the suffixes and are given no node, so the subnode
         // never narrows them; e.g. RPTG_PDU_PANEL returns every node's PDU_Panel rows.
         if ( reportingGroups.TryGetValue( attrgrp, out group ) )
            rows = TableRows( group, null );
         else if ( attrgrp.EndsWith( "_nodes" ) )
            NodesOf( attrgrp.Substring( 0, attrgrp.Length - "_nodes".Length ), node ).ForEach( n => rows.Add( new String[] { n } ) );
         else if ( attrgrp.EndsWith( "_Analog_Devices" ) )
            rows = DeviceRows( attrgrp.Substring( 0, attrgrp.Length - "_Analog_Devices".Length ), "analog", node );
         else if ( attrgrp.EndsWith( "_Digital_Devices" ) )
            rows = DeviceRows( attrgrp.Substring( 0, attrgrp.Length - "_Digital_Devices".Length ), "digital", node );
         // a group it does not know has no points: GetAttributeGroupSize logs the error
         else
            rows = TableRows( attrgrp, node );

         // Each row becomes one string, e.g. with '|' as separator "AHU-1|ON|-1|554|..."; the
         // separator is read from the settings once per row.
         String[] values = rows.ConvertAll( r => String.Join( GetoutputSeparatorChar().ToString(), r ) ).ToArray();

         Logger.LogEntry( 3000, filename, "CollectAttrGrp", "Exit w/ attrgrp=<" + attrgrp + "> rows=<" + values.Length + ">" );
         return values;
      }

      // one row per node and Row name: the node, then the group's fields at their positions
      private static List<String[]> TableRows( String group, String node ) {
         int size = SiemensAttrGrp.GetAttributeGroupSize( group );
         // keys holds "node;Row" for each row in step with rows, so a key's index is its row's
         // index.
         List<String> keys = new List<String>();
         List<String[]> rows = new List<String[]>();
         foreach ( Point p in Points ) {
            // Keeps points of this group whose full name is a table entry and, when a node is
            // given, of that node.
            if ( GroupOf( p.Attribute ) != group || !IsTableAttribute( p.Attribute ) || ( node != null && p.Node != node ) )
               continue;
            int row = keys.IndexOf( p.Node + ";" + p.Row );
            if ( row == -1 ) {
               // Field 0 is the node and fields 1..size start at "-1", so a position with no point
               // reads -1; the Row name itself is not output, so PDU-1's two panels give two rows
               // both starting with PDU-1.
               String[] fields = new String[size + 1];
               fields[0] = p.Node;
               for ( int i = 1; i <= size; i++ )
                  fields[i] = "-1";
               keys.Add( p.Node + ";" + p.Row );
               rows.Add( fields );
               row = rows.Count - 1;
            }
            // Positions start at 1, e.g. AHU_Summary.Run Status goes to field 1; a second point
            // with the same node, Row and attribute overwrites the first.
            rows[row][SiemensAttrGrp.GetAttributeGroupPosition( group, AttributeOf( p.Attribute ) )] = p.PresentValue;
         }
         return rows;
      }

      // one row per point of the type whose PointType is analog or digital
      private static List<String[]> DeviceRows( String type, String pointType, String node ) {
         // Fields in order: node, attribute, point name, value, units, status; rows follow Points
         // order.
         List<String[]> rows = new List<String[]>();
         foreach ( Point p in Points )
            if ( p.Type == type && p.PointType == pointType && ( node == null || p.Node == node ) )
               rows.Add( new String[] { p.Node, p.Attribute, p.PointName, p.PresentValue, p.Units, p.Status } );
         return rows;
      }

      // the names of the nodes of a type, each once
      private static List<String> NodesOf( String type, String node ) {
         // Contains keeps each node once, in order of first appearance.
         List<String> nodes = new List<String>();
         foreach ( Point p in Points )
            if ( p.Type == type && ( node == null || p.Node == node ) && !nodes.Contains( p.Node ) )
               nodes.Add( p.Node );
         return nodes;
      }

      private static String ValueOf( String node, String attribute ) {
         // First point of that node with that full attribute name; "-1" when none.
         Point p = Array.Find( Points, q => q.Node == node && q.Attribute == attribute );
         return p == null ? "-1" : p.PresentValue;
      }

      // the values are already scaled, so the difference needs no scaling
      private static String Difference( String node, String minuend, String subtrahend ) {
         double a, b;
         // Parsing uses the current culture; an operand that is missing, not a number or -1 gives
         // "-1", e.g. 804 minus "n/a".
         if ( !double.TryParse( ValueOf( node, minuend ), out a ) || !double.TryParse( ValueOf( node, subtrahend ), out b ) || a == -1 || b == -1 )
            return "-1";
         return ( a - b ).ToString();
      }

      private static bool IsTableAttribute( String name ) {
         // The null check skips the terminator and the empty slots after it.
         return Array.Exists( SiemensAttrGrpArr, a => a != null && a.name == name );
      }

      private static String GroupOf( String name ) {
         // Text before the first dot, or the whole name when there is none.
         return name.Split( '.' )[0];
      }

      private static String AttributeOf( String name ) {
         // Text after the first dot; with no dot IndexOf gives -1, so the whole name comes back,
         // e.g. "Filter Alarm".
         return name.Substring( name.IndexOf( '.' ) + 1 );
      }
   }
}
