/*
 * Follows one exercice through its status changes. Opening yields twelve open periods, and a
 * single period can be closed and reopened. Closing the exercice closes all its periods, and after
 * that only reopening the exercice reopens them.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Tests.Infrastructure;

public class ExerciceTests
{
    [Fact]
    public async Task An_exercice_opens_with_twelve_periods_closes_reopens_and_its_periods_follow()
    {
        var host = await AppHost.StartAsync();
        var (exercice, periods) = await host.OpenYearAsync(2025);
        // Months run from 1 to 12 in order.
        Assert.Equal(Enumerable.Range(1, 12), periods.Select(p => p.Month));
        Assert.All(periods, p => Assert.Equal(PeriodStatus.Open, p.Status));

        var march = await host.Run<PeriodDto>(new ChangePeriodStatusCommand(periods[2].Id, PeriodAction.Close));
        Assert.Equal(PeriodStatus.Closed, march.Status);
        Assert.Equal(PeriodStatus.Open, (await host.Run<PeriodDto>(new ChangePeriodStatusCommand(march.Id, PeriodAction.Reopen))).Status);

        await host.Run<ExerciceChangeDto>(new CloseExerciceCommand(exercice.Id));
        Assert.All(await host.Run<IReadOnlyList<PeriodDto>>(new GetPeriodsQuery(exercice.Id)), p => Assert.Equal(PeriodStatus.Closed, p.Status));
        // Une période d'un exercice clos ne se rouvre pas seule.
        await Assert.ThrowsAsync<QuadaNex.Domain.Exceptions.DomainException>(
            () => host.Run<PeriodDto>(new ChangePeriodStatusCommand(march.Id, PeriodAction.Reopen)));

        var reopened = await host.Run<ExerciceChangeDto>(new ReopenExerciceCommand(exercice.Id));
        Assert.True(reopened.Opened!.IsOpen);
        // Called with no exercice Id, the query is expected to return the periods of the reopened
        // exercice.
        Assert.All(await host.Run<IReadOnlyList<PeriodDto>>(new GetPeriodsQuery()), p => Assert.Equal(PeriodStatus.Open, p.Status));
    }
}
