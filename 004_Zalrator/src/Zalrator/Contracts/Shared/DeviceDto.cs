/*
 * Describes a client device by id, name, platform and app version.
 */
namespace Zalrator.Contracts.Shared;

public record DeviceDto(
    string DeviceId,
    string DeviceName,
    string Platform,
    string AppVersion
);
