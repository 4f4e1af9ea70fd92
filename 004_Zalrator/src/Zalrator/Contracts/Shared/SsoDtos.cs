/*
 * Ticket payloads: one returns a ticket with its expiry, and the other sends a ticket to be
 * validated.
 */
using System.ComponentModel.DataAnnotations;

namespace Zalrator.Contracts.Shared;

public class SsoTicketDto {
	public string? Ticket { get; set; }
	public DateTime ExpiresAt { get; set; }
}

public class ValidateSsoTicketRequest {
	public string? Ticket { get; set; }
}
