/*
 * Drives MainForm and LicenseManager end to end against the real license file, clearing that file
 * before every test so each starts from a fresh installation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MortgagePayoffCalculator.Tests;

// One class, because every test uses the same license.json and xunit runs classes in parallel.
public sealed class LicenseTests
{
    /// <summary>
    /// Read through reflection because the path is a private static field, so the tests delete
    /// exactly the file the application uses.
    /// </summary>
    private static readonly string LicensePath = (string)typeof(LicenseManager)
        .GetField("LicensePath", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    public LicenseTests()
    {
        // xunit creates a new instance for each test, so this runs before every test.
        File.Delete(LicensePath);
    }

    private static T Find<T>(Form form, string name) where T : Control
    {
        // Searches nested controls and takes the first match; a missing name throws rather than
        // returning null.
        return (T)form.Controls.Find(name, true)[0];
    }

    private static void Calculate(Form form, string balance)
    {
        Find<TextBox>(form, "balanceBox").Text = balance;
        Find<TextBox>(form, "rateBox").Text = "6";
        Find<TextBox>(form, "paymentBox").Text = "1500";
        Find<Button>(form, "calculateButton").PerformClick();
    }

    [Fact]
    public void RegisterThroughTheWindowRejectsAPasscodeForAnotherInstallation()
    {
        using var form = new MainForm();
        form.Show();
        TextBox passcodeBox = Find<TextBox>(form, "passcodeBox");
        passcodeBox.Text = "12 34 5678 9";
        // Shows the TextChanged handler regrouping loosely spaced digits into hyphenated groups.
        Assert.Equal("1234-5678-9", passcodeBox.Text);

        Find<Button>(form, "registerButton").PerformClick();

        Assert.Contains("does not match", Find<Label>(form, "statusLabel").Text);
        Assert.False(LicenseManager.Load().Registered);
    }

    [Fact]
    public void LoadKeepsTheIdentifierAndClearsWhatDoesNotCheckOut()
    {
        string id = LicenseManager.Load().InstallationId;
        Assert.Equal(id, LicenseManager.Load().InstallationId);

        File.WriteAllText(LicensePath, "{ not json");
        // An unreadable file is treated as absent, so a new identifier is issued.
        Assert.NotEqual(id, LicenseManager.Load().InstallationId);

        File.WriteAllText(LicensePath, "{\"InstallationId\":\"POI-AAAA-BBBB-CCCC\",\"Registered\":true,\"RegistrationCode\":\"0000-0000-0000\"}");
        LicenseState state = LicenseManager.Load();
        // A record claiming registration with a code that does not check out is loaded
        // unregistered, with its code emptied.
        Assert.False(state.Registered);
        Assert.Equal(string.Empty, state.RegistrationCode);
    }

    [Fact]
    public void CalculateThroughTheWindowShowsTheScheduleAndCountsIt()
    {
        using var form = new MainForm();
        form.Show();
        Calculate(form, "120000");

        DataGridView grid = Find<DataGridView>(form, "scheduleGrid");
        var rows = (List<PayoffRow>)grid.DataSource;
        Assert.Equal(rows.Count, grid.Rows.Count);
        // The capped final payment brings the last balance to exactly zero.
        Assert.Equal(0m, rows[rows.Count - 1].Balance);
        Assert.StartsWith($"Paid off in {rows.Count} months", Find<Label>(form, "statusLabel").Text);
        Assert.Equal(1, LicenseManager.Load().UseCount);
        Assert.StartsWith("Trial: 4", Find<Label>(form, "licenseLabel").Text);
    }

    [Fact]
    public void AfterTheTrialOnlyBalancesUpToTheLimitCompute()
    {
        using var form = new MainForm();
        form.Show();
        Label statusLabel = Find<Label>(form, "statusLabel");
        DataGridView grid = Find<DataGridView>(form, "scheduleGrid");
        Calculate(form, "");
        Assert.Contains("must be numbers", statusLabel.Text);
        Assert.Equal(0, LicenseManager.Load().UseCount);

        for (int use = 0; use < LicenseManager.TrialUseLimit; use++)
        {
            Calculate(form, "120000");
        }

        // Holding the current list lets the test tell whether a blocked click left the grid
        // untouched.
        object shown = grid.DataSource;
        Calculate(form, "100000");
        Assert.Contains("trial has ended", statusLabel.Text);
        Assert.Same(shown, grid.DataSource);

        Calculate(form, "50000");
        Assert.NotSame(shown, grid.DataSource);
        // The count is expected to stay at the limit even after the smaller balance computes past
        // the trial.
        Assert.Equal(LicenseManager.TrialUseLimit, LicenseManager.Load().UseCount);
    }

    [Fact]
    public void BuildPaysOffTheWholeBalanceAndRejectsSchedulesThatNeverEnd()
    {
        Assert.Equal(120000m, PayoffSchedule.Build(120000m, 6m, 1500m).Sum(row => row.Principal));
        // 600 equals the first month's interest on 120000 at 6%, so the schedule could never end.
        Assert.Throws<ArgumentException>(() => PayoffSchedule.Build(120000m, 6m, 600m));
        Assert.Throws<ArgumentException>(() => PayoffSchedule.Build(0m, 6m, 1500m));
    }
}
