using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Windows.Forms;
using Xunit;

namespace MortgagePayoffCalculator.Tests;

// One class, because every test uses the same license.json and xunit runs classes in parallel.
public sealed class LicenseTests
{
    private static readonly string LicensePath = (string)typeof(LicenseManager)
        .GetField("LicensePath", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    public LicenseTests()
    {
        File.Delete(LicensePath);
    }

    private static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true)[0];
    }

    private static LicenseState OnDisk()
    {
        return JsonSerializer.Deserialize<LicenseState>(File.ReadAllText(LicensePath))!;
    }

    [Fact]
    public void RegisterThroughTheWindowRejectsAPasscodeForAnotherInstallation()
    {
        using var form = new MainForm();
        form.Show();
        TextBox passcodeBox = Find<TextBox>(form, "passcodeBox");
        passcodeBox.Text = "12 34 5678 9";
        Assert.Equal("1234-5678-9", passcodeBox.Text);

        Find<Button>(form, "registerButton").PerformClick();

        Assert.Contains("does not match", Find<Label>(form, "statusLabel").Text);
        Assert.StartsWith("Trial: 5", Find<Label>(form, "licenseLabel").Text);
        Assert.False(OnDisk().Registered);
    }

    [Fact]
    public void LoadKeepsTheIdentifierAndClearsWhatDoesNotCheckOut()
    {
        string id = LicenseManager.Load().InstallationId;
        Assert.Equal(id, LicenseManager.Load().InstallationId);

        File.WriteAllText(LicensePath, "{ not json");
        Assert.NotEqual(id, LicenseManager.Load().InstallationId);

        File.WriteAllText(LicensePath, "{\"InstallationId\":\"POI-AAAA-BBBB-CCCC\",\"Registered\":true,\"RegistrationCode\":\"0000-0000-0000\"}");
        LicenseState state = LicenseManager.Load();
        Assert.False(state.Registered);
        Assert.Equal(string.Empty, state.RegistrationCode);
        Assert.False(OnDisk().Registered);
    }
}
