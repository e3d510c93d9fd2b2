using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>One row of the alert editor's kind picker.</summary>
public sealed record AlertKindOption(EmployeeAlertKind? Kind, string Label);
