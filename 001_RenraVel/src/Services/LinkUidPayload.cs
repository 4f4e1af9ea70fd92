/*
 * Record that carries a single link UID string.
 */
using System.Text.Json;
using RenraVel.ViewModels;

namespace RenraVel.Services;

public record LinkUidPayload(string LinkUid);
