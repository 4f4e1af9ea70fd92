/*
 * Request for exchanging a code; each of its three strings starts empty rather than null.
 */
namespace Zalrator.Contracts.Shared;

public class ExchangeGoogleCodeDto
{
  public string Code { get; set; } = string.Empty;
  public string InvitationCode { get; set; } = string.Empty;
  public string RedirectUri { get; set; } = string.Empty;
}
