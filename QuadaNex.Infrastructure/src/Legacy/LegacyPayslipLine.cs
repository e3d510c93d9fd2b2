/*
 * Immutable labelled amount, carrying the employee, exercise-start, month and order fields that
 * payslips also have.
 */
namespace QuadaNex.Infrastructure.Legacy;

public sealed record LegacyPayslipLine(
    string EmployeeNumber,
    DateTime ExerciceStart,
    int Month,
    int Order,
    string Label,
    double Amount);
