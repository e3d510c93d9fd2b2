namespace QuadaNex.Client.Wpf.ViewModels.DashboardCharts;

/// <summary>La tendance d'un indicateur, pour sa couleur d'accentuation.</summary>
public enum KpiTrend
{
    /// <summary>Aucune tendance à signaler.</summary>
    None,
    /// <summary>Une tendance favorable.</summary>
    Good,
    /// <summary>Une tendance défavorable.</summary>
    Bad,
    /// <summary>Une variation neutre.</summary>
    Neutral,
}
