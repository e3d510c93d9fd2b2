using System.Collections.Generic;

namespace QuadaNex.Application.Dto;

/// <summary>A generated CIMR declaration file with its
/// errors and warnings.</summary>
/// <param name="Content" type="string">The file body.</param>
/// <param name="FileName" type="string">The file name.</param>
/// <param name="Year" type="int">The declaration year.</param>
/// <param name="Quarter" type="int">The declaration quarter.</param>
/// <param name="Errors" type="IReadOnlyList{DeclarationErrorDto}">Declaration
/// errors.</param>
/// <param name="Warnings" type="IReadOnlyList{DeclarationErrorDto}">Declaration
/// warnings.</param>
/// <param name="Employees" type="int">The employee count.</param>
/// <param name="Lines" type="int">The declared line count.</param>
/// <param name="TotalSalary" type="decimal">The declared total salary.</param>
public sealed record CimrDeclarationDto(string Content, string FileName, int Year,
    int Quarter, IReadOnlyList<DeclarationErrorDto> Errors,
    IReadOnlyList<DeclarationErrorDto> Warnings, int Employees, int Lines,
    decimal TotalSalary);
