/*
 * Round-trips AESEncrypt256 and AESDecrypt256 with one key and checks that a different key or
 * non-Base64 input makes decryption throw AesException. It also checks that ConvertString maps
 * full-width letters, digits, symbols and the ideographic space U+3000 to ASCII while leaving
 * ASCII text alone.
 */
using MailBiz.Manager.Util;
using Xunit;

namespace MailBiz.Tests
{
    public class UtilManagerTests
    {
        [Fact]
        public void AesDecryptGivesBackWhatTheSameKeyEncrypted()
        {
            // The sign-in keys are the client time followed by the user id.
            string key = "1700000000kim";
            string encrypted = UtilManager.AESEncrypt256("secret password", key);

            Assert.NotEqual("secret password", encrypted);
            Assert.Equal("secret password", UtilManager.AESDecrypt256(encrypted, key));
        }

        [Fact]
        public void AesDecryptThrowsAesExceptionForAWrongKeyOrTextThatIsNotBase64()
        {
            string encrypted = UtilManager.AESEncrypt256("secret password", "1700000000kim");

            // The exception carries the localized resource message, so the expected text is read
            // from Resources rather than written out.
            AesException wrongKey = Assert.Throws<AesException>(() => UtilManager.AESDecrypt256(encrypted, "1700000001lee"));
            Assert.Equal(Properties.Resources.RESOURCE_AES_DECRYPT_ERROR_MESSAGE, wrongKey.Message);
            Assert.Throws<AesException>(() => UtilManager.AESDecrypt256("not base64!", "1700000000kim"));
        }

        [Fact]
        public void ConvertStringTurnsFullWidthTextHalfWidthAndKeepsAscii()
        {
            Assert.Equal("Kim01@mail.com x", UtilManager.ConvertString("Ｋｉｍ０１＠ｍａｉｌ．ｃｏｍ\u3000ｘ"));
            Assert.Equal("kim01@mail.com x", UtilManager.ConvertString("kim01@mail.com x"));
        }
    }
}
