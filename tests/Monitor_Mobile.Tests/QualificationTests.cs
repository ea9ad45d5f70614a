using Microsoft.Maui.Controls;

namespace Monitor_Mobile.Tests;

/// <summary>Rating an alert through qualificationTypeTest → qualificationOptionsView → qualificationReview.</summary>
public class QualificationTests
{
    /// <summary>Signed in, the first alert of the first group, its "Calificar" tile, then the type in that row.</summary>
    static async Task<(Phone, string)> RateAs(int type)
    {
        var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        // The first "row 1" opens the first group and the second opens its first alert. The last
        // row picks the qualification type, and the screen after that tap is returned.
        return (phone, await phone.Run("row 1", "row 1", "tap Calificar", $"row {type}"));
    }

    /// <summary>
    /// Single throws if the alert has no saved qualification or more than one, so each test expects
    /// exactly one record per alert.
    /// </summary>
    static Newtonsoft.Json.Linq.JToken Qualification(Phone phone, string alert) =>
        phone.Backend.Snapshot()["qualifications"]!.Single(q => (string)q["alertId"]! == alert);

    [Fact]
    public async Task RateWithResultActionAndIndicators()
    {
        var (phone, screen) = await RateAs(1);
        using var _ = phone;
        // Siguiente stays disabled until a result, an action and the indicators are all set.
        Assert.Contains("[button btnNextMain: Siguiente] (disabled)", screen);
        screen = await phone.Run("tap brTypeResult");
        Assert.Contains("list BTcvTypeResult:\n    1. Fraude confirmado", screen);   // the sheet's list is filled on the UI thread
        screen = await phone.Run("row 1", "tap brActionTaken", "row 2");
        Assert.Contains("[button btnNextMain: Siguiente] (disabled)", screen);   // indicators still missing
        await phone.Run("tap brIndicators", "type BTbrLbValueamountAvoidedResearch 100", "type editoreamountLostResearch 20",
            "type editoramountSaveResearch 5", "tap btnSaveIndicators");
        screen = await phone.Run("tap btnNextMain");
        Assert.Contains("Fraude confirmado\n", screen);
        Assert.Contains("Monto perdido: 20", screen);
        screen = await phone.Run("type LBcommentAndroid Cliente confirma el fraude", "tap btnQualify");
        Assert.Contains("(alertsDetailView)", screen);
        Assert.Contains("La alerta fue calificada correctamente.", screen);

        var q = Qualification(phone, "A-12");
        Assert.Equal((false, "RT-CONF", "AC-CALL", "Cliente confirma el fraude"),
            ((bool)q["pending"]!, (string)q["uuidResultType"]!, (string)q["uuidAction"]!, (string)q["comment"]!));
        // Values come back in the order they were typed: avoided 100, lost 20, saved 5.
        Assert.Equal([100.0, 20.0, 5.0], q["indicators"]!.Select(i => (double)i["value"]!));
        Assert.True(phone.OnUi(() => Shell.Current.CurrentPage.GetVisualTreeDescendants().OfType<Image>()
            .Any(i => (i.Source as FileImageSource)?.File == "icon_100_fraud")), "the list shows the alert qualified");
    }

    [Fact]
    public async Task RateAsPendingWithAReminder()
    {
        var (phone, screen) = await RateAs(3);
        using var _ = phone;
        // Type 3 leads to the pending fields, so the result sheet is never offered.
        Assert.DoesNotContain("brTypeResult", screen);
        Assert.Contains("[button btnNextMain: Siguiente] (disabled)", screen);
        screen = await phone.Run("tap brTypePending", "row 1", "type teReminderTime 2", "type cbTimeRange Horas",
            "type LB_reminderCommentAndroid Llamar al cliente", "tap btnSavePopUpReminder");
        Assert.Contains("2 Horas\nRecordatorio\nLlamar al cliente", screen);
        screen = await phone.Run("tap btnNextMain");
        Assert.Contains("Esperando llamada\nTiempo del recordatorio\n2 Horas\nRecordatorio\nLlamar al cliente", screen);
        await phone.Run("type LBcommentAndroid En espera", "tap btnQualify");

        var q = Qualification(phone, "A-12");
        Assert.Equal((true, "PT-CALL", "Llamar al cliente"), ((bool)q["pending"]!, (string)q["uuidPendingType"]!, (string)q["reminderNote"]!));
        var r = q["reminder"]!;
        // Seconds are not stored, so the reminder is built with zero seconds.
        var at = new DateTime((int)r["year"]!, (int)r["month"]!, (int)r["day"]!, (int)r["hour"]!, (int)r["minute"]!, 0);
        // A reminder of "2 Horas" is 120 minutes ahead. Dropping the seconds and the time the run
        // takes pull it below that, so the window is 115 to 121 minutes.
        Assert.InRange(at - DateTime.Now, TimeSpan.FromMinutes(115), TimeSpan.FromMinutes(121));
    }

    [Fact]
    public async Task PendingTypeWithADateKeepsThePickedDate()
    {
        var (phone, _) = await RateAs(3);
        using var __ = phone;
        var screen = await phone.Run("tap brTypePending", "row 2", "type de_ReminderDate 2030-01-15", "type te_ReminderDate 09:30",
            "tap btnSavePopUpReminder", "tap btnNextMain");
        // The date is shown as year/month/day without zero padding, with three spaces before an
        // unpadded hour.
        Assert.Contains("Esperando documentos\nFecha del recordatorio\n2030/1/15   9:30", screen);
    }
}
