/*
 * Checks the register and interrupt calls on an SMBus-addressed card: values written must read
 * back byte for byte, and out-of-range registers, ports or untagged slots must return false.
 */
using System;
using Xunit;

namespace IPOENET.Tests
{
    // Registers and interrupts, on the IPOENET.dll stand-in.
    public class MiscInterruptTests
    {
        private static readonly IntPtr h = IntPtr.Zero;
        /// <summary>
        /// This slot carries the SMBus tag: SysTests expects SMBUS_SLAVE_ADDR(0x40) to be
        /// 0x00020040.
        /// </summary>
        private static readonly int slot = Sys.SMBUS_SLAVE_ADDR(0x40);

        [Fact]
        public void Registers()
        {
            byte[] data = new byte[2];
            Assert.True(MISC.Set_register_value(h, slot, 0x12, 0xBEEF));
            Assert.True(MISC.Get_register_value(h, slot, 0x12, data));
            // The ushort comes back low byte first, so 0xBEEF fills the buffer as EF, BE.
            Assert.Equal(new byte[] { 0xEF, 0xBE }, data);
            // Register 256 is rejected, one past the largest value a byte can hold.
            Assert.False(MISC.Set_register_value(h, slot, 256, 1));
            // The bare 0x40 has no bus tag, so the same read that works at slot fails here.
            Assert.False(MISC.Get_register_value(h, 0x40, 0x12, data));
        }

        [Fact]
        public void Interrupts()
        {
            byte[] enable = new byte[2], parameters = new byte[2];
            Assert.True(Interrupt.Set_interrupt_setting(h, slot, 3, 1, 0x0102));
            Assert.True(Interrupt.Get_interrupt_setting(h, slot, 3, enable, parameters));
            Assert.Equal(new byte[] { 1, 0 }, enable);
            // Parameter 0x0102 is split low byte first into { 2, 1 }, and enable 1 likewise
            // becomes { 1, 0 }.
            Assert.Equal(new byte[] { 2, 1 }, parameters);
            Assert.True(Interrupt.Clear_interrupt(h, slot, 3));
            // Port 3 is accepted above, but port 4 is refused for both setting and clearing.
            Assert.False(Interrupt.Set_interrupt_setting(h, slot, 4, 1, 0));
            Assert.False(Interrupt.Clear_interrupt(h, slot, 4));
        }
    }
}
