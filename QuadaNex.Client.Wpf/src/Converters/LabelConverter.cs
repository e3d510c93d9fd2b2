/*
 * Maps domain enum values and an active flag to French display labels for one-way WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Converters;

public sealed class LabelConverter : IValueConverter
{
    /// <summary>
    /// Cases match from top to bottom, so the specific enums take precedence over the generic Enum
    /// fallback; a bool is labelled only when the parameter is "Active", and otherwise it yields an
    /// empty string, as null does.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        PayslipStatus status => Texts.Label(status),
        EmployeeSituation situation => Texts.Label(situation),
        ContractType contractType => Texts.Label(contractType),
        PeriodStatus period => period == PeriodStatus.Open ? "Ouverte" : "Clôturée",
        bool active when parameter as string == "Active" => active ? "Actif" : "Sorti",
        Enum enumerated => enumerated.ToString(),
        _ => string.Empty,
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
