/*
 * Checks CollectAttrGrp's row shapes and CalculateDerivedAttributes on hand-built points, with no
 * server involved. xUnit makes a new instance per test, so the constructor resets Utils.Points
 * before each one; Collect sets the request fields as the provider does, and Row builds the
 * expected table row with '|' as separator.
 */
using System;
using System.Linq;
using Xunit;

namespace BradaLia.Tests
{
	public class UtilsTests
	{
		public UtilsTests()
		{
			Provider.Start();
			// AHU-2's Filter Alarm is no table attribute, so it shows up in the device lists but
			// in no summary row; PDU-1 has two panels, so two rows.
			Utils.Points = new[] {
				Point("AHU", "AHU-1", "", "AHU_Summary.Run Status", "ON", "digital"),
				Point("AHU", "AHU-1", "", "AHU_Summary.Supply Air Temperature", "554"),
				Point("AHU", "AHU-2", "", "AHU_Summary.Return Air Temperature", "726"),
				Point("AHU", "AHU-2", "", "Filter Alarm", "NORMAL", "digital"),
				Point("PDU", "PDU-1", "PANEL-A", "PDU_Panel.Name", "PANEL-A", "digital"),
				Point("PDU", "PDU-1", "PANEL-A", "PDU_Panel.Phase 1 Voltage", "2084"),
				Point("PDU", "PDU-1", "PANEL-B", "PDU_Panel.Phase 1 Voltage", "2079"),
				Point("PDU", "PDU-2", "PANEL-C", "PDU_Panel.Phase 2 Current", "150"),
			};
		}

		static Utils.Point Point(string type, string node, string row, string attribute, string value, string pointType = "analog", string pointName = null, string status = "-1")
		{
			// PointName defaults to node.attribute, which is never -1, so these points count as
			// read from the server.
			return new Utils.Point { Type = type, Node = node, Row = row, Attribute = attribute, PointName = pointName ?? node + "." + attribute,
				PollingInterval = -1, PresentValue = value, PointType = pointType, Units = "U", Status = status };
		}

		static string[] Collect(string group, string subnode = null)
		{
			Utils.Setattrgrp(group);
			Utils.Setcmd("-attrgrp");
			Utils.Setsubnode(subnode);
			return Utils.CollectAttrGrp();
		}

		// the node, then size fields that are -1 but for the given positions
		static string Row(string node, int size, params (int position, string value)[] values)
		{
			string[] fields = Enumerable.Repeat("-1", size + 1).ToArray();
			fields[0] = node;
			foreach (var v in values)
				fields[v.position] = v.value;
			return string.Join("|", fields);
		}

		[Fact]
		public void Discovery_ListsEachNodeOfTheTypeOnce()
		{
			Assert.Equal(new[] { "AHU-1", "AHU-2" }, Collect("AHU_nodes"));
			Assert.Equal(new[] { "PDU-1", "PDU-2" }, Collect("PDU_nodes"));
		}

		[Fact]
		public void Summary_PlacesEachValueAtItsPosition()
		{
			// AHU_Summary has 14 fields: Run Status sits at 1, Supply Air Temperature at 3, Return
			// Air Temperature at 4.
			Assert.Equal(new[] { Row("AHU-1", 14, (1, "ON"), (3, "554")), Row("AHU-2", 14, (4, "726")) }, Collect("AHU_Summary"));
		}

		[Fact]
		public void Panel_GivesOneRowPerNodeAndPanel()
		{
			// Rows follow first appearance of node and panel; PANEL-B has no Name point, so its
			// field 1 stays -1.
			Assert.Equal(new[] { Row("PDU-1", 12, (1, "PANEL-A"), (2, "2084")), Row("PDU-1", 12, (2, "2079")), Row("PDU-2", 12, (6, "150")) },
				Collect("PDU_Panel"));
		}

		[Fact]
		public void Lists_HoldThePointsOfTheirPointType()
		{
			// The analog list leaves out the digital Run Status and keeps the full attribute name
			// rather than a position.
			Assert.Equal(new[] {
				"AHU-1|AHU_Summary.Supply Air Temperature|AHU-1.AHU_Summary.Supply Air Temperature|554|U|-1",
				"AHU-2|AHU_Summary.Return Air Temperature|AHU-2.AHU_Summary.Return Air Temperature|726|U|-1" }, Collect("AHU_Analog_Devices"));
			Assert.Equal(new[] {
				"AHU-1|AHU_Summary.Run Status|AHU-1.AHU_Summary.Run Status|ON|U|-1",
				"AHU-2|Filter Alarm|AHU-2.Filter Alarm|NORMAL|U|-1" }, Collect("AHU_Digital_Devices"));
		}

		[Fact]
		public void Subnode_LimitsTheRowsToThatNode()
		{
			Assert.Equal(new[] { "AHU-2" }, Collect("AHU_nodes", "AHU-2"));
			Assert.Equal(new[] { Row("AHU-2", 14, (4, "726")) }, Collect("AHU_Summary", "AHU-2"));
			Assert.Equal(new[] { "AHU-2|Filter Alarm|AHU-2.Filter Alarm|NORMAL|U|-1" }, Collect("AHU_Digital_Devices", "AHU-2"));
		}

		[Fact]
		public void Reporting_GivesTheTableOfEveryNodeWhateverTheSubnode()
		{
			// The subnode PDU-2 is ignored: every node comes back.
			Assert.Equal(Collect("PDU_Panel"), Collect("RPTG_PDU_PANEL", "PDU-2"));
			// RPTG_CRAC_2 maps to AHU_Summary.
			Assert.Equal(Collect("AHU_Summary"), Collect("RPTG_CRAC_2"));
		}

		[Fact]
		public void UnknownGroup_GivesNoRowsAndAnError()
		{
			Assert.Empty(Collect("No_Such_Group"));
			// The unknown group matches no points, and the size lookup logs the error.
			Assert.Contains("ERROR: Internal Error: GetAttributeGroupSize: Cannot get the attribute group size for attrgrp=<No_Such_Group>", Provider.Log);
		}

		[Fact]
		public void DerivedAttributes_AreComputedFromTheOtherPoints()
		{
			// Derived points carry PointName -1 or not_defined and start at -1, except the UPS
			// loss at 99, which must be overwritten.
			Utils.Point[] derived = {
				Point("Chiller", "CH-1", "", "Chiller_Summary.Delta Temperature", "-1", "-1", "-1"),
				Point("Chiller", "CH-2", "", "Chiller_Summary.Delta Temperature", "-1", "-1", "not_defined"),
				Point("Chiller_Plant", "PLANT-1", "", "Chiller_Plant_Summary.Number of Chillers", "-1", "-1", "-1"),
				Point("Chiller_Plant", "PLANT-1", "", "Chiller_Plant_Summary.Number Running", "-1", "-1", "-1"),
				Point("Chiller_Plant", "PLANT-1", "", "Chiller_Plant_Summary.Number Alarming", "-1", "-1", "-1"),
				Point("CRAC", "CRAC-1", "", "CRAC_Summary.Delta Temperature", "-1", "-1", "-1"),
				Point("PDU", "PDU-1", "", "PDU_Summary.PDU Loss", "-1", "-1", "-1"),
				Point("UPS", "UPS-1", "", "UPS_Summary.UPS Loss", "99", "-1", "-1"),
			};
			// read from the server: kept as it is
			Utils.Point served = Point("Chiller", "CH-3", "", "Chiller_Summary.Delta Temperature", "77");
			// Derived points come first and their operands after; the served CH-3 point also
			// counts as a chiller.
			Utils.Points = derived.Concat(new[] {
				served,
				Point("Chiller", "CH-1", "", "Chiller_Summary.Run Status", "ON", "digital"),
				Point("Chiller", "CH-1", "", "Chiller_Summary.Supply Temperature", "441"),
				Point("Chiller", "CH-1", "", "Chiller_Summary.Return Temperature", "543"),
				Point("Chiller", "CH-2", "", "Chiller_Summary.Run Status", "OFF", "digital"),
				Point("Chiller", "CH-2", "", "Chiller_Summary.Supply Temperature", "450", status: "ALARM"),
				Point("Chiller", "CH-2", "", "Chiller_Summary.Return Temperature", "-1"),
				Point("CRAC", "CRAC-1", "", "CRAC_Summary.Return Air Temperature", "752"),
				Point("CRAC", "CRAC-1", "", "CRAC_Summary.Supply Air Temperature", "589"),
				Point("PDU", "PDU-1", "", "PDU_Summary.Real Power Input", "486"),
				Point("PDU", "PDU-1", "", "PDU_Summary.Real Power Out", "461"),
				Point("UPS", "UPS-1", "", "UPS_Summary.Real Power In", "804"),
				Point("UPS", "UPS-1", "", "UPS_Summary.Real Power Out", "n/a"),
			}).ToArray();

			Utils.Point.CalculateDerivedAttributes();

			// an operand that is -1 or not a number gives -1
			Assert.Equal(new[] { "102", "-1", "3", "1", "1", "163", "25", "-1" }, derived.Select(p => p.PresentValue));
			// Its PointName is its node.attribute, so it is skipped even though its attribute
			// matches.
			Assert.Equal("77", served.PresentValue);
		}
	}
}
