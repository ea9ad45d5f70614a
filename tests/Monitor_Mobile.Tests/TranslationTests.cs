/*
 * Switches CurrentCulture between Spanish and English, reloads the texts with changeIdiom.change
 * after each switch, and checks what getTranslation.getTag returns for known tags and for an
 * unknown one. The earlier culture is restored in finally.
 */
using System.Globalization;
using Monitor_Mobile.MVVM.Models;

namespace Monitor_Mobile.Tests;

public class TranslationTests
{
    [Fact]
    public async Task LoginTextsFollowTheLanguage()
    {
        using var phone = new Phone(withServer: false); // no stored user, whatever phone the process ran before
        CultureInfo before = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("es-GT");
            await changeIdiom.change();
            Assert.Equal(("Usuario", "Contraseña"), (getTranslation.getTag("t3"), getTranslation.getTag("t4")));

            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            await changeIdiom.change();
            Assert.Equal("Password", getTranslation.getTag("t4"));
            // An unknown tag returns a fixed fallback text instead of failing.
            Assert.Equal("Invalid translation", getTranslation.getTag("no-such-tag"));
        }
        finally { CultureInfo.CurrentCulture = before; }
    }
}
