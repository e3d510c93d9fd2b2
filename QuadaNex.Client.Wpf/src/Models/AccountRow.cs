using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;
using System;

namespace QuadaNex.Client.Wpf.Models;

public sealed class AccountRow : EditableRow
{
    private string _account = string.Empty;

    public AccountKey Key { get; init; }

    public string Label { get; init; } = string.Empty;

    /// <summary>
    /// Depends on the enum order: every key from NetPay onward is treated as a credit
    /// liability, and every key before it as a debit charge.
    /// </summary>
    public string Nature => (int)Key >= (int)AccountKey.NetPay
        ? "Dette (crédit)"
        : "Charge (débit)";

    public string Account
    {
        get => _account;
        set => Set(ref _account, value ?? string.Empty, markDirty: true, propertyName: nameof(Account));
    }

    /// <summary>
    /// Each row gets a fresh random Id, so the Id is not stable between loads. IsDirty is reset
    /// last so the Account setter does not mark a freshly loaded row as edited.
    /// </summary>
    public static AccountRow From(AccountingAccountDto dto) => new()
    {
        Id = Guid.NewGuid(),
        Key = dto.Key,
        Label = QuadaNex.Application.Accounting.PayrollJournalBuilder.Label(dto.Key),
        Account = dto.Account ?? string.Empty,
        IsDirty = false,
    };
}
