// Stand-in for EzPasswordValidator.Checks.CheckTypes: the password rules that can be checked.
namespace EzPasswordValidator.Checks;

[Flags]
public enum CheckTypes
{
    None = 0,
    Length = 1,
    Numbers = 2,
    Symbols = 4,
    CaseUpperLower = 8,
}
