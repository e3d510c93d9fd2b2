using System;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>Money rounding used throughout the payroll calculation.</summary>
public static class Money
{
    /// <summary>Round to 2 decimals with the MidpointRounding.AwayFromZero convention.</summary>
    public static decimal Round(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Round an amount up to the chosen net rounding step.
    /// </summary>
    public static decimal RoundUp(decimal value, NetRounding rounding)
    {
        // Rounding to cents first keeps sub-cent residue from lifting the ceiling by a whole step.
        value = Round(value);
        if (rounding == NetRounding.None) return value;
        // The enum value is read as cents; a value of 100 gives a step of 1.00, turning 1234.561
        // into 1235.00.
        var stepValue = (decimal)rounding / 100m;
        return Math.Ceiling(value / stepValue) * stepValue;
    }
}
