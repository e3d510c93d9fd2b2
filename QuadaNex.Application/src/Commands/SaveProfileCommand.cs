/*
 * Saves a labour profile: it loads the profile list once, then updates the matching profile or
 * creates a new one under the current company. It then checks that the name is unique and keeps a
 * single default. Any earlier defaults are cleared and saved before the profile itself is saved
 * and returned as a DTO.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Creates a labour profile, or updates it when the identifier is informed.
/// </summary>
public sealed record SaveProfileCommand(
    Guid? Id,
    string Name,
    bool IsDefault,
    decimal DaysPerMonth,
    decimal HoursPerDay,
    IReadOnlyList<DayStatus> WorkingWeek,
    bool SeniorityAuto,
    bool OvertimeAuto,
    RegularizationMode Regularization,
    NetRounding Rounding,
    string? PayslipModel = null);

/// <summary>
/// Handles the saving of the profile.
/// </summary>
public sealed class SaveProfileCommandHandler(
    IProfileRepository repository,
    ICompanyScopeProvider companyScope)
    : IHandler<SaveProfileCommand, ProfileDto>
{
    /// <inheritdoc />
    public async Task<ProfileDto> HandleAsync(SaveProfileCommand command, CancellationToken cancellationToken = default)
    {
        IReadOnlyList<Profile> profiles = await repository.ListAsync(cancellationToken);

        // A profile also becomes default when every listed profile is the one being saved. An
        // empty list makes All true, so the first profile created is default. Editing the only
        // existing profile keeps it default.
        bool isDefault = command.IsDefault || profiles.All(p => p.Id == command.Id);
        Profile profile;
        if (command.Id is Guid id)
        {
            profile = profiles.FirstOrDefault(p => p.Id == id)
                ?? throw new Domain.Exceptions.DomainException("The profile does not exist.");
            profile.Update(
                command.Name, isDefault, command.DaysPerMonth,
                command.HoursPerDay, command.WorkingWeek,
                command.SeniorityAuto, command.OvertimeAuto,
                command.Regularization, command.Rounding);
        }
        else
        {
            // The company comes from the current scope; it cannot be chosen by hand.
            profile = new Profile(
                companyScope.CurrentCompanyId,
                command.Name, isDefault,
                command.DaysPerMonth, command.HoursPerDay,
                command.WorkingWeek,
                command.SeniorityAuto, command.OvertimeAuto,
                command.Regularization, command.Rounding);
        }

        // The payslip model is applied in both branches, because neither Update nor the
        // constructor takes it.
        profile.ChangePayslipModel(command.PayslipModel);

        // This runs after the create or update, so it compares the new name. The profile's own
        // entry is excluded by identifier, which lets a profile keep its name when saved again.
        if (profiles.Any(p => p.Id != profile.Id && string.Equals(p.Name, profile.Name, StringComparison.OrdinalIgnoreCase)))
            throw new Domain.Exceptions.DomainException("A profile with this name already exists.");

        // The default profile is unique: the previous one loses the flag.
        if (isDefault)
        {
            // Each earlier default is cleared and saved through its own call, before the profile
            // itself is saved.
            foreach (Profile previous in profiles.Where(p => p.IsDefault && p.Id != profile.Id))
            {
                previous.SetDefault(false);
                await repository.SaveAsync(previous, cancellationToken);
            }
        }

        await repository.SaveAsync(profile, cancellationToken);
        return ProfileDto.FromEntity(profile);
    }
}
