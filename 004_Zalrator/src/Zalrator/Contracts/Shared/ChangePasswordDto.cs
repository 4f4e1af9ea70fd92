namespace Zalrator.Contracts.Shared;

/// <summary>
/// DeviceInfo defaults to null, so callers can omit it entirely.
/// </summary>
public record ChangePasswordDto(
    string CurrentPassword,
    string NewPassword,
    DeviceDto? DeviceInfo = null // ✅ เพิ่ม optional device info
);
