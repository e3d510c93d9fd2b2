namespace QuadaNex.Application.Declarations.Damancom;

/// <summary>
/// An insured person listed in a pre-established DAMANCOM file.
/// </summary>
/// <param name="Number">Affiliation number.</param>
/// <param name="Name">Insured name.</param>
/// <param name="Children">Number of children.</param>
/// <param name="AllowanceDue">Allowance due.</param>
/// <param name="AllowanceToDeduct">Allowance to deduct.</param>
/// <param name="AllowanceNet">Net allowance.</param>
public sealed record DamancomInsured(
    string Number,
    string Name,
    int Children,
    long AllowanceDue,
    long AllowanceToDeduct,
    long AllowanceNet);
