/*
 * Checks that slot numbers carry a bus tag in their upper bits, EBus as 0x0001 and SMBus as
 * 0x0002, and that each check accepts only its own tag.
 */
using Xunit;

namespace IPOENET.Tests
{
    public class SysTests
    {
        [Fact]
        public void SlotAddressing()
        {
            int ebus = Sys.EBUS_SLOT(3);
            int smbus = Sys.SMBUS_SLAVE_ADDR(0x40);
            Assert.Equal(0x00010003, ebus);
            Assert.Equal(0x00020040, smbus);
            Assert.True(Sys.IsEBus_Slot(ebus));
            Assert.False(Sys.IsSMbus_POE_Slave_Addr(ebus));
            Assert.True(Sys.IsSMbus_POE_Slave_Addr(smbus));
            Assert.False(Sys.IsEBus_Slot(smbus));
            // A bare 3 with no tag passes neither check.
            Assert.False(Sys.IsEBus_Slot(3));
            Assert.False(Sys.IsSMbus_POE_Slave_Addr(3));
        }
    }
}
