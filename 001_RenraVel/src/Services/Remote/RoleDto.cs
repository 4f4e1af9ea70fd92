namespace RenraVel.Services.Remote;

/// <summary>
/// A role as listed by GET api/admin/roles (an Identity role: its name and whether it is a system role).
/// </summary>
public record RoleDto(
    string Name,
    bool IsSystem);
