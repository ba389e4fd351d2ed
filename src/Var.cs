/// <summary>
/// Enumerates two kinds: var at 0 and varlist at 1.
/// </summary>
public enum Var
{
    @var = 0,
    varlist = 1,
}
