/*
 * Checks PowerMeter in simulation, where the test expects readings to follow SimSetActualPowerWatt
 * with no serial link. It also checks that outside simulation this call leaves
 * PowerMeter.MeasuredPower as it was.
 */
using Aurora.Api;
using Xunit;

// The host's simulation setting and the simulated power are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AuroraPowerMeter.Tests
{
    public class PowerMeterTests
    {
        [Fact]
        public void SimulatedMeterMeasuresTheFedPowerUntilSetZero()
        {
            // IsSimul is copied from Device.Simulation when the device is built. Setting it back
            // to false right after keeps this meter simulated, while meters built later, like PM2,
            // are not.
            Device.Simulation = true;
            var meter = new PowerMeter("PM1", ePowerMeter.PowerMax);
            Device.Simulation = false;

            Assert.Equal(-17000, meter.Measure(out _));
            Assert.Equal(0, meter.Activate(new PowerMeterConfig()));
            meter.SimSetActualPowerWatt(2.5);
            Assert.Equal(0, meter.Measure(out double power));
            Assert.Equal(2.5, power);
            Assert.Equal(0, meter.SetZero());
            Assert.Equal(0, meter.Measure(out power));
            Assert.Equal(0.0, power);
        }

        [Fact]
        public void SimSetActualPowerWattChangesNothingOutsideSimulation()
        {
            // The static is set first, so the assertion shows that the call on a non-simulated
            // meter left it unchanged; this relies on Device.Simulation being false when PM2 is
            // built.
            PowerMeter.MeasuredPower = 1.0;
            new PowerMeter("PM2", ePowerMeter.Gentec).SimSetActualPowerWatt(2.5);
            Assert.Equal(1.0, PowerMeter.MeasuredPower);
        }
    }
}
