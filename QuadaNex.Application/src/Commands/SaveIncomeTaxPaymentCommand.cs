/*
 * Records the income tax payment for one month of an exercice. The exercice must exist and belong
 * to the current company. A payment already listed for that month is then updated, otherwise a new
 * one is created, and the saved payment is returned as a DTO.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Enregistre (ou met à jour) le versement de l'IR d'un mois de l'exercice.</summary>
public sealed record SaveIncomeTaxPaymentCommand(
    Guid ExerciceId,
    int Month,
    DateTime PaymentDate,
    decimal Principal,
    decimal Penalty,
    decimal Surcharge,
    PaymentMethod Method,
    string? ReceiptNumber);

public sealed class SaveIncomeTaxPaymentCommandHandler(
    IExerciceRepository exercices,
    IIncomeTaxPaymentRepository payments,
    ICompanyScopeProvider companyScope) : IHandler<SaveIncomeTaxPaymentCommand, IncomeTaxPaymentDto>
{
    public async Task<IncomeTaxPaymentDto> HandleAsync(SaveIncomeTaxPaymentCommand command,
        CancellationToken cancellationToken = default)
    {
        var exercice = await exercices.GetByIdAsync(command.ExerciceId, cancellationToken);
        // A missing exercice and one from another company give the same message, so callers cannot
        // tell the two apart.
        if (exercice is null || exercice.CompanyId != companyScope.CurrentCompanyId)
            throw new DomainException("The exercice does not exist.");

        // Month is the upsert key within the exercice: a second save for month 3 overwrites the
        // first month-3 payment instead of adding another, and if several match, only the first
        // one listed is changed.
        var existing = (await payments.ListByExerciceAsync(exercice.Id, cancellationToken))
            .FirstOrDefault(p => p.Month == command.Month);

        IncomeTaxPayment payment;
        if (existing is null)
        {
            // After the check above, the current company equals the exercice's company, so the new
            // payment stays in the same company.
            payment = new IncomeTaxPayment(companyScope.CurrentCompanyId, exercice.Id, command.Month,
                command.PaymentDate, command.Principal, command.Penalty, command.Surcharge, command.Method,
                command.ReceiptNumber);
        }
        else
        {
            payment = existing;
            // Update receives every paid column from the command, so an existing month's values
            // are replaced, not added to.
            payment.Update(command.Month, command.PaymentDate, command.Principal, command.Penalty,
                command.Surcharge, command.Method, command.ReceiptNumber);
        }

        await payments.SaveAsync(payment, cancellationToken);

        // La fiche IR du mois n'existe pas encore (le moteur recalculera ses montants) :
        // la réponse porte les colonnes versées, le reste à 0.
        return new IncomeTaxPaymentDto(payment.Id, exercice.Id, payment.Month, 0, 0m, payment.PaymentDate,
            payment.Principal, payment.Penalty, payment.Surcharge, payment.Method, payment.ReceiptNumber);
    }
}
