using System.Text.Json;
using Zalrator.Application.Contracts;
using Zalrator.Contracts.DTO;
using RenraVel.ViewModels;

namespace RenraVel.Services;

/// <summary>
/// Holds only a single LinkUid value.
/// </summary>
public record LinkUidPayload(string LinkUid);
