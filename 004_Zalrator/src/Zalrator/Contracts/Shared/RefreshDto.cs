/*
 * Pairs a refresh token with device info, which is required here.
 */
namespace Zalrator.Contracts.Shared;
public record RefreshDto(
    string RefreshToken,
    DeviceDto DeviceInfo
);
