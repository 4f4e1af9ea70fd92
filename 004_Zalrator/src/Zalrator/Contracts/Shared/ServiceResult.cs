namespace Zalrator.Contracts.Shared;

/// <summary>
/// The server's reply envelope {success, code, message, data}; BaseApiClient also builds one for a
/// bare reply (Ok) and for a failure (Fail, or Success=false with the HTTP status as Code).
/// </summary>
public class ServiceResult<T>
{
	public bool Success { get; set; }
	public string? Code { get; set; }
	public string? Message { get; set; }
	public T? Data { get; set; }

	public static ServiceResult<T> Ok(T data, string? message = null) => new() { Success = true, Data = data, Message = message };

	public static ServiceResult<T> Fail(string message) => new() { Success = false, Message = message };
}
