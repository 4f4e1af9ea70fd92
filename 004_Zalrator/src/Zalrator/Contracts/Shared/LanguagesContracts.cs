/*
 * Request and response records that both carry a list of user-language entries.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;
public record UpsertUserLanguagesRequest(List<UserLanguageDto> Items);

public record UpsertUserLanguagesResponse(List<UserLanguageDto> Items);
