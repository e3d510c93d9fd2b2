/*
 * Holds the view identifiers as compile-time string constants, each equal to its own member name
 * through nameof, so renaming a member also changes the string it carries everywhere it is
 * compared.
 */
namespace QuadaNex.Client.Wpf;

internal static class Constants
{
    /// <summary>Identifiants des vues (navigation, menu « Voir »), partagés entre la
    /// barre latérale et la page d'accueil.</summary>
    internal static class ViewNames
    {
        /// <summary>
        /// nameof yields the member name, so Employees holds "Employees"; being const, the value
        /// can be used in switch cases and attribute arguments.
        /// </summary>
        public const string Employees = nameof(Employees);
        public const string Alerts = nameof(Alerts);
        public const string Payslips = nameof(Payslips);
        public const string Absences = nameof(Absences);
        public const string Loans = nameof(Loans);
        public const string HomeLoans = nameof(HomeLoans);
        public const string Exercices = nameof(Exercices);
        public const string Parameters = nameof(Parameters);
        public const string DashboardCharts = nameof(DashboardCharts);
        public const string AuditLog = nameof(AuditLog);
        public const string UserList = nameof(UserList);
        public const string Logs = nameof(Logs);
        public const string About = nameof(About);
        public const string BackUp = nameof(BackUp);
        public const string Restore = nameof(Restore);
        public const string Updates = nameof(Updates);
        public const string Connection = nameof(Connection);
        public const string Password = nameof(Password);
        public const string License = nameof(License);
    }
}
