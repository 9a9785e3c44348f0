using System;
using System.Globalization;
using System.IO;
using TelbeLia;
using VelvoVex;
using ZalbeTro;
using hDispenserInterfaces;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// Gravimetric dispensing through GARDENIADispenser on the board stand-in, weighed on the scale
    /// stand-in (stubs/SerialScale), whose weight grows by what the board's pumps pour.
    /// </summary>
    public class GardeniaGravimetricTests
    {
        /// <summary>The scale as the program chooses it: the Radwag plug-in in the scale plug-in folder, on the stand-in's port.</summary>
        private static GARDENIADispenser OpenWithScale(GardeniaBoardStandIn pBoard, ScaleStandIn pScale)
        {
            string plugins = GardeniaTests.NewDataPath();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HERODefaultScalesPlugin.dll"), Path.Combine(plugins, "HERODefaultScalesPlugin.dll"));
            GARDENIADispenser d = new GARDENIADispenser();
            Assert.True(d.OpenConnection(pBoard.PortNumber, false, GardeniaTests.NewDataPath()));
            d.Settings.ScaleEnable = true;
            d.Settings.ScalePlugin.PluginPath = plugins;
            d.Settings.ScalePlugin.SelectedScaleCode = "Radwag Scale";
            d.Settings.ScalePlugin.SerialScaleSettings.PortName = pScale.Port;
            Assert.True(d.InitializeScale());
            pScale.Attach((VSerialScale)d.ScaleDrv);
            d.Mode = E_DispenserMode.Dispensing;
            return d;
        }

        /// <summary>The board's pumps pour 10 % less than the calibration's 576 steps a ml give (paint of 1 g/ml) into a file the scale follows; returns the file.</summary>
        private static string PourOnTheScale(GardeniaBoardStandIn pBoard, ScaleStandIn pScale)
        {
            string poured = Path.Combine(GardeniaTests.NewDataPath(), "poured");
            pBoard.Command("pour " + poured + " 0.0015624");
            pScale.Send("follow " + poured);
            return poured;
        }

        /// <summary>A gravimetric formula of 5 (ml) on circuit 3.</summary>
        private static DispensingFormula GravimetricFormula()
        {
            DispensingFormula f = new DispensingFormula();
            f.DispensingType = E_DispensingType.Gravimetric;
            f.Add(new DispensingFormulaComp(3, 5.0, true));
            return f;
        }

        [Fact]
        public void Dispenser_dispenses_a_formula_gravimetrically_until_the_scale_weighs_it_in_tolerance()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            using (ScaleStandIn scale = new ScaleStandIn("radwag"))
            {
                string poured = PourOnTheScale(board, scale);
                scale.Send("load 300");   // the empty can
                GARDENIADispenser d = OpenWithScale(board, scale);
                try
                {
                    DispensingFormulaReport r = d.DispenseFormula(GravimetricFormula());
                    Assert.Equal(E_DispenseResult.Ok, r.eResult);
                    Assert.True(r.IsTotalFromScale);
                    Assert.InRange(r[0].DispG, 4.95, 5.0);   // in tolerance (1 %), approached from below
                    Assert.InRange(double.Parse(File.ReadAllText(poured), CultureInfo.InvariantCulture) - r[0].DispG, -0.0051, 0.0051);   // the scale shows 2 decimals
                    Assert.Equal(r[0].DispG, r.TotalDispG, 6);
                    // More steps than the calibration gives for 5 ml: the weight made up for the pump's shortfall.
                    Assert.True(d.BoardCmdDrv.GetPumpSteps(0).PumpSteps(3) > d.Calibration.GetItemFromCircuit(3).VolumetricThresholds.GetThresholdFromML(5.0).CalculateSteps(5.0) * 1.05);
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void Volumetric_components_go_first_and_the_total_is_what_the_scale_weighed()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            using (ScaleStandIn scale = new ScaleStandIn("radwag"))
            {
                string poured = PourOnTheScale(board, scale);
                GARDENIADispenser d = OpenWithScale(board, scale);
                try
                {
                    DispensingFormula f = GravimetricFormula();
                    f.Add(new DispensingFormulaComp(5, 2.0, false) { DispensingType = E_DispensingType.Volumetric });
                    DispensingFormulaReport r = d.DispenseFormula(f);
                    Assert.Equal(E_DispenseResult.Ok, r.eResult);
                    Assert.Equal(2.0, r[1].DispG, 2);   // volumetric: what the calibration says
                    Assert.InRange(r[0].DispG, 4.95, 5.0);
                    Assert.True(r.IsTotalFromScale);
                    Assert.InRange(double.Parse(File.ReadAllText(poured), CultureInfo.InvariantCulture) - r.TotalDispG, -0.011, 0.011);
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void A_gravimetric_formula_is_not_dispensed_when_the_scale_does_not_answer()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            using (ScaleStandIn scale = new ScaleStandIn("radwag"))
            {
                scale.Send("silent");
                GARDENIADispenser d = OpenWithScale(board, scale);
                try
                {
                    Assert.Equal(E_DispenseResult.ScaleNotPresent, d.DispenseFormula(GravimetricFormula()).eResult);
                    Assert.Equal(0, d.BoardCmdDrv.GetPumpSteps(0).PumpSteps(3));
                }
                finally { d.CloseConnection(); }
            }
        }
    }
}
