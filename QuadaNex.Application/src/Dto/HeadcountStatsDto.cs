using System;
using System.Collections.Generic;

namespace QuadaNex.Application.Dto;

/// <summary>
/// One slice of the headcount pie — a label (e.g. "Male", "25-34") paired
/// with an absolute count and its percentage of the cohort total.
/// </summary>
public sealed record HeadcountSliceDto(
    string Name,
    int Count,
    decimal Percent);

/// <summary>
/// Headcount statistics payload, broken down by sex, age, seniority,
/// contract and service.
/// </summary>
public sealed record HeadcountStatsDto(
    DateTime AsOf,
    bool ActiveOnly,
    int Total,
    IReadOnlyList<HeadcountSliceDto> BySex,
    IReadOnlyList<HeadcountSliceDto> ByAge,
    IReadOnlyList<HeadcountSliceDto> BySeniority,
    IReadOnlyList<HeadcountSliceDto> ByContract,
    IReadOnlyList<HeadcountSliceDto> ByService,
    decimal? AverageAge,
    decimal AverageSeniorityYears);
