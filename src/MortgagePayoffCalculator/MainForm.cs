/*
 * Builds a single window that takes a balance, an annual rate and a monthly payment, shows the
 * installation ID beside a passcode box, and displays a month-by-month payoff schedule. One
 * LicenseState is loaded when the form is created, and both button handlers share it. Register
 * hands that state and the typed passcode to LicenseManager. Calculate checks the state for the
 * trial restriction, asks PayoffSchedule for rows, and records a use only after a schedule is
 * built. Both handlers finish by calling ShowLicense, so the license line reflects the state they
 * just changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace MortgagePayoffCalculator;

public sealed class MainForm : Form
{
    private static readonly string TrialEnded = $"The trial has ended: balances above {LicenseManager.RestrictedBalance:N0} need registration.";
    /// <summary>
    /// Loaded once per form; every handler reads and updates this same instance rather than
    /// reloading it.
    /// </summary>
    private readonly LicenseState state = LicenseManager.Load();
    private readonly FlowLayoutPanel layout = new() { Dock = DockStyle.Fill, Padding = new Padding(8) };
    private readonly TextBox passcodeBox = new() { Name = "passcodeBox", Width = 160 };
    private readonly Label statusLabel = new() { Name = "statusLabel", AutoSize = true };
    private readonly Label licenseLabel = new() { Name = "licenseLabel", AutoSize = true };
    private readonly TextBox balanceBox = new() { Name = "balanceBox" };
    private readonly TextBox rateBox = new() { Name = "rateBox" };
    private readonly TextBox paymentBox = new() { Name = "paymentBox" };
    private readonly DataGridView scheduleGrid = new() { Name = "scheduleGrid", Size = new Size(540, 300), ReadOnly = true };

    public MainForm()
    {
        Text = "Mortgage Payoff Calculator";
        ClientSize = new Size(560, 520);
        Controls.Add(layout);

        AddRow(Caption("Installation ID"), new TextBox { Text = state.InstallationId, ReadOnly = true, Width = 200 });
        var registerButton = new Button { Name = "registerButton", Text = "Register", AutoSize = true };
        registerButton.Click += OnRegister;
        AddRow(Caption("Passcode"), passcodeBox, registerButton);
        AddRow(licenseLabel);
        var calculateButton = new Button { Name = "calculateButton", Text = "Calculate", AutoSize = true };
        calculateButton.Click += OnCalculate;
        AddRow(Caption("Balance"), balanceBox, Caption("Annual rate %"), rateBox);
        AddRow(Caption("Monthly payment"), paymentBox, calculateButton);
        AddRow(statusLabel);
        AddRow(scheduleGrid);

        // Regrouping as the user types keeps the passcode in the form that Register compares.
        passcodeBox.TextChanged += (sender, e) =>
        {
            string formatted = LicenseManager.FormatPasscode(passcodeBox.Text);
            if (passcodeBox.Text != formatted)
            {
                // Setting Text raises this handler again, and the comparison above means it only
                // writes when formatting changes the text.
                passcodeBox.Text = formatted;
                // Replacing Text moves the caret, so it is put back at the end and typing can
                // continue.
                passcodeBox.SelectionStart = formatted.Length;
            }
        };
        ShowLicense();
    }

    private static Label Caption(string text)
    {
        return new Label { Text = text, AutoSize = true };
    }

    private void AddRow(params Control[] controls)
    {
        layout.Controls.AddRange(controls);
        // The flow break after the last control makes each call start a new line; an empty call
        // would fail here with an index out of range.
        layout.SetFlowBreak(controls[controls.Length - 1], true);
    }

    private void OnRegister(object? sender, EventArgs e)
    {
        statusLabel.Text = LicenseManager.Register(state, passcodeBox.Text)
            ? "The passcode matched this installation ID."
            : "The passcode does not match this installation ID.";
        ShowLicense();
    }

    private void OnCalculate(object? sender, EventArgs e)
    {
        // Parsing short-circuits and uses the current culture, so the first field that fails stops
        // the rest from being read.
        if (!decimal.TryParse(balanceBox.Text, out decimal balance)
            || !decimal.TryParse(rateBox.Text, out decimal rate)
            || !decimal.TryParse(paymentBox.Text, out decimal payment))
        {
            statusLabel.Text = "Balance, annual rate and monthly payment must be numbers.";
            return;
        }

        // Checked before Build, so a blocked balance neither replaces the grid nor counts as a
        // use.
        if (LicenseManager.IsRestricted(state) && balance > LicenseManager.RestrictedBalance)
        {
            statusLabel.Text = TrialEnded;
            return;
        }

        List<PayoffRow> rows;
        try
        {
            rows = PayoffSchedule.Build(balance, rate, payment);
        }
        catch (ArgumentException ex)
        {
            statusLabel.Text = ex.Message;
            return;
        }

        scheduleGrid.DataSource = rows;
        statusLabel.Text = $"Paid off in {rows.Count} months with {rows.Sum(row => row.Interest):N2} interest";
        // Reached only after Build succeeds, so bad input or a payment too small to end the
        // schedule is never counted.
        LicenseManager.RecordScheduleUse(state);
        ShowLicense();
    }

    private void ShowLicense()
    {
        // Registration wins over the restriction, which in turn wins over the remaining-trial
        // count.
        if (state.Registered)
        {
            licenseLabel.Text = "Registered";
        }
        else if (LicenseManager.IsRestricted(state))
        {
            licenseLabel.Text = TrialEnded;
        }
        else
        {
            licenseLabel.Text = $"Trial: {LicenseManager.UsesRemaining(state)} schedules left";
        }
    }
}
