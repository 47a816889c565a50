using System.IO;
using Util;
using Xunit;

namespace Tests
{
    public class UtilTests
    {
        [Fact]
        public void CredentialsEncryptRoundTripAndWrongKeyGivesEmpty()
        {
            Cryptography.Setup("salt-for-tests", "0123456789abcdef");
            var encrypted = Cryptography.Encrypt("user@example.com", "right key");

            Assert.NotEqual("user@example.com", encrypted);
            Assert.Equal("user@example.com", Cryptography.Decrypt(encrypted, "right key"));
            Assert.Equal("", Cryptography.Decrypt(encrypted, "wrong key"));
        }

        [Fact]
        public void Md5CheckAcceptsMatchingHashOnly()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "hello");

            Assert.True(MD5Utils.VerifyMd5Hash(path, "5D41402ABC4B2A76B9719D911017C592"));
            Assert.False(MD5Utils.VerifyMd5Hash(path, "00000000000000000000000000000000"));
            File.Delete(path);
        }
    }
}
