/*
 * Builds and searches a fixed lookup table that maps "Group.Attribute" names to a position within
 * the group and a multiplier of 1 or 10. initSiemensAttrGrpArr writes 130 entries into the shared
 * Utils.SiemensAttrGrpArr, starting at index 0. GetAttributeGroupPosition and
 * GetAttributeTepMultiplier then scan that array for an exact name match. Neither lookup finds
 * anything until the table has been filled. GetAttributeGroupSize does not use this table; it
 * reads Utils.attrGroupInfoCache. All three lookups return -1 and log an internal error at level
 * 6000 when nothing matches.
 */
using System;

namespace BradaLia {
   /// <summary>
   /// Each instance is one table row: the full "Group.Attribute" key, its 1-based position inside
   /// that group, and its multiplier.
   /// </summary>
   public class SiemensAttrGrp {

      /// <summary>
      /// Passed to every Logger.LogEntry call as the source name of the entry.
      /// </summary>
      private const String filename = "SiemensAttrGrp.cs";

      // instance variables
      public String name;      
      /// <summary>
      /// Restarts at 1 for each group in the table, so the same number appears once per group.
      /// </summary>
      public int sequence;
      /// <summary>
      /// Every table entry holds either 1 or 10, so -1 can only mean that no entry was found.
      /// </summary>
      public int tepMultiplier;  

      // default constructor
      public SiemensAttrGrp() {
         name = "";      
         // -1 is the same value the lookups use for not found, so a default-built entry matched by
         // name would still be logged and returned as missing.
         sequence = -1;
         // Defaults to 1, which leaves a value unchanged if it is multiplied by it.
         tepMultiplier = 1;
      }

      // other constructor
      public SiemensAttrGrp( String name, int sequence, int multiplier ) {
         // Values are stored exactly as given. The name must match the lookup key character for
         // character, including case and spaces, or lookups will miss it.
         this.name = name;
         this.sequence = sequence;
         this.tepMultiplier = multiplier;
      }

      // static methods

      // ------------------------------------------------------------
      // Gets the attribute group position from the summary attribute 
      // group.  If not found, returns -1.
      // ------------------------------------------------------------
      public static int GetAttributeGroupPosition( String attrgrp, String attribute ) {

         // Stays -1 unless a matching entry sets it; the error log below uses that to detect a
         // miss.
         int	     position = -1;
         // For example, "AHU_Summary" and "Fan Speed" give the key "AHU_Summary.Fan Speed", whose
         // entry returns position 13.
         String  name = attrgrp + "." + attribute;

         // The scan stops at the end of the array or at the first null slot, whichever comes
         // first. Entries placed after a gap are never seen, so the table must be filled from
         // index 0 with no holes. String == compares values ordinally and is case-sensitive.
         for ( int i = 0; i < Utils.SiemensAttrGrpArr.Length && Utils.SiemensAttrGrpArr[i] != null; i++ ) {
            if ( Utils.SiemensAttrGrpArr[i].name == name ) {
               // The first matching entry wins. If a key were listed twice, the later row would
               // never be returned.
               position = Utils.SiemensAttrGrpArr[i].sequence;
               break;
            }
         }

         // A miss is only logged, not thrown, so every caller must check for -1 itself before
         // using the result as a position.
         if ( position == -1 ) {   // should never happen
         Logger.LogEntry( 6000, filename, "GetAttributeGroupPosition", 
               "Internal Error: GetAttributeGroupPosition: Cannot get position of attribute in the summary attribute group for attribute=<" + 
               attribute + "> in attribute group=<" + attrgrp + "> because that attribute does not exist in that attribute group." );
         }  // end - if

         // Returns 1 or more on a hit, taken from the row's sequence field, or -1 on a miss.
         return position;
      }


      // ------------------------------------------------------------
      // Gets the attribute TEP multiplier.  If not found returns
      // -1.
      // ------------------------------------------------------------
      public static int GetAttributeTepMultiplier( String attrgrp, String attribute ) {
      
         // For example, "Chiller_Plant_Summary" with "Number Running" returns 1, and "UPS_Summary"
         // with "Frequency" returns 10.
         int	     tepMultiplier = -1;
         // The key format must match the one built in GetAttributeGroupPosition and the names
         // written by initSiemensAttrGrpArr.
         String  name = attrgrp + "." + attribute;

         // Same bounded scan as the position lookup. It stops at a null slot or at the end of the
         // array and takes the first match.
         for ( int i = 0; i < Utils.SiemensAttrGrpArr.Length && Utils.SiemensAttrGrpArr[i] != null; i++ ) {
            if ( Utils.SiemensAttrGrpArr[i].name == name ) {
               tepMultiplier = Utils.SiemensAttrGrpArr[i].tepMultiplier;
               break;
            }
         }

         // Because no table row holds -1, reaching this branch means the key is missing, not that
         // a row stores -1.
         if ( tepMultiplier == -1 ) {   // should never happen
         Logger.LogEntry( 6000, filename, "GetAttributeTepMultiplier", 
               "Internal Error: GetAttributeTepMultiplier: Cannot set TEP multiplier for attribute=<" + 
               attribute + "> in attribute group=<" + attrgrp + "> because that attribute does not exist in that attribute group." );
         }  // end - if

         // Callers get -1 on a miss and must not use it as a scale factor unchecked.
         return tepMultiplier;
      }


      // ------------------------------------------------------------
      // Gets the attribute group size. If not found returns -1.
      // ------------------------------------------------------------
      public static int GetAttributeGroupSize( String attrgrp ) {

         // Stays -1 if no cache entry carries this group name.
         int size = -1;

         // Level 3000 entries bracket the call, recording the argument on entry and the result on
         // exit.
         Logger.LogEntry( 3000, filename, "GetAttributeGroupSize", 
            "Entry w/ attrgrp=<"+ attrgrp + ">" );

         // The loop has no length bound, so it relies on the cache ending in a null slot or an
         // entry whose attrGroupName is null. Without that, it runs past the end of the array and
         // throws. There is no break, so all entries are checked.
         for ( int i=0; Utils.attrGroupInfoCache[i] != null && Utils.attrGroupInfoCache[i].attrGroupName != null; i++ ) {
            // When a name occurs more than once, the last matching entry's numberAttributes is the
            // one returned.
            if ( attrgrp == Utils.attrGroupInfoCache[i].attrGroupName )
               size = Utils.attrGroupInfoCache[i].numberAttributes;
         }

         // A miss is logged at level 6000, but -1 is still returned to the caller.
         if (  size == -1 ) {
            Logger.LogEntry( 6000, filename, "GetAttributeGroupSize", 
                  "Internal Error: GetAttributeGroupSize: Cannot get the attribute group size for attrgrp=<" + 
                  attrgrp + "> because it does not exist." );
         }

         // The exit log records the final size, including -1 after a miss.
         Logger.LogEntry( 3000, filename, "GetAttributeGroupSize", 
            "Exit w/ attrgrp=<" + attrgrp + "> size=<" + size + ">" );

         // Returns the cached attribute count for the group, or -1.
         return size;
      }

      


      // ------------------------------------------------------------
      // Initialize the SiemensAttrGrp Array of attribute group
      // names.
      // ------------------------------------------------------------
      public static void initSiemensAttrGrpArr() {

         // Counts the entries written and is always the next free slot. Because it restarts at 0,
         // calling this method again overwrites the same slots rather than appending.
         int i = 0;

         // The log entries from this method carry the name initTivoliAttrGrpArr, so search the log
         // for that string.
         Logger.LogEntry( 3000, filename, "initTivoliAttrGrpArr", 
               "Entry" );

         // AHU_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Run Status",                     1,  1 );
         // Each group's rows must stay contiguous with sequences 1..N. In AHU_Summary only Run
         // Status uses multiplier 1; its other 13 attributes use 10.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Power Input",                    2,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Supply Air Temperature",         3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Return Air Temperature",         4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Setpoint Temperature",           5,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Chilled Water Valve",            6,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Hot Water Valve",                7,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Static Pressure",                8,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Outside Air Flow",               9,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Supply Relative Humidity",       10,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Return Relative Humidity",       11,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Mixed Air Temperature",          12,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Fan Speed",                      13,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "AHU_Summary.Raised Floor Humidity Conditions", 14,  10 );      

         // CHILLER_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Summary.Run Status",                 1,  1 );
         // Chiller_Summary holds 7 entries. Run Status, at position 1, is its only multiplier-1
         // row.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Summary.Supply Temperature",         2,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Summary.Return Temperature",         3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Summary.Delta Temperature",          4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Summary.Power Input",                5,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Summary.Chiller Cooling Load",       6,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Summary.Chiller Load",               7,  10 );

         // CHILLER_PLANT_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Number of Chillers",             1,  1 );
         // Chiller counts such as Number Running and Number Alarming use multiplier 1, like Number
         // of Chillers above them. The remaining 8 plant attributes use 10.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Number Running",                 2,  1 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Number Alarming",                3,  1 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Total Chilled Water Plant Efficiency",      4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Outside Air Temperature",         5,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Outside Air Humidity",            6,  10 );        
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Support Equipment Power",         7,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Total Chiller Power",                 8,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Total Cooling Tower Power",      9,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Total Chilled Water Pump Power", 10, 10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Chiller_Plant_Summary.Total Condenser Water Pump Power",  11,  10 );      

         // CRAC_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Run Status",                    1,  1 );
         // CRAC_Summary holds 13 entries. As in the other equipment groups, Run Status at position
         // 1 is the only one with multiplier 1.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Return Air Temperature",        2,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Supply Air Temperature",        3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Delta Temperature",             4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Setpoint Temperature",          5,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Supply Relative Humidity",      6,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Return Relative Humidity",      7,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Setpoint Relative Humidity",    8,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Cooling Load",                  9,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Fan Power",                    10,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Power Input",                  11,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Cooling Efficiency",           12,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "CRAC_Summary.Valve Position",               13,  10 );      

         //  METER_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Meter_Summary.Voltage A-B",          1,  10 );
         // Meter_Summary holds 8 entries, and all of them use multiplier 10, including Voltage A-B
         // above this line.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Meter_Summary.Voltage B-C",          2,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Meter_Summary.Voltage C-A",          3,  10 )      ;
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Meter_Summary.Power Factor",         4,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Meter_Summary.Frequency",            5,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Meter_Summary.Demand Power",         6,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Meter_Summary.Current",              7,  10 );      
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Meter_Summary.Power",                 8,  10 );      

         // GENERATOR_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Apparent Power Out",         1,  10 );
         // Generator_Summary is the largest group after UPS_Summary, with 19 entries. Positions 1
         // to 15 use multiplier 10.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Real Power Out",             2,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 1 Real Power",         3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 1 Apparent Power",     4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 1 Voltage",            5,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 1 Current",            6,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 2 Real Power",         7,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 2 Apparent Power",     8,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 2 Voltage",            9,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 2 Current",           10,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 3 Real Power",        11,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 3 Apparent Power",    12,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 3 Voltage",           13,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Phase 3 Current",           14,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Fuel Flow",                 15,  10 );
         // Positions 16 to 19 (Battery Charger Health, Fuel Level, Leak Detection and Hand Auto
         // Switch Position) switch to multiplier 1.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Battery Charger Health",    16,   1 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Fuel Level",                17,   1 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Leak Detection",            18,   1 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Generator_Summary.Hand Auto Switch Position",  19,  1 );


         // PDU_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Summary.Input Voltage",          1,  10 );
         // PDU_Summary holds 5 entries, all with multiplier 10.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Summary.Input Current",          2,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Summary.Real Power Input",       3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Summary.Real Power Out",         4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Summary.PDU Loss",               5,  10 );         

         // PDU_PANEL
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Name",                      1,  1 );
         // PDU_Panel starts with a Name entry at multiplier 1, followed by 11 measurement entries
         // at 10.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 1 Voltage",           2,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 1 Current",           3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 1 Power",             4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 2 Voltage",           5,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 2 Current",           6,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 2 Power",             7,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 3 Voltage",           8,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 3 Current",           9,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Phase 3 Power",            10,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Real Power Total",         11,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Panel.Apparent Power Total",     12,  10 );


         // PDU_BRANCH_CIRCUIT
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Name",              1,  1 );
         // PDU_Branch_Circuit places both name entries, its own and its panel's, at positions 1
         // and 2 with multiplier 1. Its phase values start at position 3.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.PDU Panel Name",    2,  1 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 1 Voltage",   3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 1 Current",   4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 1 Power",     5,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 2 Voltage",    6,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 2 Current",    7,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 2 Power",      8,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 3 Voltage",    9,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 3 Current",    10, 10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Phase 3 Power",      11, 10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Total Power",        12, 10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "PDU_Branch_Circuit.Circuit Capacity",   13, 10 );

         // UPS_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Input Voltage",             1,  10 );
         // UPS_Summary is the largest group, with 24 entries.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Input Phase A",             2,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Input Phase B",             3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Input Phase C",             4,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Input Current",             5,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Output Voltage",            6,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Output Load",               7,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Output Current",            8,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Output Phase A",            9,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Output Phase B",           10,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Output Phase C",           11,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Phase A Current",          12,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Phase B Current",          13,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Phase C Current",          14,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Apparent Power Out",       15,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Real Power Out",           16,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Apparent Power In",        17,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Real Power In",            18,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Frequency",                19,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Power Factor",             20,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.UPS Loss",                 21,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Battery Capacity in Percent", 22, 10 );
         // Battery Time Left is the only UPS_Summary entry with multiplier 1; its neighbours use
         // 10.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Battery Time Left",        23,  1 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "UPS_Summary.Battery Temperature",      24,  10 );




         // SENSOR_SUMMARY
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Sensor_Summary.Type of Sensor",       1,  1 );
         // Sensor_Summary closes the table with 4 entries: Present Value uses multiplier 10, and
         // the type, description and units use 1. At this point i reaches 130, so
         // Utils.SiemensAttrGrpArr must have at least 130 slots or the writes throw
         // IndexOutOfRangeException.
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Sensor_Summary.Description",          2,  1 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Sensor_Summary.Present Value",        3,  10 );
         Utils.SiemensAttrGrpArr[i++] = new SiemensAttrGrp( "Sensor_Summary.Units",                4,  1 );



         // Dumps only the i slots just written, at the detailed level 1000, so any leftover slots
         // beyond them are not logged.
         for ( int j=0; j < i; j++ ) {
         Logger.LogEntry( 1000, filename, "initTivoliAttrGrpArr", 
               "Utils.SiemensAttrGrpArr[" + j + "]: name=<" + 
               Utils.SiemensAttrGrpArr[j].name + "> sequence=<" + 
               Utils.SiemensAttrGrpArr[j].sequence + ">  tepMultiplier=<" + 
               Utils.SiemensAttrGrpArr[j].tepMultiplier + ">" );
         }

         // Logged once the table is filled and dumped; the lookups can then find entries.
         Logger.LogEntry( 3000, filename, "initTivoliAttrGrpArr", 
               "Exit" );
      }
   }
}
