/*
 * Declares P/Invoke bindings to native PoE controller libraries: device setup and version queries,
 * watchdog, PSE and per-port power control, power banks, events, raw registers and interrupts.
 * Almost every call takes a native handle and a slot number and passes them through unchanged, so
 * the caller keeps one handle and slot and reuses them across the classes. Sys also builds slot
 * values tagged with bus flags and wraps the native calls that fill fixed 128-byte buffers.
 * StrConvert turns those zero-terminated buffers into .NET strings. MISC and Interrupt bind to
 * IPOENET.dll, while Sys and POE bind to IPOESDK.dll, so both libraries must be loadable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace IPOENET
{
    /// <summary>
    /// Signature for a native-style callback that takes no arguments and returns an int.
    /// </summary>
    public delegate int IPOE_CALLBACK_FUNC();

    /// <summary>
    /// Static entry points for the SDK and device setup, plus helpers that encode which bus a slot
    /// or address refers to.
    /// </summary>
    public class Sys
    {
        /// <summary>
        /// The caller supplies the buffer and the native side writes a zero-terminated name into
        /// it. MarshalAs(I1) reads the native result as a one-byte bool.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_GetSDKVersion")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSDKVersion(byte[] strName);
        /// <summary>
        /// Writes the device name into strName whether or not the call reports success; the string
        /// overload below relies on that for its failure text.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Init")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool POE_Init(IntPtr hPort, int slot, byte[] strName);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Close")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool POE_Close(IntPtr hPort, int slot);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_GetFirmwareVersion")]
        public static extern void GetFirmwareVersion(IntPtr hobj, int slot, byte[] strName);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Reset")]
        public static extern void Reset(IntPtr hobj, int slot);

        /// <summary>
        /// Sets bit 16 and leaves the other bits as they are, so slot 3 becomes 0x00010003. Because
        /// it only ORs, a value that already carries the 0x00020000 flag keeps both flags.
        /// </summary>
        public static int EBUS_SLOT(int islot)
        {
            return 0x00010000 | islot;
        }
        /// <summary>
        /// Sets bit 17 on the address, so address 0x40 becomes 0x00020040.
        /// </summary>
        public static int SMBUS_SLAVE_ADDR(int iAddress)
        {
            return 0x00020000 | iAddress;
        }
        /// <summary>
        /// Tests only bit 16 and ignores every other bit. A value of 0x00030000 therefore passes
        /// both this test and IsSMbus_POE_Slave_Addr.
        /// </summary>
        public static Boolean IsEBus_Slot(int slot)
        {
            if ((0x00010000 & slot) > 0)
                return true;
            else
                return false;
        }
        public static Boolean IsSMbus_POE_Slave_Addr(int iAddress)
        {
            if ((0x00020000 & iAddress) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Reports the version of this managed assembly, not of either native library.
        /// </summary>
        public static string GetNetVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        /// <summary>
        /// Allocates a zeroed 128-byte buffer for the native call and decodes it up to the first
        /// zero byte. If nothing is written, the result is an empty string.
        /// </summary>
        public static string GetSDKVersion()
        {
            byte[] tmp_ver = new byte[128];
            GetSDKVersion(tmp_ver);
            return StrConvert.WideString(tmp_ver);
        }
        /// <summary>
        /// Always returns a string, never an error. On failure it prefixes "UnknowDevice_" to
        /// whatever name was written, and an untouched buffer yields just "UnknowDevice_".
        /// </summary>
        public static string POE_Init(IntPtr hobj, int slot)
        {
            byte[] name = new byte[128];
            if (POE_Init(hobj, slot, name) == true)
            {
                return StrConvert.WideString(name);
            }
            else
            {
                return "UnknowDevice_" + StrConvert.WideString(name);
            }
        }
        /// <summary>
        /// Uses the same 128-byte buffer and decoding as GetSDKVersion.
        /// </summary>
        public static string GetFirmwareVersion(IntPtr hobj, int slot)
        {
            byte[] ver = new byte[128];
            GetFirmwareVersion(hobj, slot, ver);
            return StrConvert.WideString(ver);
        }
    }
    class StrConvert
    {
        /// <summary>
        /// Re-encodes the string as ASCII, so characters outside ASCII become '?'. The array is one
        /// byte longer than the text, and that last byte stays zero as a terminator: "AB" becomes
        /// {0x41, 0x42, 0}.
        /// </summary>
        internal static byte[] AnsiString([In] string str)
        {
            Encoding ascEnc = Encoding.ASCII;
            Encoding unicodeEnc = Encoding.Unicode;
            byte[] data = unicodeEnc.GetBytes(str);
            byte[] ascdata = Encoding.Convert(unicodeEnc, ascEnc, data);
            byte[] bytes = new byte[ascdata.Length + 1];
            ascdata.CopyTo(bytes, 0);
            return bytes;
        }
        /// <summary>
        /// Returns the index of the first zero byte, or the array length if there is none. {0x41,
        /// 0x42, 0, 0x43} gives 2, and an empty array gives 0.
        /// </summary>
        internal static int StringofByte_Len(byte[] bytes)
        {
            int i = 0;
            for (i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == 0)
                    break;
            }
            return i;
        }
        /// <summary>
        /// Decodes only the bytes before the first zero with the platform default encoding, so any
        /// text after the terminator is dropped.
        /// </summary>
        internal static string WideString(byte[] CharStr)
        {
            return System.Text.Encoding.Default.GetString(CharStr, 0, StringofByte_Len(CharStr));
        }
    }

    /// <summary>
    /// Externs for watchdog, PSE, port and power-bank control. C# requires each ref argument to be
    /// initialised before the call; the native side overwrites those arguments with the read-back
    /// values.
    /// </summary>
    public class POE
    {
        /// <summary>
        /// The on/off flag and the timeout are passed by value. GetWDTConfig reads them back
        /// through the matching ref parameters.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_SetWDTConfig")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWDTConfig(System.IntPtr hPort, int slot, ushort enStatus, uint wdtTimeout);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_GetWDTConfig")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetWDTConfig(System.IntPtr hPort, int slot, ref ushort enStatus, ref uint wdtTimeout);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_GetWDTStatus")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetWDTStatus(System.IntPtr hPort, int slot, ref byte timeoutstatus, ref int overtempstatus);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_ResetWDT")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ResetWDT(System.IntPtr hPort, int slot);

        /// <summary>
        /// Returns the native int as is, with no bool conversion, and the same holds for the other
        /// int-returning externs below.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Set_PSE_config")]
        public static extern int Set_PSE_Config(IntPtr hPort, int slot, float temp_alarm);
        /// <summary>
        /// The two byte arrays are passed as raw buffers, so the caller must size them to what the
        /// native library reads or writes.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Set_SYS_SW_config")]
        public static extern int Set_SYS_SW_config(IntPtr hobj, int slot, byte[] SYS_CFG, byte[] SW_CFG);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_SYS_SW_config")]
        public static extern int Get_SYS_SW_config(IntPtr hobj, int slot, byte[] SYS_CFG, byte[] SW_CFG);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_PSE_status")]
        public static extern int Get_PSE_status(IntPtr hobj, int slot, ref byte mode, ref byte hw_type, ref float temp, ref float temp_alarm, ref byte chip_type, ref byte status1);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Clear_PSE_Event")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Clear_PSE_Event(IntPtr hPort, int slot);
        /// <summary>
        /// Has no MarshalAs attribute, so its bool result uses the default four-byte marshalling
        /// rather than the one-byte form used elsewhere.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_PSE_Event")]
        public static extern bool Get_PSE_Event(IntPtr hobj, int slot, ref byte extersupPOWfPort, ref byte overTEMP, ref byte OVLO, ref byte UVLO, ref byte deniedpowerbyPM, ref byte FETfail, ref byte thermalshutdown);
        /// <summary>
        /// Ports are addressed as UInt32 throughout this class. The command and mode bytes are
        /// passed by value.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Set_POE_Port")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Set_POE_Port(IntPtr hobj, int slot, UInt32 port, byte cmd, byte port_mode);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Set_POE_Port_HiPower")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Set_POE_Port_HiPower(IntPtr hobj, int slot, UInt32 port, byte hipw_mode, float Acutoffthreshold, int current_limit);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_POE_Port_HiPower")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_POE_Port_HiPower(IntPtr hobj, int slot, UInt32 port, ref byte hipw_mode, ref float Acutoffthreshold, ref int current_limit, ref int hpstate);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Set_POE_port_force_power")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Set_POE_port_force_power(IntPtr hobj, int slot, UInt32 port, byte force_power_action);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Set_POE_port_power_limit")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Set_POE_port_power_limit(IntPtr hobj, int slot, UInt32 port, int pre_defined_power_limit, UInt32 temp_port_power_limit);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_POE_port_power_limit")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_POE_port_power_limit(IntPtr hobj, int slot, UInt32 port, ref int pre_defined_power_limit, ref UInt32 temp_port_power_limit);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Set_POE_port_priority")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Set_port_priority(IntPtr hobj, int slot, UInt32 port, byte priority);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_POE_port_priority")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_port_priority(IntPtr hobj, int slot, UInt32 port, ref byte priority);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_POE_port_Laststatus")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_port_Laststatus(IntPtr hobj, int slot, UInt32 port, ref byte port_detect, ref byte poe_class, ref byte force_power_en);
        /// <summary>
        /// The counter array is filled by the native call, so the caller must allocate it.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_POE_port_status")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_port_status(IntPtr hobj, int slot, UInt32 port, ref byte mode, ref byte en_dis, ref byte bPowerenabled, ref byte bstatePowerGood, ref byte portstatus, byte[] counter);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_POE_port_power_measurements")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_port_power_measurements(IntPtr hobj, int slot, UInt32 port, ref float cal_current, ref float port_power_consumption, ref float port_voltage);
        /// <summary>
        /// Returns bank-wide figures and the active bank number through ref parameters rather than
        /// a result object.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_total_power")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_total_power(IntPtr hobj, int slot, ref float power_consumption, ref float calculated_power, ref float available_power, ref float vmain_measure_voltage, ref byte power_bank, ref byte bank_number);
        /// <summary>
        /// The bank argument selects which bank's limits and shutdown voltages are written.
        /// Get_power_banks reads the same fields back for a given bank.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Set_power_banks")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Set_power_banks(IntPtr hobj, int slot, byte bank, float power_limit, float max_shutdown_voltage, float min_shutdown_voltage, byte guard_bank);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_power_banks")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_power_banks(IntPtr hobj, int slot, byte bank, ref float power_limit, ref float max_shutdown_voltage, ref float min_shutdown_voltage, ref byte guard_bank);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_power_supply_voltage_current")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_power_supply_voltage_current(IntPtr hobj, int slot, ref float vmain_max_th_voltage, ref float vmain_min_th_voltage, ref float icut_max_current);
        /// <summary>
        /// Takes no port argument, unlike Get_port_event_status. The four bytes are passed through
        /// as given.
        /// </summary>
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Clear_port_event_status")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Clear_port_event_status(IntPtr hobj, int slot, byte PWREVN_cor, byte DETEVN_cor, byte FLTEVN_cor, byte TSEVN_cor);
        [DllImport("IPOESDK.dll", EntryPoint = "iPOE_Get_port_event_status")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_port_event_status(IntPtr hobj, int slot, UInt32 port, ref byte powerstatuschange, ref byte powergoodchange, ref byte detetcomplet, ref byte classcomplet, ref byte overloadstatus, ref byte underloadstatus, ref byte unsuccessstartup, ref byte curentlimittimeout);
    }

    /// <summary>
    /// Raw register access by 16-bit address. Get_register_value writes the result into the
    /// caller's data array instead of returning it.
    /// </summary>
    public class MISC
    {
        [DllImport("IPOENET.dll", EntryPoint = "iPOE_set_register_value")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Set_register_value(IntPtr hobj, int slot, UInt16 addr, UInt16 data);
        [DllImport("IPOENET.dll", EntryPoint = "iPOE_get_register_value")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Get_register_value(IntPtr hobj, int slot, UInt16 addr, byte[] data);

    }
    /// <summary>
    /// Port is an int here, while POE uses UInt32. Get_interrupt_setting writes into the two
    /// caller-supplied arrays.
    /// </summary>
    public class Interrupt
    {
        /// <summary>
        /// Has no MarshalAs attribute, so its bool result uses default marshalling, unlike
        /// Clear_interrupt.
        /// </summary>
        [DllImport("IPOENET.dll", EntryPoint = "iPOE_set_interrupt_setting")]
        public static extern bool Set_interrupt_setting(IntPtr hobj, int slot, int port, UInt16 enable, UInt16 parameters);
        [DllImport("IPOENET.dll", EntryPoint = "iPOE_get_interrupt_setting")]
        public static extern bool Get_interrupt_setting(IntPtr hobj, int slot, int port, byte[] enable, byte[] parameters);
        [DllImport("IPOENET.dll", EntryPoint = "iPOE_clear_interrupt")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Clear_interrupt(IntPtr hobj, int slot, int port);
    }
    


}
