/*
 * Checks the web view's URL filter matcher and its passphrase-based string cipher against fixed
 * examples.
 */
using GarmeVan.WebView;
using GarmeVan.WebView.Cache;
using Xunit;

namespace GarmeVan.Tests.WebView
{
    public class RulesTests
    {
        [Fact]
        public void UrlFiltersMatchTheWholeUrlWithWildcardsIgnoringCase()
        {
            // A star matches any run of characters, dots and slashes included, so "*.com" matches
            // any text ending in ".com".
            Assert.True(new TextScanner("*.com").IsMatch("www.com.example.com"));
            // A question mark stands for exactly one character, so "*?" needs at least one
            // character before the domain, and "page?.html" rejects "page.html".
            Assert.True(new TextScanner("*?.example.com").IsMatch("www.example.com"));
            Assert.True(new TextScanner("https://*.example.com/*").IsMatch("HTTPS://www.Example.com/a.example.com/b"));
            Assert.True(new TextScanner("http://host/page?.html").IsMatch("http://host/page1.html"));
            Assert.False(new TextScanner("http://host/page?.html").IsMatch("http://host/page.html"));
            // The whole URL must match, so a host-only pattern fails on a full URL with a scheme
            // and a trailing slash.
            Assert.False(new TextScanner("*.example.com").IsMatch("https://www.example.com/"));
            Assert.False(new TextScanner("https://*.example.com/*").IsMatch("https://example.org/"));
            // Matching ignores case unless the second argument is true.
            Assert.True(new TextScanner("Case", true).IsMatch("Case"));
            Assert.False(new TextScanner("Case", true).IsMatch("case"));
        }

        [Fact]
        public void StringCipherRoundTripsPerPassPhrase()
        {
            var cipherText = StringCipher.Encrypt("pässwörd 123", "intranet.example.com");
            Assert.NotEqual("pässwörd 123", cipherText);
            Assert.Equal("pässwörd 123", StringCipher.Decrypt(cipherText, "intranet.example.com"));
            // With another passphrase, decryption either throws CryptographicException, which the
            // helper maps to null, or yields other text; both differ from the original.
            Assert.NotEqual("pässwörd 123", Decrypt(cipherText, "other.example.com"));
        }

        private static string Decrypt(string cipherText, string passPhrase)
        {
            try
            {
                return StringCipher.Decrypt(cipherText, passPhrase);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
        }
    }
}
