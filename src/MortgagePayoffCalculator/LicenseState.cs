/*
 * Keeps a per-installation trial and registration record in a JSON file under the user's local
 * application data folder. Load reads that file, or starts a fresh record when the file is missing
 * or unreadable. It then assigns a random installation id if none is set, re-checks any stored
 * registration against the passcode derived from that id, and writes the result back. Callers
 * count schedule uses with RecordScheduleUse, query IsRestricted and UsesRemaining, and unlock
 * with Register.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text;
using System.Security.Cryptography;

namespace MortgagePayoffCalculator;

public sealed class LicenseState
{
    public string InstallationId { get; set; } = string.Empty;

    public bool Registered { get; set; }

    public int UseCount { get; set; }

    public string RegistrationCode { get; set; } = string.Empty;
}

public static class LicenseManager
{
    public const int TrialUseLimit = 5;
    public const decimal RestrictedBalance = 60000m;

    private static readonly string LicenseFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "LANRERIA Incorporated",
        "Mortgage Payoff Calculator");

    private static readonly string LicensePath = Path.Combine(LicenseFolder, "license.json");
    private const string PasscodeSecret = "PASSCODE-SECRET-PLACEHOLDER";
    private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static LicenseState Load()
    {
        LicenseState? state = null;

        try
        {
            if (File.Exists(LicensePath))
            {
                state = JsonSerializer.Deserialize<LicenseState>(File.ReadAllText(LicensePath));
            }
        }
        catch
        {
            // A corrupt or unparsable file is treated like a missing one, so a new record and id
            // replace it.
            state = null;
        }

        state ??= new LicenseState();

        if (string.IsNullOrWhiteSpace(state.InstallationId))
        {
            state.InstallationId = MakeInstallationId();
        }

        state.UseCount = Math.Max(0, state.UseCount);
        string normalizedCode = FormatPasscode(state.RegistrationCode);
        // Fourteen characters is twelve digits plus two dashes, so a hand-set Registered flag
        // without the matching code is cleared.
        bool registered = state.Registered && normalizedCode.Length == 14 && normalizedCode == GeneratePasscode(state.InstallationId);
        state.Registered = registered;
        state.RegistrationCode = registered ? normalizedCode : string.Empty;
        Save(state);
        return state;
    }

    public static void Save(LicenseState state)
    {
        Directory.CreateDirectory(LicenseFolder);
        JsonSerializerOptions options = new() { WriteIndented = true };
        File.WriteAllText(LicensePath, JsonSerializer.Serialize(state, options));
    }

    public static bool IsRestricted(LicenseState state)
    {
        return !state.Registered && state.UseCount >= TrialUseLimit;
    }

    public static int UsesRemaining(LicenseState state)
    {
        // A registered state reports 0, and counts past the limit clamp to 0; for example,
        // UseCount 7 gives 0, not -2.
        return state.Registered ? 0 : Math.Max(0, TrialUseLimit - state.UseCount);
    }

    public static LicenseState RecordScheduleUse(LicenseState state)
    {
        // Counting stops at the limit or once registered, and in that case nothing is saved.
        if (!state.Registered && state.UseCount < TrialUseLimit)
        {
            state.UseCount++;
            Save(state);
        }

        return state;
    }

    public static bool Register(LicenseState state, string passcode)
    {
        string formatted = FormatPasscode(passcode);
        // The input is normalized first, so "1234 5678 9012" matches "1234-5678-9012".
        if (formatted != GeneratePasscode(state.InstallationId))
        {
            return false;
        }

        state.Registered = true;
        state.RegistrationCode = formatted;
        Save(state);
        return true;
    }

    public static string FormatPasscode(string? value)
    {
        // Only the first twelve digits are kept, and other characters are ignored; for example,
        // "12345" becomes "1234-5".
        string digits = new((value ?? string.Empty).Where(char.IsDigit).Take(12).ToArray());
        if (digits.Length <= 4)
        {
            return digits;
        }

        if (digits.Length <= 8)
        {
            return $"{digits.Substring(0, 4)}-{digits[4..]}";
        }

        return $"{digits.Substring(0, 4)}-{digits.Substring(4, 4)}-{digits[8..]}";
    }

    internal static string GeneratePasscode(string installationId)
    {
        // Case and separators are dropped, so "POI-ab12" and "poiAB12" yield the same passcode.
        string normalized = new((installationId ?? string.Empty).ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
        string source = normalized + "|" + PasscodeSecret;

        const ulong fnvOffset = 1469598103934665603;
        const ulong fnvPrime = 1099511628211;
        ulong hash = fnvOffset;

        foreach (char ch in source)
        {
            // This is FNV-1a over only the low byte of each character: XOR the byte in, then
            // multiply by the prime.
            hash ^= (byte)(ch & 0xFF);
            hash *= fnvPrime;
        }

        // The high 32 bits are folded into the low bits before the value is reduced to twelve
        // zero-padded decimal digits.
        hash ^= hash >> 32;
        ulong value = hash % 1000000000000;
        string digits = value.ToString("D12");
        return $"{digits.Substring(0, 4)}-{digits.Substring(4, 4)}-{digits.Substring(8, 4)}";
    }

    private static string MakeInstallationId()
    {
        byte[] bytes = RandomNumberGenerator.GetBytes(12);
        var builder = new StringBuilder();
        foreach (byte value in bytes)
        {
            // The alphabet has 32 characters and 256 is a multiple of 32, so each character is
            // equally likely.
            builder.Append(Alphabet[value % Alphabet.Length]);
        }

        string raw = builder.ToString();
        return $"POI-{raw.Substring(0, 4)}-{raw.Substring(4, 4)}-{raw.Substring(8, 4)}";
    }
}
