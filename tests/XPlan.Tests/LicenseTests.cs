using System;
using License;
using Xunit;

namespace XPlan.Tests
{
    public class LicenseTests
    {
        [Theory]
        [InlineData("ABCDE-FGHJK")]
        [InlineData("AAAAA-AAAAA-AAAAA-AAAAA-AAAAA")]
        public void KeyOfWrongLengthOrEncodingIsInvalid(string key)
        {
            Assert.Equal("Invalid key.", Assert.Throws<Exception>(() => new LicenseKey().Decode(key)).Message);
        }

        [Theory]
        [InlineData(LicenseEncodeType.Type1)]
        [InlineData(LicenseEncodeType.Type2)]
        public void KeyBitsSurviveEncoding(LicenseEncodeType type)
        {
            // Product 3 is no product, so the key stays invalid; Decode sets Product only after
            // the checksum passed, then rejects it.
            var key = new LicenseKey { Product = 3, Serial = 12345, Type = LicenseType.OneTime, MaxItems = 100, privateID = new bool[80] };
            key.privateID[7] = true;
            var decoded = new LicenseKey();

            Assert.Equal("Invalid license key.", Assert.Throws<Exception>(() => decoded.Decode(key.Encode(type))).Message);
            Assert.Equal(3, decoded.Product);
            if (type == LicenseEncodeType.Type2)
                Assert.True(Common.Common.Equals(key.privateID, decoded.privateID));
        }

        [Fact]
        public void KeyWithBadChecksumIsInvalid()
        {
            // Character 18 carries the bit that marks the first encoding.
            Assert.Equal("Invalid license key.", Assert.Throws<Exception>(() => new LicenseKey().Decode("AAAAA-AAAAA-AAAAA-AABAA-AAAAA")).Message);
        }
    }
}
