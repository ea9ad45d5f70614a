/*
 * Drives a simulated phone into the Reportes and Dashboard tabs and checks the text it renders.
 * Each test signs in, runs taps and typing through Run, and asserts on the screen text that comes
 * back. Between steps the tests edit the in-process back end's data or point an entry at an empty
 * reply. Each test builds its own Phone and disposes it at the end.
 */
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.Tests;

/// <summary>The Reportes and Dashboard tabs.</summary>
public class ReportsTests
{
    [Fact]
    public async Task ReportsListSearchRefreshAndNone()
    {
        using var phone = new Phone();
        await phone.ScanQr();
        // Ana has two roles, and row 2 picks the second one before the Reportes tab opens.
        var screen = await phone.Run("type Usuario ana@norte", "type Contraseña ana-2024", "tap Iniciar sesión", "row 2", "tap Reportes");
        Assert.Contains("1. Resumen de alertas | Alertas por estructura y estado\n  2. Calificaciones | Calificaciones registradas", screen);
        screen = await phone.Run("type txtSearch Calif");
        // Adding a newline lets the pattern end with one even when the list closes the screen, so
        // it proves the filter left exactly one row.
        Assert.Contains("list reportList:\n  1. Calificaciones | Calificaciones registradas\n", screen + "\n");

        ((JArray)phone.Backend.Data["reports"]!).Clear();
        // The search is cleared first, so the empty list comes from the reply and not from the
        // "Calif" filter.
        screen = await phone.Run("type txtSearch \"\"", "tap refresh");
        Assert.Contains("list reportList: (empty)", screen);
        Assert.Contains("| No se encontraron reportes.", screen);
    }

    [Fact]
    public async Task AReplyWithoutAListIsToldAndLeavesNoSpinner()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        // The Dashboard entry leads to a call that answers success with no reports list in it.
        phone.PointAtAnEmptyReply("Dashboard");
        var screen = await phone.Run("tap Reportes");
        Assert.Contains("No se pudo conectar con el servidor", screen);
        // The spinner's last event must be done, so no loading indicator stays up over the error.
        Assert.EndsWith("[loading] done", screen);
    }

    [Fact]
    public async Task ViewAReport()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        var screen = await phone.Run("tap Reportes", "row 1");
        var url = Regex.Match(screen, @"\[web webViewReport: (\S+)\]").Groups[1].Value;
        // The viewer path holds a 36-character token of hex digits and dashes, then the report
        // code, then "mobile". Regex.Escape keeps the dots and the colon of the back-end URL
        // literal.
        Assert.Matches($"^{Regex.Escape(phone.Backend.Url)}/reports/Home/Viewer/[0-9A-F-]{{36}}/REP-SUM/mobile$", url);

        using var http = new HttpClient();
        Assert.Contains("<h1>Resumen de alertas</h1>", await http.GetStringAsync(url));
        // A 0 before the token changes it, and the server must answer 401 for it.
        var other = await http.GetAsync(url.Replace("/Viewer/", "/Viewer/0"));
        Assert.Equal(HttpStatusCode.Unauthorized, other.StatusCode);
    }

    [Fact]
    public async Task DashboardShowsItsCharts()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        var screen = await phone.Run("tap Dashboard");
        Assert.Contains("Resumen\n4850: 30 (#FD9500)\n4750: 40 (#FDCD00)\n4550: 80 (#62DA39)\n4150: 100 (#45BDF4)\nPor mes\nJulio: 90 (#FD9500)", screen);
        Assert.Contains("Enero: 30 (#FD9500)", screen);
    }
}
