using Aurora.Api.Devices;
using AuroraPowerMeter.Coherent;
using AuroraPowerMeter.Gentec;
using Xunit;

namespace AuroraPowerMeter.Tests
{
    public class DriverTests
    {
        /// <summary>
        /// Puts the port number where Activate looks for the serial settings, under the config's
        /// ConnConfig.
        /// </summary>
        private static PowerMeterConfig Config(int portNum)
        {
            return new PowerMeterConfig { ConnConfig = new SerialConnConfig { PortNum = portNum } };
        }

        [Theory]
        [InlineData(ePowerMeter.PowerMax, "PowerMax", 11)]
        [InlineData(ePowerMeter.Gentec, "Gentec", 12)]
        public void MeasuresTheMetersReadingsUntilSetZero(ePowerMeter kind, string meterKind, int portNum)
        {
            using var stand_in = new MeterStandIn(meterKind, portNum, "1.5", "2.5");
            var meter = new PowerMeter("PM", kind);

            Assert.Equal(0, meter.Activate(Config(portNum)));
            Assert.Equal(0, meter.Measure(out double power));
            Assert.Equal(1.5, power);
            meter.Update();
            Assert.Equal(2.5, meter.MeasureResult);
            // The reading after SetZero is expected to be 0.0.
            Assert.Equal(0, meter.SetZero());
            Assert.Equal(0, meter.Measure(out power));
            Assert.Equal(0.0, power);
            Assert.True(meter.WaveLengthCorrection(355));
            Assert.Equal(0, meter.Deactivate());
            // Once the meter is deactivated, Measure is expected to return -17000, the same code
            // expected before Activate in PowerMeterTests and from SetZero in the inactive test.
            Assert.Equal(-17000, meter.Measure(out _));
        }

        [Fact]
        public void PowerMaxMaintenanceCountsAndClearsErrors()
        {
            using var stand_in = new MeterStandIn("PowerMax", 13, "1");
            var driver = new PowerMeterPowerMax("PM");
            Assert.Equal(0, driver.Connect(new SerialConnConfig { PortNum = 13 }));

            Assert.True(driver.CheckSystemStatus(out bool isOk));
            Assert.True(isOk);
            Assert.True(driver.Write("UNKNown\r\n"));
            Assert.True(driver.CheckErrorCount(out int count));
            Assert.Equal(1, count);
            Assert.True(driver.CheckSystemStatus(out isOk));
            Assert.False(isOk);
            Assert.True(driver.ClearError());
            Assert.True(driver.CheckErrorCount(out count));
            Assert.Equal(0, count);
            Assert.True(driver.Reset());
            Assert.True(driver.RestoreFactorySetting());
            Assert.Equal(0, driver.Disconnect());
        }

        [Fact]
        public void GentecConfigurationCommandsAreAcknowledged()
        {
            using var stand_in = new MeterStandIn("Gentec", 14, "1");
            var driver = new PowerMeterGT("PM", false);
            Assert.Equal(0, driver.Connect(new SerialConnConfig { PortNum = 14 }));

            // Each Gentec command is only checked for a true return, in the order listed.
            Assert.True(driver.AttenuatorOn(true));
            Assert.True(driver.AttenuatorOn(false));
            Assert.True(driver.SendDataPoint());
            Assert.True(driver.EndCAUMode());
            Assert.True(driver.AnticipationOn(true));
            Assert.True(driver.PowerCorrectionOn(false));
            Assert.True(driver.EnergyModeOn(true));
            Assert.True(driver.PhysicalScaleDown());
            Assert.True(driver.PhysicalScaleUp());
            Assert.True(driver.AutoScaleModeOn());
            Assert.True(driver.ModifyTriggerLevel(1.5));
            Assert.True(driver.ModifyMultiFactor(2.0));
            Assert.True(driver.ModifyOffset(5));
            Assert.True(driver.ResetDevice());
        }

        [Fact]
        public void LostLinkFailsUntilClearAlarmsReconnects()
        {
            var stand_in = new MeterStandIn("PowerMax", 15, "3");
            var meter = new PowerMeter("PM", ePowerMeter.PowerMax);
            Assert.Equal(0, meter.Activate(Config(15)));
            stand_in.Dispose();

            // The first call after the link is gone only has to fail; the second is expected to
            // give -17000 with IsCommError set.
            Assert.NotEqual(0, meter.Measure(out _));
            Assert.Equal(-17000, meter.Measure(out _));
            Assert.True(meter.IsCommError);
            meter.SetAlarm(35001);
            meter.SetAlarm(35099);
            // While the link is down, ClearAlarms is expected to drop 35001 but keep 35099.
            meter.ClearAlarms();
            Assert.Equal(new[] { 35099 }, meter.GetAlarmList());

            using var restarted = new MeterStandIn("PowerMax", 15, "3");
            meter.ClearAlarms();
            Assert.Empty(meter.GetAlarmList());
            Assert.Equal(0, meter.Measure(out double power));
            Assert.Equal(3.0, power);
        }

        [Fact]
        public void InactiveDeviceRefusesCallsAndActivateFailsWithoutAMeter()
        {
            var meter = new PowerMeter("PM", ePowerMeter.Gentec);

            Assert.NotEqual(0, meter.Activate(Config(16)));
            Assert.False(meter.IsActivated);
            Assert.Equal(-17000, meter.SetZero());
            Assert.False(meter.WaveLengthCorrection(355));
        }
    }
}
