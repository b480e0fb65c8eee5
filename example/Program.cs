// Uses the library as a caller would, on a card at Sys.EBUS_SLOT(0) and on its ports 0 and 2.
using System;
using IPOENET;

// The handle stays zero throughout, and each call names the card by its tagged slot.
IntPtr h = IntPtr.Zero;
// SysTests shows how these encode: EBUS_SLOT(3) is 0x00010003 and SMBUS_SLAVE_ADDR(0x40) is
// 0x00020040.
int slot = Sys.EBUS_SLOT(0), smbus = Sys.SMBUS_SLAVE_ADDR(0x40);

Console.WriteLine($"SDK {Sys.GetSDKVersion()}; assembly {Sys.GetNetVersion()}");
// The untagged 0 shows what POE_Init reports for a slot without a bus tag. POETests expects a
// string starting "UnknowDevice_" for such a slot.
Console.WriteLine($"card: {Sys.POE_Init(h, slot)}; at bare slot 0: {Sys.POE_Init(h, 0)}; firmware: {Sys.GetFirmwareVersion(h, slot)}");
Sys.Reset(h, slot);
// X5 pads the hex to at least five digits, so the tag and the slot number both show.
Console.WriteLine($"slot 0x{slot:X5} EBus {Sys.IsEBus_Slot(slot)}; 0x{smbus:X5} SMBus {Sys.IsSMbus_POE_Slave_Addr(smbus)}");

ushort wdtEnable = 0;
uint wdtTimeout = 0;
byte timedOut = 0;
int overTemp = 0;
// Enables the watchdog with a 30 s timeout. POETests shows the timeout is in seconds.
POE.SetWDTConfig(h, slot, 1, 30);
POE.GetWDTConfig(h, slot, ref wdtEnable, ref wdtTimeout);
POE.GetWDTStatus(h, slot, ref timedOut, ref overTemp);
// Interpolated arguments run left to right, so the flags shown were read before ResetWDT kicks the
// watchdog.
Console.WriteLine($"watchdog enable {wdtEnable}, timeout {wdtTimeout} s, timed out {timedOut}, kicked {POE.ResetWDT(h, slot)}");

byte mode = 0, hwType = 0, chipType = 0, status1 = 0, o = 0, overTempEvent = 0;
float temp = 0, tempAlarm = 0;
POE.Set_PSE_Config(h, slot, 40f);
POE.Get_PSE_status(h, slot, ref mode, ref hwType, ref temp, ref tempAlarm, ref chipType, ref status1);
byte[] sysCfg = new byte[16], swCfg = new byte[16], sysRead = new byte[16];
sysCfg[0] = 0x11;
// Only the first SYS byte is set. swCfg is written as zeros and then reused as the read buffer on
// the next line.
POE.Set_SYS_SW_config(h, slot, sysCfg, swCfg);
POE.Get_SYS_SW_config(h, slot, sysRead, swCfg);
// Five outputs share o, so only the over-temperature flag is kept.
POE.Get_PSE_Event(h, slot, ref o, ref overTempEvent, ref o, ref o, ref o, ref o, ref o);
// Clearing comes after the read, so the printed event is the value before clearing.
POE.Clear_PSE_Event(h, slot);
Console.WriteLine($"PSE mode {mode}, hw {hwType}, chip {chipType}, {temp} C, alarm {tempAlarm}, status1 {status1}, SYS_CFG read {Convert.ToHexString(sysRead)}, overTEMP event {overTempEvent}");

byte priority = 0, hiPowerMode = 0;
int preDefined = 0, currentLimit = 0, hpState = 0;
uint limit = 0;
float cutoff = 0;
// Enables port 0, and the loop below reads back this port and the forced port 2.
POE.Set_POE_Port(h, slot, 0, 1, 0);
POE.Set_POE_port_force_power(h, slot, 2, 1);
POE.Set_port_priority(h, slot, 2, 1);
// Predefined 0 with a 15000 mW limit, which POETests shows measuring as 15 W once powered.
POE.Set_POE_port_power_limit(h, slot, 2, 0, 15000);
POE.Set_POE_Port_HiPower(h, slot, 2, 1, 0.9f, 600);
POE.Get_port_priority(h, slot, 2, ref priority);
POE.Get_POE_port_power_limit(h, slot, 2, ref preDefined, ref limit);
POE.Get_POE_Port_HiPower(h, slot, 2, ref hiPowerMode, ref cutoff, ref currentLimit, ref hpState);
Console.WriteLine($"port 2: priority {priority}, limit {limit} mW, hi-power {hiPowerMode} state {hpState}");

// mode is reused from the PSE read and overwritten per port.
foreach (uint port in new uint[] { 0, 2 })
{
    byte detect = 0, poeClass = 0, forced = 0, enabled = 0, powered = 0, good = 0, status = 0;
    byte[] counter = new byte[2], ev = new byte[8];
    float current = 0, power = 0, voltage = 0;
    POE.Get_port_Laststatus(h, slot, port, ref detect, ref poeClass, ref forced);
    POE.Get_port_status(h, slot, port, ref mode, ref enabled, ref powered, ref good, ref status, counter);
    POE.Get_port_power_measurements(h, slot, port, ref current, ref power, ref voltage);
    POE.Get_port_event_status(h, slot, port, ref ev[0], ref ev[1], ref ev[2], ref ev[3], ref ev[4], ref ev[5], ref ev[6], ref ev[7]);
    // Joining the eight flags gives a string such as "11111000".
    Console.WriteLine($"port {port}: class {poeClass}, forced {forced}, powered {powered}, status {status}, counters {counter[0]} {counter[1]}, {voltage} V {power} W {current:F3} A, events {string.Join("", ev)}");
}
// The four flags select which event groups clear, and no port is named.
POE.Clear_port_event_status(h, slot, 1, 1, 1, 1);

float consumption = 0, calculated = 0, available = 0, vmain = 0, maxV = 0, minV = 0, maxCurrent = 0;
byte bank = 0, banks = 0, guard = 0;
POE.Set_power_banks(h, slot, 0, 50f, 56f, 45f, 3);
// available and the voltages receive the bank values here, but the next two calls overwrite them.
POE.Get_power_banks(h, slot, 0, ref available, ref maxV, ref minV, ref guard);
POE.Get_total_power(h, slot, ref consumption, ref calculated, ref available, ref vmain, ref bank, ref banks);
POE.Get_power_supply_voltage_current(h, slot, ref maxV, ref minV, ref maxCurrent);
Console.WriteLine($"total {consumption} W, calculated {calculated} W, available {available} W, bank {bank} of {banks}, guard {guard}; supply {maxV}-{minV} V, {maxCurrent:F3} A");

byte[] reg = new byte[2], enable = new byte[2], parameters = new byte[2];
// Registers read back low byte first, so 0x1234 prints as 3412.
MISC.Set_register_value(h, slot, 0x10, 0x1234);
MISC.Set_register_value(h, slot, 0x11, 0xABCD);
MISC.Get_register_value(h, slot, 0x10, reg);
// Write has no newline, so the second register prints on the same line.
Console.Write($"registers {Convert.ToHexString(reg)}");
MISC.Get_register_value(h, slot, 0x11, reg);
Console.WriteLine($" {Convert.ToHexString(reg)}");
foreach (int port in new[] { 0, 2 })
{
    // Port 2 gets 0x0102, which reads back as enable 0100 and parameters 0201.
    Interrupt.Set_interrupt_setting(h, slot, port, 1, (ushort)(0x100 + port));
    Interrupt.Get_interrupt_setting(h, slot, port, enable, parameters);
    Console.WriteLine($"port {port} interrupt {Convert.ToHexString(enable)} {Convert.ToHexString(parameters)}, cleared {Interrupt.Clear_interrupt(h, slot, port)}");
}

// The port is switched off before closing. Once closed, port calls return false.
Console.WriteLine($"port 0 off: {POE.Set_POE_Port(h, slot, 0, 0, 0)}; closed: {Sys.POE_Close(h, slot)}");
