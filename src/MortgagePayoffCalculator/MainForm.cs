using System;
using System.Drawing;
using System.Windows.Forms;

namespace MortgagePayoffCalculator;

public sealed class MainForm : Form
{
    private readonly LicenseState state = LicenseManager.Load();
    private readonly FlowLayoutPanel layout = new() { Dock = DockStyle.Fill, Padding = new Padding(8) };
    private readonly TextBox passcodeBox = new() { Name = "passcodeBox", Width = 160 };
    private readonly Label statusLabel = new() { Name = "statusLabel", AutoSize = true };
    private readonly Label licenseLabel = new() { Name = "licenseLabel", AutoSize = true };

    public MainForm()
    {
        Text = "Mortgage Payoff Calculator";
        ClientSize = new Size(560, 200);
        Controls.Add(layout);

        AddRow(new Label { Text = "Installation ID", AutoSize = true }, new TextBox { Text = state.InstallationId, ReadOnly = true, Width = 200 });
        var registerButton = new Button { Name = "registerButton", Text = "Register", AutoSize = true };
        registerButton.Click += OnRegister;
        AddRow(new Label { Text = "Passcode", AutoSize = true }, passcodeBox, registerButton);
        AddRow(licenseLabel);
        AddRow(statusLabel);

        // Regrouping as the user types keeps the passcode in the form that Register compares.
        passcodeBox.TextChanged += (sender, e) =>
        {
            string formatted = LicenseManager.FormatPasscode(passcodeBox.Text);
            if (passcodeBox.Text != formatted)
            {
                passcodeBox.Text = formatted;
                passcodeBox.SelectionStart = formatted.Length;
            }
        };
        ShowLicense();
    }

    private void AddRow(params Control[] controls)
    {
        layout.Controls.AddRange(controls);
        layout.SetFlowBreak(controls[controls.Length - 1], true);
    }

    private void OnRegister(object? sender, EventArgs e)
    {
        statusLabel.Text = LicenseManager.Register(state, passcodeBox.Text)
            ? "The passcode matched this installation ID."
            : "The passcode does not match this installation ID.";
        ShowLicense();
    }

    private void ShowLicense()
    {
        if (state.Registered)
        {
            licenseLabel.Text = "Registered";
        }
        else if (LicenseManager.IsRestricted(state))
        {
            licenseLabel.Text = $"Trial ended: balances above {LicenseManager.RestrictedBalance:N0} need registration";
        }
        else
        {
            licenseLabel.Text = $"Trial: {LicenseManager.UsesRemaining(state)} schedules left";
        }
    }
}
