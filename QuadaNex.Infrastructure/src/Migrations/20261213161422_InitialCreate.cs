/*
 * Creates the whole starting schema with SQL Server column types and, in Down, removes it again.
 * Up first creates the tables that reference no other table, then Companies, which points at
 * Addresses. It then creates the tables keyed to Employees, Payslips, Users and Companies, so each
 * principal table exists before a foreign key names it, and it builds the indexes once every table
 * exists. Down drops every dependent table before the table its key points to, ending with Users
 * and Addresses. Most Guid links, CompanyId included, are plain columns that the database does not
 * check.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace QuadaNex.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Absences link to a company and an employee only by bare Guid columns. No foreign key
            // is declared, so the database neither checks that the employee exists nor removes
            // these rows when one is deleted. Type and HalfDay are stored as int, and Note is the
            // only nullable column.
            migrationBuilder.CreateTable(
                name: "Absences",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EndDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    HalfDay = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Every table here is keyed by a single Guid Id column except UserSessions and
                    // UserAccess, and each key is named PK_ followed by the table name.
                    table.PrimaryKey("PK_Absences", x => x.Id);
                });

            // Accounting settings keep their accounts as one required JSON text column. CompanyId
            // has neither an index nor a unique constraint, so the schema sets no limit on how
            // many rows a company has here.
            migrationBuilder.CreateTable(
                name: "AccountingSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountsJson = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountingSettings", x => x.Id);
                });

            // Addresses carry no CompanyId; they are reached from Companies.AddressId, which is
            // created further down. MunicipalityId is an optional Guid with no foreign key. Label,
            // Line1, City and Country are required, while Line2 and ZipCode may be null.
            migrationBuilder.CreateTable(
                name: "Addresses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Line1 = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Line2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    City = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ZipCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MunicipalityId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Country = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Addresses has to exist before Companies, whose foreign key is the only one
                    // pointing here.
                    table.PrimaryKey("PK_Addresses", x => x.Id);
                });

            // Text columns here have fixed maximum lengths of 100, 100, 50 and 200, as in
            // SalaryRevisions, Users and UserSessions; the other tables use nvarchar(max). Every
            // field except Id, CompanyId and OccurredAt may be null. EntityId is a bare Guid, so
            // an entry stays after the row it names is gone.
            migrationBuilder.CreateTable(
                name: "AuditEntries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    OccurredAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UserName = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    Operation = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    Action = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    EntityId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Reference = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuditEntries", x => x.Id);
                });

            // Earning definitions store PercentOfBase as a nullable decimal(18,4), while
            // DefaultAmount and both exemption caps are decimal(18,2). A percent such as 12.3456
            // keeps all its digits, but an amount with a third decimal does not. IncomeTax and
            // Cnss are int columns rather than bit, so they can hold more than two values.
            migrationBuilder.CreateTable(
                name: "Earnings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    PercentOfBase = table.Column<decimal>(type: "decimal(18,4)", nullable: true),
                    DefaultAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Prorata = table.Column<bool>(type: "bit", nullable: false),
                    IncomeTax = table.Column<int>(type: "int", nullable: false),
                    IncomeTaxExemptCap = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Cnss = table.Column<int>(type: "int", nullable: false),
                    CnssExemptCap = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    InSeniorityBase = table.Column<bool>(type: "bit", nullable: false),
                    AccountingAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EdiCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Earnings", x => x.Id);
                });

            // Employee rows hold many details as JSON text in nullable nvarchar(max) columns:
            // AddressJson, BankAccountJson, OtherIdentifiersJson, TagsJson, CimrJson and
            // LeaveOpeningJson. The database does not look inside them. FirstName, LastName,
            // HireDate, PaymentMethod and Situation are required, and TerminationDate may be null.
            // Etag is a rowversion that SQL Server sets on every insert and update, even though
            // the column is declared nullable.
            migrationBuilder.CreateTable(
                name: "Employees",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Number = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FirstName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LastName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    BirthDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Sex = table.Column<int>(type: "int", nullable: true),
                    Nationality = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NationalId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CnssNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PprNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TaxId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ResidencePermit = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AddressJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Phone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Department = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    JobTitle = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BankAccountJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PaymentMethod = table.Column<int>(type: "int", nullable: false),
                    OtherIdentifiersJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TagsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CimrJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LeaveOpeningJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HireDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TerminationDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Situation = table.Column<int>(type: "int", nullable: false),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                    Etag = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Contracts, FamilySituations and SalaryRevisions point at this key with
                    // cascade delete. Setting IsDeleted leaves the row in place, so those cascades
                    // act only when the row itself is deleted.
                    table.PrimaryKey("PK_Employees", x => x.Id);
                });

            // Beneficiary data for an exercice is held in two nullable JSON columns. The unique
            // index on ExerciceId created below allows at most one such row per exercice, although
            // ExerciceId has no foreign key to Exercices.
            migrationBuilder.CreateTable(
                name: "ExerciceBeneficiaries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ExerciceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PlansJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StockOptionsJson = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExerciceBeneficiaries", x => x.Id);
                });

            // Exercices have a required label, start date, end date and int Status. Nothing in the
            // schema checks that EndDate falls after StartDate, or that the exercices of one
            // company do not overlap.
            migrationBuilder.CreateTable(
                name: "Exercices",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EndDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Exercices", x => x.Id);
                });

            // Fund rates are decimal(18,4) and fixed amounts are decimal(18,2), on both the
            // employee and the employer side. DeductibleCapPercent has only two decimals, so a
            // value of 12.345 loses its last digit. The three account columns are nullable text.
            migrationBuilder.CreateTable(
                name: "Funds",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    EmployeeRate = table.Column<decimal>(type: "decimal(18,4)", nullable: false),
                    EmployeeAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    EmployerRate = table.Column<decimal>(type: "decimal(18,4)", nullable: false),
                    EmployerAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    DeductibleFromTax = table.Column<bool>(type: "bit", nullable: false),
                    DeductibleCapPercent = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    DeductedFromNet = table.Column<bool>(type: "bit", nullable: false),
                    IsRetirement = table.Column<bool>(type: "bit", nullable: false),
                    EmployeeAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EmployerAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExpenseAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Funds", x => x.Id);
                });

            // Home loans keep Principal to two decimals and AnnualRate to four, with Months as a
            // whole count and FirstDueDate required; Lender and Note are optional. EmployeeId has
            // no foreign key, so these rows stay when the employee row is deleted.
            migrationBuilder.CreateTable(
                name: "HomeLoans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Principal = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    AnnualRate = table.Column<decimal>(type: "decimal(18,4)", nullable: false),
                    Months = table.Column<int>(type: "int", nullable: false),
                    FirstDueDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Lender = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HomeLoans", x => x.Id);
                });

            // An income tax payment belongs to one company, exercice and int Month, with
            // principal, penalty and surcharge in separate two-decimal columns. The unique index
            // created later on CompanyId, ExerciceId and Month makes the database refuse a second
            // payment row for, say, month 3 of the same exercice and company.
            migrationBuilder.CreateTable(
                name: "IncomeTaxPayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ExerciceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Month = table.Column<int>(type: "int", nullable: false),
                    PaymentDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Principal = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Penalty = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Surcharge = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Method = table.Column<int>(type: "int", nullable: false),
                    ReceiptNumber = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IncomeTaxPayments", x => x.Id);
                });

            // Legal parameters have no CompanyId, so one set of rows serves every company. Each
            // row has a required ValidFrom, a nullable ValidTo for an open end, and its content as
            // required JSON text. The schema does not stop two rows with the same Code from having
            // overlapping ranges.
            migrationBuilder.CreateTable(
                name: "LegalParameters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ValidFrom = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ValidTo = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Source = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    ContentJson = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LegalParameters", x => x.Id);
                });

            // Repayments have no CompanyId of their own and reach a company only through LoanId.
            // PayslipId is nullable, so a repayment can exist without a payslip. Neither Guid has
            // a foreign key, so deleting a loan or a payslip leaves these rows in place.
            migrationBuilder.CreateTable(
                name: "LoanRepayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    LoanId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PayslipId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Date = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,2)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LoanRepayments", x => x.Id);
                });

            // Loans record a two-decimal amount, a month count, a start date and a required
            // IsAutomatic bit. EmployeeId is a plain Guid column with no index, so a query for one
            // employee's loans reads the whole table.
            migrationBuilder.CreateTable(
                name: "Loans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Date = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Months = table.Column<int>(type: "int", nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsAutomatic = table.Column<bool>(type: "bit", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Loans", x => x.Id);
                });

            // Each numbering policy pairs an int DocumentType with a Prefix and the NextSequence
            // counter. No unique index covers CompanyId and DocumentType, so uniqueness per
            // company and document type is left to the code that writes these rows.
            migrationBuilder.CreateTable(
                name: "NumberingPolicies",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DocumentType = table.Column<int>(type: "int", nullable: false),
                    Prefix = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    NextSequence = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NumberingPolicies", x => x.Id);
                });

            // Payslips store their computed totals as non-null decimal(18,2) columns, because
            // PayslipEntityConfiguration gives that type to every decimal property; PaidDays
            // therefore also keeps two decimals. Number is required. ProfileId, LegalParametersId,
            // LegalParametersStatus, ValidatedAt, ValidatedBy, InputsJson and SnapshotJson are
            // nullable. Etag is the rowversion concurrency token that the configuration declares.
            migrationBuilder.CreateTable(
                name: "Payslips",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Number = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PeriodId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProfileId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Fortnight = table.Column<int>(type: "int", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    IsLegacy = table.Column<bool>(type: "bit", nullable: false),
                    InputsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LegalParametersId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    LegalParametersStatus = table.Column<int>(type: "int", nullable: true),
                    ValidatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ValidatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LoanDeduction = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    HasResult = table.Column<bool>(type: "bit", nullable: false),
                    PaidDays = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    BaseSalary = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    OvertimeAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    SeniorityAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    EarningsAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    GrossSalary = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    CnssBase = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    CnssCeilinged = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    CnssEmployee = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    AmoEmployee = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    TaxableGross = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    ProfessionalExpenses = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    ExpenseBase = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    NetTaxable = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    IncomeTax = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Css = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    FundsEmployee = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Advance = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    NetBeforeRounding = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Rounding = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    NetSalary = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    EmployerContributions = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    TotalDeductions = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    SnapshotJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Etag = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // PayslipLines points at this key; EmployeeId, PeriodId, ProfileId and
                    // LegalParametersId have no foreign keys.
                    table.PrimaryKey("PK_Payslips", x => x.Id);
                });

            // Periods hold Year, Month, Sequence and Status as ints, under an ExerciceId that has
            // no foreign key. No index covers these columns, so the schema does not block two
            // periods with the same year and month.
            migrationBuilder.CreateTable(
                name: "Periods",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ExerciceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Year = table.Column<int>(type: "int", nullable: false),
                    Month = table.Column<int>(type: "int", nullable: false),
                    Sequence = table.Column<int>(type: "int", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Periods", x => x.Id);
                });

            // Profiles carry DaysPerMonth and HoursPerDay as decimal(18,2), as
            // ProfileEntityConfiguration maps them, so 26 days or 7.33 hours fit but a third
            // decimal is lost. WorkingWeek is required text, PayslipModel is optional, and
            // Regularization and Rounding are ints.
            migrationBuilder.CreateTable(
                name: "Profiles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    DaysPerMonth = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    HoursPerDay = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    WorkingWeek = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SeniorityAuto = table.Column<bool>(type: "bit", nullable: false),
                    OvertimeAuto = table.Column<bool>(type: "bit", nullable: false),
                    HourlyPay = table.Column<bool>(type: "bit", nullable: false),
                    PayslipModel = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Regularization = table.Column<int>(type: "int", nullable: false),
                    Rounding = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Profiles", x => x.Id);
                });

            // A public holiday spans StartDate to EndDate, both required datetime2 values, so a
            // holiday of several days is a single row. Each company keeps its own list through
            // CompanyId.
            migrationBuilder.CreateTable(
                name: "PublicHolidays",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EndDate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PublicHolidays", x => x.Id);
                });

            // Reference items of every Kind share one table. ParentId is a nullable Guid that
            // points to another item by value only, with no self-referencing foreign key. Code is
            // optional and Label is required.
            migrationBuilder.CreateTable(
                name: "ReferenceItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ParentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReferenceItems", x => x.Id);
                });

            // Users have no CompanyId; they reach companies only through UserAccess below.
            // UserName is required and capped at 150 characters. NormalizedUserName has the same
            // cap but may be null, and PasswordHash is required with room for 512.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UserName = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: false),
                    NormalizedUserName = table.Column<string>(type: "nvarchar(150)", maxLength: 150, nullable: true),
                    PasswordHash = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: false),
                    FullName = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: true),
                    Email = table.Column<string>(type: "nvarchar(254)", maxLength: 254, nullable: true),
                    Phone = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    IsAdmin = table.Column<bool>(type: "bit", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            // Companies come after Addresses because of the AddressId foreign key. Name and Code
            // are required. The identifiers, contact fields and Capital (decimal(18,2)) may be
            // null, and bank accounts and other identifiers are kept as JSON text.
            migrationBuilder.CreateTable(
                name: "Companies",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LegalStatus = table.Column<int>(type: "int", nullable: true),
                    IceNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RcNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IfNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TpNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CnssNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Capital = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    BankAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Mobile = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Phone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Fax = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LogoPath = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    AddressId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BankAccountsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OtherIdentifiersJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Activity = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RcCity = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SignatoryName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SignatoryTitle = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Companies", x => x.Id);
                    // No onDelete is given, so this key uses ReferentialAction.NoAction. SQL
                    // Server refuses to delete an address while a company row still names it, and
                    // a null AddressId is allowed.
                    table.ForeignKey(
                        name: "FK_Companies_Addresses_AddressId",
                        column: x => x.AddressId,
                        principalTable: "Addresses",
                        principalColumn: "Id");
                });

            // Contracts have no CompanyId and belong to a company only through their employee.
            // ProfileId is required but, unlike EmployeeId, has no foreign key. EndDate may be
            // null.
            migrationBuilder.CreateTable(
                name: "Contracts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EndDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ProfileId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Frequency = table.Column<int>(type: "int", nullable: false),
                    Regime = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TerminationReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HourlyPay = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Contracts", x => x.Id);
                    // Deleting an employee row removes all of its contracts. The same cascade is
                    // set for FamilySituations and SalaryRevisions, but not for the other employee
                    // data above, which has no foreign key.
                    table.ForeignKey(
                        name: "FK_Contracts_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Family situations are dated by EffectiveFrom and hold Children and Dependants counts
            // as ints. Unlike SalaryRevisions, no unique index stops two rows for one employee on
            // the same date.
            migrationBuilder.CreateTable(
                name: "FamilySituations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EffectiveFrom = table.Column<DateTime>(type: "datetime2", nullable: false),
                    MaritalStatus = table.Column<int>(type: "int", nullable: false),
                    Children = table.Column<int>(type: "int", nullable: false),
                    Dependants = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Only the Id is unique; the EmployeeId index created below is not unique.
                    table.PrimaryKey("PK_FamilySituations", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FamilySituations_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Salary revisions keep BaseSalary to two decimals and a Reason of at most 300
            // characters, dated by EffectiveFrom.
            migrationBuilder.CreateTable(
                name: "SalaryRevisions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EffectiveFrom = table.Column<DateTime>(type: "datetime2", nullable: false),
                    BaseSalary = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Reason = table.Column<string>(type: "nvarchar(300)", maxLength: 300, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SalaryRevisions", x => x.Id);
                    // This key also cascades. The unique index on EmployeeId and EffectiveFrom
                    // created later starts with EmployeeId and so serves this key, which is why no
                    // separate EmployeeId index is made.
                    table.ForeignKey(
                        name: "FK_SalaryRevisions_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Payslip lines keep amounts to two decimals and Rate to four, as
            // PayslipLineEntityConfiguration maps them, and the table is created after Payslips
            // because it references it. Order is a reserved word in SQL Server, and EF Core
            // brackets column names, so it works as a column name.
            migrationBuilder.CreateTable(
                name: "PayslipLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PayslipId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Order = table.Column<int>(type: "int", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Category = table.Column<int>(type: "int", nullable: false),
                    Base = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Rate = table.Column<decimal>(type: "decimal(18,4)", nullable: false),
                    EmployeeAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    EmployerAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    TaxableForIncomeTax = table.Column<bool>(type: "bit", nullable: false),
                    TaxableForCnss = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PayslipLines", x => x.Id);
                    // Deleting a payslip deletes its lines, whereas LoanRepayments.PayslipId has
                    // no key and is left untouched.
                    table.ForeignKey(
                        name: "FK_PayslipLines_Payslips_PayslipId",
                        column: x => x.PayslipId,
                        principalTable: "Payslips",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Sessions are keyed by TokenHash, a text value of at most 64 characters, rather than
            // by a Guid, so a lookup by that value goes through the primary key. ExpiresAt is
            // required.
            migrationBuilder.CreateTable(
                name: "UserSessions",
                columns: table => new
                {
                    TokenHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Because TokenHash is the key itself, no two sessions can share one hash
                    // value.
                    table.PrimaryKey("PK_UserSessions", x => x.TokenHash);
                    // Deleting a user removes all of that user's sessions.
                    table.ForeignKey(
                        name: "FK_UserSessions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Access rights are stored once per user, company and Module, with Rights as an int.
            // This table is created last because it needs both Companies and Users.
            migrationBuilder.CreateTable(
                name: "UserAccess",
                columns: table => new
                {
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Module = table.Column<int>(type: "int", nullable: false),
                    Rights = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key's column order is UserId, CompanyId, Module, so one user's rights
                    // are read straight from it.
                    table.PrimaryKey("PK_UserAccess", x => new { x.UserId, x.CompanyId, x.Module });
                    // Deleting a company removes its access rows.
                    table.ForeignKey(
                        name: "FK_UserAccess_Companies_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "Companies",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes that user's access rows too.
                    table.ForeignKey(
                        name: "FK_UserAccess_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes each foreign key column, so key checks, cascades and joins on it need not
            // scan the table.
            migrationBuilder.CreateIndex(
                name: "IX_Companies_AddressId",
                table: "Companies",
                column: "AddressId");

            // Finds an employee's contracts for reads and for the cascade from Employees.
            migrationBuilder.CreateIndex(
                name: "IX_Contracts_EmployeeId",
                table: "Contracts",
                column: "EmployeeId");

            // Unique on ExerciceId alone, so the whole table holds at most one beneficiaries row
            // per exercice.
            migrationBuilder.CreateIndex(
                name: "IX_ExerciceBeneficiaries_ExerciceId",
                table: "ExerciceBeneficiaries",
                column: "ExerciceId",
                unique: true);

            // Finds an employee's family situations for reads and for the cascade from Employees.
            migrationBuilder.CreateIndex(
                name: "IX_FamilySituations_EmployeeId",
                table: "FamilySituations",
                column: "EmployeeId");

            // CompanyId comes first, so this index also serves lookups by company alone or by
            // company and exercice.
            migrationBuilder.CreateIndex(
                name: "IX_IncomeTaxPayments_CompanyId_ExerciceId_Month",
                table: "IncomeTaxPayments",
                columns: new[] { "CompanyId", "ExerciceId", "Month" },
                unique: true);

            // Finds a payslip's lines for reads and for the cascade from Payslips.
            migrationBuilder.CreateIndex(
                name: "IX_PayslipLines_PayslipId",
                table: "PayslipLines",
                column: "PayslipId");

            // Mirrors the unique index in PayslipEntityConfiguration. A second payslip for the
            // same employee, period and Fortnight value fails on insert, while one with a
            // different Fortnight value for that period is accepted.
            migrationBuilder.CreateIndex(
                name: "IX_Payslips_EmployeeId_PeriodId_Fortnight",
                table: "Payslips",
                columns: new[] { "EmployeeId", "PeriodId", "Fortnight" },
                unique: true);

            // No two salary revisions of one employee may share an EffectiveFrom value. Since
            // datetime2 keeps the time as well, two revisions on the same day at different times
            // are still distinct.
            migrationBuilder.CreateIndex(
                name: "IX_SalaryRevisions_EmployeeId_EffectiveFrom",
                table: "SalaryRevisions",
                columns: new[] { "EmployeeId", "EffectiveFrom" },
                unique: true);

            // The UserAccess primary key starts with UserId, which already serves the Users key,
            // but CompanyId is second, so it needs an index of its own.
            migrationBuilder.CreateIndex(
                name: "IX_UserAccess_CompanyId",
                table: "UserAccess",
                column: "CompanyId");

            // The filter keeps null names out of the index, so any number of users may have a null
            // NormalizedUserName while each non-null value stays unique. Without the filter, SQL
            // Server would allow only one null.
            migrationBuilder.CreateIndex(
                name: "IX_Users_NormalizedUserName",
                table: "Users",
                column: "NormalizedUserName",
                unique: true,
                filter: "[NormalizedUserName] IS NOT NULL");

            // Lets all sessions of one user be found, and removed by the cascade, without reading
            // them by TokenHash.
            migrationBuilder.CreateIndex(
                name: "IX_UserSessions_UserId",
                table: "UserSessions",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The drops start with tables that no foreign key points at; Payslips, Employees,
            // Companies, Users and Addresses come last.
            migrationBuilder.DropTable(
                name: "Absences");

            migrationBuilder.DropTable(
                name: "AccountingSettings");

            migrationBuilder.DropTable(
                name: "AuditEntries");

            // Contracts, like FamilySituations and SalaryRevisions further on, must go before
            // Employees, because their foreign keys reference its Id.
            migrationBuilder.DropTable(
                name: "Contracts");

            migrationBuilder.DropTable(
                name: "Earnings");

            migrationBuilder.DropTable(
                name: "ExerciceBeneficiaries");

            migrationBuilder.DropTable(
                name: "Exercices");

            migrationBuilder.DropTable(
                name: "FamilySituations");

            migrationBuilder.DropTable(
                name: "Funds");

            migrationBuilder.DropTable(
                name: "HomeLoans");

            migrationBuilder.DropTable(
                name: "IncomeTaxPayments");

            // LegalParameters holds the rows shared by every company, so dropping it removes them
            // for all companies at once.
            migrationBuilder.DropTable(
                name: "LegalParameters");

            migrationBuilder.DropTable(
                name: "LoanRepayments");

            migrationBuilder.DropTable(
                name: "Loans");

            migrationBuilder.DropTable(
                name: "NumberingPolicies");

            // PayslipLines must go before Payslips, which its cascade key references.
            migrationBuilder.DropTable(
                name: "PayslipLines");

            migrationBuilder.DropTable(
                name: "Periods");

            migrationBuilder.DropTable(
                name: "Profiles");

            migrationBuilder.DropTable(
                name: "PublicHolidays");

            migrationBuilder.DropTable(
                name: "ReferenceItems");

            migrationBuilder.DropTable(
                name: "SalaryRevisions");

            // UserAccess references both Companies and Users, so it goes before either of them.
            migrationBuilder.DropTable(
                name: "UserAccess");

            // UserSessions goes before Users, which its key references.
            migrationBuilder.DropTable(
                name: "UserSessions");

            // From here on only principal tables remain: Payslips and Employees no longer have
            // dependents.
            migrationBuilder.DropTable(
                name: "Payslips");

            migrationBuilder.DropTable(
                name: "Employees");

            // Companies must go before Addresses, which its AddressId key references.
            migrationBuilder.DropTable(
                name: "Companies");

            // Users can be dropped now that UserSessions and UserAccess are gone.
            migrationBuilder.DropTable(
                name: "Users");

            // Addresses comes last because Companies pointed at it.
            migrationBuilder.DropTable(
                name: "Addresses");
        }
    }
}
