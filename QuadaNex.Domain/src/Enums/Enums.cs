namespace QuadaNex.Domain.Enums;

/// <summary>
/// A payslip moves Draft, Calculated, Validated, Paid; the PayslipAction values move it forward or
/// back a step.
/// </summary>
public enum PayslipStatus { Draft = 0, Calculated = 1, Validated = 2, Paid = 3 }

/// <summary>
/// Values 1 to 10 and 20 to 26 are separate blocks; other values have no name.
/// </summary>
public enum AccountKey
{
    GrossSalary = 1, Seniority = 2, Overtime = 3, Notice = 4, LeavePayout = 5,
    Severance = 6, Damages = 7, CnssEmployerCharge = 8, AmoEmployerCharge = 9, RoundingGain = 10,
    NetPay = 20, Advance = 21, CnssPayable = 22, AmoPayable = 23, IncomeTax = 24,
    Css = 25, BenefitCounterpart = 26,
}

public enum LineCategory { Earning = 1, Contribution = 2, Tax = 3, Deduction = 4, Employer = 5, Information = 6, Adjustment = 7 }

/// <summary>Type du contrat.</summary>
public enum ContractType
{
    Permanent = 1, Intern = 2, Occasional = 3, Exempt = 4,
    AnapecI = 5, AnapecII = 6, AnapecIII = 7, Tahfiz = 8, Idmaj = 9,
    IncomeTaxExempt = 10, TemporaryTeacher = 11, PhdStudent = 12,
}

/// <summary>La nature d'un élément des tableaux de références.</summary>
public enum ReferenceKind { JobFunction, Department, City, Municipality, Bank, Tag }

/// <summary>La forme juridique de la société.</summary>
public enum LegalStatus
{
    /// <summary>
    /// Only SoleProprietorship has an explicit value; the rest count up from 2, so inserting a
    /// member shifts every later value.
    /// </summary>
    SoleProprietorship = 1, SingleMemberSarl, Sarl, Gie, Snc, Sas, Sa, Other,
}

/// <summary>Le type d'adresse : siège, domicile ou autre.</summary>
public enum AddressType { HeadOffice = 0, Home = 1, Other = 3 }

public enum Sex { Male = 1, Female = 2 }

/// <summary>Situation de famille.</summary>
public enum MaritalStatus { Single = 1, Married = 2, Divorced = 3, Widowed = 4 }

/// <summary>Modalité d'imposition du salarié.</summary>
public enum IncomeTaxMode
{
    Progressive = 0,    // barème progressif classique
    FlatRate = 1,       // taux fixe
    Exempt = 2,         // pas d'IR
}

public enum PaymentFrequency { Daily = 0, Weekly = 1, Fortnightly = 2, Monthly = 3 }
public enum PaymentMethod { Cash = 0, Transfer = 1, Cheque = 2 }
public enum HomeLoanType { Standard = 1, Social = 2 }

/// <summary>Type d'une absence.</summary>
public enum AbsenceType
{
    PaidLeave = 0, UnpaidLeave = 1, Sickness = 2, Maternity = 3,
    WorkAccident = 4, Exceptional = 5, Authorized = 6, Other = 7,
}

/// <summary>Régime fiscal : imposable, exonéré ou partiel.</summary>
public enum TaxRegime { Taxable = 0, Exempt = 1, Partial = 2 }

public enum HalfDay { None = 0, Morning = 1, Afternoon = 2 }

public enum LoanType { Loan = 1, Advance = 2 }

public enum EarningKind { Indemnity = 1, Bonus = 2, BenefitInKind = 3 }

/// <summary>Un jour de la semaine de travail : repos, demi-journée ou journée entière.</summary>
public enum DayStatus { Off = 0, HalfDay = 1, FullDay = 2 }

/// <summary>Situation du salarié dans la période.</summary>
public enum EmployeeSituation
{
    Incoming = 1,
    Outgoing = 2,
    Deceased = 3,
    Maternity = 4,
    Sickness = 5,
    WorkAccident = 6,
    OccupationalDisease = 7,
    Other = 8,
    Working = 9,
    MaintainedWithoutPay = 10,
}

/// <summary>Mode de régularisation de l'impôt — le profil choisit.</summary>
public enum RegularizationMode { Annual = 0, Cumulative = 1 }

/// <summary>Arrondi du net à payer — le profil choisit le palier.</summary>
public enum NetRounding
{
    /// <summary>
    /// Each value is the rounding step in hundredths of the currency unit: Cents5 = 5 is 0.05, Unit
    /// = 100 is 1, Five = 500 is 5.
    /// </summary>
    None = 0, Cents5 = 5, Cents10 = 10, Cents20 = 20, Cents50 = 50, Unit = 100, Five = 500,
}

public enum PayslipAction { Validate = 0, BackToCalculated = 1, MarkPaid = 2, UndoPaid = 3 }

/// <summary>Statut d'une période de paie.</summary>
public enum PeriodStatus { Open = 0, Closed = 1 }

public enum PeriodAction { Close = 0, Reopen = 1 }

public enum ExerciceStatus { Open = 0, Closed = 1 }

public enum ParameterStatus { Draft = 0, Validated = 1 }

/// <summary>
/// Values 2 to 9 are unused, so Payslip stays 10.
/// </summary>
public enum NumberingType { Company = 0, Employee = 1, Payslip = 10 }
