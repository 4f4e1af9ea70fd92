/*
 * Two exceptions for credit checks: each stores the decimal balance it is given and falls back to
 * a fixed message when the message argument is null.
 */
namespace RenraVel.Handler;

public sealed class CreditNotEnoughException : Exception
{
  public decimal CurrentBalance { get; }

  public CreditNotEnoughException(decimal currentBalance, string? message = null)
    : base(message ?? "No credits to use.")
  {
    CurrentBalance = currentBalance;
  }
}

public sealed class CreditOverdrawnException : Exception
{
  public decimal BalanceAfter { get; }

  public CreditOverdrawnException(decimal balanceAfter, string? message = null)
    : base(message ?? "Credits overdrawn.")
  {
    BalanceAfter = balanceAfter;
  }
}
