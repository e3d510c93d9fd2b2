using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Finds the base salary that yields a target net in hand, by searching
/// rather than by inverting the formula — the deductions are progressive
/// and capped, so there is no closed form.
/// </summary>
public static class SalarySimulator
{
    /// <summary>Above any plausible sector coefficient.</summary>
    public const decimal MaxBaseSalary = 10_000_000m;

    /// <param name="inputFor">
    /// Builds the full payroll input for a given base salary, with
    /// everything else fixed. Called again for every simulation — the
    /// base feeds the holidays and the seniority, so the worked items
    /// must track it or saving the result would diverge from the preview.
    /// </param>
    public static (decimal Base, PayrollResult Result) BaseForNet(
        Func<decimal, PayrollInput> inputFor, decimal targetNet)
    {
        ArgumentNullException.ThrowIfNull(inputFor);

        if (targetNet <= 0m)
            throw new DomainException("The target net must be positive.");

        // If even a zero base reaches the target, zero is the answer.
        var atFloor = Simulate(0, inputFor);
        if (atFloor.NetBeforeRounding >= targetNet)
            return (0m, atFloor);

        long low = 0; // net below the target
        long high = 100_000; // 1000.00, doubled until net reaches the target

        PayrollResult result;
        // Doubling keeps the bracket [low, high) wide enough in few steps; low always holds a base
        // whose net stays below the target.
        while ((result = Simulate(high, inputFor)).NetBeforeRounding < targetNet)
        {
            low = high;
            high *= 2;

            // The check runs after doubling, so the last base tried can be up to twice
            // MaxBaseSalary before the search gives up.
            if (high / 100m > MaxBaseSalary)
                throw new DomainException(
                    $"No base salary up to {MaxBaseSalary:N0} gives a net of {targetNet:N2}.");
        }

        // Smallest cent reaching the target. Net does not decrease with
        // the base, so bisection is valid — even where it is flat over
        // several steps, the method returns the lowest base.
        while (high - low > 1)
        {
            // Work in whole cents so the search ends on an exact cent, e.g. low 100000, high
            // 200000 gives mid 150000, or 1500.00.
            var mid = low + (high - low) / 2;
            var midResult = Simulate(mid, inputFor);

            // Keeping the result of high means the returned preview matches the returned base
            // without a further simulation.
            if (midResult.NetBeforeRounding >= targetNet)
            {
                high = mid;
                result = midResult;
            }
            else
            {
                low = mid;
            }
        }

        // When high is the first doubled value that reached the target, result still holds that
        // simulation.
        return (high / 100m, result);
    }

    private static PayrollResult Simulate(
        long cents, Func<decimal, PayrollInput> inputFor) =>
        PayrollEngine.Calculate(inputFor(cents / 100m));
}
