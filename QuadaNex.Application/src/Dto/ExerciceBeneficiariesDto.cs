using System;
using System.Collections.Generic;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Dto;

/// <summary>
/// Les bénéficiaires des deux enveloppes d'un exercice : les plans d'épargne
/// (<see cref="SavingsPlan"/>) et les attributions d'options (<see cref="StockOptionGrant"/>).
/// </summary>
public sealed record ExerciceBeneficiariesDto(
    Guid ExerciceId,
    IReadOnlyList<SavingsPlan> Plans,
    IReadOnlyList<StockOptionGrant> StockOptions);
