// Stand-in for EzPasswordValidator.Validators.PasswordValidator: runs the chosen checks on a password.
using EzPasswordValidator.Checks;

namespace EzPasswordValidator.Validators;

public class PasswordValidator
{
    private readonly CheckTypes checks;
    private readonly List<CheckTypes> failedChecks = new();
    private int minLength = 8;
    private int maxLength = 128;

    public PasswordValidator(CheckTypes checks)
    {
        this.checks = checks;
    }

    /// <summary>The checks that failed in the last Validate call.</summary>
    public IReadOnlyList<CheckTypes> FailedChecks => failedChecks;

    public void SetLengthBounds(int minLength, int maxLength)
    {
        this.minLength = minLength;
        this.maxLength = maxLength;
    }

    public bool Validate(string password)
    {
        password ??= "";
        failedChecks.Clear();
        Check(CheckTypes.Length, password.Length >= minLength && password.Length <= maxLength);
        Check(CheckTypes.Numbers, password.Any(char.IsDigit));
        Check(CheckTypes.Symbols, password.Any(c => !char.IsLetterOrDigit(c)));
        Check(CheckTypes.CaseUpperLower, password.Any(char.IsUpper) && password.Any(char.IsLower));
        return failedChecks.Count == 0;
    }

    private void Check(CheckTypes check, bool passed)
    {
        if (checks.HasFlag(check) && !passed)
            failedChecks.Add(check);
    }
}
