/*
 * Defines the chat and embedding request and response records, with each response reporting token
 * usage and cost.
 */
namespace Zalrator.Contracts.Shared;

public sealed record AiMessage(string Role, string Content);

/// <summary>
/// Arguments left out give a null model, temperature 0.2 and no streaming.
/// </summary>
public sealed record ChatRequest(
    List<AiMessage> Messages,
    string? Model = null,
    double Temperature = 0.2,
    bool Stream = false,
    string? Task = null,      
    string? SchemaId = null  
);

public sealed record ChatResponse(
    string Text,
    int PromptTokens,
    int CompletionTokens,
    decimal Cost
);

public sealed record EmbeddingRequest(List<string> Inputs, string? Model = null);
public sealed record EmbeddingResponse(List<float[]> Vectors, int Tokens, decimal Cost);
