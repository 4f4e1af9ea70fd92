/*
 * Carries the registration source and device details for automatic registration.
 */
using Zalrator.Contracts.Shared;

namespace Zalrator.Contracts.Shared;

public record AutoRegisterDto(
    string RegisterSource,
    DeviceDto DeviceInfo
);
