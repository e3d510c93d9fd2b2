namespace QuadaNex.Application.Security;

/// <summary>Modules/écrans de l'application, unité de la matrice de droits.</summary>
public enum SecurityModule
{
    Employees = 0, Payroll = 1, Declarations = 2, Reports = 3, Parameters = 4,
}

/// <summary>Droits sur un module pour un compte ou un rôle.</summary>
[Flags]
public enum AccessRight
{
    /// <summary>
    /// Each right is a distinct bit, so rights combine with |; for example, Read|Modify is 3.
    /// </summary>
    None = 0, Read = 1, Modify = 2, Validate = 4, Delete = 8,
}
