/*
 * Checks that EncryptClass.Decrypt reverses Encrypt for Cyrillic text and still decrypts the fixed
 * Stored string with the same passphrase. It also checks that Decrypt throws
 * CryptographicException when the passphrase differs.
 */
using System.Security.Cryptography;
using Xunit;

namespace RenneRo.Tests
{
    public class EncryptClassTests
    {
        // Зашифровано раньше EncryptClass.Encrypt("password", "login-hash"): старые строки должны читаться
        private const string Stored = "oDWyO07qAfdCWU7dcnqqmjt79mjCllS1b5ZEIYNigiqtoWJ1W2SGRDUyIszdD6ds7bGxF32XGxfeUg2DbaSaT6222w54Px3mhOExJxGSOj6b1yhWDnRnjlK4QFPeBs11";

        [Fact]
        public void DecryptGivesTextBack()
        {
            Assert.Equal("пароль", EncryptClass.Decrypt(EncryptClass.Encrypt("пароль", "login-hash"), "login-hash"));
            Assert.Equal("password", EncryptClass.Decrypt(Stored, "login-hash"));
        }

        [Fact]
        public void WrongPassphraseThrows()
        {
            // Only the passphrase differs from the successful call above, so the exception can
            // come only from that mismatch.
            Assert.Throws<CryptographicException>(() => EncryptClass.Decrypt(Stored, "wrong"));
        }
    }
}
