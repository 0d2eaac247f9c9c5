/*
 * Checks on OBDParameter: decoding reply bytes with a pattern, empty results for a missing or
 * other reply, the PID 6F sensor bits, and the two computed values. The constructor sets the
 * Polish culture for each test, so expected numbers use a decimal comma.
 */
using System.Collections.Generic;
using System.Globalization;
using VALNEBEX.Data;
using Xunit;

namespace VALNEBEX.Tests
{
    public class OBDParameterTests
    {
        public OBDParameterTests()
        {
            // The engine's thread runs in the application's culture, Polish by default.
            CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
        }

        private static OBDParameter maf()
        {
            return new OBDParameter { Mode = "01", PID = "10", ByteCount = 2, Pattern = "(A*256+B)/100", ValueFormat = "{0:0.00}" };
        }

        [Fact]
        public void GetValue_DecodesTheReplyBytesWithThePattern()
        {
            OBDParameter param = maf();

            // The bytes 01 F5 give (1*256+245)/100 = 5.01, which "{0:0.00}" prints as 5,01.
            Assert.Equal("5,01", param.GetValue(new List<string> { "41 10 01 F5", "" }));
        }

        [Fact]
        public void GetValue_GivesEmptyForNoDataOrAnotherReply()
        {
            OBDParameter param = maf();

            Assert.Equal("", param.GetValue(new List<string>()));
            Assert.Equal("", param.GetValue(new List<string> { "NO DATA" }));
            // A reply whose first byte is not 41 gives an empty value.
            Assert.Equal("", param.GetValue(new List<string> { "7F 01 12" }));
        }

        [Theory]
        [InlineData("B", "41 6F 01 64 C8", "100")]
        [InlineData("C", "41 6F 01 64 C8", "")]
        [InlineData("C", "41 6F 03 64 C8", "200")]
        public void GetValue_6FShowsASensorOnlyWhenItsBitIsSet(string pattern, string reply, string expected)
        {
            OBDParameter param = new OBDParameter { Mode = "01", PID = "6F", ByteCount = 3, Pattern = pattern, ValueFormat = "{0:0}" };

            // The first data byte is a bit mask. 01 sets only sensor A, so B gives 0x64 = 100 and
            // C gives empty; 03 sets both, so C gives 0xC8 = 200.
            Assert.Equal(expected, param.GetValue(new List<string> { reply }));
        }

        [Theory]
        [InlineData("50", "2", "7,1675")]
        [InlineData("50", "4", "8,4425")]
        [InlineData("50", "5", "7,8525")]
        [InlineData("20", "1", "20,9688")]
        // Below 20 km/h the speed is replaced by 10000.
        [InlineData("15", "1", "0,0419")]
        public void CalcCP01_UsesTheFuelConstantAndTheSpeedThreshold(string speed, string fuel, string expected)
        {
            OBDParameter param = new OBDParameter { Mode = "CP", PID = "01", Pattern = "{0}*{2}/{1}/100", ValueFormat = "{0:0.####}" };

            // With air flow 12,5 the results fix the fuel constant: 12,5*k/50/100 = 7,1675 gives k
            // = 2867 for fuel 2. For fuel 1, k = 3355, and speed 15 becomes 10000, so
            // 12,5*3355/10000/100 = 0,0419375, printed as 0,0419.
            Assert.Equal(expected, param.calcCP01(new string[] { "12,5", speed, fuel }));
        }

        [Fact]
        public void CalcCP02_SubtractsAndKeepsTheLastValueWhenTheExpressionFails()
        {
            OBDParameter param = new OBDParameter { Mode = "CP", PID = "02", Pattern = "{0}-{1}", ValueFormat = "{0:0.0}" };

            Assert.Equal("2,5", param.calcCP02(new string[] { "101,5", "99" }));
            // "x" does not parse, so the result is the 2,5 computed just before.
            Assert.Equal("2,5", param.calcCP02(new string[] { "x", "99" }));
        }
    }
}
