/*
 * Opens each card through Sys.POE_Init and drives the POE calls against it, checking what each
 * setter reads back and how readings are derived. Each test uses a different EBus slot, so
 * settings and events left by one test cannot show up in another that runs alongside it. Two
 * helpers gather the eight per-port event flags and the PSE over-temperature flag, so later
 * asserts can compare them before and after a clear. Most setters are called without checking
 * their result, and the following getter's values are what get asserted.
 */
using System;
using System.Threading;
using Xunit;

namespace IPOENET.Tests
{
    // Each test opens its own card, at its own slot, on the IPOESDK.dll stand-in.
    public class POETests
    {
        private static readonly IntPtr h = IntPtr.Zero;

        /// <summary>
        /// Turns n into a tagged EBus slot and initializes it. It fails the test when POE_Init
        /// returns the "UnknowDevice_" prefix that ErrorPaths expects for an untagged slot.
        /// </summary>
        private static int Open(int n)
        {
            int slot = Sys.EBUS_SLOT(n);
            Assert.False(Sys.POE_Init(h, slot).StartsWith("UnknowDevice_"));
            return slot;
        }

        private static byte[] PortEvents(int slot, uint port)
        {
            byte[] e = new byte[8];
            // Each ref points straight into an array element, so the call fills e[0] to e[7] in
            // order.
            Assert.True(POE.Get_port_event_status(h, slot, port, ref e[0], ref e[1], ref e[2], ref e[3], ref e[4], ref e[5], ref e[6], ref e[7]));
            return e;
        }

        private static byte OverTempEvent(int slot)
        {
            byte overTemp = 0, other = 0;
            // Six of the outputs share the variable other, so it keeps only the last write. Only
            // the second output is returned.
            Assert.True(POE.Get_PSE_Event(h, slot, ref other, ref overTemp, ref other, ref other, ref other, ref other, ref other));
            return overTemp;
        }

        [Fact]
        public void Versions()
        {
            Assert.NotEmpty(Sys.GetSDKVersion());
            // The .NET version string has to equal the version of the assembly that defines Sys.
            Assert.Equal(typeof(Sys).Assembly.GetName().Version.ToString(), Sys.GetNetVersion());
        }

        [Fact]
        public void CardSession()
        {
            int slot = Open(1);
            Assert.NotEmpty(Sys.GetFirmwareVersion(h, slot));
            byte priority = 0;
            POE.Set_port_priority(h, slot, 0, 3);
            // Reset must return the priority set just above to 0, so it restores defaults while
            // the card stays open.
            Sys.Reset(h, slot);
            Assert.True(POE.Get_port_priority(h, slot, 0, ref priority));
            Assert.Equal(0, priority);
            Assert.True(Sys.POE_Close(h, slot));
        }

        [Fact]
        public void ErrorPaths()
        {
            // 5 has no EBus tag, so initializing it yields the unknown-device string.
            Assert.StartsWith("UnknowDevice_", Sys.POE_Init(h, 5));
            int slot = Open(2);
            Assert.False(POE.Set_POE_Port(h, slot, 4, 1, 0));
            Assert.True(Sys.POE_Close(h, slot));
            // A second close of the same slot returns false.
            Assert.False(Sys.POE_Close(h, slot));
            Assert.False(POE.Set_POE_Port(h, slot, 0, 1, 0));
            // After close, port calls return false and Set_PSE_Config returns -1 instead of its
            // usual 0.
            Assert.Equal(-1, POE.Set_PSE_Config(h, slot, 40f));
        }

        [Fact]
        public void Watchdog()
        {
            int slot = Open(3);
            ushort enable = 0;
            uint timeout = 0;
            byte timedOut = 0;
            int overTemp = 0;
            Assert.True(POE.SetWDTConfig(h, slot, 1, 1));
            POE.GetWDTConfig(h, slot, ref enable, ref timeout);
            // The timeout reads back unchanged as 1. Since a wait of 1100 ms below is enough to
            // expire it, it is counted in seconds.
            Assert.Equal((1, 1u), (enable, timeout));
            POE.GetWDTStatus(h, slot, ref timedOut, ref overTemp);
            Assert.Equal((0, 0), (timedOut, overTemp));
            // Sleeps 100 ms past the one-second timeout without calling ResetWDT.
            Thread.Sleep(1100);
            POE.Set_PSE_Config(h, slot, 40f);
            POE.GetWDTStatus(h, slot, ref timedOut, ref overTemp);
            // After the wait and one further card call, both the timed-out flag and the int flag
            // read 1.
            Assert.Equal((1, 1), (timedOut, overTemp));
            Assert.True(POE.ResetWDT(h, slot));
            POE.GetWDTStatus(h, slot, ref timedOut, ref overTemp);
            Assert.Equal(0, timedOut);
        }

        [Fact]
        public void PseController()
        {
            int slot = Open(4);
            byte mode = 0, hwType = 0, chipType = 0, status1 = 0;
            float temp = 0, alarm = 0;
            // 0 means success, and the 40 passed in is read back as the alarm value.
            Assert.Equal(0, POE.Set_PSE_Config(h, slot, 40f));
            POE.Get_PSE_status(h, slot, ref mode, ref hwType, ref temp, ref alarm, ref chipType, ref status1);
            Assert.Equal((40f, 1), (alarm, status1));
            // Raising the value to 70 clears status1 and raises the over-temperature event, which
            // stays set until Clear_PSE_Event.
            POE.Set_PSE_Config(h, slot, 70f);
            POE.Get_PSE_status(h, slot, ref mode, ref hwType, ref temp, ref alarm, ref chipType, ref status1);
            Assert.Equal(0, status1);
            Assert.Equal(1, OverTempEvent(slot));
            POE.Clear_PSE_Event(h, slot);
            Assert.Equal(0, OverTempEvent(slot));

            byte[] sys = new byte[16], sw = new byte[16], sysRead = new byte[16], swRead = new byte[16];
            // Marks the first SYS byte and the last SW byte, so a readback that is shifted or
            // partial would fail.
            sys[0] = 7;
            sw[15] = 9;
            POE.Set_SYS_SW_config(h, slot, sys, sw);
            Assert.Equal(0, POE.Get_SYS_SW_config(h, slot, sysRead, swRead));
            Assert.Equal(sys, sysRead);
            Assert.Equal(sw, swRead);
        }

        [Fact]
        public void PortPowerControl()
        {
            int slot = Open(5);
            byte priority = 0, hiPower = 0, detect = 0, poeClass = 0, forced = 0;
            int preDefined = 0, currentLimit = 0, hpState = 0;
            uint limit = 0;
            float cutoff = 0;
            POE.Set_port_priority(h, slot, 1, 2);
            // Predefined setting 4 and a 20000 mW limit, both read back unchanged below.
            POE.Set_POE_port_power_limit(h, slot, 1, 4, 20000);
            POE.Set_POE_Port_HiPower(h, slot, 1, 1, 0.5f, 700);
            Assert.True(POE.Set_POE_Port(h, slot, 1, 1, 0));
            POE.Get_port_priority(h, slot, 1, ref priority);
            POE.Get_POE_port_power_limit(h, slot, 1, ref preDefined, ref limit);
            POE.Get_POE_Port_HiPower(h, slot, 1, ref hiPower, ref cutoff, ref currentLimit, ref hpState);
            // hpState reads 1 once the port is also enabled.
            Assert.Equal((2, 4, 20000u, 1, 0.5f, 700, 1), (priority, preDefined, limit, hiPower, cutoff, currentLimit, hpState));
            // Forcing power on port 3 shows up as the forced flag in its last status.
            Assert.True(POE.Set_POE_port_force_power(h, slot, 3, 1));
            POE.Get_port_Laststatus(h, slot, 3, ref detect, ref poeClass, ref forced);
            Assert.Equal(1, forced);
        }

        [Fact]
        public void PortStatus()
        {
            int slot = Open(6);
            byte mode = 0, enabled = 0, powered = 0, good = 0, status = 0;
            byte[] counter = new byte[2];
            float current = 0, power = 0, voltage = 0;
            POE.Set_POE_port_power_limit(h, slot, 2, 0, 15000);
            // The last argument reads back as the port's mode below.
            POE.Set_POE_Port(h, slot, 2, 1, 1);
            POE.Get_port_power_measurements(h, slot, 2, ref current, ref power, ref voltage);
            // A 15000 mW limit gives 15 W. Current is power divided by voltage, compared to 4
            // decimal places.
            Assert.Equal(15f, power);
            Assert.Equal(power / voltage, current, 4);
            POE.Get_port_status(h, slot, 2, ref mode, ref enabled, ref powered, ref good, ref status, counter);
            Assert.Equal((1, 1, 1, 1), (mode, enabled, powered, good));
            // Each counter byte reads 1 after one power-up.
            Assert.Equal(new byte[] { 1, 1 }, counter);
            Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 0, 0, 0 }, PortEvents(slot, 2));
            // Clear_port_event_status takes no port, yet it clears the third to fifth flags of
            // port 2, leaving only the first two set.
            Assert.True(POE.Clear_port_event_status(h, slot, 0, 1, 1, 0));
            Assert.Equal(new byte[] { 1, 1, 0, 0, 0, 0, 0, 0 }, PortEvents(slot, 2));
            POE.Set_POE_Port(h, slot, 2, 0, 1);
            POE.Get_port_power_measurements(h, slot, 2, ref current, ref power, ref voltage);
            // Turning the port off zeroes current, power and voltage together.
            Assert.Equal((0f, 0f, 0f), (current, power, voltage));
        }

        [Fact]
        public void PowerBudget()
        {
            int slot = Open(7);
            float consumption = 0, calculated = 0, available = 0, vmain = 0, limit = 0, maxV = 0, minV = 0, maxCurrent = 0;
            // bank starts at 9, so the later check for 0 shows that Get_total_power wrote it.
            byte bank = 9, banks = 0, guard = 0;
            Assert.True(POE.Set_power_banks(h, slot, 0, 50f, 56f, 45f, 3));
            POE.Get_power_banks(h, slot, 0, ref limit, ref maxV, ref minV, ref guard);
            Assert.Equal((50f, 56f, 45f, 3), (limit, maxV, minV, guard));
            POE.Set_POE_port_power_limit(h, slot, 0, 0, 10000);
            POE.Set_POE_port_power_limit(h, slot, 1, 0, 12000);
            POE.Set_POE_Port(h, slot, 0, 1, 0);
            POE.Set_POE_Port(h, slot, 1, 1, 0);
            // Port 0 draws its device's 6.5 W, under its limit; port 1 is capped at its 12 W limit.
            Assert.True(POE.Get_total_power(h, slot, ref consumption, ref calculated, ref available, ref vmain, ref bank, ref banks));
            // Consumption is 6.5 + 12 = 18.5 W, calculated sums the limits to 10 + 12 = 22 W, and
            // available is the 50 W bank limit minus consumption, 31.5 W.
            Assert.Equal((18.5f, 22f, 31.5f, 0), (consumption, calculated, available, bank));
            POE.Get_power_supply_voltage_current(h, slot, ref maxV, ref minV, ref maxCurrent);
            Assert.Equal((56f, 45f), (maxV, minV));
            // The supply's maximum current is the bank's 50 W divided by the reported main
            // voltage.
            Assert.Equal(50f / vmain, maxCurrent, 4);
        }
    }
}
