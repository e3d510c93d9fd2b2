using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Commands;

/// <param name="Id">Vide à la création.</param>
/// <param name="EmployeeId">Bénéficiaire du prêt.</param>
/// <param name="Type">Nature du prêt.</param>
/// <param name="Date">Date de la décision (reconnaissance de dette, prêt accordé).</param>
/// <param name="Amount">Montant du prêt.</param>
/// <param name="Months">Nombre de mensualités.</param>
/// <param name="StartDate">Début de la première mensualité.</param>
/// <param name="IsAutomatic">Déduction automatique par la paie.</param>
/// <param name="Note">Remarque libre.</param>
public sealed record SaveLoanCommand(
    Guid? Id,
    Guid EmployeeId,
    LoanType Type,
    DateTime Date,
    decimal Amount,
    int Months,
    DateTime StartDate,
    bool IsAutomatic,
    string Note);

public sealed class SaveLoanCommandHandler(
    ILoanRepository loans,
    IEmployeeRepository employees,
    ICompanyScopeProvider companyScope)
    : IHandler<SaveLoanCommand, LoanDto>
{
    public async Task<LoanDto> HandleAsync(SaveLoanCommand c, CancellationToken cancellationToken = default)
    {
        var employee = await employees.GetByIdAsync(c.EmployeeId, cancellationToken)
            ?? throw new DomainException("The employee does not exist.");

        decimal repaid = 0m;
        Loan loan;
        if (c.Id is { } id)
        {
            loan = await loans.GetByIdAsync(id, cancellationToken)
                ?? throw new DomainException("The loan does not exist.");

            // Un prêt traîne un solde non remboursé dans les bulletins déjà
            // validés : le réduire ou changer l'échéancier désynchroniserait
            // la fiche PRÊTS du bulletin déjà sorti du solde vivant du prêt.
            repaid = (await loans.RepaidAsync([id], null, cancellationToken)).GetValueOrDefault(id);
            // Comparaison à l'arrondi près de la monnaie : l'entité quantifie
            // déjà le montant, la comparaison brute confondrait 1500.01 et
            // 1500.005 à l'intérieur du même centime.
            if (repaid > 0 && (
                    Money.Round(c.Amount) != loan.Amount
                    || c.Months != loan.Months
                    || c.StartDate.Date != loan.StartDate))
            {
                throw new DomainException(
                    "Une échéance a déjà été prélevée : le montant, la durée et le début ne peuvent plus changer.");
            }
            else
            {
                loan.Update(c.Type, c.Date, c.Amount, c.Months, c.StartDate, c.IsAutomatic, c.Note);
            }
        }
        else
        {
            loan = new Loan(companyScope.CurrentCompanyId, employee.Id, c.Type, c.Date, c.Amount, c.Months, c.StartDate, c.IsAutomatic, c.Note);
        }

        await loans.SaveAsync(loan, cancellationToken);

        return LoanDto.FromEntity(loan, employee.FullName, repaid);
    }
}
