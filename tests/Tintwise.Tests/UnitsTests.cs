/*
 * Checks unit conversion and display in hUnitConverter's SingleBlockUnit and FractionUnit, in
 * HERO_UnitText's Unit and UnitRichTextBox, and in the PropertyBinder that ties a view model
 * property to a unit, plus the shared strings of hSharedStringsPCL. Every unit test runs inside
 * InCulture("en-US"), so '.' is the decimal separator in the expected strings, and the old culture
 * is put back afterwards. A test sets a number on a unit and checks its ViewFullString or Text,
 * then sets text and reads the number back. The shared string test changes the static
 * Resources.Culture and restores it in a finally block.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using hUnitConverter;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// Units (034 hUnitConverter, HERO_UnitText) and shared strings (hSharedStringsPCL).
    /// </summary>
    public class UnitsTests
    {
        /// <summary>A view model property bound to a unit, as 036 GetValueUC binds one; it refuses negatives.</summary>
        private class AmountVM : INotifyPropertyChanged
        {
            private double _Amount;
            public double Amount
            {
                get { return _Amount; }
                // Negatives become 0, and PropertyChanged is raised on every set, even a refused
                // one; the binder test relies on this to push 0 back into the unit.
                set { _Amount = Math.Max(0, value); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Amount))); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        private static void InCulture(string pCulture, Action pAction)
        {
            // The culture is restored in finally, so a failed assert does not leave en-US on the
            // test thread.
            CultureInfo myOld = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(pCulture);
            try { pAction(); }
            finally { Thread.CurrentThread.CurrentCulture = myOld; }
        }

        [Fact]
        public void QuantityConvertsBetweenGramsAndMillilitresThroughSpecificWeightInUnitDigits()
        {
            InCulture("en-US", () =>
            {
                // 010's ComponentsUnit and BasesUnit.
                var ml = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 2, Symbol = "ml", IsByWeight = false };
                var lt = new SingleBlockUnit { Factor = 1000, MinDigits = 0, MaxDigits = 3, Symbol = "lt", IsByWeight = false };
                // 20 g at specific weight 1.5 is 13.333… ml, shown with at most two decimals as
                // 13.33 ml.
                ml.NumberSpecificWeight = 1.5;
                ml.NumberWeight = 20;
                Assert.Equal(13.333333, ml.NumberVolume, 6);
                Assert.Equal("13.33 ml", ml.ViewFullString);
                // 1234.5678 ml over factor 1000 is 1.2345678 lt, rounded to three digits as 1.235
                // lt.
                lt.NumberVolume = 1234.5678;
                Assert.Equal("1.235 lt", lt.ViewFullString);

                // The quantity set last stays when the specific weight changes.
                ml.NumberSpecificWeight = 2;
                // The weight was set last, so it stays 20 and the volume drops to 10 ml; MinDigits
                // 0 drops the decimals.
                Assert.Equal(20, ml.NumberWeight, 6);
                Assert.Equal("10 ml", ml.ViewFullString);
                // Now the volume is the one set last: 10 ml at 4 gives 40 g.
                ml.NumberVolume = 10;
                ml.NumberSpecificWeight = 4;
                Assert.Equal(40, ml.NumberWeight, 6);

                // A unit by weight holds grams.
                var g = new SingleBlockUnit { Factor = 1, MinDigits = 1, MaxDigits = 5, Symbol = "g", IsByWeight = true };
                g.NumberSpecificWeight = 1.25;
                // 8 ml at 1.25 gives 10 g, and MinDigits 1 keeps one decimal.
                g.NumberVolume = 8;
                Assert.Equal("10.0 g", g.ViewFullString);

                // HERO_UnitText.Unit, as 024 reads it from the Units table and 018 shows it.
                var kg = new HERO_UnitText.Unit(3, "KG", "Kg", 1000.0, 1, 3, true, true);
                Assert.Equal("1.5 Kg", kg.ByWeight ? kg.GetStringFromG(1500) : kg.GetStringFromMl(1500));
                Assert.Equal("0.123 Kg", kg.GetStringFromG(123.456));
                // Under en-US a comma is still taken as the decimal separator: "2,5 Kg" gives 2500
                // g.
                Assert.Equal(2500, kg.GetNumberFromString("2,5 Kg"), 6);
                // A unit of 48 parts shown as one number counts parts (017's Factor / FirstFraction).
                var y = new HERO_UnitText.Unit(8, "Y48", "Y/48", 30.0, 1, 3, false, true) { FirstFraction = 48, UnitShowType = HERO_UnitText.E_UnitShowType.unit_integer };
                // 45 ml over factor 30 is 1.5 units; times 48 parts that gives 72, shown with one
                // decimal.
                Assert.Equal("72.0 Y/48", y.GetStringFromMl(45));
                Assert.Equal(45, y.GetNumberFromString("72 Y/48"), 6);
            });
        }

        [Fact]
        public void FractionUnitTextParsesBackToTheNumber()
        {
            InCulture("en-US", () =>
            {
                // 010's MinutesSecondsUnit and HoursMinutesUnit (milliseconds).
                var minSec = new FractionUnit { Factor = 60000, Fraction = 60, IntegerSymbol = "min", Symbol = "sec" };
                // 90000 ms over factor 60000 is 1.5 min: 1 min, and half of 60 gives 30 sec.
                minSec.Number = 90000;
                Assert.Equal("1 min 30 sec", minSec.ViewFullString);
                minSec.ViewFullString = "2 min 15 sec";
                // 2 × 60000 + 15 × 1000 = 135000.
                Assert.Equal(135000, minSec.Number, 6);
                // Only the last block may stand without its symbol; a missing block is 0.
                minSec.ViewFullString = "3 min";
                Assert.Equal(180000, minSec.Number, 6);

                var hMin = new FractionUnit { Factor = 3600000, Fraction = 60, IntegerSymbol = "h", Symbol = "min" };
                hMin.ViewFullString = "1 h 45 min";
                // 3600000 + 45 × 60000 = 6300000, and the text reads back the same.
                Assert.Equal(6300000, hMin.Number, 6);
                Assert.Equal("1 h 45 min", hMin.ViewFullString);

                // HERO_UnitText: a fraction unit from the Units table (ShowFractional), 48 parts.
                var y48 = new HERO_UnitText.Unit(7, "Y48", "/48", 30.0, 0, 1, false, true)
                {
                    FirstFraction = 48,
                    UnitShowType = HERO_UnitText.E_UnitShowType.unit_fraction,
                    EntireSymbol = "Y"
                };
                // 45 ml is 1.5 Y, so 1 Y and 0.5 × 48 = 24 parts.
                Assert.Equal("1 Y 24 /48", y48.GetStringFromMl(45));
                Assert.Equal(45, y48.GetNumberFromString("1 Y 24 /48"), 6);
                // Symbols may be left out, and a leading minus applies to the whole value: "-1Y
                // 24" gives -45.
                Assert.Equal(45, y48.GetNumberFromString("1 24"), 6);
                Assert.Equal(-45, y48.GetNumberFromString("-1Y 24"), 6);
                // A rest that rounds up to a whole unit carries over.
                Assert.Equal("2 Y 0 /48", y48.GetStringFromMl(59.99));
                // A symbol with no number throws a FormatException.
                Assert.Throws<FormatException>(() => y48.GetNumberFromString("Y"));
            });
        }

        [Fact]
        public void PropertyBinderKeepsPropertyAndUnitValueInStepBothWays()
        {
            InCulture("en-US", () =>
            {
                var vm = new AmountVM { Amount = 250 };
                var lt = new SingleBlockUnit { Factor = 1000, MinDigits = 0, MaxDigits = 3, Symbol = "lt", IsByWeight = false };
                // 036 GetValueUC with AssociationType NumberVolume.
                var binder = new PropertyBinder
                {
                    Source = new PropertyBinderItem(vm, "Amount"),
                    Destination = new PropertyBinderItem(lt, "NumberVolume")
                };
                // The binder copies the source into the destination as soon as it is built, so 250
                // ml reads as 0.25 lt.
                Assert.Equal("0.25 lt", lt.ViewFullString);

                vm.Amount = 1500;
                Assert.Equal("1.5 lt", lt.ViewFullString);

                lt.ViewFullString = "2.75 lt";
                // Text typed into the unit flows back: 2.75 lt becomes 2750 in Amount.
                Assert.Equal(2750, vm.Amount, 6);

                // The property refuses the value: the unit takes back what the property kept.
                lt.ViewFullString = "-1 lt";
                Assert.Equal(0, vm.Amount);
                // The unit is 0 again because the refused set still raised PropertyChanged, now
                // with 0.
                Assert.Equal(0, lt.Number, 6);

                binder.Dispose();
                // After Dispose, changes no longer flow, so the unit keeps 0.
                vm.Amount = 3000;
                Assert.Equal(0, lt.Number, 6);
            });
        }

        [Fact]
        public void UnitRichTextBoxShowsAndTakesTheValueInItsUnit()
        {
            InCulture("en-US", () =>
            {
                using (var box = new HERO_UnitText.UnitRichTextBox())
                {
                    // 014 frmSettings: the designer's settings, then PrepareUnits' MinuteUnit.
                    box.MinLimitEnable = true;
                    box.MinLimit = 0;
                    box.MinLimitIncluded = true;
                    box.SW = 1;
                    box.Text = "0,0";
                    // Milliseconds are shown in minutes through factor 60000, so 120000 ms reads
                    // as 2 min.
                    box.SetUnitFormat(new HERO_UnitText.Unit(0, "min", "sec", HERO_UnitText.E_UnitShowType.Single_FromMstoMin, 1000.0 * 60.0, 60, 0, "min", 0, 2, false, true));
                    box.Number = 120000;
                    Assert.Equal("2 min", box.Text);

                    // A bare number is taken in the unit: 1.5 min is 90000 ms.
                    box.Text = "1.5";
                    Assert.Equal(90000, box.Number, 6);
                    // A value below MinLimit 0, and text that does not parse, both leave Number at
                    // 90000.
                    box.Text = "-3 min";
                    Assert.Equal(90000, box.Number, 6);
                    box.Text = "abc";
                    Assert.Equal(90000, box.Number, 6);

                    // A unit by volume: grams go through the specific weight.
                    box.SetUnitFormat(new HERO_UnitText.Unit(0, "ml", "ml", 1.0, 0, 2, false, true));
                    box.SW = 1.25;
                    // 10 g at specific weight 1.25 is 8 ml.
                    box.NumberG = 10;
                    Assert.Equal(8, box.NumberMl, 6);
                    Assert.Equal("8 ml", box.Text);

                    // The last flag leaves the symbol out (014's MmUnit2).
                    box.SetUnitFormat(new HERO_UnitText.Unit(0, "mm", "mm", 1.0, 0, 0, false, false));
                    box.Number = 250;
                    Assert.Equal("250", box.Text);
                    box.MaxLimitEnable = true;
                    box.MaxLimit = 300;
                    box.MaxLimitIncluded = false;
                    // MaxLimit 300 is excluded, so 300 is refused and 299 is taken.
                    box.Text = "300";
                    Assert.Equal(250, box.Number, 6);
                    box.Text = "299";
                    Assert.Equal(299, box.Number, 6);
                }
            });
        }

        [Fact]
        public void SharedStringIsReadByNameThroughResourcesAndAfterTheCultureChanges()
        {
            // Resources.Culture is static and shared, so it is saved here and restored in finally.
            CultureInfo myOld = hSharedStringsPCL.Properties.Resources.Culture;
            try
            {
                Assert.Equal("Apply to all", hSharedStringsPCL.Properties.Resources.ApplyToAll);
                // GetString returns a format text whose {0} takes the pump and {1} the board.
                Assert.Equal("Pump 3 blocked on board 2", string.Format(hSharedStringsPCL.SharedString.GetString("PumpBlockedOnBoard"), 3, 2));
                // 027 shows the bare name when no text stands under it.
                Assert.Null(hSharedStringsPCL.SharedString.GetString("NoSuchName"));

                // Setting SharedString.CurrentCulture also sets Resources.Culture.
                hSharedStringsPCL.SharedString.CurrentCulture = new CultureInfo("it-IT");
                Assert.Equal("it-IT", hSharedStringsPCL.Properties.Resources.Culture.Name);
                Assert.Equal("it-IT", hSharedStringsPCL.SharedString.CurrentCulture.Name);
                // Under it-IT these two texts are expected to be the same as in English.
                Assert.Equal("Board 2: FPGA alarm", string.Format(hSharedStringsPCL.SharedString.GetString("FPGAAlarm"), 2));
                Assert.Equal("d", hSharedStringsPCL.Properties.Resources.DaysShort);
            }
            finally
            {
                hSharedStringsPCL.Properties.Resources.Culture = myOld;
            }
        }
    }
}
