/*
 * Reads a legacy payroll SQL Server database into in-memory records for migration.
 * ListCompaniesAsync returns id and name pairs, while ReadAsync loads one company and its related
 * sets (employees, municipalities, fiscal years, payslips and their lines, absences, loans, home
 * loans, profiles, earnings, funds, leave openings) into a single LegacyData. Both start with
 * OpenAsync, which opens a read-intent connection and rejects databases lacking the company and
 * employee tables. Optional tables and columns are probed first, so the SQL text is built to fit
 * older schemas and any set whose source is absent stays empty. Every query goes through
 * QueryAsync on one shared connection, binds the company id as @company and maps rows with the
 * null-tolerant helpers at the end.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace QuadaNex.Infrastructure.Legacy;

/// <summary>
/// Holds no static state; each public call opens, uses and disposes its own connection.
/// </summary>
public static class SmartPaieReader
{
    /// <summary>
    /// Returns every company sorted by name. A NULL name becomes an empty string, so Name is never
    /// null. Id is read with GetGuid, so it must be a non-null uniqueidentifier or the read throws.
    /// </summary>
    public static async Task<IReadOnlyList<LegacyCompanySummary>> ListCompaniesAsync(
        string connectionString,
        CancellationToken cancellationToken = default)
    {
        // The await using declarations are disposed in reverse order when the method returns:
        // reader, then command, then connection.
        await using SqlConnection connection = await OpenAsync(connectionString, cancellationToken)
            .ConfigureAwait(false);
        await using SqlCommand command = connection.CreateCommand();
        command.CommandText = "SELECT Id, Name FROM dbo.smp_company ORDER BY Name";
        List<LegacyCompanySummary> companies = [];
        await using SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken)
            .ConfigureAwait(false);

        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            companies.Add(new LegacyCompanySummary(reader.GetGuid(0), reader.IsDBNull(1) ? string.Empty : reader.GetString(1)));
        }

        return companies;
    }

    /// <summary>
    /// Runs its queries one after another on a single connection. QueryAsync disposes each reader
    /// before returning, so at most one reader is open at a time. A connection without multiple
    /// active result sets requires this.
    /// </summary>
    public static async Task<LegacyData> ReadAsync(
        string connectionString,
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using SqlConnection connection = await OpenAsync(connectionString, cancellationToken)
            .ConfigureAwait(false);

        // The lambda maps by ordinal, so its index order must match the SELECT list exactly;
        // inserting a column shifts every later index. Name falls back to an empty string, and
        // MunicipalityId is nullable through GuidOrNull.
        List<LegacyCompany> companies = await QueryAsync(
            connection,
            """
            SELECT Id, Name, LegalStatusId, AdresseLine1, AdresseLine2, MunicipalityId, Zip, Phone, Mobile, Fax, Email, CNSS, TradeRegister, ICE, TaxIdentifier, Patent
            FROM dbo.smp_company WHERE Id = @company
            """,
            companyId,
            r => new LegacyCompany(r.GetGuid(0), Text(r, 1) ?? string.Empty, Int(r, 2), Text(r, 3), Text(r, 4), GuidOrNull(r, 5), Text(r, 6), Text(r, 7), Text(r, 8), Text(r, 9), Text(r, 10), Text(r, 11), Text(r, 12), Text(r, 13), Text(r, 14), Text(r, 15)),
            cancellationToken).ConfigureAwait(false);

        // No matching row gives null and so this exception. Two rows with the same Id would make
        // SingleOrDefault throw its own InvalidOperationException instead.
        LegacyCompany company = companies.SingleOrDefault()
            ?? throw new InvalidOperationException("Cette société n'existe pas dans la base.");

        // The profile name needs both the profile table and the employee's SettingProfileId
        // column. The && short-circuits, so the column probe only runs when the table exists.
        bool hasProfile = await TableExistsAsync(connection, "smp_setting_profile", cancellationToken).ConfigureAwait(false)
            && await ColumnExistsAsync(connection, "smp_employee", "SettingProfileId", cancellationToken).ConfigureAwait(false);
        // Without the IsTimetable column, a constant false bit is selected, so column 31 still
        // exists and the mapper reads false.
        bool hasTimetableFlag = await ColumnExistsAsync(connection, "smp_employee", "IsTimetable", cancellationToken).ConfigureAwait(false);
        // The LEFT JOINs keep employees whose function, department, bank or payment method is
        // missing, leaving those names null. The conditional fragments keep columns 30 and 31 at
        // fixed ordinals in either schema. ChildrenNumber and DeductionsNumber default to 0, while
        // the other codes stay nullable.
        List<LegacyEmployee> employees = await QueryAsync(
            connection,
            $"""
            SELECT e.Number, e.FirstName, e.LastName, e.AdresseLine1, e.AdresseLine2, e.MunicipalityId, e.Zip, e.Phone, e.Email, f.Name, d.Name,
                e.BirthDate, e.EntryDate, e.ReleaseDate, e.ContratTypeId, e.CIN, e.CNSS, e.CENumber, e.PPRNumber, e.TaxIdentifier, e.SexeId, e.FamilySituationId,
                e.ChildrenNumber, e.DeductionsNumber, e.PaymentTypeId, e.BaseSalary, b.Alias, e.Account, p.Name, e.SituationId, {(hasProfile ? "sp.Designation" : "CAST(NULL AS nvarchar(100))")},
                {(hasTimetableFlag ? "CAST(e.IsTimetable AS bit)" : "CAST(0 AS bit)")}
            FROM dbo.smp_employee e
            LEFT JOIN dbo.smp_function f ON f.Id = e.FunctionId
            LEFT JOIN dbo.smp_departement d ON d.Id = e.DepartementId
            LEFT JOIN dbo.smp_bank b ON b.Id = e.BankId
            LEFT JOIN dbo.smp_payment_method p ON p.Id = e.PaymentMethodId
            {(hasProfile ? "LEFT JOIN dbo.smp_setting_profile sp ON sp.Id = e.SettingProfileId" : string.Empty)}
            WHERE e.CompanyId = @company ORDER BY e.Number
            """,
            companyId,
            r => new LegacyEmployee(Text(r, 0), Text(r, 1), Text(r, 2), Text(r, 3), Text(r, 4), GuidOrNull(r, 5), Text(r, 6), Text(r, 7), Text(r, 8), Text(r, 9), Text(r, 10), Date(r, 11), Date(r, 12), Date(r, 13), Int(r, 14), Text(r, 15), Text(r, 16), Text(r, 17), Text(r, 18), Text(r, 19), Int(r, 20), Int(r, 21), Int(r, 22) ?? 0, Int(r, 23) ?? 0, Int(r, 24), Double(r, 25), Text(r, 26), Text(r, 27), Text(r, 28), Int(r, 29), Text(r, 30), !r.IsDBNull(31) && r.GetBoolean(31)),
            cancellationToken).ConfigureAwait(false);

        // Passing null adds no @company parameter, so every municipality is read, not just this
        // company's. The city name comes from a LEFT JOIN and may be null.
        List<LegacyMunicipality> municipalities = await QueryAsync(
            connection,
            "SELECT m.Id, m.Name, m.Code, c.Name FROM dbo.smp_municipality m LEFT JOIN dbo.smp_city c ON c.Id = m.CityId",
            null,
            r => new LegacyMunicipality(r.GetGuid(0), Text(r, 1), Text(r, 2), Text(r, 3)),
            cancellationToken).ConfigureAwait(false);

        // These four lists stay empty when the payslip tables are missing. The payslip-line
        // queries further down also require payslips.Count > 0.
        List<LegacyExercice> exercices = [];
        List<LegacyPayslip> payslips = [];
        List<LegacyPayslipLine> payslipEarnings = [];
        List<LegacyPayslipLine> payslipFunds = [];
        if (await TableExistsAsync(connection, "smp_employee_bulletin", cancellationToken).ConfigureAwait(false)
            && await TableExistsAsync(connection, "smp_company_exercice_period", cancellationToken).ConfigureAwait(false))
        {
            // StartDate and EndDate are read with GetDateTime, so both must be non-null.
            exercices = await QueryAsync(
                connection,
                "SELECT StartDate, EndDate FROM dbo.smp_company_exercice WHERE CompanyId = @company ORDER BY StartDate",
                companyId,
                x => new LegacyExercice(x.GetDateTime(0), x.GetDateTime(1)),
                cancellationToken).ConfigureAwait(false);

            // Without this table the four CNSS columns become NULL, NULL, 0, 0, which leaves the
            // column count unchanged and lets the mapper's fallbacks apply.
            bool hasCnss = await TableExistsAsync(connection, "smp_bulletin_cnss", cancellationToken).ConfigureAwait(false);
            // The mapper defaults Months to 1, PaymentType to 3, Order to 0 and amounts to 0.
            // Column 23 falls back to gross salary (11). Column 24 falls back to the raw column 23
            // value, then 0. Example: with no CNSS table and a gross of 5000, column 23 becomes
            // 5000 but column 24 becomes 0. Column 25 sums three benefits, each wrapped in ISNULL
            // so one NULL does not null the sum.
            payslips = await QueryAsync(
                connection,
                $"""
                SELECT e.Number, x.StartDate, p.Months, b.PaymentType, b.[Order], b.NumberOfDays, b.BaseSalary, b.SeniorityAmount, b.AdditionalHoursAmount, b.Bonus, b.Indemnity,
                    b.GrossSalary, b.TaxableGrossSalary, b.TaxableNetSalary, b.ProfessionalAbatementFee, b.IncomeTax, b.Css, b.SocialOrganization, b.Advance, b.[Round], b.NetSalary,
                    b.TotalDeductions, b.TotalEmployerContribution,
                    {(hasCnss ? "c.SalaryWithOutCeiling, c.Ceiling, ISNULL(c.ShortTermSalaryBenefit, 0) + ISNULL(c.LongTermSalaryBenefit, 0) + ISNULL(c.JobLostSalaryTax, 0), c.AmoWage" : "NULL, NULL, 0, 0")},
                    ISNULL(b.IsValidated, 0)
                FROM dbo.smp_employee_bulletin b
                JOIN dbo.smp_employee e ON e.Id = b.EmployeeId
                JOIN dbo.smp_company_exercice_period p ON p.Id = b.PeriodId
                JOIN dbo.smp_company_exercice x ON x.Id = p.ExerciceId
                {(hasCnss ? "LEFT JOIN dbo.smp_bulletin_cnss c ON c.BulletinId = b.Id" : string.Empty)}
                WHERE e.CompanyId = @company
                ORDER BY x.StartDate, p.Months, e.Number
                """,
                companyId,
                x => new LegacyPayslip(Text(x, 0) ?? string.Empty, x.GetDateTime(1), Int(x, 2) ?? 1, Int(x, 3) ?? 3, Int(x, 4) ?? 0, Double(x, 5) ?? 0, Double(x, 6) ?? 0, Double(x, 7) ?? 0, Double(x, 8) ?? 0, Double(x, 9) ?? 0, Double(x, 10) ?? 0, Double(x, 11) ?? 0, Double(x, 12) ?? 0, Double(x, 13) ?? 0, Double(x, 14) ?? 0, Double(x, 15) ?? 0, Double(x, 16) ?? 0, Double(x, 17) ?? 0, Double(x, 18) ?? 0, Double(x, 19) ?? 0, Double(x, 20) ?? 0, Double(x, 21) ?? 0, Double(x, 22) ?? 0, Double(x, 23) ?? Double(x, 11) ?? 0, Double(x, 24) ?? Double(x, 23) ?? 0, Double(x, 25) ?? 0, Double(x, 26) ?? 0, !x.IsDBNull(27) && x.GetBoolean(27)),
                cancellationToken).ConfigureAwait(false);
        }

        // parts gathers one SELECT per available absence source; they are joined with UNION below.
        List<LegacyAbsence> absences = [];
        List<LegacyLoan> loans = [];
        List<LegacyHomeLoan> homeLoans = [];
        List<string> parts = [];
        if (await TableExistsAsync(connection, "smp_employee_holiday", cancellationToken).ConfigureAwait(false))
        {
            // Both branches must expose six columns with compatible types. Casting Observation to
            // nvarchar(300) keeps at most 300 characters and gives the UNION a comparable column
            // for duplicate removal.
            parts.Add("SELECT e.Number, h.StartDate, h.EndDate, h.RaisonId, h.TypeId, CAST(h.Observation AS nvarchar(300)) FROM dbo.smp_employee_holiday h JOIN dbo.smp_employee e ON e.Id = h.EmployeeId WHERE e.CompanyId = @company");
        }
        if (await TableExistsAsync(connection, "smp_employee_bulletin_holiday", cancellationToken).ConfigureAwait(false)
            && await TableExistsAsync(connection, "smp_employee_bulletin", cancellationToken).ConfigureAwait(false))
        {
            // Payslip-level absences are taken only when HolidayId IS NULL, so an absence already
            // linked to an employee holiday is not read twice.
            parts.Add("""
                SELECT e.Number, bh.[Start], bh.[End], bh.RaisonId, bh.TypeId, CAST(NULL AS nvarchar(300)) FROM dbo.smp_employee_bulletin_holiday bh
                JOIN dbo.smp_employee_bulletin b ON b.Id = bh.BulletinId JOIN dbo.smp_employee e ON e.Id = b.EmployeeId WHERE e.CompanyId = @company AND bh.HolidayId IS NULL
                """);
        }
        // With no source table the query is skipped. UNION removes identical rows across both
        // sources and imposes no ORDER BY. Start and end dates go through GetDateTime, so they
        // must be non-null.
        if (parts.Count > 0)
        {
            absences = await QueryAsync(
                connection,
                string.Join(" UNION ", parts),
                companyId,
                x => new LegacyAbsence(Text(x, 0) ?? string.Empty, x.GetDateTime(1), x.GetDateTime(2), Int(x, 3), Int(x, 4), Text(x, 5)),
                cancellationToken).ConfigureAwait(false);
        }

        // Date and StartDate stay nullable. A NULL IsRefunded or IsAutomatic reads as false, and
        // amounts default to 0.
        if (await TableExistsAsync(connection, "smp_loan", cancellationToken).ConfigureAwait(false))
        {
            loans = await QueryAsync(
                connection,
                """
                SELECT e.Number, l.[Date], l.Amount, l.NumberOfMonths, l.Monthly, l.StartDate, l.Rest, l.IsRefunded, l.IsAutomatic, l.TypeId
                FROM dbo.smp_loan l JOIN dbo.smp_employee e ON e.Id = l.EmployeeId WHERE e.CompanyId = @company ORDER BY e.Number, l.[Date]
                """,
                companyId,
                x => new LegacyLoan(Text(x, 0) ?? string.Empty, Date(x, 1), Double(x, 2) ?? 0, Int(x, 3) ?? 0, Double(x, 4) ?? 0, Date(x, 5), Double(x, 6) ?? 0, !x.IsDBNull(7) && x.GetBoolean(7), !x.IsDBNull(8) && x.GetBoolean(8), Int(x, 9)),
                cancellationToken).ConfigureAwait(false);
        }

        if (await TableExistsAsync(connection, "smp_employee_home_loan", cancellationToken).ConfigureAwait(false)
            && await TableExistsAsync(connection, "smp_employee_home_loan_item", cancellationToken).ConfigureAwait(false))
        {
            // Correlated subqueries derive each home loan's start as its earliest installment date
            // and its duration as its installment count. A loan without items gets a null start
            // and a count of 0.
            homeLoans = await QueryAsync(
                connection,
                """
                SELECT e.Number, h.TypeId, h.Amount, h.Rate, (SELECT MIN(i.[Date]) FROM dbo.smp_employee_home_loan_item i WHERE i.HomeLoanId = h.Id),
                    (SELECT COUNT(*) FROM dbo.smp_employee_home_loan_item i WHERE i.HomeLoanId = h.Id), h.Monthly
                FROM dbo.smp_employee_home_loan h JOIN dbo.smp_employee e ON e.Id = h.EmployeeId WHERE e.CompanyId = @company ORDER BY e.Number
                """,
                companyId,
                x => new LegacyHomeLoan(Text(x, 0) ?? string.Empty, Int(x, 1), Double(x, 2) ?? 0, Double(x, 3) ?? 0, Date(x, 4), Int(x, 5) ?? 0, Double(x, 6) ?? 0),
                cancellationToken).ConfigureAwait(false);
        }

        // Each earning line carries the same key fields as a payslip (employee number, fiscal year
        // start, Months, Order), which ties it to its payslip. Only activated lines with a
        // non-zero value are read, and a missing designation becomes "Indemnité".
        if (payslips.Count > 0 && await TableExistsAsync(connection, "smp_setting_indemnity_bonus_employee", cancellationToken).ConfigureAwait(false))
        {
            payslipEarnings = await QueryAsync(
                connection,
                """
                SELECT e.Number, x.StartDate, p.Months, b.[Order], i.Designation, ie.Value
                FROM dbo.smp_setting_indemnity_bonus_employee ie
                JOIN dbo.smp_setting_indemnity_bonus i ON i.Id = ie.IndemnityBonusId
                JOIN dbo.smp_employee_bulletin b ON b.Id = ie.BulletinId
                JOIN dbo.smp_employee e ON e.Id = b.EmployeeId
                JOIN dbo.smp_company_exercice_period p ON p.Id = b.PeriodId
                JOIN dbo.smp_company_exercice x ON x.Id = p.ExerciceId
                WHERE e.CompanyId = @company AND ISNULL(ie.IsActivated, 0) = 1 AND ISNULL(ie.Value, 0) <> 0
                ORDER BY x.StartDate, p.Months, e.Number, i.Designation
                """,
                companyId,
                x => new LegacyPayslipLine(Text(x, 0) ?? string.Empty, x.GetDateTime(1), Int(x, 2) ?? 1, Int(x, 3) ?? 0, Text(x, 4) ?? "Indemnité", Double(x, 5) ?? 0),
                cancellationToken).ConfigureAwait(false);
        }
        // Mirrors the earnings query for social organization lines, reading only the salary share.
        // Inactive or zero shares are skipped, and a missing designation becomes "Organisme".
        if (payslips.Count > 0 && await TableExistsAsync(connection, "smp_setting_social_organization_employee", cancellationToken).ConfigureAwait(false))
        {
            payslipFunds = await QueryAsync(
                connection,
                """
                SELECT e.Number, x.StartDate, p.Months, b.[Order], o.Designation, se.SalaryShare
                FROM dbo.smp_setting_social_organization_employee se
                JOIN dbo.smp_setting_social_organization o ON o.Id = se.SocialOrganizationId
                JOIN dbo.smp_employee_bulletin b ON b.Id = se.BulletinId
                JOIN dbo.smp_employee e ON e.Id = b.EmployeeId
                JOIN dbo.smp_company_exercice_period p ON p.Id = b.PeriodId
                JOIN dbo.smp_company_exercice x ON x.Id = p.ExerciceId
                WHERE e.CompanyId = @company AND ISNULL(se.IsActivated, 0) = 1 AND ISNULL(se.SalaryShare, 0) <> 0
                ORDER BY x.StartDate, p.Months, e.Number, o.Designation
                """,
                companyId,
                x => new LegacyPayslipLine(Text(x, 0) ?? string.Empty, x.GetDateTime(1), Int(x, 2) ?? 1, Int(x, 3) ?? 0, Text(x, 4) ?? "Organisme", Double(x, 5) ?? 0),
                cancellationToken).ConfigureAwait(false);
        }

        List<LegacyProfile> profiles = [];
        List<LegacyEarning> earnings = [];
        List<LegacyFund> funds = [];
        // Profiles, earnings and funds are read only when the profile table exists; otherwise all
        // three stay empty.
        if (await TableExistsAsync(connection, "smp_setting_profile", cancellationToken).ConfigureAwait(false))
        {
            // A missing basis or options table makes its columns NULL, so the profile defaults in
            // the mapper apply.
            bool hasBasis = await TableExistsAsync(connection, "smp_setting_basis", cancellationToken).ConfigureAwait(false);
            bool hasOptions = await TableExistsAsync(connection, "smp_setting_options", cancellationToken).ConfigureAwait(false);
            // Defaults: 7.34 hours per day, 26 days per month, 2 hours for each of columns 4 to 9
            // and 0 for column 10. Columns 11 and 12 read true when NULL (IsDBNull || GetBoolean),
            // unlike Flag, which treats NULL as false. The default profile sorts first.
            profiles = await QueryAsync(
                connection,
                $"""
                SELECT p.Designation, p.IsDefault,
                    {(hasBasis ? "b.HoursPerDay, b.DaysPerMonths, b.MondayHours, b.TuesdayHours, b.WednesdayHours, b.ThursdayHours, b.FridayHours, b.SaturdayHours, b.SundayHours" : "NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL")},
                    {(hasOptions ? "o.SeniorityAuto, o.HoursSupAuto, o.RegularizationTypeId" : "NULL, NULL, NULL")}
                FROM dbo.smp_setting_profile p
                {(hasBasis ? "LEFT JOIN dbo.smp_setting_basis b ON b.ProfileId = p.Id" : string.Empty)}
                {(hasOptions ? "LEFT JOIN dbo.smp_setting_options o ON o.ProfileId = p.Id" : string.Empty)}
                WHERE p.CompanyId = @company ORDER BY p.IsDefault DESC, p.Designation
                """,
                companyId,
                x => new LegacyProfile(Text(x, 0) ?? "Profil", !x.IsDBNull(1) && x.GetBoolean(1), Double(x, 2) ?? 7.34, Double(x, 3) ?? 26, new[] { Double(x, 4) ?? 2, Double(x, 5) ?? 2, Double(x, 6) ?? 2, Double(x, 7) ?? 2, Double(x, 8) ?? 2, Double(x, 9) ?? 2, Double(x, 10) ?? 0 }, x.IsDBNull(11) || x.GetBoolean(11), x.IsDBNull(12) || x.GetBoolean(12), Int(x, 13)),
                cancellationToken).ConfigureAwait(false);

            if (await TableExistsAsync(connection, "smp_setting_indemnity_bonus", cancellationToken).ConfigureAwait(false))
            {
                // Each earning is tied to its profile by the profile's Designation text, not its
                // id. Flags go through Flag, so NULL reads as false, and a NULL taxable start
                // amount becomes 0.
                earnings = await QueryAsync(
                    connection,
                    """
                    SELECT p.Designation, i.Designation, i.[Type], i.PercentageBaseSalary, i.IsIrTaxable, i.IsCnssTaxable, i.IsSeniorityBase, i.IsProportion, i.IsCnssExcluded,
                        i.IskindBenefit, i.TaxableStartAmout, i.AccountingAccount, i.CodeEdi
                    FROM dbo.smp_setting_indemnity_bonus i JOIN dbo.smp_setting_profile p ON p.Id = i.ProfileId WHERE p.CompanyId = @company ORDER BY p.IsDefault DESC, i.Designation
                    """,
                    companyId,
                    x => new LegacyEarning(Text(x, 0) ?? string.Empty, Text(x, 1) ?? string.Empty, Int(x, 2), Double(x, 3) ?? 0, Flag(x, 4), Flag(x, 5), Flag(x, 6), Flag(x, 7), Flag(x, 8), Flag(x, 9), Double(x, 10) ?? 0, Text(x, 11), Text(x, 12)),
                    cancellationToken).ConfigureAwait(false);
            }
            if (await TableExistsAsync(connection, "smp_setting_social_organization", cancellationToken).ConfigureAwait(false))
            {
                // A NULL Limit becomes 100 while the other amounts default to 0. As with earnings,
                // the fund is linked to its profile by designation.
                funds = await QueryAsync(
                    connection,
                    """
                    SELECT p.Designation, o.Designation, o.WageShare, o.EmployerContribution, o.WageShareAmount, o.EmployerContributionAmount, o.IsDeductTaxable, o.IsDeductNetSalary,
                        o.IsRetirement, o.[Limit], o.SalaryAccount, o.EmployerAccount, o.LoadAccount
                    FROM dbo.smp_setting_social_organization o JOIN dbo.smp_setting_profile p ON p.Id = o.ProfileId WHERE p.CompanyId = @company ORDER BY p.IsDefault DESC, o.Designation
                    """,
                    companyId,
                    x => new LegacyFund(Text(x, 0) ?? string.Empty, Text(x, 1) ?? string.Empty, Double(x, 2) ?? 0, Double(x, 3) ?? 0, Double(x, 4) ?? 0, Double(x, 5) ?? 0, Flag(x, 6), Flag(x, 7), Flag(x, 8), Double(x, 9) ?? 100, Text(x, 10), Text(x, 11), Text(x, 12)),
                    cancellationToken).ConfigureAwait(false);
            }
        }

        List<LegacyLeaveOpening> leaveOpenings = [];
        if (await TableExistsAsync(connection, "smp_employee_exercice_holiday", cancellationToken).ConfigureAwait(false))
        {
            // Reads one opening leave balance per employee and fiscal year, keyed by employee
            // number and fiscal year start date. A NULL LastYearHave becomes 0.
            leaveOpenings = await QueryAsync(
                connection,
                """
                SELECT e.Number, x.StartDate, h.LastYearHave
                FROM dbo.smp_employee_exercice_holiday h
                JOIN dbo.smp_employee e ON e.Id = h.EmployeeId
                JOIN dbo.smp_company_exercice x ON x.Id = h.ExerciceId
                WHERE e.CompanyId = @company ORDER BY x.StartDate, e.Number
                """,
                companyId,
                x => new LegacyLeaveOpening(Text(x, 0) ?? string.Empty, x.GetDateTime(1), Double(x, 2) ?? 0),
                cancellationToken).ConfigureAwait(false);
        }

        // The arguments are positional, so this order must match LegacyData's parameters. No list
        // is null: every list not read was initialized empty.
        return new LegacyData(
            company,
            employees,
            municipalities,
            exercices,
            payslips,
            absences,
            loans,
            homeLoans,
            profiles,
            earnings,
            funds,
            leaveOpenings,
            payslipEarnings,
            payslipFunds);
    }

    /// <summary>
    /// The builder copies the caller's settings but overrides ApplicationIntent and
    /// ApplicationName, so values passed for those two are replaced.
    /// </summary>
    private static async Task<SqlConnection> OpenAsync(
        string connectionString,
        CancellationToken cancellationToken)
    {
        // Force Read Intent: la lecture passe par le secondaire d'un Always On (aucune ecriture).
        SqlConnectionStringBuilder builder = new(connectionString)
        {
            ApplicationIntent = ApplicationIntent.ReadOnly,
            ApplicationName = "Mitenia Nova (reprise, lecture seule)"
        };
        SqlConnection connection = new(builder.ConnectionString);
        try
        {
            // Opening and the schema check share one try block, so a failure in either reaches the
            // catch below.
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using SqlCommand check = connection.CreateCommand();
            // OBJECT_ID returns NULL for a missing object, so the result is 0 if either core table
            // is absent. The CASE yields an int, which the unboxing cast below relies on.
            check.CommandText = "SELECT CASE WHEN OBJECT_ID(N'dbo.smp_company') IS NULL OR OBJECT_ID(N'dbo.smp_employee') IS NULL THEN 0 ELSE 1 END";
            if ((int)(await check.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false))! == 0)
            {
                throw new InvalidOperationException("Cette base n'est pas une base Smart-paie (tables smp_company et smp_employee introuvables).");
            }
            return connection;
        }
        catch
        {
            // The caller never receives the connection when opening, the check or cancellation
            // fails, so it is disposed here before the exception is rethrown unchanged.
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// COL_LENGTH returns NULL when either the table or the column is missing, so a missing table
    /// also gives false. Only the dbo schema is checked, and the names are bound as parameters.
    /// </summary>
    private static async Task<bool> ColumnExistsAsync(SqlConnection connection, string table, string column, CancellationToken cancellationToken)
    {
        await using SqlCommand command = connection.CreateCommand();
        command.CommandText = "SELECT CASE WHEN COL_LENGTH(@name, @column) IS NULL THEN 0 ELSE 1 END";
        command.Parameters.AddWithValue("@name", "dbo." + table);
        command.Parameters.AddWithValue("@column", column);
        object? result = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return (int)result! == 1;
    }

    /// <summary>
    /// OBJECT_ID without a type argument matches any schema-scoped object, so a view with this name
    /// also counts as present.
    /// </summary>
    private static async Task<bool> TableExistsAsync(SqlConnection connection, string table, CancellationToken cancellationToken)
    {
        await using SqlCommand command = connection.CreateCommand();
        command.CommandText = "SELECT CASE WHEN OBJECT_ID(@name) IS NULL THEN 0 ELSE 1 END";
        command.Parameters.AddWithValue("@name", "dbo." + table);
        object? result = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return (int)result! == 1;
    }

    private static async Task<List<T>> QueryAsync<T>(
        SqlConnection connection,
        string sql,
        Guid? company,
        Func<SqlDataReader, T> map,
        CancellationToken cancellationToken)
    {
        await using SqlCommand command = connection.CreateCommand();
        command.CommandText = sql;
        if (company is not null)
        {
            command.Parameters.AddWithValue("@company", company.Value);
        }

        List<T> rows = [];
        await using SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            rows.Add(map(reader));
        }

        return rows;
    }

    /// <summary>
    /// NULL gives false. Convert.ToBoolean accepts a bit column and numeric values, where any
    /// non-zero value gives true.
    /// </summary>
    private static bool Flag(SqlDataReader r, int i) => !r.IsDBNull(i) && Convert.ToBoolean(r.GetValue(i));
    /// <summary>
    /// Converts any column to a trimmed string. Empty or whitespace-only values become null, so "
    /// AB " gives "AB" and "   " gives null.
    /// </summary>
    private static string? Text(SqlDataReader r, int i) => r.IsDBNull(i) ? null : r.GetValue(i)?.ToString()?.Trim() is { Length: > 0 } text ? text : null;
    /// <summary>
    /// Convert.ToInt32 accepts any numeric column type. Fractions round to the nearest even
    /// integer, so 2.5 gives 2, and values outside the int range throw OverflowException.
    /// </summary>
    private static int? Int(SqlDataReader r, int i) => r.IsDBNull(i) ? null : Convert.ToInt32(r.GetValue(i));
    /// <summary>
    /// Decimal or money values are converted to double, so very large or very precise values can
    /// lose digits.
    /// </summary>
    private static double? Double(SqlDataReader r, int i) => r.IsDBNull(i) ? null : Convert.ToDouble(r.GetValue(i));
    /// <summary>
    /// Uses the typed getter, so a non-date column throws InvalidCastException instead of being
    /// converted.
    /// </summary>
    private static DateTime? Date(SqlDataReader r, int i) => r.IsDBNull(i) ? null : r.GetDateTime(i);
    /// <summary>
    /// Like Date, this needs a uniqueidentifier column; any other type throws rather than
    /// converting.
    /// </summary>
    private static Guid? GuidOrNull(SqlDataReader r, int i) => r.IsDBNull(i) ? null : r.GetGuid(i);
}
