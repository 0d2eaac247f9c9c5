/*
 * Checks how Car decodes the VIN from mode 09 replies and the fuel type from the PID 51 reply.
 */
using VALNEBEX.Common;
using Xunit;

namespace VALNEBEX.Tests
{
    public class CarTests
    {
        [Fact]
        public void DecodeVIN_JoinsTheRowsAndDropsThePadding()
        {
            Car car = new Car();

            // Each row starts with 49 02 and a row number; the zero bytes at the start of the
            // first row are padding and are not part of the result.
            car.decodeVIN("49 02 01 00 00 00 31\r49 02 02 47 31 4A 43\r49 02 03 35 34 34 34\r49 02 04 52 37 32 35\r49 02 05 32 33 36 37");

            Assert.Equal("1G1JC5444R7252367", car.VIN);
        }

        [Fact]
        public void DecodeFuelType_TakesTheFirstDataByte()
        {
            Car car = new Car();

            // The first data byte 04 comes after the echoed 41 51.
            car.decodeFuelType("41 51 04");

            Assert.Equal(4, car.FuelType.id);
        }
    }
}
