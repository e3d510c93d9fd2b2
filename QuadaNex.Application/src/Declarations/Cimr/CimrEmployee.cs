using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Declarations.Cimr;

/// <summary>
/// One employee as the quarterly CIMR builder sees it: the employee, the salary of the quarter, and the number of validated payslips
/// it covers. An employee with no validated payslip gets no line unless they left during the quarter.
/// </summary>
public sealed record CimrEmployee(Employee Employee, decimal Salary, int Payslips);
