/*
 * Gives the client one entry point for settings data: legal parameters, profiles, earnings, public
 * holidays, accounting accounts, reference items, municipalities and funds. Each method hands a
 * single query or command to the inherited HandleAsync with the caller's cancellation token and
 * returns the handler's result; this class keeps no state between calls. Three Initialize methods
 * take no input besides the token and return an int from their handler. Deletes come in two
 * shapes: earnings and funds return the handler's bool, while profile, holiday and reference-item
 * deletes await it and discard it.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Paramètres locaux via les handlers CQRS.</summary>
internal sealed class LocalParametersService(IHandlerInvoker invoker)
    : LocalServiceBase(invoker), IParametersService
{
    /// <summary>
    /// Being expression-bodied without async, this returns the task from HandleAsync itself. An
    /// exception HandleAsync throws before returning its task therefore reaches the caller at the
    /// call rather than at the await; the same holds for every non-async method here.
    /// </summary>
    public Task<IReadOnlyList<LegalParametersDto>> GetLegalParametersAsync(
        CancellationToken cancellationToken = default)
        => HandleAsync<GetLegalParametersQuery, IReadOnlyList<LegalParametersDto>>(
            new GetLegalParametersQuery(), cancellationToken);

    /// <summary>
    /// Saving and validating are separate calls. This one forwards the caller's command untouched,
    /// while ValidateLegalParametersAsync sends only an id.
    /// </summary>
    public Task<LegalParametersDto> SaveLegalParametersAsync(
        SaveLegalParametersCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveLegalParametersCommand, LegalParametersDto>(command, cancellationToken);

    /// <summary>
    /// Only the id is packed into ValidateLegalParametersCommand; the returned LegalParametersDto
    /// is the handler's reply.
    /// </summary>
    public Task<LegalParametersDto> ValidateLegalParametersAsync(
        Guid id, CancellationToken cancellationToken = default)
        => HandleAsync<ValidateLegalParametersCommand, LegalParametersDto>(
            new ValidateLegalParametersCommand(id), cancellationToken);

    public Task<IReadOnlyList<ProfileDto>> GetProfilesAsync(
        CancellationToken cancellationToken = default)
        => HandleAsync<GetProfilesQuery, IReadOnlyList<ProfileDto>>(new GetProfilesQuery(), cancellationToken);

    public Task<ProfileDto> SaveProfileAsync(
        SaveProfileCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveProfileCommand, ProfileDto>(command, cancellationToken);

    /// <summary>
    /// Awaiting discards the handler's bool, so unlike DeleteEarningAsync the caller gets no
    /// success flag, only completion or the handler's exception.
    /// </summary>
    public async Task DeleteProfileAsync(Guid id, CancellationToken cancellationToken = default)
        => await HandleAsync<DeleteProfileCommand, bool>(new DeleteProfileCommand(id), cancellationToken);

    /// <summary>
    /// activeOnly defaults to false and is forwarded as is; which earnings come back for either
    /// value is set by the handler.
    /// </summary>
    public Task<IReadOnlyList<EarningDto>> GetEarningsAsync(
        bool activeOnly = false, CancellationToken cancellationToken = default)
        => HandleAsync<GetEarningsQuery, IReadOnlyList<EarningDto>>(
            new GetEarningsQuery(activeOnly), cancellationToken);

    public Task<EarningDto> SaveEarningAsync(
        SaveEarningCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveEarningCommand, EarningDto>(command, cancellationToken);

    /// <summary>
    /// Returns the handler's bool directly instead of awaiting and discarding it as the profile
    /// delete does, so callers can branch on it.
    /// </summary>
    public Task<bool> DeleteEarningAsync(Guid id, CancellationToken cancellationToken = default)
        => HandleAsync<DeleteEarningCommand, bool>(new DeleteEarningCommand(id), cancellationToken);

    public Task<IReadOnlyList<PublicHolidayDto>> GetPublicHolidaysAsync(
        CancellationToken cancellationToken = default)
        => HandleAsync<GetPublicHolidaysQuery, IReadOnlyList<PublicHolidayDto>>(
            new GetPublicHolidaysQuery(), cancellationToken);

    public Task<PublicHolidayDto> SavePublicHolidayAsync(
        SavePublicHolidayCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SavePublicHolidayCommand, PublicHolidayDto>(command, cancellationToken);

    /// <summary>
    /// No input is sent beyond a fresh InitializeHolidaysCommand; the int is the handler's reply,
    /// passed on unchanged.
    /// </summary>
    public Task<int> InitializeHolidaysAsync(CancellationToken cancellationToken = default)
        => HandleAsync<InitializeHolidaysCommand, int>(new InitializeHolidaysCommand(), cancellationToken);

    public Task<int> InitializeEarningsAsync(CancellationToken cancellationToken = default)
        => HandleAsync<InitializeEarningsCommand, int>(new InitializeEarningsCommand(), cancellationToken);

    /// <summary>
    /// As with profiles, the bool from the handler is awaited and dropped.
    /// </summary>
    public async Task DeletePublicHolidayAsync(Guid id, CancellationToken cancellationToken = default)
        => await HandleAsync<DeletePublicHolidayCommand, bool>(
            new DeletePublicHolidayCommand(id), cancellationToken);

    public Task<IReadOnlyList<AccountingAccountDto>> GetAccountingAccountsAsync(
        CancellationToken cancellationToken = default)
        => HandleAsync<GetAccountingAccountsQuery, IReadOnlyList<AccountingAccountDto>>(
            new GetAccountingAccountsQuery(), cancellationToken);

    /// <summary>
    /// Shares the Initialize shape: an argument-free command in and the handler's int out.
    /// </summary>
    public Task<int> InitializeAccountingAccountsAsync(CancellationToken cancellationToken = default)
        => HandleAsync<InitializeAccountingAccountsCommand, int>(
            new InitializeAccountingAccountsCommand(), cancellationToken);

    /// <summary>
    /// Saves the accounts as one command and returns a list rather than a single DTO, so the reply
    /// holds whatever set of accounts the handler sends back.
    /// </summary>
    public Task<IReadOnlyList<AccountingAccountDto>> SaveAccountingAccountsAsync(
        SaveAccountingAccountsCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveAccountingAccountsCommand, IReadOnlyList<AccountingAccountDto>>(
            command, cancellationToken);

    // ---- Référentiels et communes ---------------------------------------

    public Task<IReadOnlyList<ReferenceItemDto>> GetReferenceItemsAsync(
        ReferenceKind? kind = null, CancellationToken cancellationToken = default)
        => HandleAsync<GetReferenceItemsQuery, IReadOnlyList<ReferenceItemDto>>(
            new GetReferenceItemsQuery(kind), cancellationToken);

    /// <summary>
    /// The caller builds the reference item command and it is forwarded whole; the saved item
    /// returns as a ReferenceItemDto.
    /// </summary>
    public Task<ReferenceItemDto> SaveReferenceItemAsync(
        SaveReferenceItemCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveReferenceItemCommand, ReferenceItemDto>(command, cancellationToken);

    /// <summary>
    /// The import command comes from the caller and is forwarded whole; the
    /// ImportMunicipalitiesResultDto is the handler's reply, returned as is.
    /// </summary>
    public Task<ImportMunicipalitiesResultDto> ImportMunicipalitiesAsync(
        ImportMunicipalitiesCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<ImportMunicipalitiesCommand, ImportMunicipalitiesResultDto>(
            command, cancellationToken);

    /// <summary>
    /// The handler's bool is awaited and discarded, as for profiles and holidays.
    /// </summary>
    public async Task DeleteReferenceItemAsync(Guid id, CancellationToken cancellationToken = default)
        => await HandleAsync<DeleteReferenceItemCommand, bool>(
            new DeleteReferenceItemCommand(id), cancellationToken);

    // ---- Caisses ---------------------------------------------------------

    public Task<IReadOnlyList<FundDto>> GetFundsAsync(bool activeOnly = false, CancellationToken cancellationToken = default)
        => HandleAsync<GetFundsQuery, IReadOnlyList<FundDto>>(new GetFundsQuery(activeOnly), cancellationToken);

    /// <summary>
    /// The fund command is forwarded untouched, and the handler's FundDto is returned.
    /// </summary>
    public Task<FundDto> SaveFundAsync(SaveFundCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveFundCommand, FundDto>(command, cancellationToken);

    /// <summary>
    /// Like DeleteEarningAsync, this hands the handler's bool back to the caller rather than
    /// discarding it.
    /// </summary>
    public Task<bool> DeleteFundAsync(Guid id, CancellationToken cancellationToken = default)
        => HandleAsync<DeleteFundCommand, bool>(new DeleteFundCommand(id), cancellationToken);
}
