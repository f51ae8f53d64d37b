/*
 * Exercises the Util helpers against a throwaway profile: encrypting and decrypting passwords, the
 * separator check for site names and hosts, and picking a theme from Themes.txt. The constructor
 * points USERPROFILE at a new temporary folder before each test, and ThemesFile builds the
 * Themes.txt path inside it. The theme tests write that file, call setupTheme, then read the
 * static AppTheme values, so their results depend on that shared static state.
 */
using System;
using System.IO;
using FlexiDesktop.Beans;
using FlexiDesktop.Utils;
using Xunit;

namespace FlexiDesktop.Tests
{
    // The application data folder is redirected to a temporary folder, as in SettingsTests, and
    // in the same collection, because the redirection is process-wide.
    [Collection("Application data")]
    public class UtilTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder; the
        /// GUID keeps runs from sharing files.
        /// </summary>
        public UtilTests()
        {
            string profile = Path.Combine(Path.GetTempPath(), "FlexiDesktop.UtilTests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(profile);
            Environment.SetEnvironmentVariable("SESSIONNAME", "ICA-Tests");
            Environment.SetEnvironmentVariable("USERPROFILE", profile);
        }

        private static string ThemesFile()
        {
            return Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt");
        }

        [Fact]
        public void PasswordCipherRoundTripsToOneLineAndKeepsEmptyEmpty()
        {
            // The input mixes '=', a space and a non-ASCII letter. The checks require ciphertext
            // that differs from the input, has no newline and decrypts back exactly.
            string cipherText = Util.EncryptPlainTextToCipherText("p=ss wörd");

            Assert.NotEqual("p=ss wörd", cipherText);
            Assert.DoesNotContain("\n", cipherText);
            Assert.Equal("p=ss wörd", Util.DecryptCipherTextToPlainText(cipherText));
            // Empty input is a special case: both directions map "" to "" instead of producing
            // ciphertext.
            Assert.Equal("", Util.EncryptPlainTextToCipherText(""));
            Assert.Equal("", Util.DecryptCipherTextToPlainText(""));
        }

        [Fact]
        public void SiteNamesAndHostsRejectTheSiteFileSeparators()
        {
            // Brackets, spaces, dots and hyphens pass, while a comma or a hash is rejected.
            Assert.False(Util.HasSpecialCharacter("Main [C1]"));
            Assert.False(Util.HasSpecialCharacter("flexi-01.example.com"));
            Assert.True(Util.HasSpecialCharacter("a,b"));
            Assert.True(Util.HasSpecialCharacter("a#b"));
        }

        [Fact]
        public void ThemeTakesTheLastActiveRowOfTheSeededFile()
        {
            // App seeds Default and Flexipro both marked Y; Flexipro comes later.
            File.WriteAllLines(ThemesFile(), new[]
            {
                "Default,Y,Roboto,false,#FF1780CB,#FFFFFFFF,#FF000000,#FF000000,#FF1780CB,#FFFFFFFF,Horizontal,Left,false,Underline,Magnifier,Sharp Corner,Label with Asterik,Grid,Top,Center,5,#FFFFFFFF,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact",
                "Redwood,N,Roboto,false,#FFD3D3D3,#FFFFFCF8,#FF000000,#FF000000,#FFD3D3D3,#FF070707,Vertical,Left,false,Redwood,Magnifier,Sharp Corner,None,List(Redwood),Top,Left,5,#FFFFFCF8,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact",
                "Flexipro,Y,Proxima Nova,True,#FF26305F,#FFF7F8FA,#FFFFFFFF,#FF000000,#FF26305F,#FFFFFFFF,Vertical,Left,false,Flexipro,Magnifier,Sharp Corner,None,Grid,Top,Left,5,#FFFFFCF8,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact",
            });

            // Two rows are marked Y, and the asserted values occur only in the later Flexipro row,
            // which shows that the later active row wins.
            Util.setupTheme();

            Assert.Equal("Proxima Nova", AppTheme.Font);
            Assert.Equal("#FF26305F", AppTheme.Color);
            Assert.Equal("Flexipro", AppTheme.TextFieldStyle);
        }

        [Fact]
        public void ThemeWithoutActiveRowAppliesDefault()
        {
            File.WriteAllLines(ThemesFile(), new[] { "Redwood,N,Roboto,false,#FFD3D3D3,#FFFFFCF8,#FF000000,#FF000000,#FFD3D3D3,#FF070707,Vertical,Left,false,Redwood,Magnifier,Sharp Corner,None,List(Redwood),Top,Left,5,#FFFFFCF8,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact" });

            // As after Save preset with the active preset deleted.
            Util.setupTheme();

            // With no active row, the values match the Default row of the previous test, not
            // Redwood. Roboto and 5 are shared with Redwood, so only the color and required-field
            // checks tell the two apart.
            Assert.Equal("Roboto", AppTheme.Font);
            Assert.Equal("#FF1780CB", AppTheme.Color);
            Assert.Equal("Label with Asterik", AppTheme.RequiredField);
            Assert.Equal(5, AppTheme.ButtonCornerRadius);
        }
    }
}
